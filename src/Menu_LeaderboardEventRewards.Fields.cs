/*
 * Declares state for Menu_LeaderboardEventRewards. Serialized references cover the two tabs, their
 * images and parents, the banner and rank/points texts, the chest spawn and despawn sequences,
 * buttons and the leaderboard item prefab. Server responses and rankings are kept in separate
 * fields for the guild and personal views, with m_State a string able to hold either state value.
 * Collect and chest flags record where a reward sequence stands between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of Menu_LeaderboardEventRewards that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class Menu_LeaderboardEventRewards
{
	/// <summary>
	/// These two static readonly strings are shared by every instance and pair with the guild and
	/// personal tab, response and ranking fields below.
	/// </summary>
	private static readonly string GUILD_STATE = "guild";

	private static readonly string PERSONAL_STATE = "personal";

	/// <summary>
	/// m_ActiveTabParent and m_InactiveTabParent are two Transforms that the tab objects can be
	/// placed under.
	/// </summary>
	[SerializeField]
	private Transform m_ActiveTabParent;

	[SerializeField]
	private Text m_BannerText;

	/// <summary>
	/// m_ChestSpawnSequence and m_ChestDespawnSequence come paired with m_ChestIsDespawned, a flag
	/// that starts false.
	/// </summary>
	[SerializeField]
	private UIAnimationSequence m_ChestDespawnSequence;

	private bool m_ChestIsDespawned;

	[SerializeField]
	private UIAnimationSequence m_ChestSpawnSequence;

	/// <summary>
	/// Each ServerObj_Response field is null until a response is stored, and there is one for each
	/// request kind: collect, guild leaderboard and personal leaderboard.
	/// </summary>
	private ServerObjects.ServerObj_Response m_CollectRewardResponse;

	[SerializeField]
	private Button m_CollectRewardsButton;

	private ServerObjects.ServerObj_Response m_GuildLeaderboardResponse;

	private ServerObjects.LeaderboardRanking m_GuildRanking;

	[SerializeField]
	private GameObject m_GuildsTab;

	[SerializeField]
	private Image m_GuildsTabImage;

	private bool m_InCollectSequence;

	[SerializeField]
	private Transform m_InactiveTabParent;

	private LeaderboardEvent m_LeaderboardEvent;

	[SerializeField]
	private Transform m_LeaderboardItemParent;

	[SerializeField]
	private GameObject m_LeaderboardItemPrefab;

	/// <summary>
	/// Held through the ISchedulable interface, so any schedulable event type can be stored here.
	/// </summary>
	private ISchedulable m_LinkedEvent;

	/// <summary>
	/// An int that starts at 0 unless other code sets it.
	/// </summary>
	private int m_MaxLeaderboardItems;

	private ServerObjects.ServerObj_Response m_PersonalLeaderboardResponse;

	private ServerObjects.LeaderboardRanking m_PersonalRanking;

	[SerializeField]
	private GameObject m_PersonalTab;

	[SerializeField]
	private Image m_PersonalTabImage;

	[SerializeField]
	private SpriteSwapper m_PointsImage;

	[SerializeField]
	private Text m_PointsTitleText;

	[SerializeField]
	private Text m_PointsValueText;

	[SerializeField]
	private Text m_RankTitleText;

	[SerializeField]
	private Text m_RankValueText;

	private string m_State;

	[SerializeField]
	private Button m_ViewLeaderboardsButton;
}
