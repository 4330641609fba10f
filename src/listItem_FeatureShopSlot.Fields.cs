using System;
using UnityEngine;
using UnityEngine.UI;

// One slot of the feature shop: the slot's data and click callback, its item or hero display, cost,
// quantity and purchase limit, and the VIP limit banner.
public partial class listItem_FeatureShopSlot
{
	private FeatureShopSlotData m_SlotData;
	private Action<FeatureShopSlotData> m_OnClickCallback;

	public Button m_Button;
	public Button m_VipButton;
	public Button m_CurrencyButton;
	public SpriteSwapper m_ItemImage;
	public SimpleCharacterPortrait m_CharacterPortrait;
	public GameObject m_HeroPieceContainer;
	public SpriteSwapper m_HeroPieceImage;
	public Text m_QuantityText;
	public Text m_CostText;
	public SpriteSwapper m_CurrencyImage;
	public Text m_ItemLimitText;
	public Image m_LimitBannerImage;
	public GameObject m_VipActiveIcon;
	public GameObject m_VipInactiveIcon;
	public GameObject[] m_GreyscaleTargets = new GameObject[0];
}
