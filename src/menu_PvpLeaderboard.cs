using System.Collections.Generic;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The full leaderboard. Its state picks the list: "brawl" the players of the running brawl,
/// "world" the season's world ranking, "personal" and "guild" the players or guilds of an event's
/// leaderboard (the leaderboard event linked to the event it was opened for), or of the
/// tournament when it was opened for no event.
/// </summary>
public class menu_PvpLeaderboard : GameMenu, IGameMenu
{
	public const string BRAWL_STATE = "brawl";
	public const string WORLD_STATE = "world";
	public const string PERSONAL_STATE = "personal";
	public const string GUILD_STATE = "guild";

	[SerializeField]
	private ScrollBox2 m_ScrollBox;

	/// <summary>
	/// Row of a brawl or world ranking (listItem_PvpLeaderboard).
	/// </summary>
	[SerializeField]
	private GameObject m_PvpItemPrefab;

	/// <summary>
	/// Row of an event's personal or guild ranking (listItem_EventLeaderboard).
	/// </summary>
	[SerializeField]
	private GameObject m_EventItemPrefab;

	[SerializeField]
	private Text m_TitleText;

	/// <summary>
	/// Ranks asked for where the server takes a range (the world and tournament rankings).
	/// </summary>
	[SerializeField]
	private int m_MaxWorldRanks = 100;

	private ISchedulable m_Event;
	private string m_EventID = string.Empty;
	private string m_State = string.Empty;
	private int m_SeasonID;

	public string State
	{
		get { return m_State; }
	}

	public int GetLeaderboardSeasonID()
	{
		return m_SeasonID;
	}

	public void Setup(ISchedulable schedulable, string state, int seasonID = 0)
	{
		m_Event = schedulable;
		m_State = state;
		m_SeasonID = seasonID;
		m_EventID = GetLeaderboardEventID(schedulable);

		m_ScrollBox.Clear();
		if (m_TitleText != null && m_Event != null)
		{
			m_TitleText.text = LocUtil.Localize(m_Event.Title);
		}

		switch (m_State)
		{
		case BRAWL_STATE:
			SetupBrawl(BrawlManager.Instance.GetBrawlCache());
			break;
		case WORLD_STATE:
			ServerManager.Instance.SendMSG_getBigBrawlRankings(m_SeasonID, 0, m_MaxWorldRanks, OnWorldLeaderboardReceived, true);
			break;
		case PERSONAL_STATE:
			if (string.IsNullOrEmpty(m_EventID))
				ServerManager.Instance.SendMSG_GetPersonalLeaderboard(0, m_MaxWorldRanks, OnEventLeaderboardReceived);
			else
				ServerManager.Instance.SendMSG_GetEventPlayerLeaderboard(m_EventID, 0, OnEventLeaderboardReceived);
			break;
		case GUILD_STATE:
			if (string.IsNullOrEmpty(m_EventID))
				ServerManager.Instance.SendMSG_GetGuildLeaderboard(0, m_MaxWorldRanks, OnEventLeaderboardReceived);
			else
				ServerManager.Instance.SendMSG_GetEventGuildLeaderboard(m_EventID, 0, OnEventLeaderboardReceived);
			break;
		default:
			Debug.LogWarningFormat("menu_PvpLeaderboard: invalid state {0}", m_State);
			break;
		}
	}

	/// <summary>
	/// The leaderboard event itself, or the one that shares the event's linking id.
	/// </summary>
	private static string GetLeaderboardEventID(ISchedulable schedulable)
	{
		if (schedulable == null)
			return string.Empty;

		LeaderboardEvent leaderboardEvent = schedulable as LeaderboardEvent;
		if (leaderboardEvent == null && schedulable.schedule != null)
		{
			List<LeaderboardEvent> linked = GSSchedule.GetLinkedEvents<LeaderboardEvent>(schedulable.schedule.linkingId);
			if (linked != null && linked.Count > 0)
				leaderboardEvent = linked[0];
		}

		return leaderboardEvent != null ? leaderboardEvent.id : string.Empty;
	}

	private void SetupBrawl(Brawl brawl)
	{
		if (brawl == null || brawl.users == null)
			return;

		List<BrawlUser> users = new List<BrawlUser>(brawl.users);
		users.Sort((x, y) => x.rank.CompareTo(y.rank));
		List<LeaderboardUserDataFull> rows = new List<LeaderboardUserDataFull>();
		for (int i = 0; i < users.Count; i++)
		{
			LeaderboardUserDataFull row = new LeaderboardUserDataFull();
			row.user = users[i];
			row.tier = brawl.tier;
			row.index = i;
			rows.Add(row);
		}

		m_ScrollBox.AddItems(rows, m_PvpItemPrefab);
	}

	private void OnWorldLeaderboardReceived(ServerObj_Response response)
	{
		if (response == null || !response.success || m_State != WORLD_STATE || response.leaderboardUsers == null)
			return;

		response.leaderboardUsers.Sort((x, y) => x.user.rank.CompareTo(y.user.rank));
		for (int i = 0; i < response.leaderboardUsers.Count; i++)
		{
			response.leaderboardUsers[i].index = i;
		}

		m_ScrollBox.Clear();
		m_ScrollBox.AddItems(response.leaderboardUsers, m_PvpItemPrefab);
	}

	/// <summary>
	/// A failed reply, or one for a state no longer shown, leaves the list as it is.
	/// </summary>
	private void OnEventLeaderboardReceived(ServerObj_Response response)
	{
		if (response == null || !response.success)
			return;

		if (!string.IsNullOrEmpty(m_EventID))
			LeaderboardEvent.UpdateEntries(m_EventID, response);

		List<EventRankedItemData> rows = new List<EventRankedItemData>();
		if (m_State == PERSONAL_STATE && response.users != null)
		{
			response.users.Sort((x, y) => x.rank.CompareTo(y.rank));
			foreach (LeaderboardUser user in response.users)
			{
				EventRankedItemData row = new EventRankedItemData();
				row.user = user;
				row.eventID = m_EventID;
				rows.Add(row);
			}
		}
		else if (m_State == GUILD_STATE && response.guilds != null)
		{
			response.guilds.Sort((x, y) => x.rank.CompareTo(y.rank));
			foreach (LeaderboardGuild guild in response.guilds)
			{
				EventRankedItemData row = new EventRankedItemData();
				row.guild = guild;
				row.eventID = m_EventID;
				rows.Add(row);
			}
		}
		else
		{
			return;
		}

		m_ScrollBox.Clear();
		m_ScrollBox.AddItems(rows, m_EventItemPrefab);
	}

	public void ButtonBack()
	{
		CloseMenu();
	}

	public virtual void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
			VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
	}
}
