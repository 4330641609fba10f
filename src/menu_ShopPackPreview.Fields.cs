using DB;
using UnityEngine;
using UnityEngine.UI;

// The pack preview: the store item shown and its purchase data and cost, the pack's contents list,
// the hero model of a hero pack with its render target, and the texts, timer and gradients.
public partial class menu_ShopPackPreview
{
	private GSStoreItems m_SelectedStoreObj;
	private GSIAPDataIOS m_IAPObj;
	private GSIAPDataAndroid m_IAPAndroid;
	private CraftingDB.CraftCosts m_Cost;
	private int m_FoundClassId;
	private int m_ClassID;
	private int m_CurrentLoadKey = -1;
	private float m_TimeLeft;
	private float bAliveCount;
	private bool m_SetupDone;
	private GSCharacter m_DisplayCharacter;
	private GameObject m_HeroObject;

	public GameObject mainWindow;
	public GameObject heroArea;
	public GameObject layoutGroupTop;
	public GameObject layoutGroupBottom;
	public GameObject m_ScrollingList;
	public ScrollRect m_ScrollingRect;
	public GameObject m_TopGradient;
	public GameObject m_BottomGradient;
	public Button m_ButtBuy;
	public SpriteSwapper m_ItemIcon;
	public Image m_ImageInnerWindow;
	public Text m_TxtItemName;
	public Text m_TxtTimeLeft;
	public GameObject m_BoxTextTimeLeft;
	public Text m_TxtCost;
	public SpriteSwapper currencyIcon;
	public GameObject m_BonusValueContainer;
	public Text m_TxtBonusValue;
	public GameObject m_LoadingSpinner;
	public Text m_HeroNameText;
	public Text m_HeroRarityText;
	public Sprite[] m_SpriteRarities = new Sprite[0];
	public Image m_RaritySprite;
	public RectTransform rawImageRect;
	public RawImage rawImage;
	public UI.RotateUnit m_RotateUnit;
}
