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
		return GSExpEventPeriod.ByExpEventID(id).Find(period => elapsed >= period.timeOn && elapsed < period.timeOff);
	}

	public GSExpEventPeriod NextPeriod()
	{
		int elapsed = SecondsSinceStart();
		return GSExpEventPeriod.ByExpEventID(id).Find(period => period.timeOn > elapsed);
	}
}
