/*
 * Backs the draft dungeon screen with Inspector-set texts, buttons, chest sprites, a loading
 * spinner and a league icon. Runtime lists hold floor, player and reward panels, each matching the
 * type of a serialized m_Source template field. A leaderboard and a week-end submenu each appear
 * twice, as a field and as a prefab field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of menu_DraftDungeon that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class menu_DraftDungeon
{
	/// <summary>
	/// The only public field here, so any class can reach the fight button; the rest are private.
	/// </summary>
	public Button m_FightButton;

	private List<listItem_DraftDungeonPanel> m_FloorPanels;

	[SerializeField]
	private Text m_HeroesAvailableText;

	[SerializeField]
	private toolTip_DDHeroesAvailable m_HeroesAvailableToolTip;

	[SerializeField]
	private subMenu_DraftDungeonLeaderBoard m_LeaderBoard;

	[SerializeField]
	private subMenu_DraftDungeonLeaderBoard m_LeaderBoardPrefab;

	[SerializeField]
	private SpriteSwapper m_LeagueIcon;

	[SerializeField]
	private RectTransform m_LoadingSpinner;

	[SerializeField]
	private Text m_NoRewardsText;

	private List<DraftDungeonPlayerPanel> m_PlayerPanels;

	/// <summary>
	/// Runtime flag, not saved with the prefab.
	/// </summary>
	private bool m_Qutting;

	[SerializeField]
	private Text m_RankText;

	[SerializeField]
	private Button m_ResetButton;

	/// <summary>
	/// A server response held between calls, not serialized.
	/// </summary>
	private ServerObjects.ServerObj_Response m_Reward;

	private List<listItem_DailyQuestReward> m_RewardPanels;

	[SerializeField]
	private SpriteSwapper m_RewardsChest;

	[SerializeField]
	private SpriteSwapper m_RewardsChestSmall;

	[SerializeField]
	private Text m_RewardsFloorNumberText;

	[SerializeField]
	private RectTransform m_RewardsIcon;

	[SerializeField]
	private GameObject m_RewardsOverlay;

	[SerializeField]
	private GameObject m_RootObject;

	[SerializeField]
	private Text m_ScoreText;

	/// <summary>
	/// Float kept beside the two serialized RectTransforms m_ScrollRect and m_ScrollTarget.
	/// </summary>
	private float m_ScrollDelta;

	[SerializeField]
	private RectTransform m_ScrollRect;

	[SerializeField]
	private RectTransform m_ScrollTarget;

	[SerializeField]
	private listItem_DraftDungeonPanel m_SourcePanel;

	[SerializeField]
	private DraftDungeonPlayerPanel m_SourcePlayerPanel;

	[SerializeField]
	private listItem_DailyQuestReward m_SourceRewardPanel;

	private float m_Timer;

	[SerializeField]
	private Text m_TimerText;

	[SerializeField]
	private SpriteSwapper m_WeekEndLeagueIcon;

	[SerializeField]
	private subMenu_DraftDungeonWeekEnd m_WeekEndMenu;

	/// <summary>
	/// Same type as m_WeekEndMenu; both are set in the Inspector.
	/// </summary>
	[SerializeField]
	private subMenu_DraftDungeonWeekEnd m_WeekEndPefab;

	[SerializeField]
	private GameObject m_WeekEndPending;

	[SerializeField]
	private Text m_WeekEndPendingText;
}
