using System;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using ServerObjects;

// The guild menu's scene references and state: the guild's titan, the chat and activity log with its
// filter, the member panel, the donation area and the guild chest.
public partial class menu_Guild
{
	// Which entries the activity log shows: all, only chat (m_ChatFilterTypes), or only the rest.
	public enum LogFilterState
	{
		Both,
		OnlyChat,
		OnlyActivities,
	}

	// Hides the menu by alpha while the titan gods menu is open (Update).
	public new CanvasGroup canvasGroup;

	public Text guildName;
	public SpriteSwapper guildFlag;
	public Text memberCountText;
	public Transform frameParent;
	public GameObject guildWarsButton;
	public GameObject borrowHeroesButton;

	public RawImage rawImage;
	public RectTransform rawImageRect;
	public Image titanBG;
	public Text titanName;
	public SpriteSwapper titanProperty;
	public Text titanLevelText;
	public Text titanBonusText;

	public InputField input;
	public ScrollRect activityLogScrollRect;
	public Transform activityLogTransform;

	public GameObject donationArea;
	public DonationsPopup donateTokenGO;
	public SpriteSwapper m_HeroImage;
	public TooltipButton m_TT;

	public SkeletonGraphic chestSkeletonGraphic;
	public SkeletonGraphic buttonSkeletonGraphic;
	public UIAnimationSequence gauntletChestSpawnAnimation;
	public UIAnimationSequence gauntletChestDespawnAnimation;

	private GuildMemberModify guildMemberModify;
	private GameObject gmm_guildMemberModifyGO;
	private RectTransform gmm_guildMemberRect;
	private Text gmm_modifyNameText;

	// Donation points the user gave this session, added to his own total until the member data catches up.
	public static int cachedDonationPoints;

	private LogFilterState filterState;
	private TouchScreenKeyboard chatKeyboard;
	private string chatInput = string.Empty;
	private float lastLogContentHeight;
	private Action m_CloseCallback;
	private bool m_MenuIsClosed;
	private bool m_OpeningGuildGifts;
	private DonationBonus m_DonationBonus;
	private ServerObj_Response currentResponse;
	public static int currentSelectedUserID;
	private int currentTitanID;
	private GameObject currentTitanGO;
}
