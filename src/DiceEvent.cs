public class DiceEvent : GSDiceEvent, ISchedulable
{
	public GSSchedule schedule { get; set; }

	public static DiceEvent FromStatic(string id, GSSchedule schedule)
	{
		GSDiceEvent staticEvent = GSStaticData<GSDiceEvent>.ByID(id);
		string value = Newtonsoft.Json.JsonConvert.SerializeObject(staticEvent);
		DiceEvent diceEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<DiceEvent>(value);
		diceEvent.schedule = schedule;
		return diceEvent;
	}

	public static DiceEvent currentEvent
	{
		get { return GSSchedule.GetPhase<DiceEvent>(ScheduleState.MainPhase); }
	}
}
