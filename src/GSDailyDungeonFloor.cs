using System.Collections.Generic;

[System.Serializable]
public class GSDailyDungeonFloor : GSStaticData<GSDailyDungeonFloor>
{
	public string dungeonID;
	public int floorIndex;
	public string battleCostItemMpNameID;
	public string unlockRewardItemMpNameID;
	// The hero property the floor's battles take heroes of (the hero picker's useOnlyProperty).
	public string affinityRestriction;

	// The floors of one dungeon, in floor order.
	public static List<GSDailyDungeonFloor> ByDungeonID(string dungeonID)
	{
		List<GSDailyDungeonFloor> floors = new List<GSDailyDungeonFloor>();
		if (data != null)
		{
			foreach (GSDailyDungeonFloor floor in data.Values)
			{
				if (floor.dungeonID == dungeonID)
				{
					floors.Add(floor);
				}
			}
		}

		floors.Sort((x, y) => x.floorIndex.CompareTo(y.floorIndex));
		return floors;
	}

	public List<GSDailyDungeonBattle> GetBattles()
	{
		return GSDailyDungeonBattle.ByFloorID(id);
	}

	public int GetBattleCount()
	{
		return GetBattles().Count;
	}
}
