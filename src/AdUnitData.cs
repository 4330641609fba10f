using System;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Container class for an AdUnit.
/// </summary>
[Serializable]
public class AdUnitData
{
    #region Private Variables
    [JsonProperty("adUnitID")]
    private string m_AdUnitID = string.Empty;
    [JsonProperty("adsWatched")]
    private int m_AdsWatched;
    [JsonProperty("refreshUnixTimestamp")]
    private int m_RefreshTimestamp;
    #endregion

    public AdUnitData()
    {
    }

    #region Public Functions
    [JsonIgnore]
    public string AdUnitID { get { return m_AdUnitID; } }
    [JsonIgnore]
    public int AdsWatched { get { return m_AdsWatched; } }
    [JsonIgnore]
    public int RefreshTimestamp { get { return m_RefreshTimestamp; } }


    /// <summary>
    /// Gets the static AdUnit data with the same ID.
    /// </summary>
    public GSAdUnit GetAdUnit()
    {
        return GSStaticData<GSAdUnit>.ByID(m_AdUnitID);
    }


    /// <summary>
    /// Gets the remaining seconds until refresh of a specific ad unit.
    /// </summary>
    public int GetSecondsToRefresh()
    {
        return DBTimeHelper.SecondsUntilTimestamp(m_RefreshTimestamp);
    }


    /// <summary>
    /// Gets the remaining amount of watches.
    /// </summary>
    public int GetRemainingWatchCount()
    {
        GSAdUnit adUnit = GetAdUnit();
        if (adUnit == null)
        {
            // An ID with no static ad unit entry offers no watches.
            return 0;
        }

        // A refresh time at or before now means the period has rolled over, so the full per-period
        // allowance counts as available even before the server resets the watched count.
        int secondsToRefresh = GetSecondsToRefresh();
        if (secondsToRefresh <= 0)
        {
            return adUnit.AdsPerPeriod;
        }

        // Example: 5 ads per period with 2 watched gives 3.
        return adUnit.AdsPerPeriod - m_AdsWatched;
    }


    /// <summary>
    /// Updates this ad unit data container with the data from the server.
    /// </summary>
    internal void UpdateFromServer(AdUnitData fromServer)
    {
        // Only the counters are copied; the ID stays as first deserialized, so the container keeps
        // its key.
        m_AdsWatched = fromServer.m_AdsWatched;
        m_RefreshTimestamp = fromServer.m_RefreshTimestamp;
    }
    #endregion
}
