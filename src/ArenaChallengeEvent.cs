/*
 * Wraps a static arena challenge event record as a schedulable item. FromStatic copies the record
 * by round-tripping it through JSON and attaches a schedule. currentEvent returns the event that
 * the schedule reports as being in its main phase. The ISchedulable members forward to the base
 * data. The seen state is stored per event id in player prefs as a timestamp.
 */
using Newtonsoft.Json;

public class ArenaChallengeEvent : GSArenaChallengeEvent, ISchedulable
{
    public static ArenaChallengeEvent currentEvent
    {
        get { return GSSchedule.GetPhase<ArenaChallengeEvent>(ScheduleState.MainPhase); }
    }

	public static ArenaChallengeEvent FromStatic(string id, GSSchedule schedule)
	{
		GSArenaChallengeEvent staticEvent = GSStaticData<GSArenaChallengeEvent>.ByID(id);
		// Serializing and then deserializing yields a new ArenaChallengeEvent that carries the
		// static fields, so the schedule is set on that copy.
		string serializedStatic = Newtonsoft.Json.JsonConvert.SerializeObject(staticEvent);
		ArenaChallengeEvent ace = Newtonsoft.Json.JsonConvert.DeserializeObject<ArenaChallengeEvent>(serializedStatic);
		ace.schedule = schedule;
		return ace;
	}

	public bool SeenToday
	{
		get
		{
			int lastSeen = BlitzPlayerPrefs.GetInt("ArenaChallegneEventSeen" + id, 0);
			// Counts as seen while fewer than 86400 timestamp units have passed since MarkSeen. A
			// missing key reads as 0, which compares against the full current timestamp.
			return DBTimeHelper.GetCurrentDBTimestamp() - lastSeen < 86400L;
		}
	}

	public void MarkSeen()
	{
		// The key must match the one that SeenToday reads, and the cast truncates the timestamp to
		// int.
		BlitzPlayerPrefs.SetInt("ArenaChallegneEventSeen" + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}


    #region Implement ISchedulable

    public GSSchedule schedule { get; set; }

	string ISchedulable.Title
	{
		get
		{
			return Title;
		}
	}
	
	string ISchedulable.Desc
	{
		get
		{
			return Desc;
		}
	}
	
	string ISchedulable.MainBackgroundImage
	{
		get
		{
			return MainBackgroundImage;
		}
	}
	
	string ISchedulable.InfoTooltipID
	{
		get
		{
			return InfoTooltipID;
		}
	}

    public void BadgeClicked()
    {
        // Only the main phase opens the menu; pre-phase and post-phase clicks do nothing.
        switch(schedule.state)
        {
            case ScheduleState.PrePhase:
                break;
            case ScheduleState.MainPhase:
				VillageManager.Instance.OpenMenuAsync<menu_EventArenaChallenge>(VillageManager.MenuType.Menu_EventArenaChallenge, delegate(menu_EventArenaChallenge aMenu) {
					aMenu.Setup(this);
				});
                break;
            case ScheduleState.PostPhase:
                break;
        }
    }

    public bool BadgeVisible()
    {
		return true;
    }

    public int NotificationCount()
    {
        return 0;
    }

    #endregion

	public void CreatePhaseMessage()
	{
		// no phase message for Arena Challenge Events
	}
}
