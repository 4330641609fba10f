using System.Collections.Generic;

public class TournamentEvent : GSTournamentEvent, ISchedulable
{
	private static readonly string SEEN_PREFKEY = "TournamentEventSeen";

	// The player's standing in the running tournament, as the server last sent it.
	public static ServerObjects.TournamentEventData currentState;

	public GSSchedule schedule { get; set; }

	public static TournamentEvent FromStatic(string id, GSSchedule schedule)
	{
		GSTournamentEvent staticEvent = GSStaticData<GSTournamentEvent>.ByID(id);
		string json = Newtonsoft.Json.JsonConvert.SerializeObject(staticEvent);
		TournamentEvent tournamentEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<TournamentEvent>(json);
		tournamentEvent.schedule = schedule;
		return tournamentEvent;
	}

	public static TournamentEvent currentEvent
	{
		get { return GSSchedule.GetPhase<TournamentEvent>(ScheduleState.MainPhase); }
	}

	// At a battle's start, with the tournament's rule set, every skill that has a cooldown starts
	// on it, on both teams, as if just used (as SkillManager sets it on use).
	public void ApplyCooldowns(Dictionary<int, BattleCharacter> heroes, Dictionary<int, Dictionary<int, BattleCharacter>> enemies)
	{
		if (!skillsStartOnCooldown)
		{
			return;
		}
		List<BattleCharacter> all = new List<BattleCharacter>(heroes.Values);
		foreach (Dictionary<int, BattleCharacter> wave in enemies.Values)
		{
			all.AddRange(wave.Values);
		}
		foreach (BattleCharacter battleCharacter in all)
		{
			foreach (Skill skill in battleCharacter.activeSkills)
			{
				if (skill.skillIndex > 0 && skill.cooldown > 0)
				{
					skill.currentCooldown = skill.cooldown + 1;
				}
			}
		}
	}

	public bool SeenToday
	{
		get
		{
			int seen = BlitzPlayerPrefs.GetInt(SEEN_PREFKEY + id, 0);
			return (DBTimeHelper.GetCurrentDBTimestamp() - seen) < DateUtil.SECONDS_DAY;
		}
	}

	public void MarkSeen()
	{
		BlitzPlayerPrefs.SetInt(SEEN_PREFKEY + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}

	public bool BadgeVisible()
	{
		return schedule != null && schedule.showsHudBadge == 1;
	}

	public void BadgeClicked()
	{
		if (schedule != null && schedule.state == ScheduleState.MainPhase)
		{
			menu_EventTournament.OpenMenu(this);
		}
	}

	public void CreatePhaseMessage()
	{
		// no phase message for Tournament Events
	}
}
