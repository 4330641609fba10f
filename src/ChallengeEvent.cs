/*
 * A challenge event built from static data and paired with its schedule. The schedule decides
 * which events are current and what the badge does. A player pref records when the event was last
 * seen, and the user's stored progress decides completion.
 */
using System.Collections.Generic;

public class ChallengeEvent : GSChallengeEvent, ISchedulable
{
	private static readonly string SEEN_PREFKEY = "ChallengeEventSeen";

	public GSSchedule schedule { get; set; }

	/// <summary>
	/// Turns the base-type static object into a ChallengeEvent with the same fields by a JSON round
	/// trip. The schedule is set afterwards, because it does not come from the static data.
	/// </summary>
	public static ChallengeEvent FromStatic(string id, GSSchedule schedule)
	{
		GSChallengeEvent staticEvent = GSStaticData<GSChallengeEvent>.ByID(id);
		string json = Newtonsoft.Json.JsonConvert.SerializeObject(staticEvent);
		ChallengeEvent challengeEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<ChallengeEvent>(json);
		challengeEvent.schedule = schedule;
		return challengeEvent;
	}

	public static List<ChallengeEvent> currentEvents
	{
		get { return GSSchedule.GetPhaseAll<ChallengeEvent>(ScheduleState.MainPhase); }
	}

	public bool SeenToday
	{
		get
		{
			int seen = BlitzPlayerPrefs.GetInt(SEEN_PREFKEY + id, 0);
			// True for DateUtil.SECONDS_DAY seconds after MarkSeen. With nothing stored, seen is
			// 0, so an event never marked counts as unseen.
			return (DBTimeHelper.GetCurrentDBTimestamp() - seen) < DateUtil.SECONDS_DAY;
		}
	}

	public void MarkSeen()
	{
		BlitzPlayerPrefs.SetInt(SEEN_PREFKEY + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}

	// Every battle of the ladder won.
	public bool IsComplete()
	{
		// No stored progress means nothing has been won, so the event is incomplete.
		ChallengeEventProgress progress = BlitzHelper.currentUser.GetChallengeEventProgress(id);
		if (progress == null)
		{
			return false;
		}

		foreach (GSChallengeEventBattle battle in GetBattles())
		{
			if (!progress.IsCompleted(battle.id))
			{
				return false;
			}
		}

		return true;
	}

	public bool BadgeVisible()
	{
		return schedule != null && schedule.showsHudBadge == 1;
	}

	// The menu shows the ladder in the main phase and the guild standings after it.
	public void BadgeClicked()
	{
		switch (schedule.state)
		{
		case ScheduleState.PrePhase:
			break;
		case ScheduleState.MainPhase:
		case ScheduleState.PostPhase:
			VillageManager.Instance.OpenMenu<menu_EventChallenge>(VillageManager.MenuType.Menu_EventChallenge, delegate(menu_EventChallenge aMenu)
			{
				aMenu.Setup(this);
			});
			break;
		}
	}

	public void CreatePhaseMessage()
	{
		// no phase message for Challenge Events
	}
}
