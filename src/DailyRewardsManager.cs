/*
 * Tracks the server's daily login reward state and decides when the reward mail menu opens. A
 * progress response goes through SetDailyRewardsResponse, which stores it, clears the shown flag
 * and then calls OnDailyRewardResponseRececived. That call sets a pending flag when the week track
 * has days to claim, and CheckToOpenDailyRewardsMenu later queues the mail menu once the player's
 * level allows it. Claiming a day sends a claim message, plays the reward screen when anything was
 * added, then re-requests progress so an open mail menu refreshes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using ServerObjects;

public partial class DailyRewardsManager : Singleton<DailyRewardsManager> {
    public static string DAILY_REWARDS_REQUIRED_KEY_PROPERTY = "daily rewards required key";

    public static int WEEK_DAY_COUNT = 7;
    public static int MONTH_DAY_COUNT = 30;
    public static int RESET_TYPE_WEEK = 5;
    public static int RESET_TYPE_MONTH = 6;
    
    
    /// <summary>
    /// A null response counts as rewards given; only a non-null response whose three added lists
    /// are all null returns false.
    /// </summary>
    public static bool RewardsGiven(ServerObj_Response dailyRewardsResponse)
    {        
        return dailyRewardsResponse == null || 
                    (dailyRewardsResponse.itemsAdded != null ||
                    dailyRewardsResponse.curAdded != null ||
                    dailyRewardsResponse.unitsAdded != null);
    }

    public static void SetDailyRewardsResponse(ServerObj_Response response)
    {        
        // Both fields get the same object, and clearing the shown flag lets each new response
        // trigger the menu again.
        s_CachedResponse = response;
        s_DailyRewardsResponse = response;
        s_DailyRewardsShown = false;
        OnDailyRewardResponseRececived();        
    }

    public static ServerObj_Response GetDailyRewardsResponse()
    {
        return s_CachedResponse;
    }

    public static bool WeekRewardsToCollect()
    {
        // Picks the week track by its reset type and reports whether it has any days waiting to be
        // claimed.
        DailyRewardProgress weekProgress = s_DailyRewardsResponse.dailyLoginRewards.Find(x => x.resetType == RESET_TYPE_WEEK);
        return weekProgress != null && weekProgress.daysToClaim != null && weekProgress.daysToClaim.Count > 0;
    }

    public static void OnDailyRewardResponseRececived()
    {
        // Skips during the intro tutorial, when no response is stored, or once the menu was
        // already queued for this response.
        if (IntroTutorialManager.isTutorial || s_DailyRewardsResponse == null || s_DailyRewardsShown)
            return;

        if (!s_DailyRewardsShown)
        {
            try
            {
                if (WeekRewardsToCollect())
                {
                    // Only marks the menu as pending here; the menu itself opens later in
                    // CheckToOpenDailyRewardsMenu.
                    Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f);
                    Debug.Log("Daily Rewards: REWARD AVAILABLE!");

                    s_NeedToShowRewards = true;
                }

                DailyRewardProgress progress = s_DailyRewardsResponse.dailyLoginRewards.Find(x => x.resetType == RESET_TYPE_MONTH);
            }
            catch
            {
                Debug.Log("Something went wrong in menu_Mail lines 244-255");
            }
        }
    }

	public static void NotifyActionAvailable()
    {
		DailyRewardProgress monthProgress = s_DailyRewardsResponse.dailyLoginRewards.Find(x => x.resetType == RESET_TYPE_MONTH);

		// The old alert is cleared first so the badge count is replaced rather than added to; with
		// no claimable month days it stays cleared, and 3 claimable days give an alert with count
		// 3.
		AlertManager.Unnotify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.DailyRewards);

		if (monthProgress != null && monthProgress.daysToClaim != null && monthProgress.daysToClaim.Count > 0)
        {
			AlertManager.Notify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, monthProgress.daysToClaim.Count, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.DailyRewards);
        }
	}

    public static void CheckToOpenDailyRewardsMenu()
    {
        int mailGSLevelUnlock = GSLevelUnlock.ByFeature("mail");
        // Below the "mail" unlock level the pending flag stays set, so a later call can still open
        // the menu.
        if (s_NeedToShowRewards && BlitzHelper.currentUser.GetLevel() >= mailGSLevelUnlock)
        {
            VillageManager.MenuQueue.Add<menu_Mail>(VillageManager.MenuType.Menu_Mail, menu => {
                menu.Setup(s_DailyRewardsResponse);
            });
            // Flags change when the menu is queued, so a second call before it opens does not
            // queue it twice.
            s_DailyRewardsShown = true;
            s_NeedToShowRewards = false;
        }
    }

    public static void OnDailyRewardRefresh(ServerObj_Response resp) {
        SetDailyRewardsResponse(resp); //This caches and sets our daily reward response -- a different type of response than other things like store or login.
        // Only an already open mail menu is refreshed; otherwise the stored response is used the
        // next time it opens.
        if (VillageManager.Instance.GetMenu<menu_Mail>() != null)
        {
            VillageManager.Instance.GetMenu<menu_Mail>().RefreshDailyRewards(resp);
        }
    }

	//Message Dispatchers

	public static void SendServerMSGDailyRewardProgress() {
		ServerManager.Instance.SendMSG_getDailyRewardProgress(DailyRewardsManager.SetDailyRewardsResponse);
	}

	public static void SendServerMSGRefreshDailyRewardProgress() {
		// Same request as the initial fetch, but routed through OnDailyRewardRefresh so an open
		// menu also updates.
		ServerManager.Instance.SendMSG_getDailyRewardProgress(DailyRewardsManager.OnDailyRewardRefresh);
	}

    public IEnumerator DoRewardSequence(int dayToClaim, DailyRewardProgress progress, bool isCloseable, ScrollBox scrollBox, int firstClaimableDay)
    {        
        // The coroutine ends right after sending; all follow-up work runs in this response
        // callback.
        ServerManager.Instance.SendMSG_claimDailyReward(progress.dailyRewardID, dayToClaim, (resp) =>
        {
           if (DailyRewardsManager.RewardsGiven(resp))
            {
                StartCoroutine(RewardResponseSequence(isCloseable, scrollBox, firstClaimableDay, resp));
            }
            try
            {
                // Days are 1-based and scroll items 0-based, so day 1 animates item 0.
                scrollBox.GetItem(firstClaimableDay - 1).GetComponent<listItem_DailyRewards>().DoAnim(listItem_DailyRewards.AnimType.doneIn);
            }
            catch
            {
                Debug.Log("The menu was closed before the animation could play");
            }

            // Progress is re-requested after every claim response, whether or not rewards came
            // back.
            DailyRewardsManager.SendServerMSGRefreshDailyRewardProgress();
        });
        isCloseable = true;
        yield break;
    }

    public IEnumerator RewardResponseSequence(bool isCloseable, ScrollBox scrollBox, int firstClaimableDay, ServerObj_Response resp)
    {
        bool rewardsSequenceFinished = false;
        VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, delegate (RewardSequenceScreen rewardSequenceScreen)
        {
        rewardSequenceScreen.Setup(resp, RewardSequenceScreen.Skintype.Treasure, delegate ()
            {
                rewardsSequenceFinished = true;
            });
        });
        // Waits one frame at a time until the reward screen's finish callback sets the flag.
        while (!rewardsSequenceFinished)
        {
            yield return null;
        }
        isCloseable = true;
        yield break;
    }
}
