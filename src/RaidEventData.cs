using System.Collections.Generic;
using Newtonsoft.Json;

// A guild's state in a raid event, as the server sends it: the members' teams for each titan
// phase, the votes on them, the boost and the ranks.
public class RaidEventData
{
	[JsonProperty("eventID")]
	public string EventID;

	[JsonProperty("personalRank")]
	public int PersonalRank;

	[JsonProperty("guildRank")]
	public int GuildRank;

	[JsonProperty("boost")]
	public RaidEventBoostData BoostData;

	// Phase, then member id, then the member's team.
	[JsonProperty("teams")]
	private Dictionary<GSRaidEventPhase.TitanPhase, Dictionary<int, List<RaidEventUnitData>>> m_Teams = new Dictionary<GSRaidEventPhase.TitanPhase, Dictionary<int, List<RaidEventUnitData>>>();

	[JsonProperty("votes")]
	private List<RaidEventVote> m_Votes = new List<RaidEventVote>();

	[JsonIgnore]
	public RaidEvent Event
	{
		get { return GSSchedule.GetSchedulableByItem<RaidEvent>(EventID); }
	}

	public void UpdateFromServer(RaidEventData fromServer)
	{
		PersonalRank = fromServer.PersonalRank;
		GuildRank = fromServer.GuildRank;
		if (fromServer.BoostData != null)
		{
			BoostData = fromServer.BoostData;
		}

		if (fromServer.m_Teams != null)
		{
			m_Teams = fromServer.m_Teams;
		}

		if (fromServer.m_Votes != null)
		{
			m_Votes = fromServer.m_Votes;
		}
	}

	public ScheduleState GetScheduleState()
	{
		RaidEvent raidEvent = Event;
		return raidEvent != null ? raidEvent.schedule.state : ScheduleState.PostPhase;
	}

	public GSRaidEventPhase.TitanPhase GetCurrentTitanPhase()
	{
		RaidEvent raidEvent = Event;
		GSRaidEventPhase phase = raidEvent != null ? raidEvent.GetCurrentPhase() : null;
		return phase != null ? phase.Phase : GSRaidEventPhase.TitanPhase.Invalid;
	}

	// A phase is over once the titan has moved on to a later one.
	public bool IsPhaseComplete(GSRaidEventPhase.TitanPhase phase)
	{
		return GetCurrentTitanPhase() > phase;
	}

	// Teams for a phase may be changed until the phase begins: until the event's main phase for
	// the first titan phase, and not at all once the titan has reached the phase.
	public int GetSecondsToTeamSelectLockdown(GSRaidEventPhase.TitanPhase phase)
	{
		RaidEvent raidEvent = Event;
		if (raidEvent == null)
		{
			return 0;
		}

		if (raidEvent.schedule.state == ScheduleState.PrePhase)
		{
			return (int)(DBTimeHelper.ConvertToTimestamp(raidEvent.schedule.start) - DBTimeHelper.GetCurrentDBTimestamp());
		}

		if (raidEvent.schedule.state != ScheduleState.MainPhase || GetCurrentTitanPhase() >= phase)
		{
			return 0;
		}

		long untilEnd = DBTimeHelper.ConvertToTimestamp(raidEvent.schedule.end) - DBTimeHelper.GetCurrentDBTimestamp();
		return untilEnd > 0 ? (int)untilEnd : 0;
	}

	public bool IsTeamSelectionLocked(GSRaidEventPhase.TitanPhase phase)
	{
		return GetSecondsToTeamSelectLockdown(phase) <= 0;
	}

	public bool CanEditTeamForPhase(GSRaidEventPhase.TitanPhase phase)
	{
		return !IsTeamSelectionLocked(phase);
	}

	public Dictionary<int, List<RaidEventUnitData>> GetGuildTeamsByPhase(GSRaidEventPhase.TitanPhase phase)
	{
		Dictionary<int, List<RaidEventUnitData>> teams = null;
		return m_Teams != null && m_Teams.TryGetValue(phase, out teams) ? teams : new Dictionary<int, List<RaidEventUnitData>>();
	}

	// Every member's heroes over all phases.
	public Dictionary<int, List<RaidEventUnitData>> GetAllGuildTeams()
	{
		Dictionary<int, List<RaidEventUnitData>> all = new Dictionary<int, List<RaidEventUnitData>>();
		if (m_Teams == null)
		{
			return all;
		}

		foreach (Dictionary<int, List<RaidEventUnitData>> phaseTeams in m_Teams.Values)
		{
			foreach (KeyValuePair<int, List<RaidEventUnitData>> team in phaseTeams)
			{
				List<RaidEventUnitData> units = null;
				if (!all.TryGetValue(team.Key, out units))
				{
					units = new List<RaidEventUnitData>();
					all[team.Key] = units;
				}

				units.AddRange(team.Value);
			}
		}

		return all;
	}

	public RaidEventUnitData[] GetSelectedUserTeam(GSRaidEventPhase.TitanPhase phase)
	{
		List<RaidEventUnitData> team = null;
		return GetGuildTeamsByPhase(phase).TryGetValue(BlitzHelper.currentUser.ID, out team) ? team.ToArray() : new RaidEventUnitData[0];
	}

	public RaidEventUnitData[] GetSelectedUserTeam()
	{
		return GetSelectedUserTeam(GetCurrentTitanPhase());
	}

	public void UpdateLocalUserTeam(GSRaidEventPhase.TitanPhase phase, int[] unitIDs)
	{
		List<RaidEventUnitData> team = new List<RaidEventUnitData>();
		foreach (int unitID in unitIDs)
		{
			Character unit = null;
			if (!BlitzHelper.currentUser.units.TryGetValue(unitID, out unit))
			{
				continue;
			}

			RaidEventUnitData unitData = new RaidEventUnitData();
			unitData.UserID = BlitzHelper.currentUser.ID;
			unitData.UnitID = unitID;
			unitData.classID = unit.classID;
			unitData.rank = unit.rank;
			unitData.exp = unit.GetExperience();
			unitData.unitKeys = unit.unitKeys;
			team.Add(unitData);
		}

		if (!m_Teams.ContainsKey(phase))
		{
			m_Teams[phase] = new Dictionary<int, List<RaidEventUnitData>>();
		}

		m_Teams[phase][BlitzHelper.currentUser.ID] = team;
	}

	// A new team drops the votes cast on the user's old team for the phase.
	public void ClearVotesForUser(GSRaidEventPhase.TitanPhase phase, int userID)
	{
		m_Votes.RemoveAll(vote => vote.Phase == phase && vote.VotedForUserID == userID);
	}

	// The titan is the first enemy of the phase's battle.
	public Character GetTitanCharacterForPhase(GSRaidEventPhase.TitanPhase phase)
	{
		foreach (GSRaidEventPhase phaseData in GSRaidEventPhase.ByEventID(EventID))
		{
			if (phaseData.Phase != phase)
			{
				continue;
			}

			foreach (List<Character> wave in GSBattleEnemy.GetBattleEnemies(phaseData.BattleID).Values)
			{
				if (wave.Count > 0)
				{
					return wave[0];
				}
			}
		}

		return null;
	}
}
