using System.Collections.Generic;

// A tournament: pvp matches with heroes capped by rarity, for a personal and a guild leaderboard.
[System.Serializable]
public class GSTournamentEvent : GSEvent<GSTournamentEvent>
{
	public int minimum_fights;
	public int stamina_item_id;
	public int stamina_max;
	public bool usesLeaderboard;
	public string mapID;
	public float powerMultiplier = 1f;
	// Both teams' skills start the tournament's battles on their cooldown.
	public bool skillsStartOnCooldown;
	public Dictionary<int, int> levelCaps = new Dictionary<int, int>();
	public Dictionary<int, int> rankCaps = new Dictionary<int, int>();
	public Dictionary<int, int> expCaps = new Dictionary<int, int>();

	private static int Cap(Dictionary<int, int> caps, int rarity)
	{
		int cap = int.MaxValue;
		if (caps != null)
		{
			caps.TryGetValue(rarity, out cap);
		}

		return cap;
	}

	public int GetLevelForRarity(int rarity)
	{
		return Cap(levelCaps, rarity);
	}

	public int GetRankForRarity(int rarity)
	{
		return Cap(rankCaps, rarity);
	}

	public int GetExpForRarity(int rarity)
	{
		return Cap(expCaps, rarity);
	}
}
