/*
 * Keeps a local cache of ad units keyed by ID, filled and refreshed from server replies, and
 * answers watch-count and refresh queries from it. Initialize sends the first request and sets
 * Initialized; OnAdWatched and DoubleLastQuickLoot send nothing until then. Every server reply,
 * including the dev resets, goes through HandleResponse, which merges the returned units into
 * m_AdUnits. Unknown IDs give 0, except for the remaining count, which falls back to static data.
 */
using System;
using System.Collections.Generic;
using ServerObjects;

public partial class AdUnitManager : Singleton<AdUnitManager>
{
    private AdUnitManager()
    {
        m_AdUnits = new Dictionary<string, AdUnitData>();
        Initialized = false;
    }

    public int GetSecondsToRefresh(string adUnitID)
    {
        AdUnitData adUnit;
        if (m_AdUnits.TryGetValue(adUnitID, out adUnit))
        {
            return adUnit.GetSecondsToRefresh();
        }

        return 0;
    }

    public int GetWatchCount(string adUnitID)
    {
        AdUnitData adUnit;
        if (m_AdUnits.TryGetValue(adUnitID, out adUnit))
        {
            return adUnit.AdsWatched;
        }

        return 0;
    }

    /// <summary>
    /// Units the server has not reported yet fall back to the static AdsPerPeriod. For example, an
    /// unknown ID whose static entry allows 3 ads returns 3, and an ID with no static entry returns
    /// 0.
    /// </summary>
    public int GetRemainingWatchCount(string adUnitID)
    {
        AdUnitData adUnit;
        if (m_AdUnits.TryGetValue(adUnitID, out adUnit))
        {
            return adUnit.GetRemainingWatchCount();
        }

        GSAdUnit adUnitData = GSStaticData<GSAdUnit>.ByID(adUnitID);
        return adUnitData == null ? 0 : adUnitData.AdsPerPeriod;
    }

    public void Initialize(Action onComplete)
    {
        // A second call runs the callback at once, before this method returns, and sends no
        // request.
        if (Initialized)
        {
            if (onComplete != null)
            {
                onComplete();
            }
            return;
        }

        ServerManager.Instance.SendMSG_GetAdUnits((ServerObj_Response response) =>
            {
                HandleResponse(response);
                // Set even when the reply failed or was null, so a failed first load is not
                // retried by a later Initialize.
                Initialized = true;
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        );
    }

    public void OnAdWatched(string adUnitID, Action<ServerObj_Response> onComplete)
    {
        // Before initialization the callback receives null and no request is sent, so callers must
        // handle a null response.
        if (!Initialized)
        {
            if (onComplete != null)
            {
                onComplete(null);
            }
            return;
        }

        ServerManager.Instance.SendMSG_WatchAdUnit(adUnitID, (ServerObj_Response response) =>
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

        ServerManager.Instance.SendMSG_DoubleLastQuickLoot(adUnitID, (ServerObj_Response response) =>
        {
            HandleResponse(response);
            if (onComplete != null)
            {
                onComplete(response);
            }
        });
    }

    public void DevResetAdsWatched(string adUnitID, Action onComplete)
    {
        // The dev reset methods skip the Initialized check and send their request at any time.
        ServerManager.Instance.SendMSG_DevResetAdsWatched(adUnitID, (ServerObj_Response response) =>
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
        ServerManager.Instance.SendMSG_DevResetAdsRefreshTimestamp(adUnitID, (ServerObj_Response response) =>
        {
            HandleResponse(response);
            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    private void HandleResponse(ServerObj_Response response)
    {
        // Failed or empty replies leave the cache untouched.
        if(response == null || !response.success || response.adUnits == null)
        {
            return;
        }

        foreach (KeyValuePair<string, AdUnitData> pair in response.adUnits)
        {
            AdUnitData existingData;
            // Known units are updated in place rather than replaced. Units absent from this reply
            // stay in the cache unchanged.
            if (m_AdUnits.TryGetValue(pair.Key, out existingData))
            {
                existingData.UpdateFromServer(pair.Value);
            }
            else
            {
                m_AdUnits.Add(pair.Key, pair.Value);
            }
        }
    }
}
