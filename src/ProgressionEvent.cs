/*
 * Joins a static progression event to its schedule and to the current user's progress. FromStatic
 * copies the static record into a ProgressionEvent through a JSON round-trip and attaches a
 * schedule. The goal queries filter goals by goalType and compare requiredCount against personal
 * or shared progress, read fresh from the user on every call. Seen time, previous progress and the
 * tooltip flag are stored per event in BlitzPlayerPrefs, under keys made of a prefix plus the
 * event id.
 */
using System.Collections.Generic;

public class ProgressionEvent : GSProgressionEvent, ISchedulable
{
	/// <summary>
	/// The goalType values that split goals into personal and shared.
	/// </summary>
	private const string PERSONAL = "personal";
	private const string SHARED = "shared";
	private static readonly string SEEN_PREFKEY = "ProgressionEventSeen";
	private static readonly string PREVIOUS_PROGRESS_PREFKEY = "ProgressionEventPreviousProgress";
	private static readonly string AUTO_TOOLTIP_PREFKEY = "ProgressionEventDailyActionAutoTooltip";

	public GSSchedule schedule { get; set; }

	public static ProgressionEvent FromStatic(string id, GSSchedule schedule)
	{
		GSProgressionEvent staticEvent = GSStaticData<GSProgressionEvent>.ByID(id);
		// Serializing the static record and reading it back yields a new object, so setting
		// schedule leaves the static entry untouched.
		string json = Newtonsoft.Json.JsonConvert.SerializeObject(staticEvent);
		ProgressionEvent progressionEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<ProgressionEvent>(json);
		progressionEvent.schedule = schedule;
		return progressionEvent;
	}

	public static ProgressionEvent currentEvent
	{
		get { return GSSchedule.GetPhase<ProgressionEvent>(ScheduleState.MainPhase); }
	}

	public bool SeenToday()
	{
		// The pref holds the timestamp of the last MarkSeen. A never-seen event reads 0, so the
		// gap equals the whole current timestamp, and the result is true only while the gap is
		// under DateUtil.SECONDS_DAY.
		int seen = BlitzPlayerPrefs.GetInt(SEEN_PREFKEY + id, 0);
		return (DBTimeHelper.GetCurrentDBTimestamp() - seen) < DateUtil.SECONDS_DAY;
	}

	public void MarkSeen()
	{
		// Cast to int because the stored pref is an int.
		BlitzPlayerPrefs.SetInt(SEEN_PREFKEY + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}

	public bool BadgeVisible()
	{
		// showsHudBadge must be exactly 1.
		return schedule != null && schedule.showsHudBadge == 1;
	}

	public void BadgeClicked()
	{
		// A click outside the main phase does nothing.
		if (schedule != null && schedule.state == ScheduleState.MainPhase)
		{
			menu_EventProgression.OpenMenu(this);
		}
	}

	public ProgressionEventProgress GetProgress()
	{
		ProgressionEventProgress progress = null;
		if (BlitzHelper.currentUser != null)
		{
			// TryGetValue leaves progress null when the user has no entry for this id.
			BlitzHelper.currentUser.progressionEventProgress.TryGetValue(id, out progress);
		}

		return progress;
	}

	public long personalProgress
	{
		get
		{
			ProgressionEventProgress progress = GetProgress();
			// Both progress properties re-read the user on every call and give 0 when there is no
			// progress record.
			return progress != null ? progress.PersonalProgress : 0;
		}
	}

	public int sharedProgress
	{
		get
		{
			ProgressionEventProgress progress = GetProgress();
			return progress != null ? progress.SharedProgress : 0;
		}
	}

	// The progress recorded the last time this was asked, which records the current progress for
	// the next time.
	public ProgressionEventProgress GetPreviousProgress()
	{
		ProgressionEventProgress previous = new ProgressionEventProgress();
		previous.eventID = id;
		// A missing pref reads as "0", and long.Parse throws if the stored text is not a number.
		previous.PersonalProgress = long.Parse(BlitzPlayerPrefs.GetString(PREVIOUS_PROGRESS_PREFKEY + id, "0"));
		// Overwrites the stored value straight after reading it. For example, if 40 was stored and
		// progress is now 75, the first call returns 40 and stores 75, and a second call returns
		// 75.
		BlitzPlayerPrefs.SetString(PREVIOUS_PROGRESS_PREFKEY + id, personalProgress.ToString());
		return previous;
	}

	public bool DidShowDailyActionAutoTooltip()
	{
		return BlitzPlayerPrefs.GetInt(AUTO_TOOLTIP_PREFKEY + id, 0) != 0;
	}

	public void MarkDailyActionAutoTooltipSeen()
	{
		BlitzPlayerPrefs.SetInt(AUTO_TOOLTIP_PREFKEY + id, 1);
	}

	public GSProgressionEventGoal GetGoalDataByID(string goalID)
	{
		// The first goal with that id, or null.
		return goals.Find(goal => goal.id == goalID);
	}

	public List<GSProgressionEventGoal> GetSortedPersonalGoals()
	{
		// Keeps the goals in their list order, since FindAll does not sort.
		return goals.FindAll(goal => goal.goalType == PERSONAL);
	}

	private List<GSProgressionEventGoal> GetSortedSharedGoals()
	{
		return goals.FindAll(goal => goal.goalType == SHARED);
	}

	public GSProgressionEventGoal GetPersonalGoalByIndex(int goalIndex)
	{
		// goalIndex is matched as a field, not as a list position; null if no personal goal has
		// it.
		return GetSortedPersonalGoals().Find(goal => goal.goalIndex == goalIndex);
	}

	public GSProgressionEventGoal GetFinalPersonalGoal()
	{
		List<GSProgressionEventGoal> personalGoals = GetSortedPersonalGoals();
		// The last personal goal in list order, or null when there are none.
		return personalGoals.Count > 0 ? personalGoals[personalGoals.Count - 1] : null;
	}

	// The first personal goal the progress has not reached; the final goal once all are reached.
	public GSProgressionEventGoal GetNextPersonalGoalByProgress(long progress)
	{
		// The comparison is strictly greater. With goals at 100 and 250, progress 100 gives the
		// 250 goal, and progress 300 falls through to the final goal.
		GSProgressionEventGoal next = GetSortedPersonalGoals().Find(goal => goal.requiredCount > progress);
		return next ?? GetFinalPersonalGoal();
	}

	public long GetNextPersonalGoalRequiredCount()
	{
		GSProgressionEventGoal next = GetNextPersonalGoalByProgress(personalProgress);
		// 0 only when there are no personal goals at all.
		return next != null ? next.requiredCount : 0;
	}

	public GSProgressionEventGoal GetTargetSharedGoal()
	{
		List<GSProgressionEventGoal> sharedGoals = GetSortedSharedGoals();
		// The same rule as the personal case, applied to shared progress, which is read again for
		// each goal tested.
		GSProgressionEventGoal next = sharedGoals.Find(goal => goal.requiredCount > sharedProgress);
		return next ?? (sharedGoals.Count > 0 ? sharedGoals[sharedGoals.Count - 1] : null);
	}

	public long GetNextSharedGoalRequiredCount()
	{
		GSProgressionEventGoal next = GetTargetSharedGoal();
		return next != null ? next.requiredCount : 0;
	}

	public int GetNumberOfSharedGoals()
	{
		return GetSortedSharedGoals().Count;
	}

	public int GetNumberOfCompletedSharedGoals()
	{
		// Counts goals whose requiredCount is at or below shared progress: goals at 10, 20 and 30
		// with progress 20 give 2.
		return GetSortedSharedGoals().FindAll(goal => sharedProgress >= goal.requiredCount).Count;
	}

	public int GetNumberOfUncollectedSharedGoals()
	{
		ProgressionEventProgress progress = GetProgress();
		// Reached goals minus those the record marks as collected. Without a record, shared
		// progress is 0, so only goals needing 0 or less count.
		return GetSortedSharedGoals().FindAll(goal => sharedProgress >= goal.requiredCount && (progress == null || !progress.IsGoalCollected(goal.id))).Count;
	}

	// Shared goals are paid out once the event is over.
	public bool CanCollectSharedGoals()
	{
		return schedule != null && schedule.state == ScheduleState.PostPhase;
	}

	public long GetTimeToCollectGoals()
	{
		if (schedule == null)
		{
			return 0;
		}

		// Seconds until the schedule ends, floored at 0 once it has passed.
		long seconds = DBTimeHelper.ConvertToTimestamp(schedule.end) - DBTimeHelper.GetCurrentDBTimestamp();
		return seconds > 0 ? seconds : 0;
	}

	// The goals reached and not collected yet: personal goals at once, shared ones once they may
	// be collected.
	public List<GSProgressionEventGoal> GetGoalsNeedingCollection()
	{
		ProgressionEventProgress progress = GetProgress();
		List<GSProgressionEventGoal> needing = new List<GSProgressionEventGoal>();
		// No progress record means nothing to collect.
		if (progress == null)
		{
			return needing;
		}

		foreach (GSProgressionEventGoal goal in goals)
		{
			if (progress.IsGoalCollected(goal.id))
			{
				continue;
			}

			// Compares against the record's own counters rather than re-reading the user. Shared
			// goals also wait for CanCollectSharedGoals.
			if (goal.goalType == PERSONAL && progress.PersonalProgress >= goal.requiredCount)
			{
				needing.Add(goal);
			}
			else if (goal.goalType == SHARED && CanCollectSharedGoals() && progress.SharedProgress >= goal.requiredCount)
			{
				needing.Add(goal);
			}
		}

		return needing;
	}

	// The raid that shares this event's schedule linking id, or null.
	public RaidEvent GetLinkedRaidEvent()
	{
		if (schedule == null)
		{
			return null;
		}

		// Returns only the first linked raid when several share the linking id.
		List<RaidEvent> linked = GSSchedule.GetLinkedEvents<RaidEvent>(schedule.linkingId);
		return linked != null && linked.Count > 0 ? linked[0] : null;
	}

	public bool HasGoalsNeedingCollection()
	{
		return GetGoalsNeedingCollection().Count > 0;
	}

	public void CreatePhaseMessage()
	{
		// no phase message for Progression Events
	}
}
