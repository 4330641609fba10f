/*
 * Groups the VIP shop item limit records by their groupID so callers can fetch every limit in a
 * group. The index is built lazily from the static data on the first ByGroupID call.
 * OnClearStaticCache clears it, so it is rebuilt from the refreshed data on the next call.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GSVipShopItemLimit : GSStaticData<GSVipShopItemLimit>
{
    [JsonProperty("groupID")]
    private string m_GroupID = string.Empty;
    [JsonProperty("limitIncrease")]
    private int m_LimitIncrease = 0;

    private static Dictionary< string, List<GSVipShopItemLimit>> s_ByGroupID = null;
    public static GSVipShopItemLimit[] ByGroupID( string groupID)
    {
        InitByGroupID();
        List<GSVipShopItemLimit> limits = null;
        s_ByGroupID.TryGetValue(groupID, out limits);
        // Returns a new array on each call, empty when the group has no records, so changes to it
        // do not touch the index.
        return limits != null ? limits.ToArray() : new GSVipShopItemLimit[0];
    }

    private static void InitByGroupID()
    {
        if (s_ByGroupID != null)
        {
            return;
        }
        s_ByGroupID = new Dictionary<string, List<GSVipShopItemLimit>>();
        // Records go into their group's list in the order the static data enumerates them.
        foreach( KeyValuePair<string,GSVipShopItemLimit> entry in GSVipShopItemLimit.data )
        {
            List<GSVipShopItemLimit> list = null;
            if (!s_ByGroupID.TryGetValue(entry.Value.m_GroupID,out list))
            {
                list = new List<GSVipShopItemLimit>();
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
    public int LimitIncrease
    {
        get { return m_LimitIncrease; }
    }
}
