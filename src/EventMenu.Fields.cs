/*
 * Declares the inspector-filled references and the per-instance state of the generic EventMenu,
 * where T is the type of event held in m_Event. No field here has an initial value except the
 * pre-spawned rules list, so the others start null, zero or false until set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of EventMenu that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class EventMenu<T>
{
	/// <summary>
	/// Static fields of a generic class exist once per closed type, so each EventMenu&lt;T&gt;
	/// holds its own copy of this same key.
	/// </summary>
	private static readonly string INFO_BUTTON_PREFS_KEY = "EventInfoButtonSeen";

	protected bool PlayingStory;

	[SerializeField]
	protected Button m_ActionButton;

	[SerializeField]
	private SpriteSwapper m_ActionButtonImage;

	[SerializeField]
	private GameObject[] m_ActiveInMain;

	[SerializeField]
	private GameObject[] m_ActiveInPost;

	[SerializeField]
	private GameObject[] m_ActiveInPre;

	[SerializeField]
	private Transform m_BackgroundLocator;

	private List<BonusCharacterButton> m_BonusCharacterList;

	private List<GSEventPointRules> m_BrawlTierRulesData;

	[SerializeField]
	private GameObject m_CharacterRulesContainer;

	[SerializeField]
	private Transform m_CharacterRulesParent;

	[SerializeField]
	private ScrollRect m_CharacterRulesScrollRect;

	[SerializeField]
	private Text m_CharacterRulesTitle;

	[SerializeField]
	protected bool m_CollectingRewards;

	[SerializeField]
	protected Text m_Desc;

	protected T m_Event;

	private IEventLink[] m_EventLinks;

	private List<GSEventPointRules> m_EventPointRulesData;

	[SerializeField]
	private GameObject m_EventRulesPrefab;

	protected ServerObjects.LeaderboardRanking m_GuildRanking;

	[SerializeField]
	private Text m_Header;

	[SerializeField]
	private TooltipButton m_InfoButton;

	[SerializeField]
	private Tweening.Tween m_InfoButtonTween;

	/// <summary>
	/// Whole seconds, kept so a later call can compare against the previous remaining time.
	/// </summary>
	private int m_LastSecsRemaining;

	protected ScheduleState m_LastState;

	[SerializeField]
	protected Button m_LeaderboardButton;

	/// <summary>
	/// Linked schedulables grouped by their schedule's event type.
	/// </summary>
	private Dictionary<GSSchedule.EventType, List<ISchedulable>> m_LinkedEvents;

	protected ServerObjects.LeaderboardRanking m_PersonalRanking;

	/// <summary>
	/// Initialized here, so the list is empty rather than null when no rules are pre-spawned.
	/// </summary>
	[SerializeField]
	private List<BonusCharacterButton> m_PreSpawnedCharacterRules = new List<BonusCharacterButton>();

	[SerializeField]
	private Text m_TimerText;

	[SerializeField]
	private TooltipButton m_TimerTooltip;
}
