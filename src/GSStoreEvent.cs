/*
 * A scheduled store event: its shop category, store item, button override and daily flag. items
 * gathers on every read the GSStoreEventItem rows naming this event's id, and
 * GetSchedulablesForCurrentDate passes the schedule query on for StoreEvent.
 */
using System.Collections.Generic;

[System.Serializable]
public class GSStoreEvent : GSEvent<GSStoreEvent>
{
	public menu_Shop.StoreCategory storeCategory;
	public int storeItemID;
	public string shopButtonOverride;
	// 1: the offer renews every day.
	public int daily;

	[Newtonsoft.Json.JsonIgnore]
	public List<GSStoreEventItem> items
	{
		get
		{
			List<GSStoreEventItem> found = new List<GSStoreEventItem>();
			if (GSStaticData<GSStoreEventItem>.data != null)
			{
				foreach (GSStoreEventItem item in GSStaticData<GSStoreEventItem>.data.Values)
				{
					if (item.storeEventID == id)
					{
						found.Add(item);
					}
				}
			}

			return found;
		}
	}

	public static List<StoreEvent> GetSchedulablesForCurrentDate()
	{
		return GSSchedule.GetSchedulablesForCurrentDate<StoreEvent>();
	}
}
