/*
 * Holds only fields for menu_Pvp. Public fields are wired in the scene or prefab: header and fight
 * widgets, player identity, trophy and rank displays, gauntlet chest list items with their
 * progress bar, reward prefabs and parents, availability and pre-placement object sets, submenus
 * and tooltip texts. Private fields carry run-time state between calls: the cached brawl, the
 * season reward menu and response, placement progress, a set of sequence flags, and the refresh
 * schedule.
 */
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

// The PvP main menu's scene references and state: the brawl it shows, its league and gauntlet chest
// panels, the placement-match gate and the refresh timer.
public partial class menu_Pvp
{
	/// <summary>
	/// Two distinct static readonly strings whose text repeats their own field names.
	/// </summary>
	private static readonly string SEASON_START_WEEK_REWARDS_PREF_KEY = "SEASON_START_WEEK_REWARDS_PREF_KEY";
	private static readonly string SEASON_END_WEEK_REWARDS_PREF_KEY = "SEASON_END_WEEK_REWARDS_PREF_KEY";

	/// <summary>
	/// A cached Brawl reference that stays null until code stores one.
	/// </summary>
	private Brawl CachedBrawl;

	public GameObject mainWindow;
	public Text m_MenuHeader;
	public GameObject m_MenuHeaderFX;
	public GameObject m_BannerGilding;
	public GameObject m_FightButtonFX;
	public Button fightButton;
	public Button leaderboardButton;

	public Text playerNameText;
	public Text playerGuildText;
	public SpriteSwapper playerGuildImage;
	public GameObject noGuildImage;
	public Transform m_PlayerAvatarContainer;
	public Text trophyCountText;
	public Text rankNumberText;
	public SpriteSwapper rankImage;
	public GameObject rankBackground;
	public SpriteSwapper leagueChest;
	public listItem_LeagueHeader leagueHeader;

	public Button gauntletChestButton;
	public UIAnimationSequence gauntletChestSpawnAnimation;
	public UIAnimationSequence gauntletChestDespawnAnimation;
	/// <summary>
	/// The gauntlet chests are an array of list items, with progressBar and progressBarText beside
	/// them.
	/// </summary>
	public listitem_GauntletChest[] gauntletChests;
	public UISegmentedFillBar progressBar;
	public Text progressBarText;
	public GameObject chestNextResetGo;
	public Text chestNextResetText;

	public Transform currentRewardsParent;
	public GameObject m_PvpRewardListItemPrefab;
	public GameObject m_PvpSeasonButton;
	public GameObject m_PvpSeasonRewardMenuPrefab;
	public Transform m_PvpSeasonRewardMenuParent;
	/// <summary>
	/// m_AvailableObjects and m_UnavailableObjects are two separate GameObject sets, so each can be
	/// shown or hidden as a group.
	/// </summary>
	public GameObject[] m_AvailableObjects;
	public GameObject[] m_UnavailableObjects;
	public GameObject m_UnavailableText;
	/// <summary>
	/// Two arrays of different types: whole GameObjects, and Buttons, whose interactable flag can
	/// be switched off while they stay visible.
	/// </summary>
	public GameObject[] disabledPrePlacementObjects;
	public Button[] notInteractablePrePlacementObjects;
	public ProgressionEventDailyActionInfo m_ProgressionEventDailyActionInfo;

	public menu_PvpPlacementMatches placementMatchMenu;
	public subMenu_SeasonsLeaderboard subMenuSeasonsLeaderboard;
	public subMenu_TournamentEnd subMenuTournamentEnd;
	public submenu_GauntletInfo submenuGauntletInfo;
	public subMenu_PvpTournamentRewards submenuPvpTournyRewards;

	public GameObject toolTipTrophies;
	public GameObject toolTipTourny;
	public GameObject toolTipArenaChest;
	public Text txtToolTipTourny_CurrentRank;
	public Text txtToolTipTourny_CurrentTrophies;
	public Text txtToolTipTourny_HighestRank;
	public Text txtToolTipTourny_HighestTrophies;

	/// <summary>
	/// Private and not serialized, so it is null until code stores a menu here.
	/// </summary>
	private submenu_PvpSeasonRewards m_PvpSeasonRewardsMenu;
	private ServerObj_Response rewardsResponseObj;
	private int currentTier;
	private int placementProgress;
	private bool placementCompleted;
	private bool weeklyHeroRewardAdded;
	private bool hasZoopedRewards;
	private bool needsToAnimate;
	private bool isClosing;
	private bool isMatchmaking;
	private bool refreshing;
	/// <summary>
	/// nextRefresh is a long, unlike the float timers. refreshInterval starts at 60, while every
	/// other private field starts at its type's default.
	/// </summary>
	private long nextRefresh;
	private int refreshInterval = 60;
	private float chestSecondsRemaining;
	private float testCD;
}
