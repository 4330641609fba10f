// How strong the enemies of a draft dungeon battle group are, by the player's pvp tier, the floor
// number and the group.
[System.Serializable]
public class GSDraftDungeonDifficulty : GSStaticData<GSDraftDungeonDifficulty>
{
	public int pvpTier;
	public int floorNumber;
	public int group;
	public string aiOverride;
	public float hpPercent;
	public int awakenLevel;
	public int power;
}
