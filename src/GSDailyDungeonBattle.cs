/*
 * Static battle rows of daily dungeon floors, each tied to a floor by floorID.
 */
using System.Collections.Generic;

[System.Serializable]
public class GSDailyDungeonBattle : GSStaticData<GSDailyDungeonBattle>
{
	public string floorID;
	public int battleIndex;
	public int battleID;
	public string battleRewardItemMpNameID;

	// The battles of one floor, in battle order.
	public static List<GSDailyDungeonBattle> ByFloorID(string floorID)
	{
		List<GSDailyDungeonBattle> battles = new List<GSDailyDungeonBattle>();
		if (data != null)
		{
			foreach (GSDailyDungeonBattle battle in data.Values)
			{
				// A full scan with an exact, case-sensitive id match, returning a new list on each
				// call.
				if (battle.floorID == floorID)
				{
					battles.Add(battle);
				}
			}
		}

		battles.Sort((x, y) => x.battleIndex.CompareTo(y.battleIndex));
		return battles;
	}
}
