/*
 * Describes one rule that limits which characters qualify, keyed by class ID, rarity, affinity or
 * race, and tests a GSCharacter against it. Each kind of rule is a private nested subclass, so
 * callers create rules only through the static From factories or parse one with
 * FromRestrictionString, and read the stored value back through the Get helpers. Every subclass
 * reports a RestrictionType and a RestrictionID, and keeps its value in a JsonProperty field.
 */
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public abstract class CharacterRestriction
{
    [System.Serializable]
    private class ClassIdRestriction : CharacterRestriction
    {
        [JsonProperty("classID")]
        private int m_ClassID;

        public ClassIdRestriction(int classID)
        {
            m_ClassID = classID;
        }

        [JsonIgnore]
        public int ClassID { get { return m_ClassID; } }

        /// <summary>
        /// A character passes only when its classID matches and its id also equals the id that
        /// RestrictionID resolves from that class ID; if either check fails, this returns true,
        /// meaning restricted.
        /// </summary>
        public override bool IsCharacterRestricted(GSCharacter character)
        {
            return (character.classID != m_ClassID || character.id != RestrictionID);
        }

        /// <summary>
        /// Looks the character up again on every read and returns Core.Str.EMPTY when no character
        /// has this class ID.
        /// </summary>
        public override string RestrictionID
        {
            get
            {
                GSCharacter character = GSCharacter.ByClassID(m_ClassID);
                return (null != character) ? character.id : Core.Str.EMPTY;
            }
        }

        public override CharacterRestrictionType RestrictionType
        {
            get { return CharacterRestrictionType.Character; }
        }
    }

    [System.Serializable]
    private class RarityRestriction : CharacterRestriction
    {
        [JsonProperty("rarity")]
        private int m_Rarity;
        public RarityRestriction(int rarity)
        {
            m_Rarity = rarity;
        }

        [JsonIgnore]
        public int Rarity { get { return m_Rarity; } }

        /// <summary>
        /// Restricts any character whose rarity, cast to int, differs from the stored number.
        /// </summary>
        public override bool IsCharacterRestricted(GSCharacter character)
        {
            return !((int)character.rarity == m_Rarity);
        }

        public override string RestrictionID
        {
            // Reports the rarity's name from GSCharacter.rarityNameForNumber, not the number.
            get { return GSCharacter.rarityNameForNumber(m_Rarity); }
        }

        public override CharacterRestrictionType RestrictionType
        {
            get { return CharacterRestrictionType.Rarity; }
        }
    }

    [System.Serializable]
    private class AffinityRestriction : CharacterRestriction
    {
        [JsonProperty("affinity")]
        private string m_Affinity;
        public AffinityRestriction(string affinity)
        {
            m_Affinity = affinity;
        }

        [JsonIgnore]
        public string Affinity { get { return m_Affinity; } }

        /// <summary>
        /// Uses an exact, case-sensitive string comparison against the character's affinity.
        /// </summary>
        public override bool IsCharacterRestricted(GSCharacter character)
        {
            return (character.affinity != m_Affinity);
        }

        public override string RestrictionID
        {
            get { return m_Affinity; }
        }

        public override CharacterRestrictionType RestrictionType
        {
            get { return CharacterRestrictionType.Affinity; }
        }
    }

    [System.Serializable]
    private class RaceRestriction : CharacterRestriction
    {
        [JsonProperty("race")]
        private string m_Race;
        public RaceRestriction(string race)
        {
            m_Race = race;
        }

        [JsonIgnore]
        public string Race { get { return m_Race; } }

        /// <summary>
        /// Uses the same exact string comparison as the affinity rule, applied to race.
        /// </summary>
        public override bool IsCharacterRestricted(GSCharacter character)
        {
            return (character.race != m_Race);
        }

        public override string RestrictionID
        {
            get { return m_Race; }
        }

        public override CharacterRestrictionType RestrictionType
        {
            get { return CharacterRestrictionType.Race; }
        }
    }

    /// <summary>
    /// True means the character does not satisfy the rule.
    /// </summary>
    public abstract bool IsCharacterRestricted(GSCharacter character);
    public abstract string RestrictionID { get; }
    public abstract CharacterRestrictionType RestrictionType { get; }
    /// <summary>
    /// Tries interpretations in a fixed order and returns the first that fits: a number that is an
    /// existing class ID, then a character ID, an affinity ID, a rarity name and finally a race. A
    /// string that is valid both as a character ID and as an affinity therefore becomes a character
    /// rule. For example, "7" becomes a class rule only if class 7 exists; otherwise it falls
    /// through to the string checks. When nothing matches, it logs an error and returns null.
    /// </summary>
    public static CharacterRestriction FromRestrictionString(string restriction)
    {
        int classID = 0;
        if (int.TryParse(restriction, out classID) && GSCharacter.ClassIDExists(classID))
            return FromClassID(classID);

        if (GSCharacter.IDExists(restriction))
            return FromCharacterID(restriction);

        if (GSAffinity.IDExists(restriction))
            return FromAffinity(restriction);

        if (GSCharacter.rarityNames.ContainsValue(restriction))
            return FromRarity(GSCharacter.rarityNumberForName(restriction));

        if (GSCharacter.RaceExists(restriction))
            return FromRace(restriction);

        Debug.LogError(Core.Str.Build("BorrowRestriction.FromString: Cannot generate a valid borrow restriction from the restriciton string \"",
            restriction, "\"."));
        return null;
    }

    /// <summary>
    /// Joins the enum name of RestrictionType with the suffix, so a rarity rule gives
    /// "RarityCharacterRestriction".
    /// </summary>
    public string TooltipID { get { return Core.Str.Build(RestrictionType.ToString(), TOOLTIP_ID_SUFFIX); } }

    public static CharacterRestriction FromClassID(int classID)
    {
        return new ClassIdRestriction(classID);
    }

    /// <summary>
    /// Converts the character ID to a class-ID rule; an unknown character ID yields a rule with
    /// class ID 0.
    /// </summary>
    public static CharacterRestriction FromCharacterID(string characterID)
    {
        GSCharacter character = GSCharacter.ByID(characterID);
        return FromClassID((null != character) ? character.classID : 0);
    }

    public static CharacterRestriction FromRarity(int rarity)
    {
        return new RarityRestriction(rarity);
    }

    public static CharacterRestriction FromAffinity(string affinity)
    {
        return new AffinityRestriction(affinity);
    }

    public static CharacterRestriction FromRace(string race)
    {
        return new RaceRestriction(race);
    }

    /// <summary>
    /// Each Get helper returns the stored value only when the restriction is of the matching kind
    /// and otherwise returns 0 or string.Empty; a null argument also gets that fallback, because
    /// the is test is false for null.
    /// </summary>
    public static int GetClassID(CharacterRestriction restriction)
    {
        return (restriction is ClassIdRestriction) ? (restriction as ClassIdRestriction).ClassID : 0;
    }

    public static int GetRarity(CharacterRestriction restriction)
    {
        return (restriction is RarityRestriction) ? (restriction as RarityRestriction).Rarity : 0;
    }

    public static string GetAffinity(CharacterRestriction restriction)
    {
        return (restriction is AffinityRestriction) ? (restriction as AffinityRestriction).Affinity : string.Empty;
    }

    public static string GetRace(CharacterRestriction restriction)
    {
        return (restriction is RaceRestriction) ? (restriction as RaceRestriction).Race : string.Empty;
    }

    private static readonly string TOOLTIP_ID_SUFFIX = "CharacterRestriction";
}
