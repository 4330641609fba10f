/*
 * Backs the draft dungeon week-end popup, with personal and guild tabs, league and tournament
 * banners, leaderboard panels and chest spawn and despawn sequences. Four server responses are
 * kept: event info, guild and personal leaderboards and the reward. Some fields are public so
 * other classes can set rank, score and reward directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of subMenu_DraftDungeonWeekEnd that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class subMenu_DraftDungeonWeekEnd
{
	[SerializeField]
	private GameObject m_BattleText;

	/// <summary>
	/// Runtime flag kept beside the two serialized chest sequences.
	/// </summary>
	private bool m_ChestDespawnComplete;

	[SerializeField]
	private UIAnimationSequence m_ChestDespawnSequence;

	[SerializeField]
	private UIAnimationSequence m_ChestSpawnSequence;

	private ServerObjects.ServerObj_Response m_GetEventInfo;

	private ServerObjects.ServerObj_Response m_GuildLeaderboard;

	[SerializeField]
	private GameObject m_GuildTab;

	/// <summary>
	/// Two flags kept apart, one for the guild and one for the personal tournament case.
	/// </summary>
	private bool m_IsTournamentEventGuild;

	private bool m_IsTournamentEventPersonal;

	[SerializeField]
	private Transform m_LeaderPanelParent;

	[SerializeField]
	private GameObject m_LeaderPanelPrefab;

	/// <summary>
	/// Runtime list; its element type differs from the serialized GameObject m_LeaderPanelPrefab.
	/// </summary>
	private List<ListItem_DDLeaderboardPanel> m_LeaderPanels;

	public Button m_LeadersButton;

	[SerializeField]
	private SpriteSwapper m_LeagueBorder;

	[SerializeField]
	private GameObject m_LeagueBorderTournament;

	public SpriteSwapper m_LeagueIcon;

	private ServerObjects.ServerObj_Response m_PersonalLeaderboard;

	[SerializeField]
	private GameObject m_PersonalNotification;

	[SerializeField]
	private GameObject m_PersonalTab;

	public Text m_RankText;

	[SerializeField]
	private Text m_RankTextTournament;

	[SerializeField]
	private GameObject m_RecordTrophyIcon;

	/// <summary>
	/// Public, unlike the other three responses, so other classes can read or set it.
	/// </summary>
	public ServerObjects.ServerObj_Response m_Reward;

	[SerializeField]
	private Button m_RewardsButton;

	private bool m_RewardsCallReturned;

	public Text m_ScoreText;

	[SerializeField]
	private GameObject m_TitleBanner;

	[SerializeField]
	private GameObject m_TournamentListItemPrefab;

	[SerializeField]
	private GameObject m_TournamentTitleBanner;

	[SerializeField]
	private Text m_TournamentTitleText;

	[SerializeField]
	private Text m_YourRank;

	[SerializeField]
	private Text m_YourRecord;

	/// <summary>
	/// Private, so only this class can assign or call it.
	/// </summary>
	private System.Action m_onComplete;
}
