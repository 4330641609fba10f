/*
 * Maps an event type to the village menus it needs, found by a linear scan of the loaded rows.
 */
using System.Collections.Generic;

// The menus that an event type needs loaded.
[System.Serializable]
public class GSEventBundle : GSStaticData<GSEventBundle>
{
	public GSSchedule.EventType eventType;
	public VillageManager.MenuType[] menus = new VillageManager.MenuType[0];

	public static bool EventTypeExists(GSSchedule.EventType eventType)
	{
		// True only when a row for the type is loaded, so it is also false before data loads.
		return Find(eventType) != null;
	}

	public static VillageManager.MenuType[] ByEventType(GSSchedule.EventType eventType)
	{
		GSEventBundle bundle = Find(eventType);
		// A missing type yields a new empty array, but a found type returns the row's own array,
		// which callers then share.
		return bundle != null ? bundle.menus : new VillageManager.MenuType[0];
	}

	private static GSEventBundle Find(GSSchedule.EventType eventType)
	{
		if (data == null)
		{
			return null;
		}

		// If several rows share the event type, the first one wins.
		foreach (GSEventBundle bundle in data.Values)
		{
			if (bundle.eventType == eventType)
			{
				return bundle;
			}
		}

		return null;
	}
}
