/*
 * Replaces the runtime schedule data with the event's schedules, or with an empty set when the
 * event or its schedule is null.
 */
using ServerObjects;

public class DataManager
{
    public static void OverrideEventData(EventData eventData)
    {
        GSStaticData<GSSchedule>.RuntimeFill(eventData != null && eventData.schedule != null ? eventData.schedule : new System.Collections.Generic.Dictionary<string, GSSchedule>());
    }
}
