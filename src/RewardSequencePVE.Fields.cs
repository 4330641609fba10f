/*
 * Holds no logic. Public fields are assigned from the scene or prefab, and private fields carry
 * the reward sequence's progress between frames and calls. The two private lists start empty so
 * items can be added without a null check. Every other private field starts at its type's default:
 * null, false, 0 or a zeroed struct.
 */
using System.Collections.Generic;
using DB;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

// The PvE victory screen's scene references and state: the buttons to go on, the hero and item
// rewards, the player's level bar, the chest tapped open, the event tracker and the timings of the
// sequence.
public partial class RewardSequencePVE
{
	public Button m_NextButton;
	public Button m_ReplayButton;
	public Button m_VillageButton;
	public Button m_WorldMapButon;
	public Button m_DailyDungeonButton;
	public Button m_TowerButton;
	public Button m_TowerShareButton;
	public GameObject SkipButton;
	public GameObject tutorialGlowVillage;
	public GameObject tutorialGlowWorld;

	public AnimatedRewardList m_AnimatedRewardList;
	public GameObject m_RewardUnitListItemPrefab;
	public Transform m_UnitRewardArea;
	public Text mPrefabTxtFriendship;
	public GameObject OutOfKitsuneMessage;
	public GameObject KitsuneBox;

	public Image m_BGCover;
	public RectTransform m_RectMain;
	/// <summary>
	/// Two Vector2 values set in the inspector, stored alongside m_RectMain.
	/// </summary>
	public Vector2 m_RectMainP1;
	public Vector2 m_RectMainP2;
	public GameObject m_VictoryText;
	public SkeletonGraphic m_TrumpetLeftSpine;
	public SkeletonGraphic m_TrumpetRightSpine;
	public ParticleSystem m_ConfettiLeft;
	public ParticleSystem m_ConfettiRight;

	public Text m_PlayerProfileName;
	public Text m_PlayerProfileLevel;
	public Text m_PlayerProfileXP;
	public SpriteSwapper m_PlayerProfileImage;
	public Image m_PlayerLevelProgressBar;
	public GameObject m_FXXPBarFlash;
	public GameObject m_FXXPZinger;

	public GameObject m_ChestPrefab;
	public GameObject m_EventChestPrefab;
	public submenu_SummonerProgressionTracker m_ProgressionEventTrackerPrefab;
	public Transform m_ProgressionEventTrackerLocator;

	/// <summary>
	/// Public floats whose values come from the inspector, where Unity's serialized value replaces
	/// the 0 default.
	/// </summary>
	public float m_RewardsTimer;
	public float m_XPSequenceStartDelay;
	public float m_XPDelay;

	private BattleManager mManager;
	/// <summary>
	/// nextZone and nextBattle are nested BattleDB types, each paired with an int index below.
	/// </summary>
	private BattleDB.BattleZone nextZone;
	private BattleDB.BattleDBItem nextBattle;
	private int nextZoneIndex;
	private int nextBattleIndex;
	private int userXPTarget;
	private int friendshipTarget;
	/// <summary>
	/// Created together with the instance, so entries can be added at once.
	/// </summary>
	private List<listItem_RewardUnit> m_RewardUnits = new List<listItem_RewardUnit>();
	private List<RectTransform> m_UnitFriendRewards = new List<RectTransform>();
	private bool noRewards;
	/// <summary>
	/// Color is a struct, so this holds its own copy of a colour rather than a link to the cover's
	/// current one.
	/// </summary>
	private Color m_BGCoverOrigColor;
	private bool m_EarnedPlayerXPReward;
	/// <summary>
	/// A spawned chest reference and an opened flag, null and false until set.
	/// </summary>
	private GameObject mChestInstance;
	private bool mOpened;
	private bool doingLootTokenTutorial;
	private submenu_SummonerProgressionTracker m_ProgressionEventTracker;
	private bool skipRewardSequence;
	private bool animStarted;
	/// <summary>
	/// XPFXTimer and XPFXCouroutine are bools, while m_FXTimer, inbetweenValue, m_Timer and
	/// m_CurrentValue below are the float values.
	/// </summary>
	private bool XPFXTimer;
	private bool XPFXCouroutine;
	private float m_FXTimer;
	private bool LevelGained;
	private bool XPRollOver;
	private float inbetweenValue;
	private float m_Timer;
	private float m_CurrentValue;
}
