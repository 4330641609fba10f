/*
 * Stores gear upgrade costs per gear level, slot and character rarity. It resolves the essence
 * item for an affinity, given as an enum or as a string. A lazily built index keyed by the level,
 * slot and rarity triple lets GetRequirements find the record for that triple. The index is built
 * on first lookup or in PostRuntimeFillComplete. ClearStaticCache drops it before calling the
 * base.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class GSGearUpgradeRequirement : GSStaticData<GSGearUpgradeRequirement>
{
    #region PUBLIC_FIELDS

    [JsonProperty("gearLevel")]
    public int m_GearLevel;
    [JsonProperty("gearSlot")]
    public GearSlot m_GearSlot;
    /// <summary>
    /// Records without characterRarity keep -1, so they are found only by a GetRequirements call
    /// that passes rarity -1.
    /// </summary>
    [JsonProperty("characterRarity")]
    public int m_CharacterRarity = -1;
    [JsonProperty("requiredSlotFragments")]
    public int m_RequiredSlotFragments;
    [JsonProperty("requiredPropertyEssences")]
    public int m_RequiredPropertyEssences;
    [JsonProperty("slotFragmentItemID")]
    public string m_SlotFragmentItemID = string.Empty;
    [JsonProperty("darkEssenceItemID")]
    public string m_DarkEssenceItemID = string.Empty;
    [JsonProperty("elementalEssenceItemID")]
    public string m_ElementalEssenceItemID = string.Empty;
    [JsonProperty("gaeaEssenceItemID")]
    public string m_GaeaEssenceItemID = string.Empty;
    [JsonProperty("mirrorEssenceItemID")]
    public string m_MirrorEssenceItemID = string.Empty;
    [JsonProperty("wyldEssenceItemID")]
    public string m_WyldEssenceItemID = string.Empty;
    [JsonProperty("requiredForgeDust")]
    public int m_RequiredForgeDust;

    #endregion

    /// <summary>
    /// Used as a dictionary key with default struct equality and hashing, so two keys match only
    /// when level, slot and rarity are all equal.
    /// </summary>
    private struct UpgradeLookup
    {
        private int m_Level;
        private GearSlot m_Slot;
        private int m_Rarity;

        public UpgradeLookup(int level, GearSlot slot, int rarity)
        {
            m_Level = level;
            m_Slot  = slot;
            m_Rarity = rarity;
        }
    }

    private static Dictionary<UpgradeLookup, string> s_GearUpgradeRequirementIDs = null;

    /// <summary>
    /// Any affinity value not listed in the switch returns an empty string.
    /// </summary>
    public string GetEssenceIdForAffinity(DB.ClassDB.Affinity affinity)
    {
        switch (affinity)
        {
            case DB.ClassDB.Affinity.Dark:
                return m_DarkEssenceItemID;
            case DB.ClassDB.Affinity.Elemental:
                return m_ElementalEssenceItemID;
            case DB.ClassDB.Affinity.Gaea:
                return m_GaeaEssenceItemID;
            case DB.ClassDB.Affinity.Mirror:
                return m_MirrorEssenceItemID;
            case DB.ClassDB.Affinity.Wyld:
                return m_WyldEssenceItemID;
        }

        return string.Empty;
    }

    public string GetEssenceIdForAffinity(string affinity)
    {
        // Matching is case-insensitive through ToLower, so "Dark" and "DARK" both return the dark
        // essence id; any other text returns an empty string.
        if (string.Equals(affinity.ToLower(), "dark"))
            return m_DarkEssenceItemID;
        else if (string.Equals(affinity.ToLower(), "elemental"))
            return m_ElementalEssenceItemID;
        else if (string.Equals(affinity.ToLower(), "gaea"))
            return m_GaeaEssenceItemID;
        else if (string.Equals(affinity.ToLower(), "mirror"))
            return m_MirrorEssenceItemID;
        else if (string.Equals(affinity.ToLower(), "wyld"))
            return m_WyldEssenceItemID;

        return string.Empty;
    }

    public static GSGearUpgradeRequirement GetRequirements(int level, GearSlot slot, int rarity)
    {
        if (s_GearUpgradeRequirementIDs == null)
            Initialize();

        var lookup = new UpgradeLookup(level, slot, rarity);
        var gearUpgradeID = string.Empty;
        // On a miss gearUpgradeID becomes null, and the method then returns null.
        s_GearUpgradeRequirementIDs.TryGetValue(lookup, out gearUpgradeID);

        if (!string.IsNullOrEmpty(gearUpgradeID) && data.ContainsKey(gearUpgradeID))
            return data[gearUpgradeID];
        else
            return null;
    }

    private static void Initialize()
    {
        s_GearUpgradeRequirementIDs = new Dictionary<UpgradeLookup, string>();
        foreach (var staticData in data.Values)
        {
            var lookup = new UpgradeLookup(staticData.m_GearLevel, staticData.m_GearSlot, staticData.m_CharacterRarity);
            // When two records share a triple, the first one met in data.Values order is kept and
            // later ones are only warned about.
            if (s_GearUpgradeRequirementIDs.ContainsKey(lookup))
            {
                Debug.LogWarning(string.Format("[GSGearUpgradeRequirement] Redundant entry! level: {0}, slot: {1}, rarity: {2}", staticData.m_GearLevel, staticData.m_GearSlot, staticData.m_CharacterRarity));
                continue;
            }

            s_GearUpgradeRequirementIDs.Add(lookup, staticData.id);
        }
    }

    public override void PostRuntimeFillComplete()
    {
        // Builds the index as soon as filling completes, so the first GetRequirements call does
        // not pay for it.
        if (s_GearUpgradeRequirementIDs == null)
            Initialize();
    }

    public override void ClearStaticCache()
    {
        s_GearUpgradeRequirementIDs = null;
        base.ClearStaticCache();
    }
}
