/*
 * Leaderboard event data on top of the shared event texts, with its points art, chest skin and the
 * rewards that reference it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GSLeaderboardEvent : GSEvent<GSLeaderboardEvent>
{
	public string pointsImage;
	public string pointsTooltip;
	public RewardSequenceScreen.Skintype rewardChestSkin;
	// 1: the leaderboard of that kind is not shown.
	public int hideGuild;
	public int hidePersonal;

	[JsonIgnore]
	public List<GSLeaderboardEventReward> rewards
	{
		// Rescans every reward row on each access and returns a new list in data order, so read it
		// once outside loops.
		get
		{
			List<GSLeaderboardEventReward> found = new List<GSLeaderboardEventReward>();
			if (GSStaticData<GSLeaderboardEventReward>.data != null)
			{
				foreach (GSLeaderboardEventReward reward in GSStaticData<GSLeaderboardEventReward>.data.Values)
				{
					if (reward.leaderboardEventID == id)
					{
						found.Add(reward);
					}
				}
			}

			return found;
		}
	}
}
