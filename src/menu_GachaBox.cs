/*
 * Shows one gacha box store item and runs its purchases. Setup finds the box for a store item and
 * asks the server for the user's gacha item counts. Initialize then builds the cost, artwork, tabs
 * for other visible boxes in current store events, and the reward list, whose remaining pulls are
 * summed. A purchase goes through an IAP, a gacha buy message or an item buy; a success opens a
 * reward sequence whose close callback updates the pull count. m_WaitingOnPurchase and the input
 * blocker stay on from the purchase press until a completion, failure or sequence callback, and
 * closing is ignored meanwhile.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;
using DB;

public partial class menu_GachaBox : GameMenu, IGameMenu
{
    /// <summary>
    /// Tab and reward entries are pooled in these lists and reused by later Setup calls; new ones
    /// are only cloned when more are needed.
    /// </summary>
    public menu_GachaBox()
    {
        m_Tabs = new List<listItem_GachaTab>(5);
        m_GachaBoxRewards = new List<listItem_GachaBoxReward>(100);
    }

    /// <summary>
    /// The close request is dropped entirely while a purchase is pending. Clearing m_StoreObject
    /// lets a later Setup for the same item run instead of returning early.
    /// </summary>
    public override void CloseMenu()
    {
        if (!m_WaitingOnPurchase)
        {
            m_StoreObject = null;
            m_GachaBox = null;
            m_StoreEvent = null;
            base.CloseMenu();
        }
    }

    /// <summary>
    /// Only blocks input; the base open and the unblock happen in Initialize, once the server
    /// response has arrived.
    /// </summary>
    public override void OpenMenu()
    {
        Singleton<LoadingManager>.Instance.EnableInputBlocker();
    }

    public void Setup(GSStoreItems storeObject)
    {
        // Returns while a server request is outstanding, or when the same store item (equal ID) is
        // already loaded.
        if (m_SettingUp || m_StoreObject != null && storeObject.ID == m_StoreObject.ID)
        {
            return;
        }

        m_StoreObject = storeObject;
        m_GachaBox = GSGachaBox.ByStoreItemID(m_StoreObject.ID);
        // Cleared so that Initialize can pick the event for this item.
        m_StoreEvent = null;

        // A non-gacha item is logged and abandoned without setting m_SettingUp, so no request is
        // sent and the menu is not opened.
        if (m_GachaBox == null)
        {
            Debug.LogError("menu_GachaBox.Setup: Store object \"" + m_StoreObject.name + "\" with id \"" + m_StoreObject.ID + "\" is not a gacha box.");
            return;
        }

        m_SettingUp = true;

        // m_SettingUp stays true until Initialize runs as this callback.
        ServerManager.Instance.SendMSG_getUserGachaItems(m_GachaBox.id, Initialize);
    }

    public void ButtonPurchase()
    {
        // Only non-IAP purchases check affordability. When unaffordable and an item cost exists,
        // the resupply menu opens for the shortfall of the first item cost: cost 50 with 20 owned
        // gives 30, and an unowned item gives the full 50.
        if (m_StoreObject.IAPID <= 0 && !StoreDB.CanAfford(m_Cost))
        {
            if (m_Cost.m_ItemCosts != null && m_Cost.m_ItemCosts.Count > 0)
            {
                GSItem item = ItemDB.GetItem(m_Cost.m_ItemCosts[0].type);
                int dif = m_Cost.m_ItemCosts[0].amount;
                if(BlitzHelper.currentUser.items.ContainsKey(m_Cost.m_ItemCosts[0].type))
                {
                    dif -= BlitzHelper.currentUser.items[m_Cost.m_ItemCosts[0].type];
                }
                VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, (Menu_Resupply menu) =>
                {
                    menu.Setup(item, menu_Shop.StoreCategory.currencies, dif, true, this, true);
                });
            }
            return;
        }

        // The sound plays only once the affordability check has passed.
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // The flag, the disabled button and the input blocker together stop a second purchase
        // before a callback resets them.
        if (!m_WaitingOnPurchase)
        {
            m_PurchaseButton.interactable = false;
            m_WaitingOnPurchase = true;

            Singleton<LoadingManager>.Instance.EnableInputBlocker();

            if (m_StoreObject.IAPID > 0)
            {
                // An IAP gets only the bool completion callback, which clears the flag and
                // blocker.
                Singleton<ShopPurchaseManager>.Instance.BuyIAP(m_StoreObject, PurchaseCompleted);
            }
            else
            {
                // A positive box Cost sends a gacha buy message and passes the response to
                // BoxBought; otherwise the store item is bought as a plain item.
                if (m_GachaBox.Cost > 0)
                {
                    ServerManager.Instance.SendMSG_BuyGacha(m_GachaBox.id, (ServerObj_Response resp) =>
                    {
                        Singleton<ShopPurchaseManager>.Instance.BoxBought(m_GachaBox, resp, menu_Shop.StoreCategory.packs, PurchaseSucceeded, PurchaseFailed, PurchaseCompleted);
                    });
                }
                else
                {
                    Singleton<ShopPurchaseManager>.Instance.BuyItem(m_StoreObject, menu_Shop.StoreCategory.packs, PurchaseSucceeded, PurchaseFailed, PurchaseCompleted);
                }
            }
        }
    }

    /// <summary>
    /// When the count hits zero on a resettable box, each reward is reset and the count is rebuilt
    /// from them: three rewards of 2 pulls each give 6. The final count drives the text, the button
    /// desaturation and the expended tooltip.
    /// </summary>
    private void SetPullsRemaining(int pullsRemaining)
    {
        if (pullsRemaining == 0 && m_GachaBox.Resettable > 0)
        {
            for (int i = 0; i < m_GachaBoxRewards.Count; ++i)
            {
                m_GachaBoxRewards[i].Reset();

                pullsRemaining += m_GachaBoxRewards[i].GetPullsRemaining();
            }
        }

        m_PullsRemaining = pullsRemaining;

        LocUtil.AssignText(m_PullsRemainingText, GameUtil.FormatNumber(pullsRemaining));

        UIDesaturater.SetDesaturated(m_PurchaseButton.gameObject, pullsRemaining <= 0);
        m_ExpendedTooltip.SetActive(pullsRemaining <= 0);
    }

    /// <summary>
    /// Subscribed only while enabled (see OnEnable/OnDisable) so the shown cost follows currency
    /// changes.
    /// </summary>
    private void OnCurrencyUpdated(long crownChange, long coinChange, string source)
    {
        StoreDB.DisplayCost(m_Cost, m_CostIcon, m_CostText);
    }

    /// <summary>
    /// Runs as the server callback from Setup, with the user's per-item gacha quantities in the
    /// response.
    /// </summary>
    private void Initialize(ServerObj_Response response)
    {
        List<StoreEvent> schedulableEvents = GSStoreEvent.GetSchedulablesForCurrentDate();

        List<GSGachaBox> currentGachaBoxes = new List<GSGachaBox>(schedulableEvents.Count);

        for (int j = 0; j < schedulableEvents.Count; ++j)
        {
            // The first event whose storeItemID matches this item is taken. Any later event
            // holding a tab-visible gacha box overwrites m_StoreEvent at the assignment below, so
            // the last such event wins.
            if (m_StoreEvent == null && schedulableEvents[j].storeItemID == m_StoreObject.ID)
            {
                m_StoreEvent = schedulableEvents[j];

                // Refreshes the timer panel at once rather than waiting for the next frame.
                Update();
            }

            for (int k = 0; k < schedulableEvents[j].items.Count; ++k)
            {
                if (GSGachaBox.IsGachaBox(schedulableEvents[j].items[k].storeItemID))
                {
                    GSGachaBox gb = GSGachaBox.ByStoreItemID(schedulableEvents[j].items[k].storeItemID);

                    if (gb.tabVisible)
                    {
                        m_StoreEvent = schedulableEvents[j];

                        // Insertion sort by tabSortOrder. It only breaks on a strictly smaller
                        // order, so equal orders keep their encounter order: [1,3] plus 2 gives
                        // [1,2,3], and plus 3 lands after the existing 3.
                        int l = 0;

                        for (; l < currentGachaBoxes.Count; ++l)
                        {
                            if (gb.tabSortOrder < currentGachaBoxes[l].tabSortOrder)
                            {
                                break;
                            }
                        }

                        currentGachaBoxes.Insert(l, gb);
                    }
                }
            }
        }

        // With no cost, no currency type and no cost item, the cost comes from the store object's
        // craft costs. Otherwise Cost is a single item cost, or a currency cost when CurrencyType
        // is set.
        if (m_GachaBox.Cost <= 0 && !m_GachaBox.CurrencyType.HasValue && m_GachaBox.CostItem <= 0)
        {
            m_Cost = StoreDB.CalculateCraftCosts(m_StoreObject);
        }
        else
        {
            m_Cost = new global::DB.CraftingDB.CraftCosts();

            if(!m_GachaBox.CurrencyType.HasValue)
            {
                m_Cost.AddItemCost(m_GachaBox.CostItem, m_GachaBox.Cost);
            }
            else
            {
                m_Cost.AddCurrencyCost((int)m_GachaBox.CurrencyType.Value, m_GachaBox.Cost);
            }
        }

        StoreDB.DisplayCost(m_Cost, m_CostIcon, m_CostText);

        // An empty image name hides that image.
        m_Background.gameObject.SetActive(!Core.Str.IsEmpty(m_GachaBox.backgroundImage));
        m_Background.SetSizeRestrictedSprite(m_GachaBox.backgroundImage);

        m_Backsplash.gameObject.SetActive(!Core.Str.IsEmpty(m_GachaBox.backsplashImage));
        m_Backsplash.SetSizeRestrictedSprite(m_GachaBox.backsplashImage);

        m_ChestImage.gameObject.SetActive(!Core.Str.IsEmpty(m_GachaBox.Chest));
        m_ChestImage.SetSprite(m_GachaBox.Chest);

        LocUtil.LocalizeAndAssignText(m_HeaderText, m_GachaBox.GachaHeaderText);
        LocUtil.LocalizeAndAssignText(m_InfoText, m_GachaBox.BelowChestText);
        LocUtil.LocalizeAndAssignText(m_PurchaseText, m_GachaBox.AboveButtonText);

        // An empty hex string falls back to the default colour.
        m_HeaderBanner.SetBaseColor(!Core.Str.IsEmpty(m_GachaBox.bannerColorHex) ? ColorConstants.FromHex(m_GachaBox.bannerColorHex) : ColorConstants.rankTeal);
        m_InsetBackground.SetBaseColor(!Core.Str.IsEmpty(m_GachaBox.backgroundColorHex) ? ColorConstants.FromHex(m_GachaBox.backgroundColorHex) : ColorConstants.storeLightBlue);

        InitializeTabs(currentGachaBoxes);
        InitializeGachaRewards(response);

        // The base open only happens after all content has been filled.
        base.OpenMenu();

        // Cleared only here, so a Setup whose response never arrives blocks further Setup calls.
        m_SettingUp = false;

        Singleton<LoadingManager>.Instance.DisableInputBlocker();
    }

    /// <summary>
    /// Needs the template tab. Clones are only made when more than one box is visible, so a single
    /// box shows no tabs. Surplus pooled tabs are hidden, and the tab whose box id matches the
    /// current box is flagged as selected.
    /// </summary>
    private void InitializeTabs(List<GSGachaBox> currentGachaBoxes)
    {
        if (m_SampleTab == null)
        {
            return;
        }

        m_SampleTab.gameObject.SetActive(false);

        if (currentGachaBoxes.Count > 1)
        {
            for (int i = m_Tabs.Count; i < currentGachaBoxes.Count; ++i)
            {
                listItem_GachaTab lit = Instantiate(m_SampleTab);
                lit.transform.SetParent(m_SampleTab.transform.parent, false);

                m_Tabs.Add(lit);
            }
        }

        for (int k = 0; k < m_Tabs.Count; ++k)
        {
            if (currentGachaBoxes.Count == 1 || k >= currentGachaBoxes.Count)
            {
                m_Tabs[k].gameObject.SetActive(false);
            }
            else
            {
                m_Tabs[k].Initialize(currentGachaBoxes[k], Core.Str.Equals(currentGachaBoxes[k].id, m_GachaBox.id));
            }
        }
    }

    /// <summary>
    /// Clones reward entries from the hidden template as needed. Pooled entries beyond the current
    /// box's list are cleared and hidden.
    /// </summary>
    private void InitializeGachaRewards(ServerObj_Response response)
    {
        m_GachaRewardSample.gameObject.SetActive(false);

        List<GSGachaList> gachaItems = GSGachaList.ByGachaBoxID(m_GachaBox.id);

        for (int i = m_GachaBoxRewards.Count; i < gachaItems.Count; ++i)
        {
            listItem_GachaBoxReward gachaItem = Instantiate(m_GachaRewardSample);
            gachaItem.transform.SetParent(m_GachaRewardSample.transform.parent, false);

            m_GachaBoxRewards.Add(gachaItem);
        }

        m_PullsRemaining = 0;

        for (int j = 0; j < m_GachaBoxRewards.Count; ++j)
        {
            if (j >= gachaItems.Count)
            {
                m_GachaBoxRewards[j].Clear();
                m_GachaBoxRewards[j].gameObject.SetActive(false);
            }
            else
            {
                // The user's quantity is looked up by gacha list id; a null dictionary or a
                // missing key gives 0.
                int quantity = response.gachaItems == null || !response.gachaItems.ContainsKey(gachaItems[j].id) ? 0 : response.gachaItems[gachaItems[j].id].quantity;

                m_GachaBoxRewards[j].Initialize(gachaItems[j], quantity, gachaItems[j].Quantity);

                m_PullsRemaining += m_GachaBoxRewards[j].GetPullsRemaining();
            }
        }

        SetPullsRemaining(m_PullsRemaining);

        // In Unity a vertical normalized position of 1 is the top, so the list opens scrolled to
        // the top.
        m_RewardsScrollRect.verticalNormalizedPosition = 1.0f;
        m_RewardsScrollRect.StopMovement();
    }

    /// <summary>
    /// Inactive entries are unused pooled leftovers and are skipped. The server's gachaItemsLeft
    /// then replaces the locally decremented count.
    /// </summary>
    private void UpdateGachaRewardBox(ServerObj_Response respObj)
    {
        for (int i = 0; i < m_GachaBoxRewards.Count; ++i)
        {
            if (!m_GachaBoxRewards[i].gameObject.activeSelf)
            {
                continue;
            }

            if (m_GachaBoxRewards[i].GetGachaListItem().id == respObj.gacha.gachaItemListID)
            {
                m_GachaBoxRewards[i].Pulled();
            }
        }

        SetPullsRemaining(respObj.gacha.gachaItemsLeft);
    }

    /// <summary>
    /// Clears the wait and the blocker but leaves the purchase button's interactable state alone.
    /// </summary>
    private void PurchaseCompleted(bool success)
    {     
        m_WaitingOnPurchase = false;
        
        Singleton<LoadingManager>.Instance.DisableInputBlocker();
    }

    private void PurchaseCompleted(GSStoreItems selectedItem, ServerObj_Response respObj)
    {
    }

    private void PurchaseCompleted(ServerObj_Response respObj)
    {
    }
    /// <summary>
    /// A null response is only logged. The currency refresh runs in both cases with the current
    /// user's currency.
    /// </summary>
    private void PurchaseSucceeded(GSStoreItems selectedItem, ServerObj_Response respObj)
    {
        if (respObj == null)
        {
            Debug.LogError("menu_GachaBox.PurchaseSucceeded: Null server response object for craft with id \"" + m_StoreObject.craftingID + "\", on store object with id \"" + m_StoreObject.ID + "\" from gacha box with id \"" + m_GachaBox.id);
        }
        else
        {
            OpenBox(respObj);
        }
        CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "GachaBox");
    }

    private void PurchaseSucceeded(ServerObj_Response respObj)
    {
        if (respObj == null)
        {
            Debug.LogError("menu_GachaBox.PurchaseSucceeded: Null server response object for craft with id \"" + m_StoreObject.craftingID + "\", on store object with id \"" + m_StoreObject.ID + "\" from gacha box with id \"" + m_GachaBox.id);
        }
        else
        {
            OpenBox(respObj);
        }
        CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "GachaBox");
    }

    /// <summary>
    /// The wait flag and input blocker stay on until the reward sequence's close callback runs, so
    /// the menu cannot close mid-sequence.
    /// </summary>
    private void OpenBox(ServerObj_Response respObj)
    {
        VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (RewardSequenceScreen menu) =>
        {
            menu.Setup(respObj, RewardSequenceScreen.Skintype.GotachBox, () => 
            {
                m_WaitingOnPurchase = false;

                Singleton<LoadingManager>.Instance.DisableInputBlocker();

                if (respObj.gacha == null)
                {
                    Debug.LogError("menu_GachaBox.PurchaseSucceeded: Null gacha object on server response object for craft with id \"" + m_StoreObject.craftingID + "\", on store object with id \"" + m_StoreObject.ID + "\" from gacha box with id \"" + m_GachaBox.id);
                }
                else
                {
                    // This local decrement is overwritten by gachaItemsLeft inside
                    // UpdateGachaRewardBox.
                    --m_PullsRemaining;
                    UpdateGachaRewardBox(respObj);
                }

                // The button is re-enabled only while pulls remain; with a null gacha object the
                // count is unchanged.
                m_PurchaseButton.interactable = m_PullsRemaining > 0;
            });
        });
    }

    /// <summary>
    /// The purchase state resets inside the open callback, so only once the failure menu has been
    /// set up.
    /// </summary>
    private void PurchaseFailed(GSStoreItems selectedItem, ServerObj_Response respObj)
    {
        VillageManager.Instance.OpenMenu<menu_ShopBuyFailed>(VillageManager.MenuType.Menu_ShopBuyFailed, (menu_ShopBuyFailed menu) =>
        {
            menu.Setup();

            m_WaitingOnPurchase = false;

            Singleton<LoadingManager>.Instance.DisableInputBlocker();

            m_PurchaseButton.interactable = m_PullsRemaining > 0;
        });
    }

    private void PurchaseFailed(ServerObj_Response respObj)
    {
        VillageManager.Instance.OpenMenu<menu_ShopBuyFailed>(VillageManager.MenuType.Menu_ShopBuyFailed, (menu_ShopBuyFailed menu) =>
        {
            menu.Setup();

            m_WaitingOnPurchase = false;

            Singleton<LoadingManager>.Instance.DisableInputBlocker();

            m_PurchaseButton.interactable = m_PullsRemaining > 0;
        });
    }

    /// <summary>
    /// Paired with OnDisable so that a disabled menu receives no currency events.
    /// </summary>
    private void OnEnable()
    {
        CurrencyManager.OnCurrencyUpdate += OnCurrencyUpdated;
    }

    private void OnDisable()
    {
        CurrencyManager.OnCurrencyUpdate -= OnCurrencyUpdated;
    }

    /// <summary>
    /// Unity calls this every frame; the countdown is the schedule's remaining time truncated to
    /// whole seconds.
    /// </summary>
    private void Update()
    {
        if (m_StoreEvent != null)
        {
            m_TimerPanel.SetActive(true);

            LocUtil.AssignText(m_TimerText, TimeStringConverter.SecToString((int)m_StoreEvent.schedule.timeRemaining.TotalSeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
        }
        else
        {
            m_TimerPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Reruns Setup with the current store object after a resupply.
    /// </summary>
    public override void UpdateAfterRessuply()
    {
        Setup(m_StoreObject);
    }

    public void ChangeTopConfig()
    {
        // Sets the top bar's visibility flags when a VillageManager instance exists.
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, true, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);

        }
    }
}
