// An enemy hero of a draft dungeon floor's battle group.
[System.Serializable]
public class GSDraftDungeonEnemy : GSStaticData<GSDraftDungeonEnemy>
{
	public string floorID;
	public int group;
	public int classID;
}
