/// <summary>
/// A running invasion event: the static event's data plus its schedule and the player's progress in
/// the current phase. FromStatic copies the static row by serializing it to JSON and reading it
/// back as an InvasionEvent, then attaches the schedule. currentEvent is whichever invasion is in
/// its main phase. BattleComplete records the battle just fought in that event's progress and
/// starts fresh progress when the phase has changed. The badge methods read the schedule and pass a
/// click on to the linked progression event.
/// </summary>
public class InvasionEvent : GSInvasionEvent, ISchedulable
{
	public GSSchedule schedule { get; set; }

	// The player's progress in the phase that runs.
	public InvasionEventProgress progress;

	public static InvasionEvent FromStatic(string id, GSSchedule schedule)
	{
		GSInvasionEvent staticEvent = GSStaticData<GSInvasionEvent>.ByID(id);
		string value = Newtonsoft.Json.JsonConvert.SerializeObject(staticEvent);
		InvasionEvent invasionEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<InvasionEvent>(value);
		invasionEvent.schedule = schedule;
		return invasionEvent;
	}

	public static InvasionEvent currentEvent
	{
		get { return GSSchedule.GetPhase<InvasionEvent>(ScheduleState.MainPhase); }
	}

	/// <summary>
	/// Key prefix for when an event was last seen; appending the id gives each event its own key.
	/// </summary>
	private static readonly string SEEN_PREFKEY = "InvasionEventSeen";

	public void MarkSeen()
	{
		// The timestamp is cast to int before storing.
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

	public bool IsCurrentPhaseComplete(GSInvasionEventPhase phase)
	{
		return progress != null && progress.phase_id == phase.id && progress.IsPhaseComplete();
	}

	public static bool HasBattleBeenSearched(InvasionEvent invasionEvent, GSInvasionEventPhase phase, string battleName)
	{
		return invasionEvent.progress != null && invasionEvent.progress.phase_id == phase.id && invasionEvent.progress.searched_battles.Contains(battleName);
	}

	// The battle just fought has been searched in the running invasion's current phase.
	public static void BattleComplete()
	{
		InvasionEvent invasionEvent = currentEvent;
		GSInvasionEventPhase phase = GSInvasionEventPhase.GetCurrentPhase(invasionEvent);
		DB.BattleDB.BattleDBItem battle = DB.BattleDB.GetBattleByID(BattleInitData.GetBattleID());
		// Nothing is recorded without a current phase or a known battle.
		if (phase == null || battle == null)
		{
			return;
		}

		// Progress for an earlier phase is replaced, so searched battles never carry over between
		// phases.
		if (invasionEvent.progress == null || invasionEvent.progress.phase_id != phase.id)
		{
			invasionEvent.progress = new InvasionEventProgress();
			invasionEvent.progress.event_id = invasionEvent.id;
			invasionEvent.progress.phase_id = phase.id;
		}

		// Each battle name is recorded once.
		if (!invasionEvent.progress.searched_battles.Contains(battle.name))
		{
			invasionEvent.progress.searched_battles.Add(battle.name);
		}
	}

	public void CreatePhaseMessage()
	{
		// no phase message for Invasion Events
	}
}
