public class TournamentEvent : GSTournamentEvent, ISchedulable
{
	private static readonly string SEEN_PREFKEY = "TournamentEventSeen";

	// The player's standing in the running tournament, as the server last sent it.
	public static ServerObjects.TournamentEventData currentState;

	public GSSchedule schedule { get; set; }

	public static TournamentEvent FromStatic(string id, GSSchedule schedule)
	{
		GSTournamentEvent staticEvent = GSStaticData<GSTournamentEvent>.ByID(id);
		string value = Newtonsoft.Json.JsonConvert.SerializeObject(staticEvent);
		TournamentEvent tournamentEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<TournamentEvent>(value);
		tournamentEvent.schedule = schedule;
		return tournamentEvent;
	}

	public static TournamentEvent currentEvent
	{
		get { return GSSchedule.GetPhase<TournamentEvent>(ScheduleState.MainPhase); }
	}

	public bool SeenToday
	{
		get
		{
			int seen = BlitzPlayerPrefs.GetInt(SEEN_PREFKEY + id, 0);
			return ((long)DBTimeHelper.GetCurrentDBTimestamp() - (long)seen) < 86400L;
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
