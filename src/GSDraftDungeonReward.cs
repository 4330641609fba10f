/// <summary>
/// Static data row of one floor's reward for a PvP tier: coins, an item and token chances.
/// </summary>
[System.Serializable]
public class GSDraftDungeonReward : GSStaticData<GSDraftDungeonReward>
{
	public int floorNumber;
	public int pvpTier;
	public int coins;
	public int itemID;
	public float[] tokenChances;
}
