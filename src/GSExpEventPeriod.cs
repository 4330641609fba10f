using System.Collections.Generic;

// A stretch of an xp event in which the multipliers apply: from timeOn to timeOff seconds after
// the event's start.
[System.Serializable]
public class GSExpEventPeriod : GSStaticData<GSExpEventPeriod>
{
	public string expEventID;
	public int timeOn;
	public int timeOff;

	public static List<GSExpEventPeriod> ByExpEventID(string expEventID)
	{
		List<GSExpEventPeriod> periods = new List<GSExpEventPeriod>();
		if (data != null)
		{
			foreach (GSExpEventPeriod period in data.Values)
			{
				if (period.expEventID == expEventID)
				{
					periods.Add(period);
				}
			}
		}

		periods.Sort((x, y) => x.timeOn.CompareTo(y.timeOn));
		return periods;
	}
}
