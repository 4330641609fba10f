/*
 * Holds the scene references and runtime state of the hero collection screen. Public fields are
 * filled in the Inspector; private ones track the selected hero's rank, experience, level and
 * skill count, its model asset handle, the rank-up button colour and flags for pending server
 * work. Arrays have empty initializers so a component created from code does not start with null.
 */
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Core;

// The hero collection screen: the selected hero and the list it steps through, its texts, rank-up
// and experience widgets, the sub-menus of its tabs, and the state of the rank-up and potion requests.
public partial class menu_HeroCollections
{
	public Character m_SelectedUnit;
	private List<int> m_UnitIDList;
	/// <summary>
	/// Starts at -1, outside every valid index of m_UnitIDList (0 to Count - 1).
	/// </summary>
	private int m_CurrentUnitIDListIndex = -1;
	private int m_CurrentUnitRank;
	private int m_CurrentUnitExp;
	private int m_CurrentLvl;
	private int m_CurrentUnitSkillCount;
	private BundleAssetHandle<GameObject> m_ModelHandle;
	private Image m_RankUpButtonImage;
	/// <summary>
	/// A Color kept apart from m_RankUpButtonImage.
	/// </summary>
	private Color m_DefaultRankUpButtonColor;
	private bool m_SelectedUnitRankUpAvailable;
	/// <summary>
	/// Two pending flags: one for the rank-up reply and one for a potion batch.
	/// </summary>
	private bool m_WaitingForRankUpResponse;
	private bool m_PotionBatchPending;
	private bool m_BackPressed;
	private bool m_GoingToStore;
	/// <summary>
	/// Public and static, so any class can read or set it and every instance shares it.
	/// </summary>
	public static bool rankupTutDone;

	/// <summary>
	/// Unity replaces this empty array with the serialized one on load; the initializer only covers
	/// creation from code.
	/// </summary>
	public HeroCollectionTab[] m_Tabs = new HeroCollectionTab[0];
	public RewardXPBar m_ExpBar;
	public submenu_LevelUp m_submenuLevelUp;
	public menu_ExpItems m_ExpItemMenu;
	public subMenu_HeroStats m_submenuStats;
	public subMenu_HeroSkills m_submenu_Skills;
	public subMenu_HeroGear m_SubMenuHeroGear;
	public subMenu_Talents m_SubMenuTalents;
	public submenu_Pets m_submenu_Pets;
	public HeroTalentTab m_TalentTab;
	public submenu_HeroCollectionBottomBar m_BottomBar;
	public listItem_HeroPiece m_HeroPiece;
	public RarityBanner m_RarityBanner;
	public TooltipButton m_HeroPropertyTooltip;
	public ProgressBarBehaviour m_RankBar;
	public ZoopAnimation m_LoadingSpinner;

	public Text txtLvl;
	public Text txtStory;
	public Text txtRarity;
	public Text txtRole;
	public Text txtHeroName;
	public Text txtHeroClass;
	public Text txtProperty;
	public Text txtRace;
	public Text txtHeroPieces;
	public Text txtOvr;
	public Text txtExp;
	public Text m_TxtRankupCurrencyCost;

	public RectTransform heroLevelFXAnchor;
	public RectTransform m_GyroscopeTouchZone;
	public Image m_WhiteFlash;
	public Image selectedHeroAvatar;
	/// <summary>
	/// Same empty-array default as m_Tabs and m_FullyRankedUpTexts.
	/// </summary>
	public Sprite[] m_SpriteRarities = new Sprite[0];
	public SpriteSwapper m_rarityGem;
	public SpriteSwapper m_heroPropertyImage1;
	public SkeletonGraphic m_FxOutroRankup;
	public GameObject m_FxRankupAura;
	public GameObject m_FxRankupButton;
	public GameObject m_ButtonRankup;
	public GameObject m_RankupCurrencyIcon;
	public GameObject m_FullyRankedUpGlow;
	public GameObject[] m_FullyRankedUpTexts = new GameObject[0];
	public GameObject m_RarityTooltip;
	public GameObject m_RarityPopup;
	public GameObject m_frameHero;
	public GameObject m_fxExpReady;
	public GameObject m_expButton;
	public GameObject m_LeftHeroButton;
	public GameObject m_RightHeroButton;
	public GameObject m_BackButton;
}
