/*
 * Static dungeon rows; floors come from GSDailyDungeonFloor by this dungeon's id.
 */
using System.Collections.Generic;

[System.Serializable]
public class GSDailyDungeon : GSStaticData<GSDailyDungeon>
{
	public string dungeonName;
	public string affinity;
	public int sortOrder;
	public string tooltipID;

	public List<GSDailyDungeonFloor> GetFloors()
	{
		return GSDailyDungeonFloor.ByDungeonID(id);
	}

	public int GetFloorCount()
	{
		return GetFloors().Count;
	}

	public static List<GSDailyDungeon> GetSortedList()
	{
		// Copies the values so sorting by sortOrder leaves the data untouched; no data gives an
		// empty list.
		List<GSDailyDungeon> dungeons = data != null ? new List<GSDailyDungeon>(data.Values) : new List<GSDailyDungeon>();
		dungeons.Sort((x, y) => x.sortOrder.CompareTo(y.sortOrder));
		return dungeons;
	}
}
