/*
 * Backs the progression event screen with Inspector-set texts, tooltips, trackers, a character
 * portrait and arrays of close buttons, currency sprites and tracked-item tooltips. Runtime fields
 * hold the event progress, the main reward character, a pending reward response, a post-reward
 * delay and the daily-action reset time and timer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of menu_EventProgression that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class menu_EventProgression
{
	[SerializeField]
	private GameObject m_ActionButtonFX;

	[SerializeField]
	private Text m_ActionButtonText;

	[SerializeField]
	private Text m_BelowTitleText;

	[SerializeField]
	private TooltipButton m_BelowTitleTooltipButton;

	/// <summary>
	/// Arrays, so one field covers any number of close buttons set in the Inspector.
	/// </summary>
	[SerializeField]
	private Button[] m_CloseButtons;

	[SerializeField]
	private SpriteSwapper[] m_CurrencySprites;

	/// <summary>
	/// A long, unlike the float timers, so it can hold values past the int range.
	/// </summary>
	private long m_DailyActionResetTimestamp;

	[SerializeField]
	private GameObject m_DailyActionsContainer;

	[SerializeField]
	private Text m_DailyActionsRemainingText;

	/// <summary>
	/// Nullable, so "no timer" (null) is kept apart from a timer at 0.
	/// </summary>
	private float? m_DailyActionsTimer;

	[SerializeField]
	private Text m_DailyActionsTimerText;

	[SerializeField]
	private TooltipButton m_DailyActionsTooltip;

	[SerializeField]
	private EventProgressionDiceEventTracker m_DiceEventTracker;

	private ProgressionEventProgress m_EventProgress;

	private GSCharacter m_MainRewardCharacter;

	[SerializeField]
	private SimpleCharacterPortrait m_MainRewardCharacterPortrait;

	[SerializeField]
	private Button m_MainRewardTooltipButton;

	/// <summary>
	/// Server response held between calls beside m_PostRewardOpenDelay; neither is serialized.
	/// </summary>
	private ServerObjects.ServerObj_Response m_PendingRewardResponse;

	[SerializeField]
	private EventProgressionPersonalProgressTracker m_PersonalProgressTracker;

	private float m_PostRewardOpenDelay;

	[SerializeField]
	private EventProgressionSharedProgressTracker m_SharedProgressTracker;

	[SerializeField]
	private Image m_TitleBannerImage;

	[SerializeField]
	private EventProgressionTootip m_Tooltip;

	[SerializeField]
	private GameObject m_TooltipInputBlocker;

	[SerializeField]
	private TooltipButton[] m_TrackedItemTT;

	[SerializeField]
	private Text m_TrackerTitle;
}
