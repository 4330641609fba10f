using System.Collections.Generic;

[System.Serializable]
public class GSPVPKillsReward : GSStaticData<GSPVPKillsReward>
{
	public int league;
	public int kills;
	public int itemID;

	// The chests of one league, in order of the kills that earn them.
	public static List<GSPVPKillsReward> ChestsByLeague(int league)
	{
		List<GSPVPKillsReward> rewards = new List<GSPVPKillsReward>();
		if (data != null)
		{
			foreach (GSPVPKillsReward reward in data.Values)
			{
				if (reward.league == league)
				{
					rewards.Add(reward);
				}
			}
		}

		rewards.Sort((x, y) => x.kills.CompareTo(y.kills));
		return rewards;
	}
}
