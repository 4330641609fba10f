/*
 * Caches two server lists of side quests, the user's own and those on offer to pick from, each
 * with its own expiry time, in-flight flag and queue of callbacks. Callers' callbacks are combined
 * into a multicast delegate. While a request is pending, later callers only join the queue. When a
 * response arrives, the cache and expiry are updated and every queued callback is invoked once and
 * then cleared. A null response keeps the old list but still answers the queue.
 */
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UI;
using UnityEngine;

public partial class SideQuestManager : Singleton<SideQuestManager>
{
    /// <summary>
    /// Both caches stay valid for 60 units of the DB timestamp after each successful fetch.
    /// </summary>
    public SideQuestManager()
    {
        cacheDuration = 60;
        cacheDurationToPickFrom = 60;
    }

    public List<int> FindHeroesInSideQuests()
    {
        if (userSideQuests == null)
        {
            return new List<int>();
        }
        // Collects the unit ids of quests that are incomplete and still running. A quest whose
        // endTS equals the current timestamp is excluded. Ids are not deduplicated.
        return userSideQuests.SelectMany(x => x == null || x.units == null || x.complete !=0 ||
                                              x.endTS - DBTimeHelper.GetCurrentDBTimestamp() <= 0
            ? new int[0]
            : x.units).ToList();
    }

    public List<UserSideQuest> GetCachedUserSideQuests()
    {
        return userSideQuests;
    }

    public void GetSideQuests(System.Action<List<UserSideQuest>> onComplete = null, bool forced = false)
    {
        // The callback is queued before the in-flight check, so a caller arriving during a request
        // is served by that request's response.
        this.onComplete += onComplete;
        if (updating)
        {
            return;
        }
        // Fetches when nothing is cached, the expiry has passed, or forced is set; otherwise
        // answers at once from the cache.
        if (userSideQuests == null || DBTimeHelper.GetCurrentDBTimestamp() > cacheExpireTime || forced)
        {
            updating = true;
            ServerManager.Instance.SendMSG_getSideQuests(resp =>
            {
                if (resp != null)
                {
                    AlertManager.CleanUpdateSideQuestNotifications(resp.sideQuests);
                    userSideQuests = resp.sideQuests;
                    cacheExpireTime = DBTimeHelper.GetCurrentDBTimestamp() + cacheDuration;
                }

                updating = false;
                if (this.onComplete != null)
                {
                    this.onComplete(userSideQuests);
                    this.onComplete = null;
                }
            });
        }
        else if (this.onComplete != null)
        {
            this.onComplete(userSideQuests);
            this.onComplete = null;
        }
    }

    public void GetSideQuestsToPickFrom(System.Action<List<UserSideQuest>> onComplete = null, bool forced = false,
        bool refresh = false)
    {
        onCompleteToPickFrom += onComplete;
        if (updatingToPickFrom)
        {
            return;
        }
        // refresh bypasses the cache in the same way as forced.
        if (userSideQuestsToPickFrom == null || DBTimeHelper.GetCurrentDBTimestamp() > cacheExpireTimeToPickFrom || forced || refresh)
        {
            updatingToPickFrom = true; 
            ServerManager.Instance.SendMSG_getSideQuestsToPickFrom(handleSideQuestToPickFrom);
        }
        else if (onCompleteToPickFrom != null)
        {
            onCompleteToPickFrom(userSideQuestsToPickFrom);
            onCompleteToPickFrom = null;
        }
    }

    private void handleSideQuestToPickFrom(ServerObj_Response resp)
    {
        updatingToPickFrom = false;
        if (resp != null)
        {
            userSideQuestsToPickFrom = resp.sideQuests;
            cacheExpireTimeToPickFrom = DBTimeHelper.GetCurrentDBTimestamp() + cacheDurationToPickFrom;
            // Stores the server's last-refresh value plus the configured refresh interval;
            // RefreshTimer writes the same sum from a supplied value.
            refreshSecondsRemaining = resp.sideQuestLastRefresh + GSProperties.ByIdAsInt("side quests refresh interval seconds");
        }
        if (onCompleteToPickFrom != null)
        {
            onCompleteToPickFrom(userSideQuestsToPickFrom);
            onCompleteToPickFrom = null;
        }
    }

    public void RefreshTimer(long time)
    {
        refreshSecondsRemaining = time + GSProperties.ByIdAsInt("side quests refresh interval seconds");
    }

    /// <summary>
    /// Cost grows as a power of the time left; for example, with scale 2 and exponent 0.5, 100
    /// seconds remaining costs 2 × 10 = 20.
    /// </summary>
    public static float sideQuestHurryCost(float secondsRemaining)
    {
        return GSProperties.ByIdAsFloat("side quest speed up scale") *
               Mathf.Pow(secondsRemaining, GSProperties.ByIdAsFloat("side quest speed up exponent"));
    }
}
