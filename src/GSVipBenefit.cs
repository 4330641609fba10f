using System.Collections.Generic;
using Newtonsoft.Json;

// A benefit that a VIP tier unlocks. A player holds the benefits of every tier that his points
// reach.
[System.Serializable]
public class GSVipBenefit : GSStaticData<GSVipBenefit>
{
	public enum BenefitType
	{
		NONE = 0,
		DailyLoginCoins,
		DailyLoginCrowns,
		TimedKey,
		BattleSpeed,
		ElitePortal,
		MaxFriendCount,
		MaxTowerFloorSkipCount,
		PlayerAvatarFrame,
		ShopItemLimit,
		ShopItemWeight,
	}

	[JsonProperty("benefit")]
	public BenefitType Benefit;

	[JsonProperty("vipTierID")]
	public string VipTierID;

	[JsonProperty("intVariable")]
	public int IntVariable;

	[JsonProperty("floatVariable")]
	public float FloatVariable;

	[JsonProperty("stringVariable")]
	public string StringVariable;

	[JsonIgnore]
	public GSVipTier UnlockTier
	{
		get { return GSVipTier.IDExists(VipTierID) ? GSVipTier.ByID(VipTierID) : null; }
	}

	public int GetRequiredPoints()
	{
		GSVipTier tier = UnlockTier;
		return tier != null ? tier.RequiredPoints : 0;
	}

	public string GetLocalizedDescription()
	{
		GSVipBenefitData benefitData = GSVipBenefitData.ByBenefitType(Benefit);
		return benefitData != null ? LocUtil.Localize(benefitData.DescriptionLocKey, IntVariable, FloatVariable) : string.Empty;
	}

	public string GetLocalizedLongDescription()
	{
		GSVipBenefitData benefitData = GSVipBenefitData.ByBenefitType(Benefit);
		return benefitData != null ? LocUtil.Localize(benefitData.LongDescriptionLocKey, IntVariable, FloatVariable) : string.Empty;
	}

	// Display order: the benefit type's display priority, then the points that unlock it.
	public static int Compare(GSVipBenefit x, GSVipBenefit y)
	{
		GSVipBenefitData xData = GSVipBenefitData.ByBenefitType(x.Benefit);
		GSVipBenefitData yData = GSVipBenefitData.ByBenefitType(y.Benefit);
		int xPriority = xData != null ? xData.DisplayPrioroty : 0;
		int yPriority = yData != null ? yData.DisplayPrioroty : 0;
		if (xPriority != yPriority)
		{
			return xPriority.CompareTo(yPriority);
		}

		return x.GetRequiredPoints().CompareTo(y.GetRequiredPoints());
	}

	// Every benefit of the type, by the points that unlock it.
	public static GSVipBenefit[] ByBenefitType(BenefitType type)
	{
		List<GSVipBenefit> benefits = new List<GSVipBenefit>();
		if (data != null)
		{
			foreach (GSVipBenefit benefit in data.Values)
			{
				if (benefit.Benefit == type)
				{
					benefits.Add(benefit);
				}
			}
		}

		benefits.Sort((x, y) => x.GetRequiredPoints().CompareTo(y.GetRequiredPoints()));
		return benefits.ToArray();
	}

	public static GSVipBenefit[] GetCumulativeBenefitsOfType(BenefitType type, int points)
	{
		List<GSVipBenefit> unlocked = new List<GSVipBenefit>();
		foreach (GSVipBenefit benefit in ByBenefitType(type))
		{
			if (benefit.GetRequiredPoints() <= points)
			{
				unlocked.Add(benefit);
			}
		}

		return unlocked.ToArray();
	}

	// The benefit of the highest tier that the points reach; null if none is reached. With a
	// stringVariable, only the benefits for that (a shop item, a key ...) count.
	public static GSVipBenefit GetHighestBenefitOfType(BenefitType type, int points, string stringVariable = null)
	{
		GSVipBenefit highest = null;
		foreach (GSVipBenefit benefit in ByBenefitType(type))
		{
			if (stringVariable != null && benefit.StringVariable != stringVariable)
			{
				continue;
			}

			if (benefit.GetRequiredPoints() <= points)
			{
				highest = benefit;
			}
		}

		return highest;
	}

	// The first benefit of the type that the points do not reach yet; null if all are reached.
	public static GSVipBenefit GetNextBenefitOfType(BenefitType type, int points)
	{
		foreach (GSVipBenefit benefit in ByBenefitType(type))
		{
			if (benefit.GetRequiredPoints() > points)
			{
				return benefit;
			}
		}

		return null;
	}

	public static GSVipBenefit GetFinalBenefitOfType(BenefitType type)
	{
		GSVipBenefit[] benefits = ByBenefitType(type);
		return benefits.Length > 0 ? benefits[benefits.Length - 1] : null;
	}
}
