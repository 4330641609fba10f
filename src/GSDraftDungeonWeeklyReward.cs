/// <summary>
/// Static data row of the weekly reward for a rank within a PvP tier.
/// </summary>
[System.Serializable]
public class GSDraftDungeonWeeklyReward : GSStaticData<GSDraftDungeonWeeklyReward>
{
	public int pvpTier;
	public int rank;
	public int coins;
	public int crowns;
	public int itemID;
}
