using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The shop: its category tabs and panels, the list of products, the confirm, hero, VIP and store
// front sub-menus, the daily hero deals and their reset time, and the tutorial's key purchase.
public partial class menu_Shop
{
	private static bool s_DailyHeroResetAnimPlayed;

	// Store item id of the key bought in the intro tutorial (set on the shop's prefab).
	[SerializeField]
	private int TUT_STORE_KEY_ID;

	private int m_CurrentTab;
	private int m_PrevSelectedTab;
	private StoreCategory m_MenuState;
	private List<string> m_Ids;
	private float m_DailyHeroAnimMenuLockTime = -1f;
	private float m_HeroResetSecondsRemaining;
	private bool m_WaitingForServerResponse;

	public bool IsTutorial;
	public bool TutorialKeyBought;

	public Sprite[] m_RaritySprites = new Sprite[0];
	public Toggle[] m_CategoryToggles = new Toggle[0];
	public Image[] m_SelectionImages = new Image[0];
	public GameObject m_PanelDeals;
	public GameObject m_PanelItems;
	public GameObject m_PanelVip;
	public ScrollBox m_PurchasesList;
	public GameObject m_ListItemShopPrefab;
	public GameObject m_ListItemShopPackPrefab;
	public Shop_HeroDealItem[] m_HeroDealItems;
	public Text m_TxtHeroRestTime;
	public submenu_ShopVip m_VipMenu;
	public StoreVipWidget m_VipWidget;
	public subMenu_StoreFront m_StoreFrontMenu;
	public menu_ShopBuyConfirm m_MenuConfirmBuy;
	public menu_ShopBuyConfirmHeroes m_MenuConfrmHeroes;
	public submenu_ShopPotentialSummons m_PotentialSummonsMenu;
	public RectTransform m_FlySpriteAnchorCoin;
	public RectTransform m_FlySpriteAnchorCrown;
	public RectTransform m_FlySpriteAnchorStamina;
}
