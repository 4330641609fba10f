using System.Collections.Generic;
using ServerObjects;
using UnityEngine;

/// <summary>
/// The full leaderboard. Its State names the board: "brawl" (the players of the current brawl, with
/// their tier's rewards), "world" (the ranking of the season GetLeaderboardSeasonID names),
/// "personal" or "guild" (the players or guilds of the event handed to Setup, or of the tournament
/// when no event is handed).
/// </summary>
public class menu_PvpLeaderboard : GameMenu, IGameMenu
{
	private const string BRAWL_STATE = "brawl";
	private const string WORLD_STATE = "world";
	private const string PERSONAL_STATE = "personal";
	private const string GUILD_STATE = "guild";

	// How many rows a ranking without the player's own range (the world and tournament boards) asks
	// the server for, from the top.
	private const int RANKING_ROWS = 100;

	public ScrollBox2 m_ScrollBox;
	public GameObject m_PvpLeaderboardItemPrefab;
	public GameObject m_EventLeaderboardItemPrefab;

	private ISchedulable m_Event;
	private string m_State;
	private int m_SeasonID;

	public string State
	{
		get { return m_State; }
	}

	public int GetLeaderboardSeasonID()
	{
		return m_SeasonID;
	}

	public void Setup(ISchedulable leaderboardEvent, string state, int seasonID = 0)
	{
		m_Event = leaderboardEvent;
		m_State = state;
		m_SeasonID = seasonID;
		m_ScrollBox.Clear();

		if (m_State == BRAWL_STATE)
		{
			BrawlManager.Instance.GetBrawl(ShowBrawl);
		}
		else if (m_State == WORLD_STATE)
		{
			ServerManager.Instance.SendMSG_getBigBrawlRankings(m_SeasonID, 0, RANKING_ROWS, ShowWorld);
		}
		else if (m_State == PERSONAL_STATE)
		{
			if (m_Event != null)
				ServerManager.Instance.SendMSG_GetEventPlayerLeaderboardAtUserRange(m_Event.schedule.scheduleItemID, ShowRanking);
			else
				ServerManager.Instance.SendMSG_GetPersonalLeaderboard(0, RANKING_ROWS, ShowRanking);
		}
		else if (m_State == GUILD_STATE)
		{
			if (m_Event != null)
				ServerManager.Instance.SendMSG_GetEventGuildLeaderboardAtUserRange(m_Event.schedule.scheduleItemID, ShowRanking);
			else
				ServerManager.Instance.SendMSG_GetGuildLeaderboard(0, RANKING_ROWS, ShowRanking);
		}
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false);
		}
	}

	private void ShowBrawl(Brawl brawl)
	{
		if (brawl == null)
		{
			BrawlManager.Instance.HandleNullBrawlResponse(CloseMenu);
			return;
		}
		if (brawl.users == null)
			return;

		List<LeaderboardUserDataFull> rows = new List<LeaderboardUserDataFull>();
		List<BrawlUser> users = new List<BrawlUser>(brawl.users);
		users.Sort((x, y) => x.rank.CompareTo(y.rank));
		for (int i = 0; i < users.Count; i++)
		{
			LeaderboardUserDataFull row = new LeaderboardUserDataFull();
			row.user = users[i];
			row.tier = brawl.tier;
			row.index = i;
			rows.Add(row);
		}
		m_ScrollBox.AddItems(rows, m_PvpLeaderboardItemPrefab);
	}

	private void ShowWorld(ServerObj_Response resp)
	{
		if (resp == null || !resp.success)
		{
			BrawlManager.Instance.HandleNullBrawlResponse(CloseMenu);
			return;
		}
		if (resp.leaderboardUsers == null)
			return;

		resp.leaderboardUsers.Sort((x, y) => x.user.rank.CompareTo(y.user.rank));
		for (int i = 0; i < resp.leaderboardUsers.Count; i++)
		{
			resp.leaderboardUsers[i].index = i;
		}
		m_ScrollBox.AddItems(resp.leaderboardUsers, m_PvpLeaderboardItemPrefab);
	}

	private void ShowRanking(ServerObj_Response resp)
	{
		// A failed reply leaves the list empty.
		if (resp == null || !resp.success)
			return;

		string eventID = m_Event != null ? m_Event.schedule.scheduleItemID : string.Empty;
		List<EventRankedItemData> rows = new List<EventRankedItemData>();
		if (m_State == GUILD_STATE)
		{
			if (resp.guilds != null)
			{
				resp.guilds.Sort((x, y) => x.rank.CompareTo(y.rank));
				for (int i = 0; i < resp.guilds.Count; i++)
				{
					EventRankedItemData row = new EventRankedItemData();
					row.guild = resp.guilds[i];
					row.eventID = eventID;
					rows.Add(row);
				}
			}
		}
		else if (resp.users != null)
		{
			resp.users.Sort((x, y) => x.rank.CompareTo(y.rank));
			for (int i = 0; i < resp.users.Count; i++)
			{
				EventRankedItemData row = new EventRankedItemData();
				row.user = resp.users[i];
				row.eventID = eventID;
				rows.Add(row);
			}
		}
		m_ScrollBox.AddItems(rows, m_EventLeaderboardItemPrefab);
	}
}
