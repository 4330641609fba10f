[System.Serializable]
public class GSDraftDungeonFloor : GSStaticData<GSDraftDungeonFloor>
{
	public string floorName;
	public string rewardType;
	// The map the floor's battle is fought on.
	public string mapID;
}
