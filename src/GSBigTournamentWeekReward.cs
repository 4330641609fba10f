/*
 * Groups tournament reward rows by season in a static dictionary that is built on first use and
 * then searched by player rank. GetRewardsForSeason builds it if needed, and OnClearStaticCache
 * empties it so the next lookup builds it again.
 */
using Core;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GSBigTournamentWeekReward : GSStaticData<GSBigTournamentWeekReward>
{
    public static Dictionary<int, SeasonRewards> s_SeasonRewards;

    public int seasonID;
    public int itemID;
    public int awardBadgeID;
    public int rankMin;
    public string rankText;
    public string  bannerColor;
    public int useFX = 0;

    /// <summary>
    /// Only a stored value of 1 turns effects on.
    /// </summary>
    public bool UseFX { get { return useFX == 1; } }

    public static void Init()
    {
        // The dictionary is built only when it is null or empty, so a filled dictionary is never
        // built again.
        if(null == s_SeasonRewards || s_SeasonRewards.Count <= 0)
        {
            s_SeasonRewards = new Dictionary<int, SeasonRewards>();

            foreach (GSBigTournamentWeekReward reward in data.Values)
            {
                // The first row of a season makes its entry, and later rows are added in the order
                // data.Values gives them.
                if(!s_SeasonRewards.ContainsKey(reward.seasonID) || null == s_SeasonRewards[reward.seasonID])
                {
                    SeasonRewards sr = new SeasonRewards();
                    sr.InitWithReward(reward);
                    s_SeasonRewards.Add(reward.seasonID, sr);
                }
                else
                {
                    s_SeasonRewards[reward.seasonID].AddReward(reward);
                }
            }
            
        }
    }

    public static SeasonRewards GetRewardsForSeason(int id)
    {
        // A missing season calls Init, but Init does nothing when the dictionary already holds
        // entries, so the season stays missing.
        if(null == s_SeasonRewards || !s_SeasonRewards.ContainsKey(id))
        {
            Init();
        }

		SeasonRewards returnVal = null;
		// TryGetValue leaves returnVal null for a season that is not found.
		s_SeasonRewards.TryGetValue(id, out returnVal);
		return returnVal;
    }

	    protected override	void	OnClearStaticCache()
	{
		base.OnClearStaticCache();

		if (s_SeasonRewards != null)
			s_SeasonRewards.Clear();
	}

    public Color GetBannerColor()
    {
        return (ColorConstants.FromHex(bannerColor));
    }

    public class SeasonRewards
    {
        public int seasonID;
        public List<GSBigTournamentWeekReward> rewards = new List<GSBigTournamentWeekReward>();
        

        public void InitWithReward(GSBigTournamentWeekReward reward)
        {
            seasonID = reward.seasonID;
            rewards.Add(reward);
        }

        public void AddReward(GSBigTournamentWeekReward reward)
        {
            rewards.Add(reward);
        }

        public int GetRewardIDForRank(int rank)
        {
            for (int i = 0; i < rewards.Count; i++)
            {
                // Returns the first reward whose rankMin is at least the rank, and a rankMin of 0
                // matches any rank. Example: with rankMin 10 then 50, rank 30 skips the first and
                // gets the second.
                if (rank <= rewards[i].rankMin || rewards[i].rankMin == 0) return rewards[i].itemID;
            }
            // 0 means no reward row fits this rank.
            return 0;
        }
    }
}
