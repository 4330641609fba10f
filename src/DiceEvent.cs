/// <summary>
/// Wraps a static dice event row with its schedule: FromStatic copies the row into a DiceEvent, and
/// the badge methods act only through that schedule.
/// </summary>
public class DiceEvent : GSDiceEvent, ISchedulable
{
	public GSSchedule schedule { get; set; }

	public static DiceEvent FromStatic(string id, GSSchedule schedule)
	{
		GSDiceEvent staticEvent = GSStaticData<GSDiceEvent>.ByID(id);
		// A JSON round trip copies the static row's serialized fields into a new DiceEvent, so the
		// shared static row is never modified.
		string value = Newtonsoft.Json.JsonConvert.SerializeObject(staticEvent);
		DiceEvent diceEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<DiceEvent>(value);
		diceEvent.schedule = schedule;
		return diceEvent;
	}

	public static DiceEvent currentEvent
	{
		get { return GSSchedule.GetPhase<DiceEvent>(ScheduleState.MainPhase); }
	}

	private static readonly string SEEN_PREFKEY = "DiceEventSeen";

	public void MarkSeen()
	{
		// Stores the current timestamp under a key made per event id.
		BlitzPlayerPrefs.SetInt(SEEN_PREFKEY + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}

	public bool BadgeVisible()
	{
		return schedule != null && schedule.showsHudBadge == 1;
	}

	// The dice are shown on the menu of the progression event that shares the schedule's linking
	// id (menu_EventProgression.SetupDiceEvent).
	public void BadgeClicked()
	{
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
		// no phase message for Dice Events
	}
}
