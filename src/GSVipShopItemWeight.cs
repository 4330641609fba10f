/*
 * Groups the VIP shop item weight override records by groupID so callers can fetch every override
 * in a group. ByGroupID builds the index from the static data on its first call.
 * OnClearStaticCache drops the index so the next call rebuilds it from refreshed data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GSVipShopItemWeight : GSStaticData<GSVipShopItemWeight>
{
    [JsonProperty("groupID")]
    private string m_GroupID = string.Empty;
    [JsonProperty("weightOverride")]
    private int m_WeightOverride = 0;

    private static Dictionary< string, List<GSVipShopItemWeight>> s_ByGroupID = null;
    public static GSVipShopItemWeight[] ByGroupID( string groupID)
    {
        InitByGroupID();
        List<GSVipShopItemWeight> limits = null;
        s_ByGroupID.TryGetValue(groupID, out limits);
        // A fresh array on each call, empty for an unknown group, so edits to it leave the index
        // unchanged.
        return limits != null ? limits.ToArray() : new GSVipShopItemWeight[0];
    }

    private static void InitByGroupID()
    {
        if (s_ByGroupID != null)
        {
            return;
        }
        s_ByGroupID = new Dictionary<string, List<GSVipShopItemWeight>>();
        // Records go into their group's list in the order the static data enumerates them.
        foreach( KeyValuePair<string,GSVipShopItemWeight> entry in GSVipShopItemWeight.data )
        {
            List<GSVipShopItemWeight> list = null;
            if (!s_ByGroupID.TryGetValue(entry.Value.m_GroupID,out list))
            {
                list = new List<GSVipShopItemWeight>();
                s_ByGroupID[entry.Value.m_GroupID] = list;
            }
            list.Add(entry.Value);
        }
    }

    protected override void OnClearStaticCache()
    {
        s_ByGroupID = null;
    }

    [JsonIgnore]
    public string GroupID 
    {
        get { return m_GroupID; }
    }


    [JsonIgnore]
    public int WeightOverride
    {
        get { return m_WeightOverride; }
    }
}
