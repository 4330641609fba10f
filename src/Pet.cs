/*
 * Models an owned pet. Its plain fields are filled from JSON by Newtonsoft, and its [JsonIgnore]
 * properties read through a static pet (GSPet) looked up by itemID and cached. When no static pet
 * matches, they fall back to empty strings, 0, white or null. equippedTo resolves unitID against
 * the current user's units, and passiveSkill builds a Skill from the static skill and that hero
 * once both exist, then keeps it. FromServer drops pets whose itemID has no static pet, and
 * FromStatic builds one directly from a GSPet.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The three slots are numbered 0 to 2.
/// </summary>
public enum PetStatSlot
{
	Primary = 0,
	Secondary,
	Tertiary,
}

/// <summary>
/// None is 0, the default of an unset field; Pet stores these values as ints in primaryStat,
/// secondaryStat and tertiaryStat.
/// </summary>
public enum PetStatType
{
	None = 0,
	Attack,
	Defense,
	Health,
	Skill,
}

// A pet the player owns: the server's record of it and what the static pet (GSPet) says.
public class Pet
{
	/// <summary>
	/// One stat of a pet; Pet keeps a list of these in stats.
	/// </summary>
	public class Stat
	{
		public PetStatType type;
		public float amount;
		public float maxAmount;
		public float maxAmountForLegendaryPrimary;
		public bool isPercent;
		public string icon;
		public string statBarName;
		public string tooltipIDForPetStatType;
		public PetStatSlot slot;

		public Stat()
		{
		}

		// The pet's stat of that type in that slot; a blank stat of the type without a pet.
		public Stat(Pet pet, PetStatSlot slot, PetStatType type)
		{
			this.slot = slot;
			this.type = type;
			// Copies from the first stat in pet.stats whose type matches, while slot always comes
			// from the argument. With no pet, no list or no match, the numbers stay 0, isPercent
			// stays false and the strings stay null.
			Stat owned = pet != null && pet.stats != null ? pet.stats.Find(stat => stat.type == type) : null;
			if (owned != null)
			{
				amount = owned.amount;
				maxAmount = owned.maxAmount;
				maxAmountForLegendaryPrimary = owned.maxAmountForLegendaryPrimary;
				isPercent = owned.isPercent;
				icon = owned.icon;
				statBarName = owned.statBarName;
				tooltipIDForPetStatType = owned.tooltipIDForPetStatType;
			}
		}

		/// <summary>
		/// Maps each pet stat to its hero StatType; None and any unlisted value give StatType.none.
		/// </summary>
		public static StatType GetStatTypeForPetStatType(PetStatType petStatType)
		{
			switch (petStatType)
			{
			case PetStatType.Attack:
				return StatType.attackPower;
			case PetStatType.Defense:
				return StatType.defense;
			case PetStatType.Health:
				return StatType.maxHp;
			case PetStatType.Skill:
				return StatType.skillPower;
			default:
				return StatType.none;
			}
		}
	}

	public int petID;
	public int itemID;
	public int unitID;
	public int level;
	public int primaryStat;
	public int secondaryStat;
	public int tertiaryStat;
	public int timesEquipped;
	public bool active;
	public int upgradeCost;
	public float sellPrice;
	/// <summary>
	/// Starts as an empty list, and the Stat constructor also copes with a null list.
	/// </summary>
	public List<Stat> stats = new List<Stat>();

	/// <summary>
	/// [JsonIgnore] keeps these caches out of serialized JSON.
	/// </summary>
	[JsonIgnore]
	private GSPet m_StaticPet;
	[JsonIgnore]
	private Skill m_PassiveSkill;

	[JsonIgnore]
	public GSPet staticPet
	{
		get
		{
			// Caches a successful lookup. A miss leaves the field null, so the lookup repeats on
			// every read until one succeeds.
			if (m_StaticPet == null)
			{
				m_StaticPet = GSPet.ByItemID(itemID);
			}

			return m_StaticPet;
		}
	}

	[JsonIgnore]
	public string id
	{
		// Each forwarding property returns a fallback when itemID has no static pet, so reading it
		// never throws for a missing static pet.
		get { return staticPet != null ? staticPet.id : string.Empty; }
	}

	[JsonIgnore]
	public string image
	{
		get { return staticPet != null ? staticPet.image : string.Empty; }
	}

	[JsonIgnore]
	public string prefab
	{
		get { return staticPet != null ? staticPet.prefab : string.Empty; }
	}

	[JsonIgnore]
	public float prefabYOffset
	{
		get { return staticPet != null ? staticPet.prefabYOffset : 0f; }
	}

	[JsonIgnore]
	public string localizedName
	{
		get { return staticPet != null ? staticPet.localizedName : string.Empty; }
	}

	[JsonIgnore]
	public string localizedRarity
	{
		get { return staticPet != null ? staticPet.localizedRarity : string.Empty; }
	}

	[JsonIgnore]
	public string rarity
	{
		get { return staticPet != null ? staticPet.rarity : string.Empty; }
	}

	[JsonIgnore]
	public string race
	{
		get { return staticPet != null ? staticPet.race : string.Empty; }
	}

	[JsonIgnore]
	public string rarityIcon
	{
		get { return staticPet != null ? staticPet.rarityIcon : string.Empty; }
	}

	[JsonIgnore]
	public Color rarityColor
	{
		get { return staticPet != null ? staticPet.rarityColor : Color.white; }
	}

	[JsonIgnore]
	public GSSkill staticSkill
	{
		// Null when there is no static pet or when its skillID is not a known skill.
		get { return staticPet != null && GSSkill.IDExists(staticPet.skillID) ? GSSkill.ByID(staticPet.skillID) : null; }
	}

	// The hero wearing the pet; null while it is not equipped.
	[JsonIgnore]
	public Character equippedTo
	{
		get
		{
			Character unit = null;
			// A unitID of 0 or below, or no current user, gives null; TryGetValue also leaves unit
			// null when the id is missing.
			if (unitID > 0 && BlitzHelper.currentUser != null)
			{
				BlitzHelper.currentUser.units.TryGetValue(unitID, out unit);
			}

			return unit;
		}
	}

	[JsonIgnore]
	public Skill passiveSkill
	{
		get
		{
			// Built only when both a static skill and a wearer exist; once built, later reads
			// return the same Skill as is.
			if (m_PassiveSkill == null && staticSkill != null && equippedTo != null)
			{
				m_PassiveSkill = Skill.FromStaticSkill(staticSkill, equippedTo, -1);
			}

			return m_PassiveSkill;
		}
	}

	// The server's pet, if this version of the game knows its static pet; otherwise null.
	public static Pet FromServer(Pet serverPet)
	{
		// Returns the same object it was given, not a copy.
		if (serverPet == null || serverPet.staticPet == null)
		{
			return null;
		}

		return serverPet;
	}

	public static Pet FromStatic(GSPet staticPet, int itemID, int unitID, PetStatType primaryStat, PetStatType secondaryStat, PetStatType tertiaryStat, int level)
	{
		Pet pet = new Pet();
		// Setting the cache directly makes staticPet return the given GSPet without a lookup. The
		// stat types are stored as their int values, and stats stays empty.
		pet.m_StaticPet = staticPet;
		pet.itemID = itemID;
		pet.unitID = unitID;
		pet.primaryStat = (int)primaryStat;
		pet.secondaryStat = (int)secondaryStat;
		pet.tertiaryStat = (int)tertiaryStat;
		pet.level = level;
		return pet;
	}
}
