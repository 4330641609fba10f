// A scheduled override of the village top bar's readout: while it runs, the readout of its
// category shows the count of its item (VillageManager.SetTopVisible picks it by category).
public class ReadoutEvent : GSReadoutEvent, ISchedulable
{
	private static readonly string SEEN_PREFKEY = "ReadoutEventSeen";

	// The top bar readouts that a menu can ask for. Null is the state with no override in use.
	public enum ReadoutCategory
	{
		Null,
		defaulted,
		dailyDungeon,
		heroTalents,
		portalTokens,
		portalTokensVM,
		tournamentTeamSelect,
	}

	public GSSchedule schedule { get; set; }

	public static ReadoutEvent FromStatic(string id, GSSchedule schedule)
	{
		GSReadoutEvent staticEvent = GSStaticData<GSReadoutEvent>.ByID(id);
		string value = Newtonsoft.Json.JsonConvert.SerializeObject(staticEvent);
		ReadoutEvent readoutEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<ReadoutEvent>(value);
		readoutEvent.schedule = schedule;
		return readoutEvent;
	}

	public void MarkSeen()
	{
		BlitzPlayerPrefs.SetInt(SEEN_PREFKEY + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}

	public bool BadgeVisible()
	{
		return schedule != null && schedule.showsHudBadge == 1;
	}

	// A readout override has no menu of its own: it only changes the top bar.
	public void BadgeClicked()
	{
	}

	public void CreatePhaseMessage()
	{
		// no phase message for Readout Events
	}
}
