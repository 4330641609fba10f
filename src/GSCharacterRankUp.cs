/*
 * Finds the rank-up cost row for a character from its id, rarity and current rank. A row made for
 * that character is preferred; otherwise the generic row with no override character is used. A
 * lazily built index maps each row's signature to its id and is cleared along with the static
 * cache.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class GSCharacterRankUp : GSStaticData<GSCharacterRankUp>
{
    static Dictionary<Signature, string> s_IdsBySignature = new Dictionary<Signature, string>();

    public string overrideCharacterID;
    public int rarity = -1;
    public int nextRank = -1;
    public int coinCost = -1;
    public int tokenQuantity = -1;

    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();

        s_IdsBySignature.Clear();
    }

    /// <summary>
    /// Example: a row with no override, rarity 2 and nextRank 5 is keyed (null, 2, 4). A rarity-2
    /// character at rank 4 gets that row unless a row with its own id as override exists.
    /// </summary>
    public static GSCharacterRankUp GetRankUpCosts(string characterID, int rarity, int rank)
    {
        // With no rows at all, the index stays empty and Init runs again on every call.
        if (s_IdsBySignature.Count <= 0)
        {
            Init();
        }

        Signature s = new Signature(characterID, rarity, rank);
        if (s_IdsBySignature.ContainsKey(s))
        {
            return ByID(s_IdsBySignature[s]);
        }
        else
        {
            s = new Signature(null, rarity, rank);
            if (s_IdsBySignature.ContainsKey(s))
            {
                return ByID(s_IdsBySignature[s]);
            }
        }

        return null;
    }

    public static GSCharacterRankUp GetRankUpCosts(Character character)
    {
        if (character == null)
        {
            return null;
        }

        return GetRankUpCosts(character.id, character.rarity, character.rank);
    }

    static void Init()
    {
        s_IdsBySignature = new Dictionary<Signature, string>();

        foreach (var item in data.Values)
        {
            Signature s = new Signature(item.overrideCharacterID, item.rarity, item.nextRank - 1);
            // Rows with the same signature overwrite each other, so the last one enumerated wins.
            s_IdsBySignature[s] = item.id;
        }
    }

    /// <summary>
    /// The default struct equality compares all three fields, which lets Signature work as a
    /// dictionary key. An empty override id is stored as null, so it matches the generic key.
    /// </summary>
    struct Signature
    {
        string overrideCharacterID;
        int rarity;
        int currentRank;

        public Signature(string overrideCharacterID, int rarity, int currentRank)
        {
            this.overrideCharacterID = Core.Str.IsEmpty(overrideCharacterID) ? null : overrideCharacterID;
            this.rarity = rarity;
            this.currentRank = currentRank;
        }
    }
}
