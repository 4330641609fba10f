/*
 * Finds tiered gacha definitions by event id or by store id through two static indexes. Each index
 * is filled from the shared data on the first lookup that finds it empty, and OnClearStaticCache
 * empties both. IsTiered is a store-id lookup tested for null.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GSTieredGacha : GSStaticData<GSTieredGacha>
{
	public string event_id;
	public int store_id;
	public string title;
	public string desc;
	public string infoTooltipID;

	static Dictionary<string, GSTieredGacha> s_ByEventId = new Dictionary<string,GSTieredGacha>();
	static Dictionary<int, GSTieredGacha> s_ByStoreId = new Dictionary<int,GSTieredGacha>();

	#region Public functions

	public static GSTieredGacha ByEventId(string eventId)
	{
		if(data != null)
		{
			if(s_ByEventId.Count <= 0)
			{
				foreach (GSTieredGacha thisData in data.Values)
				{
					// If several rows share an event id, the first one enumerated wins; the same
					// holds for store ids below.
					if(!s_ByEventId.ContainsKey(thisData.event_id))
					{
						s_ByEventId.Add(thisData.event_id, thisData);
					}
				}
			}

			if(    s_ByEventId.ContainsKey(eventId) )
			{
				return s_ByEventId[eventId];
			}
			else
			{
				Debug.LogError("eventID " + eventId + " was not found!");
			}
		}
			
		return null;
	}

	public static GSTieredGacha ByStoreId(int storeId)
	{
		if(data != null)
		{
			if(s_ByStoreId.Count <= 0)
			{
				foreach (GSTieredGacha thisData in data.Values)
				{
					if(!s_ByStoreId.ContainsKey(thisData.store_id))
					{
						s_ByStoreId.Add(thisData.store_id, thisData);
					}
				}
			}

			// Unlike ByEventId, a missing store id returns null without logging an error, so
			// IsTiered reports false quietly.
			if(s_ByStoreId.ContainsKey(storeId))
			{
				return s_ByStoreId[storeId];
			}
		}

		return null;
	}

	public static bool IsTiered(int id)
	{
		return (ByStoreId(id) != null);
	}

	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();

		s_ByEventId.Clear();
		s_ByStoreId.Clear();
	}
		
	#endregion
}
