/*
 * Looks up leaderboard event rewards in static data by event ID, reward type and rank.
 * ByEventIdAndType keeps a lazily built index grouped by event ID that holds one reward type at a
 * time. The rank lookup and the event-only lookup scan the data directly on each call.
 * OnClearStaticCache drops the index so the next lookup rebuilds it.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Newtonsoft.Json;

using UnityExtensions;

[System.Serializable]
public class GSLeaderboardEventReward : GSStaticData<GSLeaderboardEventReward>
{
	private static Dictionary<string, List<GSLeaderboardEventReward>> s_ByEventIdAndType = new Dictionary<string, List<GSLeaderboardEventReward>>();
	private static string s_CachedRewardType;

	public string leaderboardEventID;
	public string type;
	
	//ranking information
	public int startRank;
	public int endRank;
	
	public int itemID;

	/// <summary>
	/// Returns rewards of the specified type for the specified event ID.
	/// </summary>
	/// <param name="eventId">event ID to return rewards for</param>
	/// <param name="rewardType">reward type to return rewards for</param>
	/// <returns>list of rewards</returns>
	public static List<GSLeaderboardEventReward> ByEventIdAndType(string eventId, string rewardType)
	{
		if (GSStaticData<GSLeaderboardEventReward>.data != null)
		{
			// The index remembers only the last reward type asked for, and a different type clears
			// and rebuilds it. Example: asking for type A, then B, then A again rebuilds the index
			// three times.
			if (s_ByEventIdAndType.Count <= 0 || !string.Equals(s_CachedRewardType, rewardType))
			{
				s_ByEventIdAndType.Clear();
				s_CachedRewardType = rewardType;
				foreach (GSLeaderboardEventReward gsLeaderboardEventReward in GSStaticData<GSLeaderboardEventReward>.data.Values) 
				{
					if (!string.Equals(rewardType, gsLeaderboardEventReward.type))
						continue;

					if (s_ByEventIdAndType.ContainsKey(gsLeaderboardEventReward.leaderboardEventID))
					{
						s_ByEventIdAndType[gsLeaderboardEventReward.leaderboardEventID].Add(gsLeaderboardEventReward);
					}
					else
					{
						s_ByEventIdAndType.Add(gsLeaderboardEventReward.leaderboardEventID, new List<GSLeaderboardEventReward>());
						s_ByEventIdAndType[gsLeaderboardEventReward.leaderboardEventID].Add(gsLeaderboardEventReward);
					}
				}
			}

			// Returns the cached list itself. An unknown event ID logs an error and gives null.
			if (s_ByEventIdAndType.ContainsKey(eventId))
			{
				return s_ByEventIdAndType[eventId];
			}
			Debug.LogError("event ID " + eventId + " was not found!");
		}
		
		return null;
	}
	
	/// <summary>
	/// Rank bounds are inclusive, so a row with startRank 1 and endRank 10 matches ranks 1 through
	/// 10. The first matching row in enumeration order wins, and no match gives null.
	/// </summary>
	public static GSLeaderboardEventReward ByEventIdTypeAndRank(string eventID, string rewardType, int rank)
	{
		GSLeaderboardEventReward result = null;
		foreach (GSLeaderboardEventReward gsLeaderboardEventReward in GSStaticData<GSLeaderboardEventReward>.data.Values) 
		{
			if (gsLeaderboardEventReward.leaderboardEventID == eventID
				&& gsLeaderboardEventReward.type == rewardType
				&& gsLeaderboardEventReward.startRank <= rank
				&& gsLeaderboardEventReward.endRank >= rank
				)
			{
				result = gsLeaderboardEventReward;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Runs lazily, only when the result is enumerated; a null or empty ID yields nothing.
	/// </summary>
	public static IEnumerable<GSLeaderboardEventReward> ByEventId(string eventID)
	{
		if (data != null && !string.IsNullOrEmpty(eventID))
		{
			foreach (GSLeaderboardEventReward eventReward in GSStaticData<GSLeaderboardEventReward>.data.Values)
			{
				if (eventReward.leaderboardEventID == eventID)
				{
					yield return eventReward;
				}
			}
		}
		
		yield break;
	}

	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		
		s_ByEventIdAndType.Clear();
	}
}
