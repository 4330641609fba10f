/*
 * Holds a user's progress on one bounty event: world kill totals, a world reward flag and per-goal
 * items. Initialize indexes the items by goal ID.
 */
using System.Collections.Generic;
using UnityEngine;
public class BountyEventProgress
{
	public int worldKills;
	public int requiredKills;
	public int collectedWorldReward;
	public BountyEventGoalProgress[] items;
	public Dictionary<string, BountyEventGoalProgress> goalProgressByGoalID = new Dictionary<string, BountyEventGoalProgress>();

	public bool IsWorldRewardCollected()
	{
		return this.collectedWorldReward > 0;
	}

	public void Initialize()
	{
		// The index is rebuilt from items on every call.
		this.goalProgressByGoalID = new Dictionary<string, BountyEventGoalProgress>();
		if (this.items != null)
		{
			for (int i = 0; i < this.items.Length; i++)
			{
				// A duplicate goal ID is logged and folded into the first item with that ID by
				// adding its kills and collected counts, which changes that first item in place.
				if (this.goalProgressByGoalID.ContainsKey(this.items[i].goalID))
				{
					Debug.LogError("BountyEventProgress.Initialize: Multiple goal progress objects for the same goal ID " + this.items[i].goalID + ".");
					this.goalProgressByGoalID[this.items[i].goalID].kills += this.items[i].kills;
					this.goalProgressByGoalID[this.items[i].goalID].collected += this.items[i].collected;
				}
				else
				{
					this.goalProgressByGoalID.Add(this.items[i].goalID, this.items[i]);
				}
			}
		}
	}
}
