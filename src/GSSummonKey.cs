/*
 * Summon key rows: the item that summons, its summon group, display settings, chances per rarity
 * and hex colours for glow and particles. ByItemID goes from an item to its key.
 * KeysThatSummonHero goes the other way, first collecting the groups that hold the hero and then
 * the keys of those groups.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class GSSummonKey : GSStaticData<GSSummonKey>
{
	public int itemID;
	public string summonGroupID;
	public string prefabName;
	public string overrideDisplayGroup;
	public int hidden;
	public int sortOrder;
	public float commonChance;
	public float rareChance;
	public float veryRareChance;
	public float epicChance;
	public float legendaryChance;
	public string glowColor;
	public string particleColor;

	[JsonIgnore]
	public Color GlowColor
	{
		get { return ColorConstants.FromHex(glowColor); }
	}

	[JsonIgnore]
	public Color ParticleColor
	{
		get { return ColorConstants.FromHex(particleColor); }
	}

	public static GSSummonKey ByItemID(int itemID)
	{
		if (data == null)
		{
			return null;
		}

		foreach (GSSummonKey key in data.Values)
		{
			if (key.itemID == itemID)
			{
				return key;
			}
		}

		return null;
	}

	// The keys whose summon group holds the hero.
	public static List<GSSummonKey> KeysThatSummonHero(string characterID)
	{
		// A set, because a hero can sit in several groups and each group need only be matched
		// once.
		HashSet<string> groups = new HashSet<string>();
		if (GSStaticData<GSSummonGroup>.data != null)
		{
			foreach (GSSummonGroup group in GSStaticData<GSSummonGroup>.data.Values)
			{
				if (group.characterID == characterID)
				{
					groups.Add(group.summonGroupID);
				}
			}
		}

		List<GSSummonKey> keys = new List<GSSummonKey>();
		if (data != null)
		{
			foreach (GSSummonKey key in data.Values)
			{
				if (groups.Contains(key.summonGroupID))
				{
					keys.Add(key);
				}
			}
		}

		// Ordered by sortOrder for display.
		keys.Sort((x, y) => x.sortOrder.CompareTo(y.sortOrder));
		return keys;
	}
}
