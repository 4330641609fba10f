using System.Collections.Generic;

// A scheduled raid. Its progress is the shared progress of the progression event and its
// leaderboard the leaderboard event that share its schedule's linking id.
public class RaidEvent : GSRaidEvent, ISchedulable
{
	private static readonly string SEEN_PREFKEY = "RaidEventSeen";

	public GSSchedule schedule { get; set; }

	public static RaidEvent FromStatic(string id, GSSchedule schedule)
	{
		GSRaidEvent staticEvent = GSStaticData<GSRaidEvent>.ByID(id);
		string json = Newtonsoft.Json.JsonConvert.SerializeObject(staticEvent);
		RaidEvent raidEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<RaidEvent>(json);
		raidEvent.schedule = schedule;
		return raidEvent;
	}

	public static RaidEvent currentEvent
	{
		get { return GSSchedule.GetPhase<RaidEvent>(ScheduleState.MainPhase); }
	}

	public bool SeenToday()
	{
		int seen = BlitzPlayerPrefs.GetInt(SEEN_PREFKEY + id, 0);
		return (DBTimeHelper.GetCurrentDBTimestamp() - seen) < DateUtil.SECONDS_DAY;
	}

	public void MarkSeen()
	{
		BlitzPlayerPrefs.SetInt(SEEN_PREFKEY + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}

	public bool BadgeVisible()
	{
		return schedule != null && schedule.showsHudBadge == 1;
	}

	public ProgressionEvent GetLinkedProgressionEvent()
	{
		if (schedule == null)
		{
			return null;
		}

		List<ProgressionEvent> linked = GSSchedule.GetLinkedEvents<ProgressionEvent>(schedule.linkingId);
		return linked != null && linked.Count > 0 ? linked[0] : null;
	}

	public string GetLinkedProgressionEventID()
	{
		ProgressionEvent linked = GetLinkedProgressionEvent();
		return linked != null ? linked.id : string.Empty;
	}

	public string GetLinkedLeaderboardEventID()
	{
		if (schedule == null)
		{
			return string.Empty;
		}

		List<LeaderboardEvent> linked = GSSchedule.GetLinkedEvents<LeaderboardEvent>(schedule.linkingId);
		return linked != null && linked.Count > 0 ? linked[0].id : string.Empty;
	}

	public ProgressionEventProgress GetCurrentProgressionEventProgress()
	{
		ProgressionEvent linked = GetLinkedProgressionEvent();
		return linked != null ? linked.GetProgress() : null;
	}

	// The damage (or time) the guilds have put into the titan so far.
	public long GetCurrentProgress()
	{
		ProgressionEventProgress progress = GetCurrentProgressionEventProgress();
		return progress != null ? progress.SharedProgress : 0;
	}

	public GSRaidEventPhase GetCurrentPhase()
	{
		return GSRaidEventPhase.GetPhaseFromProgress(id, GetCurrentProgress());
	}

	public GSProgressionEventGoal GetGoalDataByID(string goalID)
	{
		ProgressionEvent linked = GetLinkedProgressionEvent();
		return linked != null ? linked.GetGoalDataByID(goalID) : null;
	}

	// The shared goals that fall in the phase: above the goal of the phase before it, up to the
	// phase's own goal.
	public List<GSProgressionEventGoal> GetGoalsByPhase(GSRaidEventPhase.TitanPhase titanPhase)
	{
		List<GSProgressionEventGoal> goals = new List<GSProgressionEventGoal>();
		ProgressionEvent linked = GetLinkedProgressionEvent();
		if (linked == null)
		{
			return goals;
		}

		long from = 0;
		long to = -1;
		foreach (GSRaidEventPhase phase in GSRaidEventPhase.ByEventID(id))
		{
			long required = phase.ProgressionEventGoal != null ? phase.ProgressionEventGoal.requiredCount : 0;
			if (phase.Phase == titanPhase)
			{
				to = required;
				break;
			}

			from = required;
		}

		foreach (GSProgressionEventGoal goal in linked.goals)
		{
			if (goal.goalType == "shared" && goal.requiredCount > from && goal.requiredCount <= to)
			{
				goals.Add(goal);
			}
		}

		return goals;
	}

	// The goals of the linked progression event that are reached and not yet collected.
	public List<GSProgressionEventGoal> GetGoalsNeedingCollection()
	{
		ProgressionEvent linked = GetLinkedProgressionEvent();
		return linked != null ? linked.GetGoalsNeedingCollection() : new List<GSProgressionEventGoal>();
	}

	// When the tickets of the linked progression event come back.
	public long DailyActionResetTimestamp
	{
		get
		{
			ProgressionEventProgress progress = GetCurrentProgressionEventProgress();
			return progress != null && progress.DailyActions != null ? progress.DailyActions.ResetTimestamp : 0;
		}
	}

	public void BadgeClicked()
	{
		if (schedule != null && schedule.state == ScheduleState.MainPhase)
		{
			menu_EventRaid.OpenMenu(this);
		}
	}

	public void CreatePhaseMessage()
	{
		// no phase message for Raid Events
	}
}
