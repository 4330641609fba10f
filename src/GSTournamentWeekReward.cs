using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Represents a single tournament tier's rewards for a certain rank range
/// </summary>
[System.Serializable]
public class GSTournamentWeekReward : GSStaticData<GSTournamentWeekReward>
{
    /// <summary>
    /// Number of columns per line that should appear in the tournament reward data file
    /// </summary>
    public static readonly int s_RewardColumns = 3;

    /// <summary>
    /// Tournament tier that the reward applies to
    /// </summary>
    public int tier;

    /// <summary>
    /// Item ID of the reward
    /// </summary>
    public int itemID;

    /// <summary>
    /// Number of coins of the reward
    /// </summary>
    public int coins;

    /// <summary>
    /// Number of crowns of the reward
    /// </summary>
    public int crowns;

    /// <summary>
    /// Minimum rank that is eligible for this reward tier
    /// </summary>
    public int rankMin;

    /// <summary>
    /// Maximum rank that is eligible for this reward tier
    /// </summary>
    public int rankMax;

    // Static cache to avoid iteration every time we need to get data
    static Dictionary<int, List<GSTournamentWeekReward>> s_RewardsForTier;

    /// <summary>
    /// Grabs the corresponding tournament data for a specific tier
    /// </summary>
    /// <returns>A list of reward entries. Null if tier is not found.</returns>
    /// <param name="forTier">For tier.</param>
    public static List<GSTournamentWeekReward> GetTournamentRewards(int forTier)
    {
        // A cache that exists but is empty is rebuilt as well, so an empty data set is re-scanned
        // on every call until data arrives.
        if (s_RewardsForTier == null
            || s_RewardsForTier.Count < 1)
        {
            FillRewardData();
        }

        // Entries within a tier keep the order of data.Values; no sorting by rank range is done
        // here.
        if (s_RewardsForTier.ContainsKey(forTier))
        {
            return s_RewardsForTier[forTier];
        }
        else
        {
            Debug.LogError(string.Format(CultureInfo.InvariantCulture, "GSTournamentWeekReward.GetTournamentRewards - tier {0} does not exist!", forTier));
            // Callers must handle null for an unknown tier; no empty list is returned.
            return null;
        }
    }
    

    /// <summary>
    /// Override this to handle post runtime fill data.
    /// </summary>
    public override void PostRuntimeFillComplete()
    {
        // Rebuilds the tier cache from the newly filled data before the base class completes its
        // own post-fill work.
        FillRewardData();

        base.PostRuntimeFillComplete();
    }

    /// <summary>
    /// Clears the static cache so we don't potentially see old data
    /// </summary>
    public override void ClearStaticCache()
    {
        // Setting null rather than clearing forces the next lookup to rebuild from current data.
        s_RewardsForTier = null;

        base.ClearStaticCache();
    }

    //============================================================
    // Private methods
    //============================================================
    // Fills the data for cached lookup
    private static void FillRewardData()
    {
        // Data must be loaded before grouping, otherwise the cache would be built from an empty or
        // stale set.
        EnsureLoadedFromBinary();

        // A fresh dictionary replaces any earlier cache, so repeated fills never duplicate
        // entries.
        s_RewardsForTier = new Dictionary<int, List<GSTournamentWeekReward>>();

        // Groups every entry by tier; several rank ranges for one tier end up in the same list.
        foreach (GSTournamentWeekReward reward in data.Values)
        {
            if (s_RewardsForTier.ContainsKey(reward.tier))
            {
                s_RewardsForTier[reward.tier].Add(reward);
            }
            else
            {
                var tierRewards = new List<GSTournamentWeekReward>();
                tierRewards.Add(reward);
                s_RewardsForTier.Add(reward.tier, tierRewards);
            }
        }
    }
}
