/*
 * Caches the watch state of each ad unit from the server, keyed by ad unit ID. Initialize fetches
 * the units once. The watch, double-loot and dev reset calls each send a message and pass the
 * reply to HandleResponse, which merges it into the cache. The lookups read the cache and fall
 * back to 0 or static config for unknown IDs. OnAdWatched and DoubleLastQuickLoot need
 * initialization first; otherwise they call back with null and send nothing.
 */
using System;
using System.Collections.Generic;
using ServerObjects;
using UnityEngine;

public class AdUnitManager : Singleton<AdUnitManager>
{
    #region Private Variables
    private Dictionary<string, AdUnitData> m_AdUnits;
    #endregion

    #region Instance Functions
    private AdUnitManager()
    {
        m_AdUnits = new Dictionary<string, AdUnitData>();
        // Becomes true in the GetAdUnits callback whatever the response held.
        Initialized = false;
    }
    #endregion

    #region Public Functions
    public bool Initialized { get; private set; }

    public int GetSecondsToRefresh(string adUnitID)
    {
        AdUnitData adUnitData;
        if (m_AdUnits.TryGetValue(adUnitID, out adUnitData))
        {
            return adUnitData.GetSecondsToRefresh();
        }

        // An ID not in the cache reports 0 seconds to refresh.
        return 0;
    }


    public int GetWatchCount(string adUnitID)
    {
        AdUnitData adUnitData;
        if (m_AdUnits.TryGetValue(adUnitID, out adUnitData))
        {
            return adUnitData.AdsWatched;
        }

        return 0;
    }


    public int GetRemainingWatchCount(string adUnitID)
    {
        AdUnitData adUnitData;
        if (m_AdUnits.TryGetValue(adUnitID, out adUnitData))
        {
            return adUnitData.GetRemainingWatchCount();
        }

        // With no cached entry, nothing counts as watched, so the full static AdsPerPeriod is
        // returned (for example 5 gives 5). An ID absent from static data as well gives 0.
        GSAdUnit adUnit = GSStaticData<GSAdUnit>.ByID(adUnitID);
        return adUnit != null ? adUnit.AdsPerPeriod : 0;
    }

    public void Initialize(Action onComplete)
    {
        // Later calls complete at once without a request. A second call made before the first
        // reply arrives still sends a request, because Initialized is still false.
        if (Initialized)
        {
            if(onComplete != null)
            {
                onComplete();
            }
            return;
        }

        ServerManager.Instance.SendMSG_GetAdUnits((response) =>
        {
            HandleResponse(response);

            Initialized = true;

            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    public void OnAdWatched(string adUnitID, Action<ServerObj_Response> onComplete)
    {
        // A null response tells the caller nothing was sent, so callbacks must handle null.
        if (!Initialized)
        {
            if(onComplete != null)
            {
                onComplete(null);
            }

            return;
        }

        ServerManager.Instance.SendMSG_WatchAdUnit(adUnitID, (response) =>
        {
            HandleResponse(response);

            if (onComplete != null)
            {
                onComplete(response);
            }
        });
    }

    public void DoubleLastQuickLoot(string adUnitID, Action<ServerObj_Response> onComplete)
    {
        if (!Initialized)
        {
            if (onComplete != null)
            {
                onComplete(null);
            }

            return;
        }

        ServerManager.Instance.SendMSG_DoubleLastQuickLoot(adUnitID, (response) =>
        {
            HandleResponse(response);

            if (onComplete != null)
            {
                onComplete(response);
            }
        });
    }

    /// <summary>
    /// Unlike the watch calls, the dev resets do not check Initialized.
    /// </summary>
    public void DevResetAdsWatched(string adUnitID, Action onComplete)
    {
        ServerManager.Instance.SendMSG_DevResetAdsWatched(adUnitID, (response) =>
        {
            HandleResponse(response);

            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    public void DevResetRefreshTimestamp(string adUnitID, Action onComplete)
    {
        ServerManager.Instance.SendMSG_DevResetAdsRefreshTimestamp(adUnitID, (response) =>
        {
            HandleResponse(response);

            if (onComplete != null)
            {
                onComplete();
            }
        });
    }
    #endregion

    #region Private Functions
    private void HandleResponse(ServerObj_Response response)
    {
        // A null or unsuccessful reply, or one without adUnits, leaves the cache unchanged.
        if (response == null)
        {
            return;
        }

        if (!response.success)
        {
            return;
        }

        var serverAdUnits = response.adUnits;
        if(serverAdUnits == null)
        {
            return;
        }

        foreach(var serverAdUnitKvp in serverAdUnits)
        {
            AdUnitData adUnitContainer;
            // Existing containers are updated in place, so only the watch count and refresh
            // timestamp change and anyone holding the container sees the new values. New IDs store
            // the server's object directly.
            if (m_AdUnits.TryGetValue(serverAdUnitKvp.Key, out adUnitContainer))
            {
                adUnitContainer.UpdateFromServer(serverAdUnitKvp.Value);
            }
            else
            {
                m_AdUnits.Add(serverAdUnitKvp.Key, serverAdUnitKvp.Value);
            }
        }
    }
    #endregion
}
