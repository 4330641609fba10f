using System.Collections.Generic;
using Newtonsoft.Json;

// A VIP tier, reached at RequiredPoints VIP points. The tiers, sorted by their points, are the
// VIP levels 1, 2, 3 ...
[System.Serializable]
public class GSVipTier : GSStaticData<GSVipTier>
{
	[JsonProperty("requiredPoints")]
	public int RequiredPoints;

	private static GSVipTier[] s_SortedTiers = null;

	public static int MaxLevel
	{
		get { return GetSortedTiers().Length; }
	}

	public static GSVipTier[] GetSortedTiers()
	{
		if (s_SortedTiers == null)
		{
			List<GSVipTier> tiers = data != null ? new List<GSVipTier>(data.Values) : new List<GSVipTier>();
			tiers.Sort((x, y) => x.RequiredPoints.CompareTo(y.RequiredPoints));
			s_SortedTiers = tiers.ToArray();
		}

		return s_SortedTiers;
	}

	public static GSVipTier GetTierByIndex(int index)
	{
		GSVipTier[] tiers = GetSortedTiers();
		return index >= 0 && index < tiers.Length ? tiers[index] : null;
	}

	// The highest tier that the points reach; null below the first.
	public static GSVipTier GetTierForPoints(int points)
	{
		GSVipTier[] tiers = GetSortedTiers();
		for (int i = tiers.Length - 1; i >= 0; --i)
		{
			if (points >= tiers[i].RequiredPoints)
			{
				return tiers[i];
			}
		}

		return null;
	}

	public int GetSortedIndex()
	{
		return System.Array.IndexOf(GetSortedTiers(), this);
	}

	// Null for the last tier.
	public GSVipTier GetNextTier()
	{
		return GetTierByIndex(GetSortedIndex() + 1);
	}

	public GSVipReward GetTierReward()
	{
		foreach (GSVipReward reward in GSVipReward.GetSortedRewards())
		{
			if (reward.RequiredPoints == RequiredPoints)
			{
				return reward;
			}
		}

		return null;
	}

	protected override void OnClearStaticCache()
	{
		s_SortedTiers = null;
	}
}
