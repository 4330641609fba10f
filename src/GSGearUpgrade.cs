/*
 * Describes one gear level for a gear slot at a given hero rarity: its avatar, passive and stat
 * adjustments. The static helpers find rows by slot, rarity and level with a linear scan. They use
 * the character's current gear level to find its current and next upgrade, and the highest level
 * defined to find the cap.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class GSGearUpgrade : GSStaticData<GSGearUpgrade>
{
	// Every gear slot in enum order; slot values start at 1, so index 0 holds no gear.
	public static readonly GearSlot[] GEAR_SLOTS = (GearSlot[])Enum.GetValues(typeof(GearSlot));

	[JsonProperty("gearLevel")]
	public int m_GearLevel;

	[JsonProperty("gearSlot")]
	public GearSlot m_GearSlot;

	[JsonProperty("characterRarity")]
	public int m_CharacterRarity;

	[JsonProperty("gearAvatar")]
	public string m_GearAvatar = string.Empty;

	[JsonProperty("passiveID")]
	public string m_PassiveID = string.Empty;

	[JsonProperty("statAdjustments")]
	public Dictionary<StatType, float> m_StatAdjustments;

	public float GetStatAdjustment(StatType stat)
	{
		float value = 0f;
		if (m_StatAdjustments != null)
		{
			// A missing stat, or no adjustment table at all, gives 0.
			m_StatAdjustments.TryGetValue(stat, out value);
		}

		return value;
	}

	private static GSGearUpgrade Find(GearSlot slot, int rarity, int level)
	{
		if (data == null)
		{
			return null;
		}

		foreach (GSGearUpgrade upgrade in data.Values)
		{
			// All three values must match, and the first such row wins.
			if (upgrade.m_GearSlot == slot && upgrade.m_CharacterRarity == rarity && upgrade.m_GearLevel == level)
			{
				return upgrade;
			}
		}

		return null;
	}

	// Null while the hero has no gear in this slot.
	public static GSGearUpgrade GetCurrentGearUpgrade(Character character, GearSlot slot, bool logMissing = true)
	{
		int level = character.GetGearLevel(slot);
		// A level of 0 or below means no gear, so nothing is looked up or logged.
		if (level <= 0)
		{
			return null;
		}

		GSGearUpgrade upgrade = Find(slot, character.rarity, level);
		// logMissing lets callers that probe optional data skip the error log.
		if (upgrade == null && logMissing)
		{
			UnityEngine.Debug.LogError("GSGearUpgrade.GetCurrentGearUpgrade: no upgrade for slot " + slot + ", rarity " + character.rarity + ", level " + level);
		}

		return upgrade;
	}

	// Null when the slot is at its highest level.
	public static GSGearUpgrade GetNextGearUpgrade(Character character, GearSlot slot)
	{
		// Looks one past the current level: level 3 looks up 4, and a slot without gear looks up
		// level 1.
		return Find(slot, character.rarity, character.GetGearLevel(slot) + 1);
	}

	public static int GetMaxGearUpgradeLevel(Character character, GearSlot slot)
	{
		// Stays 0 when no row exists for this slot at the character's rarity.
		int max = 0;
		if (data != null)
		{
			foreach (GSGearUpgrade upgrade in data.Values)
			{
				if (upgrade.m_GearSlot == slot && upgrade.m_CharacterRarity == character.rarity && upgrade.m_GearLevel > max)
				{
					max = upgrade.m_GearLevel;
				}
			}
		}

		return max;
	}
}
