using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DB;

// The gacha box screen: the store item and box shown, its cost, the tabs of the current boxes and
// the pooled reward entries, the texts and images of the box, and its event timer.
public partial class menu_GachaBox
{
	private GSStoreItems m_StoreObject;
	private GSGachaBox m_GachaBox;
	private StoreEvent m_StoreEvent;
	private CraftingDB.CraftCosts m_Cost;
	private List<listItem_GachaTab> m_Tabs;
	private List<listItem_GachaBoxReward> m_GachaBoxRewards;
	private int m_PullsRemaining;
	private bool m_SettingUp;
	private bool m_WaitingOnPurchase;

	public listItem_GachaTab m_SampleTab;
	public listItem_GachaBoxReward m_GachaRewardSample;
	public ScrollRect m_RewardsScrollRect;
	public Button m_PurchaseButton;
	public SpriteSwapper m_CostIcon;
	public Text m_CostText;
	public Text m_PullsRemainingText;
	public GameObject m_ExpendedTooltip;
	public SpriteSwapper m_Background;
	public SpriteSwapper m_Backsplash;
	public SpriteSwapper m_ChestImage;
	public Text m_HeaderText;
	public Text m_InfoText;
	public Text m_PurchaseText;
	public Image m_HeaderBanner;
	public Image m_InsetBackground;
	public GameObject m_TimerPanel;
	public Text m_TimerText;
}
