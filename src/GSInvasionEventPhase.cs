using System.Collections.Generic;

// One phase of an invasion event: the battle to hunt for, from startHours to endHours after the
// event's start.
[System.Serializable]
public class GSInvasionEventPhase : GSStaticData<GSInvasionEventPhase>
{
	public string event_id;
	public string battle_name;
	public string note_id;
	public float startHours;
	public float endHours;

	private System.DateTime Start(InvasionEvent invasionEvent)
	{
		return invasionEvent.schedule.start.AddHours(startHours);
	}

	private System.DateTime End(InvasionEvent invasionEvent)
	{
		return invasionEvent.schedule.start.AddHours(endHours);
	}

	public static GSInvasionEventPhase GetCurrentPhase(InvasionEvent invasionEvent)
	{
		if (invasionEvent == null || invasionEvent.schedule == null || data == null)
		{
			return null;
		}

		System.DateTime now = DBTimeHelper.GetCurrentDBDateTime();
		foreach (GSInvasionEventPhase phase in data.Values)
		{
			if (phase.event_id == invasionEvent.id && now >= phase.Start(invasionEvent) && now < phase.End(invasionEvent))
			{
				return phase;
			}
		}

		return null;
	}

	// Seconds until the current phase ends; until the event ends when no phase runs.
	public static int TimeLeft(InvasionEvent invasionEvent)
	{
		GSInvasionEventPhase phase = GetCurrentPhase(invasionEvent);
		System.DateTime end = phase != null ? phase.End(invasionEvent) : invasionEvent.schedule.end;
		double seconds = (end - DBTimeHelper.GetCurrentDBDateTime()).TotalSeconds;
		return seconds > 0 ? (int)seconds : 0;
	}
}
