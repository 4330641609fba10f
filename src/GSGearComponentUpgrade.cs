/*
 * Maps each upgrade record's m_ItemNameID to its id on first lookup, so GetUpgradeForComponent can
 * find the record for a component. A miss at either step gives null. Clearing the cache drops the
 * index so it is rebuilt.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class GSGearComponentUpgrade : GSStaticData<GSGearComponentUpgrade>
{
    #region PUBLIC_FIELDS

    [JsonProperty("itemNameID")]
    public string m_ItemNameID = string.Empty;
    [JsonProperty("requireItemQuantity")]
    public int m_RequireItemQuantity;
    [JsonProperty("currencyID")]
    public int m_CurrencyID;
    [JsonProperty("currencyCost")]
    public int m_CurrencyCost;
    [JsonProperty("requireItemToCraft")]
    public string m_RequireItemToCraft = string.Empty;

    #endregion

    private static Dictionary<string, string> s_GearComponentUpgradeIDs = null;

    public GSGearComponentUpgrade() { }

    private static void Initialize()
    {
        s_GearComponentUpgradeIDs = new Dictionary<string, string>();
        foreach (var staticData in data.Values)
        {
            // Add throws if two records share an m_ItemNameID, so each value must be unique.
            s_GearComponentUpgradeIDs.Add(staticData.m_ItemNameID, staticData.id);
        }
    }

    public static GSGearComponentUpgrade GetUpgradeForComponent(string componentID)
    {
        // Built on first lookup, and again after OnClearStaticCache.
        if (s_GearComponentUpgradeIDs == null)
            Initialize();

        var gearUpgradeID = string.Empty;
        // On a miss TryGetValue sets gearUpgradeID to null, which the next check treats as not
        // found.
        s_GearComponentUpgradeIDs.TryGetValue(componentID, out gearUpgradeID);

        if (!string.IsNullOrEmpty(gearUpgradeID) && data.ContainsKey(gearUpgradeID))
            return data[gearUpgradeID];
        else
            return null;
    }

    protected override void OnClearStaticCache()
    {
        s_GearComponentUpgradeIDs = null;
    }
}
