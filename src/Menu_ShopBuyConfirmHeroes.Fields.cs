using UnityEngine;
using UnityEngine.UI;

// The buy confirmation of a daily hero deal: the deal and its rarity's price, the hero's portrait,
// rarity and token progress, and the buy button.
public partial class menu_ShopBuyConfirmHeroes
{
	private menu_Shop shopParent;
	private Shop_HeroDealItem m_StoreObj;
	private RarityRate m_rarityData;
	private bool m_userCanAfford;

	public SimpleCharacterPortrait m_CharacterPortrait;
	public Image m_RarityGem;
	public Sprite[] m_RaritySprites = new Sprite[0];
	public Image m_TokenFrame;
	public Sprite[] m_AffinityTokenSprites = new Sprite[0];
	public ProgressBarBehaviour rankProgressBar;
	public RectTransform flyTarget;
	public UIAnimationSequence buyHeroSkeletonAnim;
	public Button buttonBuy;
	public Text txtItemName;
	public Text txtRankProgress;
	public Text txtAvailableQ;
	public Text txtMaxTokens;
	public Text txtRarity;
	public Text txtCost;
	public Image imgRarityBanner;
	public Sprite[] imageRefRarity = new Sprite[0];
	public SpriteSwapper imgCurrencyType;
}
