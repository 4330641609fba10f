/*
 * Drives a reward portal menu with a standard tab and an elite tab, each with its own token,
 * refresh cost and row of reward slots. Setup checks a level gate and asks the server for portal
 * info. Every server reply (info, refresh or summon) goes through InitData into the per-tab
 * arrays, and then a tab rebuild or a lighter button refresh updates the UI. Input is gated by the
 * shared flags m_AnimationInProgress, m_PullInProgress, m_Refreshing and m_Swapping. Actions and
 * FX methods set these flags, and the BurnAway coroutine, the multi-pull coroutine or the public
 * callbacks ShowSinglePullReward and RefreshFinished clear them. Update shows each tab's countdown
 * from a stored deadline and advances the burn timer during tab swaps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Core.UnityExtensions;
using Core;
using DB;
using ServerObjects;

public partial class menu_GachaPortal : GameMenu, IGameMenu
{
    /// <summary>
    /// Values double as indices into m_PortalData and m_ResetTimestamp, so Standard is slot 0 and
    /// Elite is slot 1; both arrays are allocated with length 2, so adding a tab means growing them
    /// too.
    /// </summary>
    enum PortalTab
    {
        Standard,
        Elite
    }
    /// <summary>
    /// Sets animation timings and allocates the per-tab arrays; the m_PortalData entries stay null
    /// until InitData stores a portal object for that tab.
    /// </summary>
    public menu_GachaPortal() 
	{
        // Seconds the burn transition in BurnAway lasts; Update adds frame time to
        // m_AnimationTimer until it reaches this value.
        m_AnimationDuration = 1.0f;
        // Pause in seconds between zooming successive multi-pull reward tiles in
        // MultiPullRewardsAnimation.
        m_MultiPullAnimateDelay = 0.2f;
        m_PortalData = new ServerObjects.PortalGacha[2];
        m_ResetTimestamp = new float[2];
        m_MultiPullRewardTiles = new List<PortalRewardTile>();
    }

    /// <summary>
    /// kPORTAL_TOKEN and kPORTAL_TOKEN_VM are keys into the user's items dictionary and ItemDB for
    /// each tab's token. kMULTIPULL_AMOUNT is the token count the multi-pull requires and shows on
    /// its label, but the multi-pull button greying in InitializeTab and RefreshTab compares
    /// against a literal 10, so changing this value alone leaves that threshold at 10.
    /// </summary>
    static menu_GachaPortal()
    {
        kNUM_SLOTS = 8;
        kPORTAL_TOKEN = 19;
        kPORTAL_TOKEN_VM = 20;
        kMULTIPULL_AMOUNT = 10;
    }

    /// <summary>
    /// Order matters here: tiles are hidden first, the info request's callback then stores data and
    /// builds the standard tab in first-time mode, and only that path re-shows tiles.
    /// </summary>
    public void Setup()
    {
        // The first-time path in InitializeTab re-shows only slots whose reward ID is non-empty,
        // so empty slots stay hidden from here on.
        foreach (PortalRewardTile rewardTile in m_RewardTiles)
        {
            rewardTile.gameObject.SetActive(false);
        }

        // Requires a current user whose level reaches the unlock level of the "rewards portal"
        // feature; otherwise the else branch hides the loading indicator and closes the menu
        // straight away.
        if (BlitzHelper.currentUser != null && BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("rewards portal"))
        {
            // The camera swap and colour reset below do not depend on this reply, so they happen
            // even if the request fails.
            ServerManager.Instance.SendMSG_portalGetInfo(delegate (ServerObjects.ServerObj_Response resp) {
                if (resp != null && resp.success)
                {
                    InitData(resp);
                    InitializeTab(PortalTab.Standard, true, false);
                }
                // Hidden on success and failure alike; after a failed request the menu stays open
                // with all tiles hidden and m_Initialized false, so Update writes no timer text.
                LoadingManager.Instance.HideSmallLoad();
            }
            );

            // Camera setup
            if (VillageManager.Instance != null)
            {
                if (VillageManager.Instance.villageCamera != null)
                {
                    // Hands rendering to the portal camera; OnDisable reverses both switches.
                    VillageManager.Instance.villageCamera.gameObject.SetActive(false);
                }
                if (VillageManager.Instance.gachaPortalCamera != null)
                {
                    VillageManager.Instance.gachaPortalCamera.gameObject.SetActive(true);
                }
            }

            // Resets _Burn to 0, the value BurnAway leaves for the standard tab, matching the
            // standard tab Setup opens on.
            InitializePortalColor();
        }
        else
        {
            LoadingManager.Instance.HideSmallLoad();
            OnExitClicked();
        }
    }

    /// <summary>
    /// Each tab is merged independently. A full portal object replaces that tab's entry and resets
    /// its deadline. A summon object only copies epicCountdown into the existing entry. A reply can
    /// therefore update one tab, both tabs or neither.
    /// </summary>
    private void InitData(ServerObj_Response resp)
    {
        if (resp.portalGacha != null)
        {
            m_PortalData[(int)PortalTab.Standard] = resp.portalGacha;
            // The deadline is kept on the Time.time clock so Update can subtract the current time;
            // with remainingSecs 3600 arriving at Time.time 50 it stores 3650, and the timer
            // starts at one hour.
            m_ResetTimestamp[(int)PortalTab.Standard] = Time.time + resp.portalGacha.remainingSecs;
        }
        else if (resp.portalGachaSummon != null) // after a single pull, this won't be optional
        {
            // Writes into the entry stored by an earlier full portal object, so a summon reply for
            // a tab assumes the info request already filled that tab.
            m_PortalData[(int)PortalTab.Standard].epicCountdown = resp.portalGachaSummon.epicCountdown;
        }

        if (resp.portalGachaVM != null)
        {
            m_PortalData[(int)PortalTab.Elite] = resp.portalGachaVM;
            m_ResetTimestamp[(int)PortalTab.Elite] = Time.time + resp.portalGachaVM.remainingSecs;
        }
        else if (resp.portalGachaSummonVM != null) // after a single pull, this won't be optional
        {
            m_PortalData[(int)PortalTab.Elite].epicCountdown = resp.portalGachaSummonVM.epicCountdown;
        }
    }
        
    /// <summary>
    /// The refresh flag is only passed on to PlaySwapFX. Every call ends by setting m_Initialized,
    /// which turns on the countdown in Update.
    /// </summary>
    private void InitializeTab(PortalTab tab, bool firstTime = false, bool refresh = false)
    {
        // Rejects values cast into the enum that match neither tab, since they would index past
        // the two-slot arrays.
        if (tab != PortalTab.Standard && tab != PortalTab.Elite)
            return;

		m_ActiveTab = tab;

        // Greys the tab that is not active: choosing Standard desaturates the elite tab button and
        // choosing Elite desaturates the standard one.
        UIDesaturater.SetDesaturated(m_TabElite, tab == PortalTab.Standard);
        UIDesaturater.SetDesaturated(m_TabStandard, tab == PortalTab.Elite);

        bool isEligibleForElite = IsPlayerEligibleForElite();
        // The VIP icon reflects elite eligibility on both tabs, not only while Elite is active.
        UIDesaturater.SetDesaturated(m_VipIcon.gameObject, !isEligibleForElite);

        // Reads the tab's entry without a null check, so InitData must have stored a portal object
        // for this tab before the tab is shown.
        m_EpicCountdownText.text = m_PortalData[(int)tab].epicCountdown.ToString();
        m_EpicInfoTooltip.SetCustomTooltip(LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Header"), LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Description", m_PortalData[(int)tab].epicCountdown));
        m_PullText.text = LocUtil.Localize("TXT_UI_RewardPortal_PullAmount", 1);
        m_MultiPullText.text = LocUtil.Localize("TXT_UI_RewardPortal_PullAmount", kMULTIPULL_AMOUNT);

        if (m_ActiveTab == PortalTab.Standard)
        {
            if (VillageManager.Instance != null)
            {
                VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, true, ReadoutEvent.ReadoutCategory.portalTokens);
            }
            m_TitleText.text = LocUtil.Localize("TXT_UI_RewardPortal_StandardPortal_Banner");
            m_PullCostIcon.SetSprite("Ico_PortalToken");
            m_MultiPullCostIcon.SetSprite("Ico_PortalToken");

            // refresh
            GSPortal dataReward = GSStaticData<GSPortal>.ByID("reward portal");
            if (dataReward != null)
            {
                bool shouldDesaturateRefresh = false;
                m_RefreshCostText.text = dataReward.m_RefreshCrownCost.ToString();
                // Greys the refresh button when the gold check for m_RefreshCrownCost fails; if
                // the "reward portal" static data is missing, the cost text and button keep
                // whatever state they had.
                if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, dataReward.m_RefreshCrownCost, false))
                {
                    shouldDesaturateRefresh = true;
                }
                UIDesaturater.SetDesaturated(m_RefreshButton.gameObject, shouldDesaturateRefresh);
            }

            int numToken = 0;
            // TryGetValue leaves numToken at 0 when the item is absent, so a missing entry counts
            // as no tokens; with 7 tokens the single pull stays coloured and the multi-pull greys
            // because 7 < 10.
            BlitzHelper.currentUser.items.TryGetValue(kPORTAL_TOKEN, out numToken);
            UIDesaturater.SetDesaturated(m_PullButton.gameObject, numToken < 1);
            UIDesaturater.SetDesaturated(m_MultiPullButton.gameObject, numToken < 10);
        }
        else
        {
            if (VillageManager.Instance != null)
            {
                VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, true, ReadoutEvent.ReadoutCategory.portalTokensVM);
            }
            m_TitleText.text = LocUtil.Localize("TXT_UI_RewardPortal_VaultMasterPortal_Banner");
            m_PullCostIcon.SetSprite("Ico_PortalTokenElite");
            m_MultiPullCostIcon.SetSprite("Ico_PortalTokenElite");

            // refresh
            GSPortal dataReward = GSStaticData<GSPortal>.ByID("vm reward portal");
            if (dataReward != null)
            {
                bool shouldDesaturateRefresh = false;
                m_RefreshCostText.text = dataReward.m_RefreshCrownCost.ToString();
                // On the elite tab the refresh button also greys for users without elite
                // eligibility, even when they have enough gold.
                if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, dataReward.m_RefreshCrownCost, false) || !isEligibleForElite)
                {
                    shouldDesaturateRefresh = true;
                }
                UIDesaturater.SetDesaturated(m_RefreshButton.gameObject, shouldDesaturateRefresh);
            }

            int numToken = 0;
            BlitzHelper.currentUser.items.TryGetValue(kPORTAL_TOKEN_VM, out numToken);
            // Elite pull buttons grey when elite tokens run short or eligibility is missing,
            // whichever comes first.
            UIDesaturater.SetDesaturated(m_PullButton.gameObject, numToken < 1 || !isEligibleForElite);
            UIDesaturater.SetDesaturated(m_MultiPullButton.gameObject, numToken < 10 || !isEligibleForElite);
        }

        // Slot keys are assigned before any tile is shown, because the background choice in
        // ShowSwapEffectCallbackForPrizeItem reads each tile's PortalSlotTier.
        UpdatePortalSlots();

        // Only the first-time path fills tiles directly from rewardIDs; tab switches and refreshes
        // play the swap FX and leave tile contents to RefreshPrizeItemDuringAnimation.
        if (firstTime)
        {
            PlayIntroFX();   
            if (m_PortalData[(int)tab] != null)
            {
                // rewardIDs is indexed by tile position, so it must hold at least as many entries
                // as m_RewardTiles.
                for (int i = 0; i < m_RewardTiles.Count; i++)
                {
                    if (!Str.IsEmpty(m_PortalData[(int)tab].rewardIDs[i]))
                    {
                        m_RewardTiles[i].Initialize(m_PortalData[(int)tab].rewardIDs[i]);
                        ShowSwapEffectCallbackForPrizeItem(i); 
                    }
                }
            }
        }
        else
        {
            // A tab switch passes false, which starts the burn coroutine; a completed server
            // refresh passes true, which keeps input blocked until RefreshFinished.
            PlaySwapFX(refresh);
        }

        m_Initialized = true;
    }
	
    /// <summary>
    /// Re-evaluates only the two pull buttons after a summon, using the same thresholds as
    /// InitializeTab; labels, the refresh button and tiles are left untouched.
    /// </summary>
    private void RefreshTab()
    {
        if (m_ActiveTab == PortalTab.Standard)
        {
            int numToken = 0;
            BlitzHelper.currentUser.items.TryGetValue(kPORTAL_TOKEN, out numToken);
            UIDesaturater.SetDesaturated(m_PullButton.gameObject, numToken < 1);
            UIDesaturater.SetDesaturated(m_MultiPullButton.gameObject, numToken < 10);
        }
        else
        {
            bool isEligibleForElite = IsPlayerEligibleForElite();
            int numToken = 0;
            BlitzHelper.currentUser.items.TryGetValue(kPORTAL_TOKEN_VM, out numToken);
            UIDesaturater.SetDesaturated(m_PullButton.gameObject, numToken < 1 || !isEligibleForElite);
            UIDesaturater.SetDesaturated(m_MultiPullButton.gameObject, numToken < 10 || !isEligibleForElite);
        }
    }

    /// <summary>
    /// Every tile gets the same static-data key, chosen by the active tab; the key strings match
    /// the GSPortal IDs used for refresh costs.
    /// </summary>
    private void UpdatePortalSlots()
	{
        for (int re = 0; re < m_RewardTiles.Count; re++)
        {
            if (m_ActiveTab == PortalTab.Standard)
            {
                m_RewardTiles[re].SetPortalSlot("reward portal");
            }
            else if (m_ActiveTab == PortalTab.Elite)
            {
                m_RewardTiles[re].SetPortalSlot("vm reward portal");
            }
        }
    }

    /// <summary>
    /// The timer text is rebuilt every frame from the active tab's deadline; the int cast drops
    /// fractions, so 3599.7 seconds left is shown as 3599. Once the deadline passes the difference
    /// goes negative, and nothing here requests new data.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        if (m_Initialized)
        {
            m_RefreshTimerText.text = TimeStringConverter.SecToString((int)(m_ResetTimestamp[(int)m_ActiveTab] - Time.time), TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);
        }
        
        // The timer only advances while m_Swapping is set by a tab-switch PlaySwapFX; BurnAway
        // reads it each frame and resets it to 0 when done.
        if (m_Swapping)
        {
            m_AnimationTimer += Time.deltaTime;
        }
    }

    /// <summary>
    /// Eligible means some elite-portal VIP benefit applies at the current VIP points; this is
    /// re-evaluated on every call and not cached.
    /// </summary>
    private bool IsPlayerEligibleForElite()
    {
        return GSVipBenefit.GetHighestBenefitOfType(GSVipBenefit.BenefitType.ElitePortal, VipManager.Instance.VipPoints) != null;
    }


    /// <summary>
    /// Gives the 1-based VIP level shown in the locked tooltip: the tier reached at the configured
    /// point threshold, as its sorted index plus one, so index 2 is shown as level 3. It assumes a
    /// tier exists for that threshold.
    /// </summary>
    private int GetVipLevelForElite()
    {
        int vipLevel = 0;
        int ptsToVipLevel = GSProperties.ByIdAsInt("daily portal vip points for unlocking elite");
        GSVipTier tierForElite = GSVipTier.GetTierForPoints(ptsToVipLevel);
        vipLevel = tierForElite.GetSortedIndex() + 1;
        return vipLevel;
    }

    /// <summary>
    /// Ignored while an animation runs; ClearMultiRewards still runs when Standard is already
    /// active, so clicking the active tab clears multi-pull results without replaying the swap.
    /// </summary>
    public void OnStandardTabClicked()
    {
        if (!m_AnimationInProgress)
        {
            ClearMultiRewards();
            if (m_ActiveTab != PortalTab.Standard)
            {
                InitializeTab(PortalTab.Standard);
            }
        }
    }

    public void OnEliteTabClicked()
    {
        if (!m_AnimationInProgress)
        {
            ClearMultiRewards();
            if (m_ActiveTab != PortalTab.Elite)
            {
                InitializeTab(PortalTab.Elite);
            }
        }
    }

	/// <summary>
	/// The guards run in a fixed order: a pending refresh, elite eligibility, then the crown cost.
	/// The request is sent only if no animation is running, and in that case m_Refreshing is not
	/// set.
	/// </summary>
	public void OnRefreshButtonClicked()
	{
        if (m_Refreshing)
        {
            return;
        }

        if (m_ActiveTab == PortalTab.Elite)
        {
            if (!IsPlayerEligibleForElite())
            {
                return;
            }
        }

        if (m_ActiveTab == PortalTab.Standard)
        {
            GSPortal dataReward = GSStaticData<GSPortal>.ByID("reward portal");
            int cost = 0;
            if (dataReward != null)
            {
                cost = dataReward.m_RefreshCrownCost;
            }
            // The standard branch passes the full cost to the out-of-crowns menu, while the elite
            // branch passes the shortfall; with cost 50 and 20 crowns held, standard passes 50 and
            // elite passes 30.
            if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, cost))
            {
                VillageManager.Instance.OpenMenu<menu_OutOfCrowns>(VillageManager.MenuType.Menu_OutOfCrowns, delegate (menu_OutOfCrowns menu)
                {
                    menu.Setup(cost);
                }
                );
                return;
            }
        }

        else if (m_ActiveTab == PortalTab.Elite)
        {
            GSPortal dataReward = GSStaticData<GSPortal>.ByID("vm reward portal");
            int cost = 0;
            if (dataReward != null)
            {
                cost = dataReward.m_RefreshCrownCost;
            }
            // Reads the user's currency entry 1, or 0 when it is absent, to work out the shortfall
            // for the elite branch.
            long userCrowns = (!BlitzHelper.currentUser.currency.ContainsKey(1) ? 0 : BlitzHelper.currentUser.currency[1]);
            if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, cost))
            {
                // Cast to int after subtracting; cost 50 with 20 held gives 30.
                int missing = (int)(cost - userCrowns);
                VillageManager.Instance.OpenMenu<menu_OutOfCrowns>(VillageManager.MenuType.Menu_OutOfCrowns, delegate (menu_OutOfCrowns menu)
                {
                    menu.Setup(missing);
                }
                );
                return;
            }
        }

        if (m_ActiveTab == PortalTab.Elite && !IsPlayerEligibleForElite())
        {
            GSTooltip vipHelper = new GSTooltip();
            vipHelper.headerText = LocUtil.Localize("TXT_UI_RewardPortal_VMPortal_Locked_Header");
            vipHelper.infoText = LocUtil.Localize("TXT_UI_RewardPortal_VMPortal_Locked_Description", GetVipLevelForElite());
            Tooltip.Get().OpenTooltip(vipHelper);
            return;
        }

        if (!m_AnimationInProgress)
        {
            // m_Refreshing blocks repeated refresh clicks; it is cleared by RefreshFinished, or
            // straight away if the server call fails.
            m_Refreshing = true;
            ClearMultiRewards();
            // On success the tab is rebuilt with refresh true, which plays the swap FX and sets
            // m_Refreshing again; the flag then stays set until RefreshFinished. A failed reply
            // releases it here.
            ServerManager.Instance.SendMSG_portalRefresh(m_ActiveTab == PortalTab.Elite, delegate (ServerObj_Response resp)
            {
                if (resp != null && resp.success)
                {
                    Debug.Log("[GachaPortal] refresh success.");
                    InitData(resp);
                    InitializeTab(m_ActiveTab, false, true);
                }
                else
                {
                    m_Refreshing = false;
                }
            }
            );
        }
    }

    /// <summary>
    /// Flow: gate on the flags, clear old multi-pull tiles, read both token counts, check elite
    /// eligibility, check this tab's tokens, then send the summon. On success the single reward
    /// tile is only initialized here; ShowSinglePullReward makes it visible later and releases
    /// input.
    /// </summary>
    public void OnPullButtonClicked()
    {
        if (!m_AnimationInProgress && !m_PullInProgress)
        {
            // m_PullInProgress is set before the eligibility and token checks, and those checks
            // clear it again when they return early.
            m_PullInProgress = true;
            ClearMultiRewards();
            int tokens = 0;
            int tokensVM = 0;
            BlitzHelper.currentUser.items.TryGetValue(kPORTAL_TOKEN, out tokens);
            BlitzHelper.currentUser.items.TryGetValue(kPORTAL_TOKEN_VM, out tokensVM);

            // Eligibility is checked before tokens, so an ineligible user on the elite tab sees
            // the VIP tooltip even with no elite tokens.
            if (m_ActiveTab == PortalTab.Elite && !IsPlayerEligibleForElite())
            {
                GSTooltip vipHelper = new GSTooltip();
                vipHelper.headerText = LocUtil.Localize("TXT_UI_RewardPortal_VMPortal_Locked_Header");
                vipHelper.infoText = LocUtil.Localize("TXT_UI_RewardPortal_VMPortal_Locked_Description", GetVipLevelForElite());
                Tooltip.Get().OpenTooltip(vipHelper);
                m_PullInProgress = false;
                return;
            }

            if (m_ActiveTab == PortalTab.Standard && tokens < 1)
            {
                VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, delegate (Menu_Resupply menu)
                {
                    // Offers one standard token through the resupply menu, passing this menu along
                    // to it.
                    menu.Setup(ItemDB.GetItem(kPORTAL_TOKEN), menu_Shop.StoreCategory.packs, 1, false, this);
                }
                );
                m_PullInProgress = false;
                return;
            }
            else if (m_ActiveTab == PortalTab.Elite && tokensVM < 1)
            {
                VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, delegate (Menu_Resupply menu)
                {
                    menu.Setup(ItemDB.GetItem(kPORTAL_TOKEN_VM), menu_Shop.StoreCategory.packs, 1, false, this);
                }
                );
                m_PullInProgress = false;
                return;
            }

            // The second argument is false here and true in the multi-pull handler, which is what
            // separates the two summon requests.
            ServerManager.Instance.SendMSG_portalSummon(m_ActiveTab == PortalTab.Elite, false, delegate (ServerObj_Response resp)
            {
                if (resp != null && resp.success)
                {
                    PlayPullSingleFX();
                    InitData(resp);
                    Debug.Log("[GachaPortal] single summon success.");
                    // The standard summon object is checked first, so a reply carrying both
                    // updates the epic label only from the standard one.
                    if (resp.portalGachaSummon != null)
                    {
                        m_EpicCountdownText.text = resp.portalGachaSummon.epicCountdown.ToString();
                        m_EpicInfoTooltip.SetCustomTooltip(LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Header"), LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Description", resp.portalGachaSummon.epicCountdown));
                    }
                    else if (resp.portalGachaSummonVM != null)
                    {
                        m_EpicCountdownText.text = resp.portalGachaSummonVM.epicCountdown.ToString();
                        m_EpicInfoTooltip.SetCustomTooltip(LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Header"), LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Description", resp.portalGachaSummonVM.epicCountdown));
                    }

                    if (resp.portalGachaSummon != null && resp.portalGachaSummon.rewardIDs != null)
                    {
                        // Only the first reward ID is used; any extra IDs are logged as an error
                        // and otherwise ignored.
                        m_SinglePullReward.Initialize(resp.portalGachaSummon.rewardIDs[0]);
                        if (resp.portalGachaSummon.rewardIDs.Length > 1)
                        {
                            Debug.LogError("menu_GachaPortal.OnPullButtonClicked too many rewards found in single portal pull reward!");
                        }
                    }
                    else if (resp.portalGachaSummonVM != null && resp.portalGachaSummonVM.rewardIDs != null)
                    {
                        m_SinglePullReward.Initialize(resp.portalGachaSummonVM.rewardIDs[0]);
                        if (resp.portalGachaSummonVM.rewardIDs.Length > 1)
                        {
                            Debug.LogError("menu_GachaPortal.OnPullButtonClicked too many rewards found in single portal pull reward!");
                        }
                    }

                    // On success m_PullInProgress stays set; ShowSinglePullReward, BurnAway or
                    // RefreshFinished clears it later.
                    RefreshTab();
                }
                else
                {
                    m_PullInProgress = false;
                }
            }
            );
        }
    }

    /// <summary>
    /// Mirrors the single pull, but requires kMULTIPULL_AMOUNT tokens and, after success, builds
    /// one tile per distinct reward instead of filling the single reward tile.
    /// </summary>
    public void OnMultipullButtonClicked()
    {
        if (!m_AnimationInProgress && !m_PullInProgress)
        {
            m_PullInProgress = true;
            ClearMultiRewards();
            int tokens = 0;
            int tokensVM = 0;
            BlitzHelper.currentUser.items.TryGetValue(kPORTAL_TOKEN, out tokens);
            BlitzHelper.currentUser.items.TryGetValue(kPORTAL_TOKEN_VM, out tokensVM);

            if (m_ActiveTab == PortalTab.Elite && !IsPlayerEligibleForElite())
            {
                GSTooltip vipHelper = new GSTooltip();
                vipHelper.headerText = LocUtil.Localize("TXT_UI_RewardPortal_VMPortal_Locked_Header");
                vipHelper.infoText = LocUtil.Localize("TXT_UI_RewardPortal_VMPortal_Locked_Description", GetVipLevelForElite());
                Tooltip.Get().OpenTooltip(vipHelper);
                m_PullInProgress = false;
                return;
            }

            if (m_ActiveTab == PortalTab.Standard && tokens < kMULTIPULL_AMOUNT)
            {
                VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, delegate (Menu_Resupply menu)
                {
                    // Offers just the shortfall: with 7 tokens and an amount of 10, the resupply
                    // menu is set up for 3.
                    menu.Setup(ItemDB.GetItem(kPORTAL_TOKEN), menu_Shop.StoreCategory.packs, kMULTIPULL_AMOUNT - tokens, false, this);
                }
                );
                m_PullInProgress = false;
                return;
            }
            else if (m_ActiveTab == PortalTab.Elite && tokensVM < kMULTIPULL_AMOUNT)
            {
                VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, delegate (Menu_Resupply menu)
                {
                    menu.Setup(ItemDB.GetItem(kPORTAL_TOKEN_VM), menu_Shop.StoreCategory.packs, kMULTIPULL_AMOUNT - tokensVM, false, this);
                }
                );
                m_PullInProgress = false;
                return;
            }

            ServerManager.Instance.SendMSG_portalSummon(m_ActiveTab == PortalTab.Elite, true, delegate (ServerObj_Response resp)
            {
                // The pull-all FX and the clearing run before the reply's success is checked, and
                // InitData runs for any non-null reply.
                PlayPullAllFX();
                ClearMultiRewards();
                // InitData and ClearMultiRewards run before the success check; InitData runs
                // only when a response object arrived.
                if (resp != null)
                    InitData(resp);
                if (resp != null && resp.success)
                {
                    Debug.Log("[GachaPortal] multi-summon success.");
                    if (resp.portalGachaSummonVM != null)
                    {
                        m_EpicCountdownText.text = resp.portalGachaSummonVM.epicCountdown.ToString();
                        m_EpicInfoTooltip.SetCustomTooltip(LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Header"), LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Description", resp.portalGachaSummonVM.epicCountdown));
                    }
                    else if (resp.portalGachaSummon != null)
                    {
                        m_EpicCountdownText.text = resp.portalGachaSummon.epicCountdown.ToString();
                        m_EpicInfoTooltip.SetCustomTooltip(LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Header"), LocUtil.Localize("TXT_UI_RewardPortal_NextEpicIn_Description", resp.portalGachaSummon.epicCountdown));
                    }

                    // Counts duplicates so that each distinct reward ID becomes one tile with a
                    // quantity; IDs A, B, A give A→2 and B→1, making two tiles.
                    Dictionary<string, int> rewardIDs = new Dictionary<string, int>();
                    if (resp.portalGachaSummon != null && resp.portalGachaSummon.rewardIDs != null)
                    {
                        m_MultiPullReward.gameObject.SetActive(true);
                        for (int ii = 0; ii < resp.portalGachaSummon.rewardIDs.Length; ii++)
                        {
                            if (rewardIDs.ContainsKey(resp.portalGachaSummon.rewardIDs[ii]))
                            {
                                int curValue = rewardIDs[resp.portalGachaSummon.rewardIDs[ii]];
                                rewardIDs[resp.portalGachaSummon.rewardIDs[ii]] = curValue + 1;
                            }
                            else
                            {
                                rewardIDs.Add(resp.portalGachaSummon.rewardIDs[ii], 1);
                            }
                        }
                    }
                    // Both summon objects feed the same tally, so a reply carrying both merges
                    // their counts for shared IDs.
                    if (resp.portalGachaSummonVM != null && resp.portalGachaSummonVM.rewardIDs != null)
                    {
                        m_MultiPullReward.gameObject.SetActive(true);
                        for (int ii = 0; ii < resp.portalGachaSummonVM.rewardIDs.Length; ii++)
                        {
                            if (rewardIDs.ContainsKey(resp.portalGachaSummonVM.rewardIDs[ii]))
                            {
                                int curValue = rewardIDs[resp.portalGachaSummonVM.rewardIDs[ii]];
                                rewardIDs[resp.portalGachaSummonVM.rewardIDs[ii]] = curValue + 1;
                            }
                            else
                            {
                                rewardIDs.Add(resp.portalGachaSummonVM.rewardIDs[ii], 1);
                            }
                        }
                    }

                    // Each tile is a clone of the m_MultiPullReward template, placed under the
                    // template's parent in the dictionary's enumeration order, initialized with
                    // its count and kept hidden until MultiPullRewardsAnimation zooms it in.
                    foreach (KeyValuePair<string, int> reward in rewardIDs)
                    {
                        PortalRewardTile inst_rewardTile = Instantiate<PortalRewardTile>(m_MultiPullReward);
                        inst_rewardTile.Initialize(reward.Key, reward.Value);
                        inst_rewardTile.transform.SetParent(m_MultiPullReward.transform.parent);
                        m_MultiPullRewardTiles.Add(inst_rewardTile);
                        inst_rewardTile.gameObject.SetActive(false);
                    }
                    // The template was switched on only for cloning and ends hidden; only the
                    // clones are displayed.
                    m_MultiPullReward.gameObject.SetActive(false);

                    RefreshTab();
                }
            }
            );
        }
    }

    public void OnInfoClicked()
    {
    }

    public void OnExitClicked()
    {
        CloseMenu();
    }

    /// <summary>
    /// Hides the village's left and bottom HUD panels; nothing in this menu calls it.
    /// </summary>
    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetLeftVisible(false);
            VillageManager.Instance.SetBottomVisible(false);
        }
    }

    protected override void OnEnable() 
    {
        base.OnEnable();
    }

    /// <summary>
    /// Restores the village camera and turns off the portal camera, undoing Setup's switch, before
    /// the base class disables the menu.
    /// </summary>
    protected override void OnDisable()
    {
        if (VillageManager.Instance != null)
        {
            if (VillageManager.Instance.villageCamera != null)
            {
                VillageManager.Instance.villageCamera.gameObject.SetActive(true);
            }
            if (VillageManager.Instance.gachaPortalCamera != null)
            {
                VillageManager.Instance.gachaPortalCamera.gameObject.SetActive(false);
            }
        }

        base.OnDisable();
    }

    #region Animations
    private void PlayIntroFX()
    {
        PlayChosenFX("Intro", "Intro");
    }

    /// <summary>
    /// Swap FX blocks input either way. For a tab switch, m_Swapping lets Update drive
    /// m_AnimationTimer and BurnAway releases the flags. For a refresh, m_Refreshing is set and
    /// RefreshFinished releases them.
    /// </summary>
    private void PlaySwapFX(bool refresh = false)
    {
        m_AnimationInProgress = true;
        PlayChosenFX("Swap", "Swap_old");
        m_Swapping = !refresh;
        if (!refresh)
        {
            StartCoroutine(BurnAway());
        }
        else
        {
            m_Refreshing = true;
        }
    }

    private void PlayPullSingleFX()
    {
        m_AnimationInProgress = true;
        PlayChosenFX("Pull_01", "Pull_01");
    }

    private void PlayPullAllFX()
    {
        m_AnimationInProgress = true;
        PlayChosenFX("Pull_All", "Pull_All");
    }

    private void PlayIdleFX()
    {
        PlayChosenFX("Idle", "Idle01");
    }

    /// <summary>
    /// Enables the animator and restarts state fxName from normalized time 0 on layer 0; stateName
    /// only feeds the clip-length lookup. Without an animator nothing plays, and flags set by the
    /// caller stay set.
    /// </summary>
    private void PlayChosenFX(string fxName, string stateName)
    {
        if (m_GachaPortalAnimator != null)
        {
            float animationDuration = GetAnimationStateDuration(stateName);
            m_GachaPortalAnimator.enabled = true;
            m_GachaPortalAnimator.Play(fxName, 0, 0.0f);
        }
    }

    /// <summary>
    /// Animates _Burn on the portal and rocks materials along m_BurnAnimationCurve until the timer
    /// reaches m_AnimationDuration. The standard tab runs inverted so it ends at 0, and the elite
    /// tab ends at 1.
    /// </summary>
    private IEnumerator BurnAway()
    {
        if (VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_GachaPortalMeshRenderer != null && 
            VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_GachaPortalRocksMeshRenderer != null)
        {
            Material Portal = VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_GachaPortalMeshRenderer.material;
            Material Rocks = VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_GachaPortalRocksMeshRenderer.material;   
            
            if (Portal != null && Rocks != null)
            {
                if (!Portal.HasProperty("_Burn") || !Rocks.HasProperty("_Burn"))
                {
                    Debug.LogError("Portal or Portal Rocks Material does not have _Burn Property!");
                }
                else
                {
                    while (m_AnimationTimer < m_AnimationDuration)
                    {
                        // With timer 0.5 of duration 1.0, the curve is sampled at 0.5 and the
                        // standard tab uses 1 minus that. The loop yields a frame per pass because
                        // Update, not this loop, advances the timer.
                        float burnDelta = m_BurnAnimationCurve.Evaluate(Mathf.Clamp01(m_AnimationTimer / m_AnimationDuration));
                        if (m_ActiveTab == PortalTab.Standard)
                        {
                            burnDelta = 1.0f - burnDelta;
                        }
                        Portal.SetFloat("_Burn", burnDelta);
                        Rocks.SetFloat("_Burn", burnDelta);
                        yield return null;
                    }

                    // Snaps to the exact end value, since the last frame of the loop usually stops
                    // short of the curve's end.
                    if (m_ActiveTab == PortalTab.Standard)
                    {
                        Portal.SetFloat("_Burn", 0.0f);
                        Rocks.SetFloat("_Burn", 0.0f);
                    }
                    else if (m_ActiveTab == PortalTab.Elite)
                    {
                        Portal.SetFloat("_Burn", 1.0f);
                        Rocks.SetFloat("_Burn", 1.0f);
                    }
                }
            }
        }
        // Runs whether or not the burn happened, so missing renderers or a missing _Burn property
        // still release input and reset the timer.
        m_AnimationInProgress = false;
        m_PullInProgress = false;
        m_Swapping = false;
        m_AnimationTimer = 0.0f;
        yield return null;
    }

    /// <summary>
    /// Writes the standard tab's end value to both materials, but only when both renderers exist
    /// and both materials have _Burn.
    /// </summary>
    private void InitializePortalColor()
    {
        if (VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_GachaPortalMeshRenderer != null &&
            VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_GachaPortalRocksMeshRenderer != null)
        {
            Material Portal = VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_GachaPortalMeshRenderer.material;
            Material Rocks = VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_GachaPortalRocksMeshRenderer.material;

            if (Portal != null && Rocks != null)
            {
                if (!Portal.HasProperty("_Burn") || !Rocks.HasProperty("_Burn"))
                {
                    Debug.LogError("Portal or Portal Rocks Material does not have _Burn Property!");
                    return;
                }
                Portal.SetFloat("_Burn", 0.0f);
                Rocks.SetFloat("_Burn", 0.0f);
            }
        }
    }

    /// <summary>
    /// Returns the length of the first clip in the animator's controller whose name matches, or 0
    /// when there is no animator or no match; it assumes the animator has a controller.
    /// </summary>
    private float GetAnimationStateDuration(string stateName)
    {
        if (m_GachaPortalAnimator != null)
        {
            foreach (AnimationClip ac in m_GachaPortalAnimator.runtimeAnimatorController.animationClips)
            {
                if (ac.name == stateName)
                {
                    return ac.length;
                }
            }
        }

        return 0.0f;
    }

    /// <summary>
    /// Replays the "Intro" state rather than the idle state, and only when no animation is blocking
    /// input.
    /// </summary>
    public void BackToIdle()
    {
        if (!m_AnimationInProgress)
        {
            ClearMultiRewards();
            PlayIntroFX();
        }
    }

    /// <summary>
    /// Turns every slot tile back on with its tab and tier background, undoing
    /// HideSwapEffectCallbackForPrizeItem. Each multi-pull clone is then detached and handed to
    /// Destroy, and the list is emptied so the next multi-pull starts with no clones.
    /// </summary>
    private void ClearMultiRewards()
    {
        for (int ii = 0; ii < m_RewardTiles.Count; ii++)
        {
            ShowSwapEffectCallbackForPrizeItem(ii);
        }

        foreach (PortalRewardTile pr in m_MultiPullRewardTiles)
        {
            pr.transform.parent = null;
            Destroy(pr);
        }
        m_MultiPullRewardTiles.Clear();
    }

    /// <summary>
    /// Turns one slot tile off; ShowSwapEffectCallbackForPrizeItem or ClearMultiRewards turns it
    /// back on.
    /// </summary>
    public void HideSwapEffectCallbackForPrizeItem(int prizeItemIndex)
    {
        m_RewardTiles[prizeItemIndex].gameObject.SetActive(false);
    }

    /// <summary>
    /// m_RewardTileBackgrounds and m_RewardTileGlows are indexed in step with m_RewardTiles. Tier 4
    /// or above gets the tab's tier-five background and the VIP glow; lower tiers get the tab's
    /// regular background and the standard glow. An elite tile of tier 3, for example, gets
    /// m_VIPRewardBG with m_StandardItemGlow.
    /// </summary>
    public void ShowSwapEffectCallbackForPrizeItem(int prizeItemIndex)
    {
        m_RewardTiles[prizeItemIndex].gameObject.SetActive(true);
        if (m_ActiveTab == PortalTab.Standard)
        {
            if (m_RewardTiles[prizeItemIndex].PortalSlotTier >= 4)
            {
                m_RewardTileBackgrounds[prizeItemIndex].sprite = m_StandardTierFiveBG;
                m_RewardTileGlows[prizeItemIndex].sprite = m_VIPItemGlow;
            }
            else
            {
                m_RewardTileBackgrounds[prizeItemIndex].sprite = m_StandardRewardBG;
                m_RewardTileGlows[prizeItemIndex].sprite = m_StandardItemGlow;
            }
        }
        else if (m_ActiveTab == PortalTab.Elite)
        {
            if (m_RewardTiles[prizeItemIndex].PortalSlotTier >= 4)
            {
                m_RewardTileBackgrounds[prizeItemIndex].sprite = m_VIPTierFiveBG;
                m_RewardTileGlows[prizeItemIndex].sprite = m_VIPItemGlow;
            }
            else
            {
                m_RewardTileBackgrounds[prizeItemIndex].sprite = m_VIPRewardBG;
                m_RewardTileGlows[prizeItemIndex].sprite = m_StandardItemGlow;
            }
        }
    }

    /// <summary>
    /// Shows the tile prepared by the single-pull callback and releases both input flags that the
    /// pull set.
    /// </summary>
    public void ShowSinglePullReward()
    {
        m_SinglePullReward.gameObject.SetActive(true);
        m_AnimationInProgress = false;
        m_PullInProgress = false;
    }

    public void ShowMultiplePullRewards()
    {
        StartCoroutine(MultiPullRewardsAnimation());
    }

    /**
     * This will show the simple ZoopAnimation after the parent BG is animated.
     **/
    private IEnumerator MultiPullRewardsAnimation()
    {
        // Zooms each clone in turn with m_MultiPullAnimateDelay between starts; five tiles at 0.2
        // s start over 0.8 s, and input is released 1.0 s after the first.
        foreach(PortalRewardTile tile in m_MultiPullRewardTiles)
        {
            ZoopAnimation.StartZoop(tile.gameObject);
            yield return new WaitForSeconds(m_MultiPullAnimateDelay);
        }

        m_AnimationInProgress = false;
        m_PullInProgress = false;
        yield return null;
    }

    /// <summary>
    /// Reloads one slot from the active tab's stored reward IDs; an empty ID leaves the tile
    /// showing its previous reward.
    /// </summary>
    public void RefreshPrizeItemDuringAnimation(int prizeItemIndex)
    {
        if (m_PortalData[(int)m_ActiveTab] != null && !Str.IsEmpty(m_PortalData[(int)m_ActiveTab].rewardIDs[prizeItemIndex]))
        {
            m_RewardTiles[prizeItemIndex].Initialize(m_PortalData[(int)m_ActiveTab].rewardIDs[prizeItemIndex]);
        }
    }

    /// <summary>
    /// Acts only while a refresh is pending, so calls at other times leave the flags alone; it
    /// releases the refresh, animation and pull flags together.
    /// </summary>
    public void RefreshFinished()
    {
        if (m_Refreshing)
        {
            m_Refreshing = false;
            m_AnimationInProgress = false;
            m_PullInProgress = false;
        }
    }
    #endregion
}
