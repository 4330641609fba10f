/*
 * Tiers of a raid event's boost, each covering a range of boost levels with a multiplier, a decay
 * period and a skill. The static lookups scan every loaded row for the event's id on each call.
 * GetTierForLevel and GetMaxLevelForEvent both work on the sorted list that ByEventID builds.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GSRaidEventBoostTier : GSStaticData<GSRaidEventBoostTier>
{
	[JsonProperty("eventID")]
	public string EventID;

	[JsonProperty("minLevel")]
	public int MinLevel;

	[JsonProperty("maxLevel")]
	public int MaxLevel;

	[JsonProperty("multiplier")]
	public float Multiplier;

	// Seconds for the boost to fall one level.
	[JsonProperty("decayPeriod")]
	public int DecayPeriod;

	// The passive skill the boost gives the player's heroes in the raid's battles.
	[JsonProperty("boostSkillID")]
	public string BoostSkillID;

	[JsonIgnore]
	public GSSkill BoostStaticSkill
	{
		// IDExists is checked first so that an unknown skill id yields null.
		get { return GSStaticData<GSSkill>.IDExists(BoostSkillID) ? GSStaticData<GSSkill>.ByID(BoostSkillID) : null; }
	}

	public static List<GSRaidEventBoostTier> ByEventID(string eventID)
	{
		List<GSRaidEventBoostTier> tiers = new List<GSRaidEventBoostTier>();
		// With no data loaded the result is an empty list.
		if (data != null)
		{
			foreach (GSRaidEventBoostTier tier in data.Values)
			{
				if (tier.EventID == eventID)
				{
					tiers.Add(tier);
				}
			}
		}

		// Sorted by MinLevel, so GetTierForLevel returns the lowest tier whose range holds the
		// level.
		tiers.Sort((x, y) => x.MinLevel.CompareTo(y.MinLevel));
		return tiers;
	}

	public static GSRaidEventBoostTier GetTierForLevel(string eventID, int level)
	{
		foreach (GSRaidEventBoostTier tier in ByEventID(eventID))
		{
			// Both ends are inclusive: with tiers 1-5 and 6-10, level 5 gets the first and level 6
			// the second; a level outside every range gets null.
			if (level >= tier.MinLevel && level <= tier.MaxLevel)
			{
				return tier;
			}
		}

		return null;
	}

	public static int GetMaxLevelForEvent(string eventID)
	{
		// Stays 0 when the event has no tiers.
		int max = 0;
		foreach (GSRaidEventBoostTier tier in ByEventID(eventID))
		{
			if (tier.MaxLevel > max)
			{
				max = tier.MaxLevel;
			}
		}

		return max;
	}
}
