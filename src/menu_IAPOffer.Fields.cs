using UnityEngine;
using UnityEngine.UI;

// The special offer popup: the store item and its purchase data, its name, icon, price and time
// left, the list of rewards, and the buy button.
public partial class menu_IAPOffer
{
	private GSStoreItems m_SelectedStoreObj;
	private GSIAPDataIOS m_IAPObj;
	private GSIAPDataAndroid m_IAPAndroid;
	private float m_TimeLeft;
	private bool m_SetupDone;

	public Text m_TxtItemName;
	public SpriteSwapper m_ItemIcon;
	public Text m_TxtTimeLeft;
	public Text m_TxtCost;
	public Button m_ButtBuy;
	public ScrollBox m_ScrollboxRewards;
}
