/// <summary>
/// Static data row naming a draft dungeon floor, its reward type and its map.
/// </summary>
[System.Serializable]
public class GSDraftDungeonFloor : GSStaticData<GSDraftDungeonFloor>
{
	public string floorName;
	public string rewardType;
	public string mapID;
}
