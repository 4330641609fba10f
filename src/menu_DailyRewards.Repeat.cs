/*
 * Shows the daily login rewards menu in one of two modes, weekly or monthly, chosen by the flag
 * passed to Setup. Setup calls SetupSequence, which calls GetDailyRewardProgress; that picks the
 * matching progress record, saves its end timestamp to PlayerPrefs, computes the first claimable
 * day, picks the weekly or monthly list and panel, and fills the list. In monthly mode it also
 * loads the hero from the active summon key into the shared hero window. Each frame, Update counts
 * down to the saved timestamp, asks the server to refresh when it passes, and in weekly mode
 * collects the claimable reward automatically in the last 30 seconds. The refreshing flag holds
 * the countdown while a refresh or collection is pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using DB;
using Tweening;
using UnityEngine;

/// <summary>
/// Daily Rewards menu. Instantiates the lists of rewards
/// via ItemDB.GetDailyRewards()
/// </summary>
public partial class menu_DailyRewards : GameMenu, IGameMenu
{
    public menu_DailyRewards()
        : base()
    {
        // SetupSequence overwrites this with !isWeekly, so a weekly menu cannot be closed until
        // CollectRewards sets it back to true.
        isCloseable = true;
    }

    bool RulesButtonSeen
    {
        // The key includes isWeekly.ToString(), so weekly and monthly keep separate "seen" flags.
        // The property therefore depends on isWeekly having been set first.
        get { return BlitzPlayerPrefs.GetInt("DAILYREWARDSWEEKLY" + isWeekly.ToString() + "_RULES_SEEN", 0) == 1; }
        set { BlitzPlayerPrefs.SetInt("DAILYREWARDSWEEKLY" + isWeekly.ToString() + "_RULES_SEEN", value ? 1 : 0); }
    }

    public void Setup(ServerObj_Response dailyRewardsResponse, bool isWeekly = false)
    {
        if (isWeekly)
        {
            panelFirstTime.SetActive(true);
        }
        else
        {
            panelStandard.SetActive(true);
        }
        SetupSequence(dailyRewardsResponse, isWeekly);
    }

    void SetupSequence(ServerObj_Response dailyRewardsResponse, bool weekly = false)
    {
        // Set before anything else because GetDailyRewardProgress, RulesButtonSeen and
        // FillRewardSection all branch on it.
        isWeekly = weekly;

        if (dailyRewardsResponse == null)
        {
            dailyRewardsResponse = DailyRewardsManager.GetDailyRewardsResponse();
        }

        GetDailyRewardProgress(dailyRewardsResponse);

        isCloseable = !isWeekly;

        if (!isWeekly)
        {
            // Monthly only: follows progress summonKeyID to the key, then to its summon group,
            // then to that group's character. That character is cached on DailyRewardsManager and
            // shown in the hero window.
            GSSummonKey activeSummonKey = GSStaticData<GSSummonKey>.ByID(m_DailyRewardProgress.summonKeyID);   // the Key itself
            GSSummonGroup summonGroup = GSSummonGroup.BySummonGroupID(activeSummonKey.summonGroupID);
            DailyRewardsManager.s_CachedHeroReward = GSStaticData<GSCharacter>.ByID(summonGroup.characterID);   // the Hero contained in the Key
            // Schedules the reward notification for the number of seconds left until the progress
            // endTs.
            Singleton<NotificationManager>.Instance.SetupDailyRewardNotification(DBTimeHelper.SecondsUntilTimestamp(m_DailyRewardProgress.endTs));
            if (DailyRewardsManager.s_CachedHeroReward != null)
            {
                VillageManager.Instance.m_DailyRewardsHeroWindow.LoadHero(DailyRewardsManager.s_CachedHeroReward);
            }
        }

        // Until the rules button has been clicked, its ScaleTween plays to draw attention. Weekly
        // uses this menu's own button, monthly uses the one on the shared hero window.
        if (!RulesButtonSeen)
        {
            ScaleTween scaleTween = isWeekly
                ? m_RulesButton.GetComponent<ScaleTween>()
                : VillageManager.Instance.m_DailyRewardsHeroWindow.m_RulesButton.GetComponent<ScaleTween>();

            if (scaleTween != null)
            {
                scaleTween.PlayForward();
            }

            if (!isWeekly)
            {
                // Only the monthly hero window button is wired here. OnRulesButtonClicked stops
                // the tween and records the flag.
                VillageManager.Instance.m_DailyRewardsHeroWindow.m_RulesButton.OnClick.AddListener(OnRulesButtonClicked);
            }
        }
    }
    public void OnRulesButtonClicked()
    {
        // After the first click the flag is stored, so later clicks and later openings do nothing
        // here.
        if (!RulesButtonSeen)
        {
            ScaleTween scaleTween = isWeekly
                ? m_RulesButton.GetComponent<ScaleTween>()
                : VillageManager.Instance.m_DailyRewardsHeroWindow.m_RulesButton.GetComponent<ScaleTween>();

            if (scaleTween != null)
            {
                scaleTween.Stop();
            }

            RulesButtonSeen = true;
        }
    }

    public void ButtonClose()
    {
        CloseMenu();
    }

    public override void CloseMenu()
    {
        // The hero window lives on VillageManager, outside this menu, so it is hidden before the
        // base close; both are null-checked.
        if (VillageManager.Instance != null && VillageManager.Instance.m_DailyRewardsHeroWindow != null)
        {
            VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(false);
        }

        base.CloseMenu();
    }

    protected override void Update()
    {
        base.Update();

        UpdateResetTime();        
    }

    void UpdateResetTime()
    {
        // While refreshing is true the countdown stops, so the refresh request is sent once.
        // GetDailyRewardProgress clears the flag when new progress arrives.
        if (!refreshing)
        {
            // Reads the endTs that GetDailyRewardProgress saved; with no saved value the default 0
            // is passed to SecondsUntilTimestamp.
            endTime = DBTimeHelper.SecondsUntilTimestamp(PlayerPrefs.GetInt(ResetTimerManager.dailyRewardPrefKey, 0));
            if (isWeekly && m_ResetTimeText != null && endTime > 0)
            {
                m_ResetTimeText.text = TimeStringConverter.SecToString((int)endTime, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            }
            // Example: endTime 0 or below sends one refresh; endTime 25 calls CheckIfAutoCollect
            // every frame until collection or refresh sets refreshing.
            if (endTime <= 0)
            {
                refreshing = true;
                DailyRewardsManager.SendServerMSGRefreshDailyRewardProgress();
            }
            else if (endTime <= 30)
            {
                CheckIfAutoCollect();
            }
        }
    }

    #region Set up the rewards
    /// <summary>
    /// Fill the specified reward list
    /// </summary>
    /// <param name="dailyRewardID">The ID of the reward list</param>
    void FillRewardSection(int dailyRewardID)
    {
        // Clears the list before refilling it.
        rewardList.Clear();

        var rewards = ItemDB.GetDailyRewards(dailyRewardID);
        if (rewards == null)
        {
            Debug.LogError("NO DAILY REWARDS FOUND FOR DailyRewardID: " + dailyRewardID);
            return;
        }

        bool rewardReady = false;

        // Shows at most WEEK_DAY_COUNT or MONTH_DAY_COUNT entries, fewer if the database returns
        // fewer rewards.
        int days = isWeekly ? DailyRewardsManager.WEEK_DAY_COUNT : DailyRewardsManager.MONTH_DAY_COUNT;

        for (int i = 0; i < Mathf.Min(days, rewards.Count); i++)
        {
            bool curDay = m_DailyRewardProgress.curDay == i + 1;
            // Days before the first claimable day count as claimed. Example: firstClaimableDay 3
            // marks days 1 and 2 claimed.
            bool claimed = (i + 1) < firstClaimableDay;

            bool claimable = false;
            // Once one day is claimable, rewardReady stops the check, so only the earliest listed
            // day in daysToClaim is marked claimable. That item becomes m_CurrentClaimableReward.
            if (!rewardReady && m_DailyRewardProgress.daysToClaim != null)
            {
                claimable = m_DailyRewardProgress.daysToClaim.Contains(rewards[i].day);
            }
            if (claimable)
            {
                rewardReady = true;
            }

            if (rewards[i].itemID != 0)
            {
                GSItem rewardItem = ItemDB.GetItem(rewards[i].itemID);
                if (rewardItem != null)
                {
                    // The item is flattened, and the quantity is how often its own ID appears in
                    // the result. If it is absent the quantity falls back to 1.
                    var flatItemList = CraftingDB.FlattenItem(rewards[i].itemID, null);

                    if (flatItemList != null)
                    {
                        var itemCounts = ItemDB.ItemCounts(flatItemList);
                        int itemQuantity = !itemCounts.ContainsKey(rewardItem.ID) ? 1 : itemCounts[rewardItem.ID];

                        listItem_DailyRewards item = listItem_DailyRewards.Instantiate(rewardItem, itemQuantity, rewards[i].day, curDay, claimed, (rewards[i].isBonus == 1), claimable, this, isWeekly);
                        rewardList.AddItem(item.gameObject.GetComponent<RectTransform>());

                        if (claimable)
                        {
                            m_CurrentClaimableReward = item;
                        }
                    }
                }
            }
            else if (!Core.Str.IsEmpty(rewards[i].itemMpNameID))
            {
                // Multipurpose rewards use the first flattened entry only. More than one entry is
                // logged as an error but still shown.
                List<CraftingDB.QuantityChanceItem> items = CraftingDB.FlattenMultipurposeQC(rewards[i].itemMpNameID);
                CraftingDB.QuantityChanceItem rewardItem = null;
                rewardItem = items[0];
                if (items.Count > 1)
                {
                    Debug.LogError("menu_DailyRewards; too many items; expecting only one item to be in the item multipurpose for daily rewards!");
                }

                if (rewardItem != null)
                {
                    // Only minQuantity is displayed; a differing maxQuantity is logged as a
                    // warning.
                    int itemQuantity = rewardItem.minQuantity;

                    if (rewardItem.minQuantity != rewardItem.maxQuantity)
                    {
                        Debug.LogWarning("listItem_DailyRewards does not support different quantities of chance items from itemMultipurpose, name: " + rewardItem.item.name_id + " min: " + rewardItem.minQuantity + " max: " + rewardItem.maxQuantity);
                    }

                    if (rewardItem.item != null)
                    {
                        listItem_DailyRewards item = listItem_DailyRewards.Instantiate(rewardItem.item, itemQuantity, rewards[i].day, curDay, claimed, (rewards[i].isBonus == 1), claimable, this, isWeekly);
                        rewardList.AddItem(item.gameObject.GetComponent<RectTransform>());

                        if (claimable)
                        {
                            m_CurrentClaimableReward = item;
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("No itemID or itemMpNameID found for dailyRewardID " + rewards[i].dailyRewardID + " day " + rewards[i].day);
            }
        }

        // Example: firstClaimableDay 4 with 28 items gives text "3 / 28" and fill 4/28 ≈ 0.14. The
        // fill is clamped to 0..1.
        float progress = Mathf.Clamp((float)firstClaimableDay / (float)rewardList.GetCount(), 0f, 1f);

        VillageManager.Instance.m_DailyRewardsHeroWindow.m_ProgressText.text = (firstClaimableDay - 1) + " / " + rewardList.GetCount();
        VillageManager.Instance.m_DailyRewardsHeroWindow.m_ProgressBar.fillAmount = progress;

        // Only the monthly list scrolls; weekly calls skip this.
        if (!isWeekly)
        {
            ScrollToCurrentReward();
        }
    }
    #endregion
    #region Scroll the reward area to the currently selected reward
    /// <summary>
    /// Scroll the rewards list so the current reward day is near the top
    /// </summary>

    void ScrollToCurrentReward()
    {
        // Stops inertia and forces layout so the anchored positions read below are current.
        m_RewardScrollRect.StopMovement();

        UIMatchRectTransform.ForceUpdate(m_RewardScrollRect.content.gameObject);

        Rect viewportRect = m_RewardScrollRect.viewport.rect;
        // Moves the viewport rect up by its height so it can be compared with the item positions
        // worked out below.
        viewportRect.position += Vector2.up * viewportRect.height;

        //find the right reward
        RectTransform nextReward = null;
        for (int i = 0; i < rewardList.GetCount(); i++)
        {
            // Matches on sibling index equal to firstClaimableDay. If no item matches, the list is
            // left where it is.
            if (rewardList.GetItem(i).GetSiblingIndex() == firstClaimableDay)
            {
                nextReward = rewardList.GetItem(i);
                break;
            }
        }

        if (nextReward == null)
        {
            return;
        }

        //find the center line of the reward in the list
        var centerValue = nextReward.anchoredPosition.y + m_RewardScrollRect.content.anchoredPosition.y;

        //find the bottom of the reward, if the list is scrolled down at all
        var bottom = centerValue + (nextReward.rect.height / 2) + rewardListStandard.GetPadding().y;
        // Padding comes from rewardListStandard, which is the active list whenever this runs,
        // because only monthly mode calls it.
        var top = centerValue - (nextReward.rect.height / 2) - rewardListStandard.GetPadding().y;

        float offset = 0f;
        // A positive offset when the item runs below the viewport, negative when above.
        // Subtracting it from content y moves the item just inside. If it already fits, the offset
        // stays 0.
        if (bottom > viewportRect.yMax)
        {
            offset = bottom - viewportRect.yMax;
        }
        else if (top < viewportRect.yMin)
        {
            offset = top - viewportRect.yMin;
        }

        m_RewardScrollRect.content.anchoredPosition = new Vector2(m_RewardScrollRect.content.anchoredPosition.x, m_RewardScrollRect.content.anchoredPosition.y - offset);
    }
    #endregion

    #region Init the  Top Bar

    ServerObjects.DailyRewardProgress GetDailyRewardProgress(ServerObj_Response resp)
    {
        if (isWeekly)
        {
            // Picks the record whose resetType matches the mode and stores it in
            // m_DailyRewardProgress for the rest of the menu.
            m_DailyRewardProgress = resp.dailyLoginRewards.Find(x => x.resetType == DailyRewardsManager.RESET_TYPE_WEEK);
        }
        else
        {
            m_DailyRewardProgress = resp.dailyLoginRewards.Find(x => x.resetType == DailyRewardsManager.RESET_TYPE_MONTH);
        }
        // UpdateResetTime reads this saved endTs as its countdown target, and clearing refreshing
        // restarts the countdown.
        PlayerPrefs.SetInt(ResetTimerManager.dailyRewardPrefKey, m_DailyRewardProgress.endTs);
        refreshing = false;

        if (m_DailyRewardProgress.daysToClaim != null && m_DailyRewardProgress.daysToClaim.Any())
        {
            // The earliest unclaimed day, e.g. daysToClaim {5, 3} gives 3. With nothing to claim
            // it is the day after curDay.
            firstClaimableDay = Mathf.Min(m_DailyRewardProgress.daysToClaim.ToArray());
        }
        else
        {
            firstClaimableDay = m_DailyRewardProgress.curDay + 1;
        }

        VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(true);
        if (isWeekly)
        {
            // The hero window is switched on for both modes, then off again for weekly.
            VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(false);
            rewardList = rewardListFirstTime;
            panelFirstTime.SetActive(true);
            VillageManager.Instance.m_DailyRewardsHeroWindow.m_HeroWindow.SetTargetRectTransform(heroWindowFirstTime);
        }
        else
        {
            rewardList = rewardListStandard;
            panelStandard.SetActive(true);
            VillageManager.Instance.m_DailyRewardsHeroWindow.m_HeroWindow.SetTargetRectTransform(heroWindowStandard);
        }

        FillRewardSection(m_DailyRewardProgress.dailyRewardID);
        return m_DailyRewardProgress;
    }
    #endregion

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(true, false, true, true, true, true, true, true, true, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
        }
    }

    public void CollectRewards(int day)
    {
        // Set first, so the reset countdown and auto-collect stop until GetDailyRewardProgress
        // clears it.
        refreshing = true;
        if (m_CurrentClaimableReward != null)
        {
            isCloseable = true;
            // Hands the day, progress, list and first claimable day to DailyRewardsManager's
            // coroutine. Clearing the reference afterwards means a repeat call cannot start a
            // second sequence.
            StartCoroutine(Singleton<DailyRewardsManager>.Instance.DoRewardSequence(day, m_DailyRewardProgress, isCloseable, rewardList, firstClaimableDay));
            m_CurrentClaimableReward = null;
        }
    }

    public void CheckIfAutoCollect()
    {
        // Auto-collect applies only to an uncloseable weekly menu that still has a claimable item
        // and is not already refreshing.
        if (isWeekly && !isCloseable && m_CurrentClaimableReward != null && !refreshing)
        {
            CollectRewards(m_CurrentClaimableReward.GetDay());
        }
    }
}
