/// <summary>
/// Wraps a static experience event with its schedule and finds which of its timed periods is
/// running, measured in seconds since the schedule's start; badge clicks go to the linked
/// progression event.
/// </summary>
public class ExpEvent : GSExpEvent, ISchedulable
{
	public GSSchedule schedule { get; set; }

	public static ExpEvent FromStatic(string id, GSSchedule schedule)
	{
		GSExpEvent staticEvent = GSStaticData<GSExpEvent>.ByID(id);
		string value = Newtonsoft.Json.JsonConvert.SerializeObject(staticEvent);
		ExpEvent expEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<ExpEvent>(value);
		expEvent.schedule = schedule;
		return expEvent;
	}

	private int SecondsSinceStart()
	{
		return (int)DBTimeHelper.GetCurrentDBDateTime().Subtract(schedule.start).TotalSeconds;
	}

	public GSExpEventPeriod CurrentlyRunningPeriod()
	{
		int elapsed = SecondsSinceStart();
		// timeOn is inclusive and timeOff exclusive: at 3600 seconds a period from 0 to 3600 has
		// ended; no match gives null.
		return GSExpEventPeriod.ByExpEventID(id).Find(period => elapsed >= period.timeOn && elapsed < period.timeOff);
	}

	public GSExpEventPeriod NextPeriod()
	{
		int elapsed = SecondsSinceStart();
		// The first period in list order that starts later, not necessarily the earliest one.
		return GSExpEventPeriod.ByExpEventID(id).Find(period => period.timeOn > elapsed);
	}

	private static readonly string SEEN_PREFKEY = "ExpEventSeen";

	public void MarkSeen()
	{
		BlitzPlayerPrefs.SetInt(SEEN_PREFKEY + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}

	public bool BadgeVisible()
	{
		return schedule != null && schedule.showsHudBadge == 1;
	}

	// The events that share a schedule's linking id are shown together on the linked progression
	// event's menu.
	public void BadgeClicked()
	{
		// Acts only during the main phase, and only the first linked progression event handles the
		// click.
		if (schedule == null || schedule.state != ScheduleState.MainPhase)
		{
			return;
		}

		System.Collections.Generic.List<ProgressionEvent> linked = GSSchedule.GetLinkedEvents<ProgressionEvent>(schedule.linkingId);
		if (linked != null && linked.Count > 0)
		{
			linked[0].BadgeClicked();
		}
	}

	public void CreatePhaseMessage()
	{
		// no phase message for Exp Events
	}
}
