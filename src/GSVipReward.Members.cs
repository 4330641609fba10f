using System.Collections.Generic;
using Newtonsoft.Json;

// A VIP reward, collected once the player's VIP points reach RequiredPoints. A reward at a tier's
// points is that tier's reward.
public partial class GSVipReward
{
	[JsonProperty("requiredPoints")]
	public int RequiredPoints;

	[JsonProperty("rewardItemMpNameID")]
	public string RewardItemMpNameID;

	[JsonProperty("rewardIcon")]
	public string RewardIcon;

	[JsonProperty("rewardChestSkin")]
	[JsonConverter(typeof(RewardChestSkinConverter))]
	public RewardSequenceScreen.Skintype RewardChestSkin = RewardSequenceScreen.Skintype.None;

	[JsonProperty("showAboveProgressBar")]
	public bool ShowAboveProgressBar;

	[JsonProperty("aboveProgressBarText")]
	private string m_AboveProgressBarText;

	[JsonProperty("aboveProgressBarImage")]
	private string m_AboveProgressBarImage;

	[JsonIgnore]
	public bool IsTierReward
	{
		get
		{
			GSVipTier tier = GSVipTier.GetTierForPoints(RequiredPoints);
			return tier != null && tier.RequiredPoints == RequiredPoints;
		}
	}

	// The tier whose row of the VIP track (VipTierWidget: the tier to the next) holds the reward: a tier's
	// reward ends the row of the tier below it; null for the row below the first tier.
	public GSVipTier GetTier()
	{
		return GSVipTier.GetTierForPoints(RequiredPoints - 1);
	}

	public string GetAboveProgressBarText()
	{
		return LocUtil.Localize(m_AboveProgressBarText);
	}

	public string GetAboveProgressBarImage()
	{
		return m_AboveProgressBarImage;
	}

	// The one item the reward gives, if it gives one.
	private GSItem GetSingleItem()
	{
		List<GSItemMultipurpose> rows = GSItemMultipurpose.ByNameID(RewardItemMpNameID);
		return rows != null && rows.Count == 1 ? GSItem.ByNameId(rows[0].item_nameid) : null;
	}

	public bool IsCharacter()
	{
		GSItem item = GetSingleItem();
		return item != null && item.category == (int)ItemCategory.Unit;
	}

	public bool IsCharacterToken()
	{
		GSItem item = GetSingleItem();
		return item != null && item.category == (int)ItemCategory.UnitPiece;
	}

	// The hero the reward gives, or whose token it gives.
	public GSCharacter GetCharacterData()
	{
		GSItem item = GetSingleItem();
		if (item == null)
		{
			return null;
		}

		if (item.category == (int)ItemCategory.UnitPiece)
		{
			return GSCharacter.ByTokenID(item.ID);
		}

		List<GSItemAttributes> attributes = DB.ItemDB.GetItemAttributes(item.ID);
		return attributes.Count > 0 ? GSCharacter.ByClassID(attributes[0].val1) : null;
	}

	public static GSVipReward[] GetSortedRewards()
	{
		List<GSVipReward> rewards = data != null ? new List<GSVipReward>(data.Values) : new List<GSVipReward>();
		rewards.Sort((x, y) => x.RequiredPoints.CompareTo(y.RequiredPoints));
		return rewards.ToArray();
	}

	public static GSVipReward[] GetRewardsInRange(int minPoints, int maxPoints)
	{
		List<GSVipReward> inRange = new List<GSVipReward>();
		foreach (GSVipReward reward in GetSortedRewards())
		{
			if (reward.RequiredPoints >= minPoints && reward.RequiredPoints <= maxPoints)
			{
				inRange.Add(reward);
			}
		}

		return inRange.ToArray();
	}

	// The points of the reward before this one; 0 for the first.
	public int GetPreviousRewardRequiredPoints()
	{
		int previous = 0;
		foreach (GSVipReward reward in GetSortedRewards())
		{
			if (reward.RequiredPoints >= RequiredPoints)
			{
				break;
			}

			previous = reward.RequiredPoints;
		}

		return previous;
	}
}
