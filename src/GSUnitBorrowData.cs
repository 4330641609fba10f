using System.Collections.Generic;
using System;
using Newtonsoft.Json;

/// <summary>
/// Stores data associated with a borrowed unit.
/// </summary>
[Serializable]
public class GSUnitBorrowData : GSStaticData<GSUnitBorrowData> 
{
    // static-query cache
    private static Dictionary<BorrowedUnitData.BorrowType, Dictionary<BorrowedUnitData.UserType, GSUnitBorrowData>> s_ByBorrowAndUserType;

    [JsonProperty("borrowType")]
    private BorrowedUnitData.BorrowType m_BorrowType = BorrowedUnitData.BorrowType.None;

    [JsonProperty("userType")]
    private BorrowedUnitData.UserType m_UserType = BorrowedUnitData.UserType.None;

    [JsonProperty("cooldownPeriod")]
    private int m_CooldownPeriod = 0;

    [JsonProperty("refreshCrownCost")]
    private int m_RefreshCrownCost = 0;

    // Constructor/Desconstructor=====================================================================
    public GSUnitBorrowData() { }

    // Static==========================================================================
    /// <summary>
    /// Gets the cooldown time for a borrow type and user type.
    /// </summary>
    /// <returns>The cooldown in seconds, or int.MaxValue if there's no data associating with it.</returns>
    /// <param name="borrowType">The borrow type.</param>
    /// <param name="userType">The user type.</param>
    public static int GetCooldown(BorrowedUnitData.BorrowType borrowType, BorrowedUnitData.UserType userType)
    {
        // Builds the lookup on first use; later calls reuse it until ClearStaticCache sets it to
        // null.
        InitBorrowAndUserType ();
        Dictionary<BorrowedUnitData.UserType, GSUnitBorrowData> userTypeDict = null;
        if (!s_ByBorrowAndUserType.TryGetValue (borrowType, out userTypeDict)) {
            // int.MaxValue marks a missing pairing, so callers comparing against elapsed time
            // treat the unit as never off cooldown.
            return int.MaxValue;
        }

        GSUnitBorrowData resultdata = null;
        userTypeDict.TryGetValue (userType, out resultdata);
        // A missing user type under a known borrow type falls back to int.MaxValue the same way.
        return resultdata != null ? resultdata.m_CooldownPeriod : int.MaxValue;
    }

    /// <summary>
    /// Gets the cooldown time for a borrow type and user type.
    /// </summary>
    /// <returns>The cooldown as a TimeSpan.</returns>
    /// <param name="borrowType">The borrow type.</param>
    /// <param name="userType">The user type.</param>
    public static TimeSpan GetCooldownAsTimeSpan(BorrowedUnitData.BorrowType borrowType, BorrowedUnitData.UserType userType)
    {
        // With no data the result is int.MaxValue seconds, roughly 68 years, rather than an
        // exception.
        return TimeSpan.FromSeconds ((double)GetCooldown(borrowType, userType));
    }

    /// <summary>
    /// Gets the crown cost associated with refreshing a unit's cooldown timer.
    /// </summary>
    /// <returns>The crown cost, or int.MaxValue if there's no data associating with it.</returns>
    /// <param name="borrowType">The borrow type.</param>
    /// <param name="userType">The user type.</param>
    public static int GetCrownRefreshCost(BorrowedUnitData.BorrowType borrowType, BorrowedUnitData.UserType userType)
    {
        InitBorrowAndUserType ();
        Dictionary<BorrowedUnitData.UserType, GSUnitBorrowData> userTypeDict = null;
        if (!s_ByBorrowAndUserType.TryGetValue (borrowType, out userTypeDict)) {
            // int.MaxValue as a cost means a refresh can never be afforded when no data matches.
            return int.MaxValue;
        }

        GSUnitBorrowData resultdata = null;
        userTypeDict.TryGetValue (userType, out resultdata);
        return resultdata != null ? resultdata.m_RefreshCrownCost : int.MaxValue;
    }

    //=================================================================================
    private static void InitBorrowAndUserType()
    {
        if (s_ByBorrowAndUserType != null) {
            return;
        }

        s_ByBorrowAndUserType = new Dictionary<BorrowedUnitData.BorrowType, Dictionary<BorrowedUnitData.UserType, GSUnitBorrowData>> ();
        // Rows sharing both borrow type and user type overwrite each other; the last one
        // enumerated wins.
        foreach (var kvp in GSStaticData<GSUnitBorrowData>.data) {

            Dictionary<BorrowedUnitData.UserType, GSUnitBorrowData> map = null;
            if (! s_ByBorrowAndUserType.TryGetValue(kvp.Value.m_BorrowType, out map)) {
                map = new Dictionary<BorrowedUnitData.UserType, GSUnitBorrowData>();
                s_ByBorrowAndUserType[kvp.Value.m_BorrowType] = map;
            }

            // Indexer assignment instead of Add, so duplicate keys never throw.
            map [kvp.Value.m_UserType] = kvp.Value;
        }
    }

    /// <summary>
    /// Clears the static cache so we don't potentially see old data
    /// </summary>
    public override void ClearStaticCache() {
        s_ByBorrowAndUserType = null;
        base.ClearStaticCache();
    }
}
