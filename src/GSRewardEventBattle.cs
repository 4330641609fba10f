/*
 * Battles a reward event covers, each row naming a battle, zone, difficulty and crafting id;
 * ByRewardEventID returns an event's rows unordered, or an empty list without data.
 */
using System.Collections.Generic;

[System.Serializable]
public class GSRewardEventBattle : GSStaticData<GSRewardEventBattle>
{
	public string rewardEventID;
	// 0 in battleID, zoneID or difficulty: any.
	public int battleID;
	public int zoneID;
	public int difficulty;
	public int craftingID;

	public static List<GSRewardEventBattle> ByRewardEventID(string rewardEventID)
	{
		List<GSRewardEventBattle> battles = new List<GSRewardEventBattle>();
		if (data != null)
		{
			foreach (GSRewardEventBattle battle in data.Values)
			{
				if (battle.rewardEventID == rewardEventID)
				{
					battles.Add(battle);
				}
			}
		}

		return battles;
	}
}
