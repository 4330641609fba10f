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

	// The guild member whose team the player fights beside; a team skip asks the server for the
	// next one.
	[JsonProperty("nextTeamUserID")]
	public int NextAvailableTeamUserID;

	[JsonProperty("teamSkipsLeft")]
	public int TeamSkipsLeft;

	[JsonProperty("teamSkipCost")]
	public int TeamSkipCost;

	[JsonIgnore]
	public string PersonalRankString
	{
		get { return PersonalRank > 0 ? PersonalRank.ToString() : "-"; }
	}

	[JsonIgnore]
	public string GuildRankString
	{
		get { return GuildRank > 0 ? GuildRank.ToString() : "-"; }
	}

	// The local user has picked heroes for at least one titan phase.
	[JsonIgnore]
	public bool UserTeamExists
	{
		get
		{
			if (m_Teams == null)
			{
				return false;
			}

			foreach (Dictionary<int, List<RaidEventUnitData>> phaseTeams in m_Teams.Values)
			{
				List<RaidEventUnitData> team = null;
				if (phaseTeams.TryGetValue(BlitzHelper.currentUser.ID, out team) && team.Count > 0)
				{
					return true;
				}
			}

			return false;
		}
	}

	[JsonIgnore]
	public string NextAvailableTeamUserName
	{
		get
		{
			RaidEventUnitData[] team = GetNextAvailableTeam(GetCurrentTitanPhase());
			return team != null && team.Length > 0 && team[0].UserName != null ? team[0].UserName : Core.Str.EMPTY;
		}
	}

	[JsonIgnore]
	public RaidEvent Event
	{
		get { return GSSchedule.GetSchedulableByItem<RaidEvent>(EventID); }
	}

	public void UpdateFromServer(RaidEventData fromServer)
	{
		PersonalRank = fromServer.PersonalRank;
		GuildRank = fromServer.GuildRank;
		NextAvailableTeamUserID = fromServer.NextAvailableTeamUserID;
		TeamSkipsLeft = fromServer.TeamSkipsLeft;
		TeamSkipCost = fromServer.TeamSkipCost;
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
	// the first titan phase, and not at all once the titan has reached the phase. A damage-driven
	// event's one team may be changed while the event runs, in the team select's titan phases
	// (which have no Invalid slots).
	public int GetSecondsToTeamSelectLockdown(GSRaidEventPhase.TitanPhase phase)
	{
		RaidEvent raidEvent = Event;
		if (raidEvent == null || (raidEvent.PhaseDriver == GSRaidEventPhase.PhaseDriver.Damage && phase == GSRaidEventPhase.TitanPhase.Invalid))
		{
			return 0;
		}

		if (raidEvent.schedule.state == ScheduleState.PrePhase)
		{
			return (int)(DBTimeHelper.ConvertToTimestamp(raidEvent.schedule.start) - DBTimeHelper.GetCurrentDBTimestamp());
		}

		if (raidEvent.schedule.state != ScheduleState.MainPhase || (raidEvent.PhaseDriver != GSRaidEventPhase.PhaseDriver.Damage && GetCurrentTitanPhase() >= phase))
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

	public bool CanEditTeamForAnyPhase()
	{
		foreach (GSRaidEventPhase.TitanPhase phase in System.Enum.GetValues(typeof(GSRaidEventPhase.TitanPhase)))
		{
			if (phase != GSRaidEventPhase.TitanPhase.Invalid && CanEditTeamForPhase(phase))
			{
				return true;
			}
		}

		return false;
	}

	// A titan phase lasts at most until the event's main phase ends.
	public System.TimeSpan GetTimeToPhaseEnd(GSRaidEventPhase.TitanPhase phase)
	{
		RaidEvent raidEvent = Event;
		if (raidEvent == null || raidEvent.schedule.state != ScheduleState.MainPhase || IsPhaseComplete(phase))
		{
			return System.TimeSpan.Zero;
		}

		long untilEnd = DBTimeHelper.ConvertToTimestamp(raidEvent.schedule.end) - DBTimeHelper.GetCurrentDBTimestamp();
		return System.TimeSpan.FromSeconds(untilEnd > 0 ? untilEnd : 0);
	}

	// The team the player fights beside in the phase, or null when no member has one.
	public RaidEventUnitData[] GetNextAvailableTeam(GSRaidEventPhase.TitanPhase phase)
	{
		List<RaidEventUnitData> team = null;
		return GetGuildTeamsByPhase(phase).TryGetValue(NextAvailableTeamUserID, out team) && team.Count > 0 ? team.ToArray() : null;
	}

	public bool CanSkipTeam()
	{
		return TeamSkipsLeft > 0;
	}

	public int GetTeamSkipCoinCost()
	{
		return TeamSkipCost;
	}

	public bool CanAffordTeamSkip()
	{
		return BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, GetTeamSkipCoinCost(), false);
	}

	// The local user's vote on the member's team in the phase: 1 up, -1 down, 0 none.
	public int GetLocalUserVoteForUser(GSRaidEventPhase.TitanPhase phase, int votedForUserID)
	{
		RaidEventVote vote = m_Votes.Find(v => v.Phase == phase && v.VoterUserID == BlitzHelper.currentUser.ID && v.VotedForUserID == votedForUserID);
		return vote != null ? vote.Vote : 0;
	}

	public int GetUpVoteCountForUser(GSRaidEventPhase.TitanPhase phase, int votedForUserID)
	{
		return m_Votes.FindAll(v => v.Phase == phase && v.VotedForUserID == votedForUserID && v.Vote > 0).Count;
	}

	public int GetDownVoteCountForUser(GSRaidEventPhase.TitanPhase phase, int votedForUserID)
	{
		return m_Votes.FindAll(v => v.Phase == phase && v.VotedForUserID == votedForUserID && v.Vote < 0).Count;
	}

	public void UpdateVote(GSRaidEventPhase.TitanPhase phase, int voterUserID, int votedForUserID, int vote)
	{
		RaidEventVote existing = m_Votes.Find(v => v.Phase == phase && v.VoterUserID == voterUserID && v.VotedForUserID == votedForUserID);
		if (existing != null)
		{
			existing.UpdateVote(vote);
			return;
		}

		int guildID = BlitzHelper.currentUser.guild != null ? BlitzHelper.currentUser.guild.guildInfo.guildID : 0;
		m_Votes.Add(RaidEventVote.Create(guildID, EventID, phase, voterUserID, votedForUserID, vote));
	}

	// A damage-driven event's teams have no titan phase: they are kept under Invalid.
	public Dictionary<int, List<RaidEventUnitData>> GetGuildTeamsByPhase(GSRaidEventPhase.TitanPhase phase)
	{
		Dictionary<int, List<RaidEventUnitData>> teams = null;
		return m_Teams != null && m_Teams.TryGetValue(TeamPhase(phase), out teams) ? teams : new Dictionary<int, List<RaidEventUnitData>>();
	}

	private GSRaidEventPhase.TitanPhase TeamPhase(GSRaidEventPhase.TitanPhase phase)
	{
		RaidEvent raidEvent = Event;
		return raidEvent != null && raidEvent.PhaseDriver == GSRaidEventPhase.PhaseDriver.Damage ? GSRaidEventPhase.TitanPhase.Invalid : phase;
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

	// The user's slots: the event's UserDonatedHeroes, null where empty (the team select fills them).
	public RaidEventUnitData[] GetSelectedUserTeam(GSRaidEventPhase.TitanPhase phase)
	{
		List<RaidEventUnitData> team = null;
		RaidEventUnitData[] slots = new RaidEventUnitData[Event != null ? Event.UserDonatedHeroes : 0];
		if (GetGuildTeamsByPhase(phase).TryGetValue(BlitzHelper.currentUser.ID, out team))
		{
			team.CopyTo(0, slots, 0, System.Math.Min(team.Count, slots.Length));
		}

		return slots;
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

		phase = TeamPhase(phase);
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
