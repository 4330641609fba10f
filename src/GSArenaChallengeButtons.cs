/*
 * Holds button records for arena challenge events, each tying an event id to a store item and a
 * sprite. ByEventId lazily builds an index from event id to its buttons.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GSArenaChallengeButtons : GSStaticData<GSArenaChallengeButtons>
{
	public string eventID;

	public int storeItemID;

	public string buttonSprite;

	private static Dictionary<string, List<GSArenaChallengeButtons>> byEventId = new Dictionary<string, List<GSArenaChallengeButtons>>();

	public static List<GSArenaChallengeButtons> ByEventId(string eventId)
	{
		if (data != null)
		{
			// The whole index is rebuilt from data whenever the requested id is absent, so an
			// unknown id rescans all data on every call, logs an error and returns null.
			if(byEventId == null || byEventId.ContainsKey(eventId) == false)
			{
				byEventId.Clear();
				foreach(GSArenaChallengeButtons currentSpritePair in data.Values)
				{
					if(byEventId.ContainsKey(currentSpritePair.eventID))
					{
						byEventId[currentSpritePair.eventID].Add(currentSpritePair);
					}
					else
					{
						byEventId.Add(currentSpritePair.eventID, new List<GSArenaChallengeButtons>());
						byEventId[currentSpritePair.eventID].Add(currentSpritePair);
					}
				}
			}
			
			if (byEventId.ContainsKey(eventId))
			{
				return byEventId[eventId];
			}
			Debug.LogError("eventId " + eventId + " was not found!");
		}
		return null;
	}	

	protected override void OnClearStaticCache()
	{
		// Emptying the index with the static cache forces a rebuild on the next lookup.
		byEventId.Clear();
	}
}
