/*
 * Holds the static row of each hero and the lookups on those rows. Rarity is an int from 1 to 5,
 * turned into lowercase names, localization suffixes and colors through the tables and properties
 * here. ByClassID and ByTokenID answer from two dictionaries built together on first use and
 * dropped by OnClearStaticCache, so after new data loads the next lookup rebuilds them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class GSCharacter : GSStaticData<GSCharacter>
{
	public static class Rarity
	{
		public const int Common = 1;
		public const int Uncommon = 2;
		public const int Rare = 3;
		public const int Epic = 4;
		public const int Legendary = 5;
	}

	// The affinity names in the order of DB.ClassDB.Affinity, less None.
	public static readonly List<string> affinities = BuildAffinities();

	/// <summary>
	/// Lowercase names keyed by rarity number; rarityNumberForName searches it the other way.
	/// </summary>
	public static readonly Dictionary<int, string> rarityNames = new Dictionary<int, string>
	{
		{ Rarity.Common, "common" },
		{ Rarity.Uncommon, "uncommon" },
		{ Rarity.Rare, "rare" },
		{ Rarity.Epic, "epic" },
		{ Rarity.Legendary, "legendary" },
	};

	/// <summary>
	/// Suffixes passed to LocUtil.LocalizeEnum, capitalized unlike rarityNames.
	/// </summary>
	public static readonly Dictionary<int, string> localizeRarityIDSuffix = new Dictionary<int, string>
	{
		{ Rarity.Common, "Common" },
		{ Rarity.Uncommon, "Uncommon" },
		{ Rarity.Rare, "Rare" },
		{ Rarity.Epic, "Epic" },
		{ Rarity.Legendary, "Legendary" },
	};

	public int classID;
	public int itemID;
	public int tokenItemID;
	public int rarity;
	public string name;
	public string displayName;
	public string story;
	public string race;
	public string affinity;
	public string image;
	public string affinityImage;
	public string bossBattleImage;
	public string rarityIcon;
	public string maxRarityIcon;
	public string resourceName;
	public int vipUnlockTier;
	public bool visible = true;
	public HeroState heroState;
	public float shopScale;
	public string role;
	public string bossIcon;
	public string quote;

	// The hero's skills by slot, and the skill a friend's copy of the hero brings.
	public string skillID1;
	public string skillID2;
	public string skillID3;
	public string skillID4;
	public string skillID5;
	public string skillID6;
	public string friendshipSkillID;

	// The village locators (1-based) where the idle hero may stand; 0 for none.
	public int villageSlot1;
	public int villageSlot2;
	public int villageSlot3;

	// Stats at power 1, before level, rank, awakening, gear and talents.
	public float baseMaxHP;
	public float baseAttackPower;
	public float baseSkillPower;
	public float baseDefense;
	public float baseCrit;
	public float baseCritDamage;
	public float baseSpeed;
	public float baseWillPower;

	private static Dictionary<int, GSCharacter> s_ByClassID = null;
	private static Dictionary<int, GSCharacter> s_ByTokenID = null;

	[JsonIgnore]
	public string localizedName
	{
		get { return LocUtil.Localize(name); }
	}

	[JsonIgnore]
	public string localizedDisplayName
	{
		get { return LocUtil.Localize(displayName); }
	}

	[JsonIgnore]
	public string localizedStory
	{
		get { return LocUtil.Localize(story); }
	}

	[JsonIgnore]
	public string localizedQuote
	{
		get { return LocUtil.Localize(quote); }
	}

	[JsonIgnore]
	public string localizedRace
	{
		get { return LocUtil.Localize(race); }
	}

	[JsonIgnore]
	public string localizedRarityName
	{
		get
		{
			string suffix = null;
			// A rarity outside 1 to 5 yields an empty string.
			return localizeRarityIDSuffix.TryGetValue(rarity, out suffix) ? LocUtil.LocalizeEnum(suffix) : string.Empty;
		}
	}

	[JsonIgnore]
	public string rarityName
	{
		get { return rarityNameForNumber(rarity); }
	}

	[JsonIgnore]
	public Color rarityColor
	{
		get { return ColorConstants.RarityColor(rarity); }
	}

	public static string rarityNameForNumber(int number)
	{
		string rarityName = null;
		return rarityNames.TryGetValue(number, out rarityName) ? rarityName : string.Empty;
	}

	public static int rarityNumberForName(string rarityName)
	{
		if (rarityName != null)
		{
			// Lowercased first, so "Epic" and "EPIC" both give 4; null or unknown names give 0.
			string lowered = rarityName.ToLower();
			foreach (KeyValuePair<int, string> entry in rarityNames)
			{
				if (entry.Value == lowered)
				{
					return entry.Key;
				}
			}
		}

		return 0;
	}

	public static GSCharacter ByClassID(int classID)
	{
		BuildIndexes();
		GSCharacter found = null;
		// Unknown ids leave found null.
		s_ByClassID.TryGetValue(classID, out found);
		return found;
	}

	public static GSCharacter ByTokenID(int tokenItemID)
	{
		BuildIndexes();
		GSCharacter found = null;
		s_ByTokenID.TryGetValue(tokenItemID, out found);
		return found;
	}

	public static bool ClassIDExists(int classID)
	{
		return ByClassID(classID) != null;
	}

	public static bool RaceExists(string race)
	{
		if (data == null)
		{
			return false;
		}

		// An exact, case-sensitive compare against each row's race, scanning all rows on each
		// call.
		foreach (GSCharacter character in data.Values)
		{
			if (character.race == race)
			{
				return true;
			}
		}

		return false;
	}

	private static List<string> BuildAffinities()
	{
		List<string> names = new List<string>();
		foreach (DB.ClassDB.Affinity affinity in System.Enum.GetValues(typeof(DB.ClassDB.Affinity)))
		{
			if (affinity != DB.ClassDB.Affinity.None)
			{
				names.Add(affinity.ToString());
			}
		}

		return names;
	}

	private static void BuildIndexes()
	{
		// A non-null s_ByClassID means both indexes exist, since they are always made and dropped
		// together.
		if (s_ByClassID != null)
		{
			return;
		}

		s_ByClassID = new Dictionary<int, GSCharacter>();
		s_ByTokenID = new Dictionary<int, GSCharacter>();

		// If data is not loaded yet the indexes stay empty, and lookups return null until
		// OnClearStaticCache resets them.
		if (data == null)
		{
			return;
		}

		foreach (GSCharacter character in data.Values)
		{
			// A duplicate classID keeps the row seen last.
			s_ByClassID[character.classID] = character;
			// 0 means no token, so ByTokenID(0) never finds a row.
			if (character.tokenItemID != 0)
			{
				s_ByTokenID[character.tokenItemID] = character;
			}
		}
	}

	protected override void OnClearStaticCache()
	{
		// Nulling both forces the next lookup to rebuild from the current data.
		s_ByClassID = null;
		s_ByTokenID = null;
	}
}
