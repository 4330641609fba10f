/*
 * Fetches and caches the player's current PvP brawl and matched opponent from the server, and
 * queues callbacks so that overlapping requests share one round trip. GetBrawl runs the one-time
 * post-login sync in Initialize before GetBrawlInternal. GetBrawlInternal reuses the cached brawl
 * until its end timestamp and then asks UpdateOpponentInternal for opponent data. Opponent fetches
 * and paid refreshes both finish in OnGetOpponent, which stores the result and drains the queued
 * opponent callbacks. Ended-brawl and season reward flags are set from brawl responses and cleared
 * by GetEndedBrawl or OnSeasonRewardsCollected.
 */
using System;
using ServerObjects;
using UnityEngine;
using UnityEngine.Events;

public partial class BrawlManager : Singleton<BrawlManager>
{
    /// <summary>
    /// True while a brawl request is in flight; later callers only add their callback to onComplete
    /// and are answered by that response.
    /// </summary>
    private bool updatingBrawl;
    /// <summary>
    /// Set to brawl.end when a brawl arrives, so the initial 0 means any current time counts as
    /// expired.
    /// </summary>
    private long brawlCacheExpireTime = 0;
    private long brawlCacheDuration = 60;

    public void HandleNullBrawlResponse(UnityAction onClick = null)
    {
        string title = LocUtil.Localize("TXT_UI_PvpUnavailable_Header");
        string desc = LocUtil.Localize("TXT_UI_PvpUnavailable_Description");
        PopupManager.Instance().NewOkayPopup(title, desc, onClick);
    }

    #region -Cached Values-
    /// <summary>
    /// Returns null once the current DB time passes the expiry, so callers treat an ended brawl as
    /// missing; with an end of 1000, a time of 1000 still returns the brawl and 1001 returns null.
    /// </summary>
    public Brawl GetBrawlCache()
    {
        long now = DBTimeHelper.GetCurrentDBTimestamp();
        if(now > brawlCacheExpireTime)
        {
            return null;
        } else
        {
            return brawl;
        }
    }

    public Brawl GetEndedBrawlCache()
    {
        return endedBrawl;
    }
    #endregion

    #region Internal Api
    /// <summary>
    /// A second call returns at once without invoking onComplete, so callers check Initialized
    /// first, as GetBrawl does.
    /// </summary>
    public void Initialize(Action onComplete)
    {
        if(Initialized == true ){
            return;
        }

        ServerManager.Instance.SendMSG_pvpPostLogin((response) =>
        {
            if(response != null && response.success && response.postLoginPvpData != null)
            {
                // Set only on a successful response with data; on failure it stays false and the
                // next GetBrawl tries the sync again.
                Initialized = true;

                if(response.postLoginPvpData.pvpDefenders != null)
                {
                    BlitzHelper.currentUser.pvpDefenders = response.postLoginPvpData.pvpDefenders;
                }

                // Each value is copied only when it is nonzero or positive, so a zero from the
                // server leaves the local value unchanged.
                if(response.postLoginPvpData.numTrophies != 0)
                {
                    BlitzHelper.currentUser.pvpTrophies = response.postLoginPvpData.numTrophies;
                }

                if(response.postLoginPvpData.pvpDailyKills > 0)
                {
                    BlitzHelper.currentUser.pvpDailyKills = response.postLoginPvpData.pvpDailyKills;
                }

                if(response.postLoginPvpData.pvpChestResetTS > 0)
                {
                    BlitzHelper.currentUser.pvpChestResetTS = response.postLoginPvpData.pvpChestResetTS;
                }

                if(response.postLoginPvpData.pvpTier > 0)
                {
                    BlitzHelper.currentUser.Stats.pvpTier = response.postLoginPvpData.pvpTier;
                }
            }

            // Runs on success and failure alike; the caller decides by checking Initialized.
            onComplete?.Invoke();
        });
    }
    
    private void GetBrawlInternal(
        Action<Brawl> onComplete = null, 
        Action<ServerObj_Response> onUpdateOpponent = null,
        bool forced = false)
    {
        // The callback joins the shared delegate before the in-flight check, so a call made during
        // a request is answered when that request returns.
        this.onComplete += onComplete;

        if (updatingBrawl)
        {
            return;
        }
        
        if(brawl == null || DBTimeHelper.GetCurrentDBTimestamp() > brawlCacheExpireTime || forced)
        {
            updatingBrawl = true;
            
            ServerManager.Instance.SendMSG_pvpGetBrawl(resp =>
            {
                // Cleared before the callbacks run, so a callback can start a fresh request.
                updatingBrawl = false;

                if (resp == null)
                {
                    Action<Brawl> queued = this.onComplete;
                    // Cleared before invoking so each queued callback runs exactly once.
                    this.onComplete = null;
                    if (queued != null)
                    {
                        queued(null);
                    }

                    Debug.LogError("SendMSG_pvpGetBrawl respsonse was null");
                    return;
                }

                // With no brawl, queued callbacks get null and the cached brawl and expiry stay as
                // they were.
                if (resp.brawl == null)
                {
                    Action<Brawl> queued = this.onComplete;
                    this.onComplete = null;
                    if(queued != null)
                    {
                        queued(null);
                    }
                    return;
                }

                resp.brawl.parentResponse = resp;
                hasEndedBrawl = resp.hasEndedBrawl;

                if(resp.brawl != null)
                {
                    brawl = resp.brawl;
                    if(brawl.season != null)
                    {
                        brawl.season.Setup(brawl);
                        hasEndedSeason = brawl.season.HasUncollectedRewards;
                    }
                }

                // The brawl stays served from cache until its end time.
                brawlCacheExpireTime = brawl.end;

                // The opponent request starts before the brawl callbacks run; forced also skips
                // the cached opponent.
                UpdateOpponentInternal(onUpdateOpponent, forced);

                Action<Brawl> callbacks = this.onComplete;
                this.onComplete = null;
                if (callbacks != null)
                {
                    callbacks(brawl);
                }
            });
        }
        else
        {
            UpdateOpponentInternal(onUpdateOpponent, forced);

            Action<Brawl> callbacks = this.onComplete;
            this.onComplete = null;
            if (callbacks != null)
            {
                callbacks(brawl);
            }
        }
    }

    /// <summary>
    /// When the post-login sync fails, onComplete gets null and no brawl request is sent.
    /// </summary>
    public void GetBrawl(
        Action<Brawl> onComplete = null, 
        Action<ServerObj_Response> onUpdateOpponent = null,
        bool forced = false)
    {
        if (Initialized == true)
        {
            GetBrawlInternal(onComplete, onUpdateOpponent, forced);
        }
        else
        {
            Initialize(() =>
            {
                if (Initialized == true)
                {
                    GetBrawlInternal(onComplete, onUpdateOpponent, forced);
                }
                else
                {
                    if (onComplete != null)
                    {
                        onComplete(null);
                    }
                }
            });
        }
    }

    public bool AreBrawlRewardsReady()
    {
        return hasEndedBrawl;
    }

    public bool AreSeasonRewardsReady()
    {
        return hasEndedSeason;
    }

    public void OnSeasonRewardsCollected()
    {
        hasEndedSeason = false;
    }

    /// <summary>
    /// Clears hasEndedBrawl on any reply, null included. endedBrawl is replaced whenever the reply
    /// carries either an ended brawl or a season, so a season-only reply sets it to null.
    /// </summary>
    public void GetEndedBrawl(Action<ServerObj_Response> onComplete)
    {
        ServerManager.Instance.SendMSG_getEndedBrawl((resp) =>
        {
            hasEndedBrawl = false;

            if(resp != null)
            {
                if(resp.endedBrawl != null || resp.season != null)
                {
                    endedBrawl = resp.endedBrawl;
                }
            }

            if(onComplete != null)
            {
                onComplete(resp);
            }
        });
    }

    /// <summary>
    /// An expired cache is routed through GetBrawl, which refetches the brawl and then passes the
    /// callback on to UpdateOpponentInternal.
    /// </summary>
    public void UpdateOpponent( Action<ServerObj_Response> callback = null)
    {
        if (GetBrawlCache() == null)
        {
            GetBrawl(null, callback);
        }
        else
        {
            UpdateOpponentInternal(callback);
        }
    }

    private void UpdateOpponentInternal(Action<ServerObj_Response> callback = null, bool forced = false)
    {
        // Unless forced, a cached opponent is returned synchronously without a request.
        if (!forced && opponentData != null)
        {
            if(callback != null)
            {
                callback(opponentData);
            }
            return;
        }

        if (callback != null)
        {
            this.onOpponentComplete += callback;
        }

        // Only one opponent request is sent at a time; callers arriving meanwhile wait in
        // onOpponentComplete.
        if (!updatingOpponent)
        {
            updatingOpponent = true;
            ServerManager.Instance.SendMSG_pvpGetOpponents(OnGetOpponent);
        }
    }

    public void NewOpponent(Action<ServerObj_Response> callback = null)
    {
        if (GetBrawlCache() == null)
        {
            GetBrawl(null, callback);
        }
        else
        {
            NewOpponentInternal(callback);
        }
    }

    private void NewOpponentInternal(Action<ServerObj_Response> callback = null)
    {
        // With no opponent yet, this falls back to a plain fetch, which costs nothing.
        if(opponentData == null)
        {
            Debug.LogWarning("BrawlManager.NewOpponent() We don't have an opponent yet, you should wait for UpdateOpponent to finish before calling this");
            UpdateOpponent(callback);
            return;
        }

        int refreshCost = CalculateNewOpponentCost(opponentData.refreshCount);
        
        // If the user lacks the coins, this returns without queuing or invoking the callback.
        if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, refreshCost, true))
        {
            return;
        }

        if (callback != null)
        {
            this.onOpponentComplete += callback; 
        }
       

        if (!updatingOpponent)
        {
            updatingOpponent = true;
            ServerManager.Instance.SendMSG_pvpRefreshOpponents(OnGetOpponent);
        }
        else
        {
            // No refresh is sent here, but the callback is already queued and receives the
            // in-flight result.
            Debug.LogWarning("BrawlManager.NewOpponent() We are already in the process of finding an opponent, this might cause unexpected results");
        }
    }

    /// <summary>
    /// Example: exponent 2, min 10, multiplier 0.1, level 3 and refreshCount 3 give (9 + 10) * (1 +
    /// 2 * 0.1) = 22.8, which is rounded up to 23.
    /// </summary>
    public static int CalculateNewOpponentCost(int refreshCount)
    {
        float a = GSProperties.ByIdAsFloat("pvp refresh cost exponent");
        float b = GSProperties.ByIdAsFloat("pvp refresh cost min");
        float c = GSProperties.ByIdAsFloat("pvp refresh cost player level multiplier");

        // (numRefreshes ^ a + b) * (1 + (playerLevel - 1) * c)
        int refreshCost = Mathf.CeilToInt( (Mathf.Pow(refreshCount, a) + b) * (1f + (BlitzHelper.currentUser.GetLevel() - 1) * c) );
        return refreshCost;
    }

    private void OnGetOpponent(ServerObj_Response response)
    {
        updatingOpponent = false;
        // A null response is stored as well, which leaves opponentData null, so the next
        // UpdateOpponent fetches again.
        opponentData = response;

        if (onOpponentComplete != null)
        {
            onOpponentComplete(opponentData);
            // Cleared after invoking, so each queued callback fires once per response.
            onOpponentComplete = null;
        }
    }

    public void ClearCachedOpponent()
    {
        // Makes the next UpdateOpponent go to the server instead of returning the cached opponent.
        opponentData = null;
    }
    #endregion
}
