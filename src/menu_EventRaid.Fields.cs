/*
 * Backs the raid event screen, which has three phase objects: pre-phase, main phase and no-guild
 * phase, each with its own texts and buttons. Runtime fields hold the event data, its progress,
 * the current titan phase, a pending reward response and the timers. Two flags track refreshes of
 * daily actions and of event data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of menu_EventRaid that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class menu_EventRaid
{
	/// <summary>
	/// Static, so it is shared by every instance and outlives any one menu object for the rest of
	/// the run.
	/// </summary>
	private static bool m_InGuild;

	[SerializeField]
	private Text m_ActionButtonText;

	[SerializeField]
	private EventRaidProgressTracker m_BattleTracker;

	[SerializeField]
	private submenu_BoostItems m_BoostItemsMenu;

	[SerializeField]
	private EventRaidRageBoostMeter m_BoostMeter;

	/// <summary>
	/// Typed by a type nested in GSRaidEventPhase.
	/// </summary>
	private GSRaidEventPhase.TitanPhase m_CurrentTitanPhase;

	private RaidEventData m_EventData;

	private ProgressionEventProgress m_EventProgress;

	[SerializeField]
	private Text m_GuildRank;

	[SerializeField]
	private Button m_JoinGuildButton;

	/// <summary>
	/// A float time value, not a count, kept beside m_RefreshingDailyActions.
	/// </summary>
	private float m_LastDailyActionsRefreshTime;

	[SerializeField]
	private GameObject m_MainPhase;

	[SerializeField]
	private Text m_MainPhaseDescText;

	[SerializeField]
	private Button m_MainPhaseEditTeamButton;

	[SerializeField]
	private GameObject m_NoGuildPhase;

	private ServerObjects.ServerObj_Response m_PendingRewardResponse;

	private float m_PhaseTimer;

	[SerializeField]
	private Text m_PhaseTimerPrefixText;

	[SerializeField]
	private Text m_PhaseTimerText;

	private float m_PostRewardOpenDelay;

	[SerializeField]
	private GameObject m_PrePhase;

	[SerializeField]
	private Button m_PrePhaseActionButton;

	[SerializeField]
	private GameObject m_PrePhaseActionButtonFX;

	[SerializeField]
	private Text m_PrePhaseActionButtonText;

	private ProgressionEvent m_ProgressionEvent;

	/// <summary>
	/// Two separate flags, so a daily-action refresh and an event-data refresh are tracked
	/// independently.
	/// </summary>
	private bool m_RefreshingDailyActions;

	private bool m_RefreshingEventData;

	[SerializeField]
	private Text m_SelectHeroesText;

	[SerializeField]
	private GameObject m_SelectedHeroPrefab;

	[SerializeField]
	private Text m_SelectedHeroesInfoText;

	[SerializeField]
	private Transform m_SelectedHeroesParent;

	[SerializeField]
	private Text m_SelectedHeroesTimerText;

	[SerializeField]
	private Text m_StartsInText;

	[SerializeField]
	private SpriteSwapper m_TicketIcon;

	[SerializeField]
	private Text m_TicketRefreshTime;

	[SerializeField]
	private Text m_Tickets;

	[SerializeField]
	private Image m_TimerBannerImage;

	/// <summary>
	/// Int seconds, held beside the float m_PhaseTimer.
	/// </summary>
	private int m_TimerSecondRemaining;

	[SerializeField]
	private Image m_TitleBannerImage;

	[SerializeField]
	private EventProgressionTootip m_Tooltip;

	[SerializeField]
	private GameObject m_TooltipInputBlocker;

	[SerializeField]
	private Button m_ViewTeamsButton;

	/// <summary>
	/// Two view-teams buttons are kept, the second one for the main phase.
	/// </summary>
	[SerializeField]
	private Button m_ViewTeamsButtonMainPhase;

	[SerializeField]
	private Text m_YourRank;
}
