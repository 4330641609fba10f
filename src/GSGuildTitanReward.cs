/*
 * Lists a titan chest's rewards for a titan level by flattening each matching row's item.
 */
using System.Collections.Generic;

// What a guild titan's chest gives at each titan level.
[System.Serializable]
public class GSGuildTitanReward : GSStaticData<GSGuildTitanReward>
{
	public int titanID;
	public int level;
	public int itemID;

	public static List<DB.CraftingDB.QuantityChanceItem> GetRewardQuantityChanceItemsForTitan(int titanID, int level)
	{
		List<DB.CraftingDB.QuantityChanceItem> items = new List<DB.CraftingDB.QuantityChanceItem>();
		if (data != null)
		{
			foreach (GSGuildTitanReward reward in data.Values)
			{
				// Every matching row adds its items, so several rows for one level combine. An
				// empty list means there were no rows or no data.
				if (reward.titanID == titanID && reward.level == level)
				{
					items.AddRange(DB.CraftingDB.FlattenItemQC(reward.itemID));
				}
			}
		}

		return items;
	}
}
