/*
 * Static goal records for bounty events, each with a kill requirement, a reward item and
 * descriptions, indexed lazily by bounty event ID. init groups the loaded records by
 * bountyEventID. ByBountyEventID builds the index on first use and resolves the IDs through ByID.
 * OnClearStaticCache resets the index, so the next lookup rebuilds it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[Serializable]
public class GSBountyEventGoal : GSStaticData<GSBountyEventGoal>
{
	public string bountyEventID;

	public int goalIndex;

	public string property;

	public int killsRequired;

	public string requirementDescription;

	public string rewardDescription;

	public int rewardItemID;

	/// <summary>
	/// Null until init runs. The first ByBountyEventID call builds it lazily, and again after
	/// OnClearStaticCache.
	/// </summary>
	private static Dictionary<string, List<string>> idsByBountyEventIDs = null;

	public static void init()
	{
		GSBountyEventGoal.idsByBountyEventIDs = new Dictionary<string, List<string>>(GSStaticData<GSBountyEventGoal>.data.Count);
		foreach (GSBountyEventGoal goal in GSStaticData<GSBountyEventGoal>.data.Values)
		{
			// Goals missing an event ID are logged and skipped.
			if (goal.bountyEventID == null)
			{
				Debug.LogError("bountyEventID for " + goal.id + " is null. Skipping.");
			}
			else
			{
				if (!GSBountyEventGoal.idsByBountyEventIDs.ContainsKey(goal.bountyEventID))
				{
					GSBountyEventGoal.idsByBountyEventIDs[goal.bountyEventID] = new List<string>();
				}
				GSBountyEventGoal.idsByBountyEventIDs[goal.bountyEventID].Add(goal.id);
			}
		}
	}
	/// <summary>
	/// Returns null for an unknown event ID. Goals come back in data.Values order, not sorted by
	/// goalIndex.
	/// </summary>
	public static List<GSBountyEventGoal> ByBountyEventID(string bountyEventID)
	{
		if (GSBountyEventGoal.idsByBountyEventIDs == null)
		{
			GSBountyEventGoal.init();
		}
		if (GSBountyEventGoal.idsByBountyEventIDs.ContainsKey(bountyEventID))
		{
			List<GSBountyEventGoal> goals = new List<GSBountyEventGoal>();
			if (GSBountyEventGoal.idsByBountyEventIDs[bountyEventID] != null)
			{
				for (int i = 0; i < GSBountyEventGoal.idsByBountyEventIDs[bountyEventID].Count; i++)
				{
					goals.Add(GSStaticData<GSBountyEventGoal>.ByID(GSBountyEventGoal.idsByBountyEventIDs[bountyEventID][i]));
				}
			}
			return goals;
		}
		return null;
	}

	protected override void OnClearStaticCache()
	{
		idsByBountyEventIDs = null;
	}
}
