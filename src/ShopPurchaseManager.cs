/*
 * Handles store purchases and the player's summon-key counts. Real-money purchases show a small
 * loading overlay and pass a product ID to the scene's IAPPurchaser with success and failure
 * callbacks. On success the overlay is hidden, the reward sequence opens, the caller's onComplete
 * runs and OnPurchase is raised. On failure the overlay is hidden and an error popup appears
 * unless the user cancelled. Gold purchases go from BuyItem to the server, and ItemBought, or
 * BoxBought for gacha boxes, turns the reply into analytics, caller callbacks and a currency
 * refresh. SummonItemsCache groups summon-key items by display group and fills in the owned
 * amounts from the current user's inventory.
 */
using System;
using System.Collections.Generic;
using Core;
using VALBEVIK;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;
using static DB.CraftingDB;
using static DB.StoreDB;
using static LocalUser;

/// <summary>
/// Single shared instance that both starts purchases and finishes them once the purchaser or server
/// answers.
/// </summary>
public class ShopPurchaseManager : Singleton<ShopPurchaseManager>
{
    /// <summary>
    /// Holds the enum's name as text, because IAPFailure only receives the error as a string; an
    /// exact match is the only thing that suppresses the error popup.
    /// </summary>
    static readonly string USER_CANCELLED_ERROR = PurchaseFailureReason.UserCancelled.ToString();
    /// <summary>
    /// Raised after a successful IAP, after the caller's onComplete, and after a successful gold
    /// purchase, after onSuccess. Failures and BoxBought never raise it.
    /// </summary>
    public static event Action<GSStoreItems> OnPurchase;

    /// <summary>
    /// Looks up the store item's Android product by ID and hands its productID to BuyIAPAndroid,
    /// which shows the overlay and starts the purchase.
    /// </summary>
    public void BuyIAP(GSStoreItems selectedStoreObj, Action<bool> onComplete = null)
    {
        Debug.Log("ShopPurchaseManager.BuyIAP: Starting iap of \"" + selectedStoreObj.name + "\"\n" + $" timestamp {Time.realtimeSinceStartup}");

        BuyIAPAndroid(GetAndroidIAP(selectedStoreObj.ID).productID, selectedStoreObj, onComplete);
    }

    /// <summary>
    /// Same flow as BuyIAPAndroid, but the caller supplies the product ID directly and the overlay
    /// is shown with only its first argument.
    /// </summary>
    public void BuyGSIAPDataIOS(string productID, GSStoreItems selectedStoreObj, Action<bool> onComplete = null)
    {
        LoadingManager.Instance.ShowSmallLoad(0.6f);

        Debug.Log("ShopPurchaseManager.BuyGSIAPDataIOS: Starting iap of \"" + selectedStoreObj.name + "\"\n" + $" timestamp {Time.realtimeSinceStartup}");

        // Searches the scene on every call, so an active IAPPurchaser must exist when a purchase
        // starts.
        IAPPurchaser iAPPanelControllers = FindObjectOfType<IAPPurchaser>();

        // Each purchase builds new callbacks that capture its own store item and onComplete, so
        // the reply is tied to the item that started it.
        iAPPanelControllers.BuyConsumable(productID
            , OnSuccessCallback(selectedStoreObj, onComplete)
            , OnFailureCallback(onComplete));
    }

    public void BuyIAPAndroid(string productID, GSStoreItems selectedStoreObj, Action<bool> onComplete = null)
    {
        // The overlay shown here is only cleared by IAPComplete or IAPFailure, so one of the two
        // callbacks has to run to remove it.
        LoadingManager.Instance.ShowSmallLoad(0.6f, null, 0f);

        Debug.Log("ShopPurchaseManager.BuyIAPAndroid: Starting iap of \"" + selectedStoreObj.name + "\"\n" + $" timestamp {Time.realtimeSinceStartup}");

        IAPPurchaser iAPPanelControllers = FindObjectOfType<IAPPurchaser>();

        iAPPanelControllers.BuyConsumable(productID
            , OnSuccessCallback(selectedStoreObj, onComplete)
            , OnFailureCallback(onComplete));
    }

    /// <summary>
    /// Order matters: IAPComplete hides the overlay and opens the rewards first, then the caller
    /// hears true, then OnPurchase subscribers run.
    /// </summary>
    private Action<Product, ServerObjects.ServerObj_Response> OnSuccessCallback(GSStoreItems selectedStoreObj, Action<bool> onComplete)
    {
        return (product, resp) =>
        {
            IAPComplete(product, selectedStoreObj, resp);

            onComplete?.Invoke(true);

            OnPurchase?.Invoke(selectedStoreObj);
        };
    }

    /// <summary>
    /// The product and product ID are ignored; only the error text decides whether a popup is
    /// shown. The caller hears false and OnPurchase is not raised.
    /// </summary>
    private Action<Product, string, string> OnFailureCallback(Action<bool> onComplete)
    {
        return (product, productID, error) =>
        {
            IAPFailure(error);
            onComplete?.Invoke(false);
        };
    }

    /// <summary>
    /// Picks one of three endings. If the pack preview menu is open, the rewards close it when they
    /// finish. Otherwise, if the shop is on a tab other than currencies, the rewards open and the
    /// shop is set up again on its current tab. In every other case only the rewards open.
    /// </summary>
    private void IAPComplete(Product product, GSStoreItems storeObj, ServerObjects.ServerObj_Response resp)
    {
        Debug.Log("ShopPurchaseManager.IAPComplete: Finishing iap of \"" + storeObj.name + "\"\n" + $" timestamp {Time.realtimeSinceStartup}");

        LoadingManager.Instance.HideSmallLoad();

        // Either lookup can yield null; the branches below test both.
        menu_Shop menu = VillageManager.Instance.GetMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop);
        menu_ShopPackPreview bundleMenu = VillageManager.Instance.GetMenu<menu_ShopPackPreview>(VillageManager.MenuType.Menu_ShopPackPreview);

        if (bundleMenu == null)
        {
            Debug.LogError($"bundleMenu was null");
        } else
        {
            Debug.Log($"bundleMenu was found!");
        }

        if (bundleMenu != null)
        {
            // The callback passed to Setup runs when the reward sequence finishes and closes the
            // captured preview menu.
            VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (menu) =>
            {
                menu.Setup(resp, RewardSequenceScreen.Skintype.Treasure, () =>
                {
                    if (bundleMenu != null)
                    {
                        Debug.Log("Closing the Bundle Menu");
                        bundleMenu.CloseMenu();
                    } else
                    {
                        Debug.Log("There was no bundle Menu to close after the reward sequence");
                    }
                });
            });
            // This lambda's menu parameter shadows the outer shop menu, so this call runs on the
            // shop, not the reward screen. It is skipped when the shop menu is null.
            if (menu != null)
                menu.Setup(menu.CurrentMenuState, false, true);
        }
        else if (menu != null && menu.CurrentMenuState != menu_Shop.StoreCategory.currencies)
        {
            // The lambda's menu is the reward screen; the call after it uses the outer shop menu,
            // which this branch has already checked is not null.
            VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (menu) =>
            {
                menu.Setup(resp, RewardSequenceScreen.Skintype.Treasure);
            });
            menu.Setup(menu.CurrentMenuState, false, true);
        }
        else
        {
            // Reached when the shop menu is missing or on the currencies tab, so the rewards open
            // but nothing is set up again.
            VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (menu) =>
            {
                menu.Setup(resp, RewardSequenceScreen.Skintype.Treasure);
            });
        }
    }

    private void IAPFailure(string error)
    {
        Debug.LogWarning("[STORE MENU FIXES TEST] IAP failure: cancelled " + error + "\n" + $"timestamp {Time.realtimeSinceStartup}");

        LoadingManager.Instance.HideSmallLoad();

        // Any other reason, including an empty string, shows the purchase-issue popup.
        if (error != USER_CANCELLED_ERROR)
            PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_UI_Options_PurchaseIssue, ScriptLocalization.TXT_UI_Purchase_Error);
    }

    // Functions for buying store items with gold
    public void BuyItem(GSStoreItems selectedItem, menu_Shop.StoreCategory currentTab, Action<GSStoreItems, ServerObjects.ServerObj_Response> onSuccess, Action<GSStoreItems, ServerObjects.ServerObj_Response> onFailed, Action<GSStoreItems, ServerObjects.ServerObj_Response> onComplete)
    {
        // Daily store-event items are claimed with the event item ID and the schedule ID. Every
        // other item is a normal non-IAP purchase by item ID with source "store". Both replies go
        // through ItemBought.
        if (selectedItem.storeEvent != null && selectedItem.storeEvent.daily == 1)
        {
            // A missing event item or schedule becomes an empty ID; the asserts only log, and the
            // request is still sent.
            string storeEventItemId = (selectedItem.storeEventItem != null) ? selectedItem.storeEventItem.id : "";
            Debug.Assert(selectedItem.storeEventItem != null, Str.Build("ShopPurchaseManager.BuyItem() ", selectedItem.name, " has null storeEventItem"));
            
            string storeEventScheduleId = (selectedItem.storeEvent.schedule != null) ? selectedItem.storeEvent.schedule.id : "";
            Debug.Assert(selectedItem.storeEvent.schedule != null, Str.Build("ShopPurchaseManager.BuyItem() ", selectedItem.name, " has null schedule"));
            
            ServerManager.Instance.SendMSG_storeClaimDailyStoreItem(storeEventItemId, storeEventScheduleId,
                resp => { ItemBought(selectedItem, resp, currentTab, onSuccess, onFailed, onComplete); });
        }
        else
        {
            ServerManager.Instance.SendMSG_storeNonIAPPurchase(selectedItem.id, "store",
                resp => { ItemBought(selectedItem, resp, currentTab, onSuccess, onFailed, onComplete); });
        }
    }

    /// <summary>
    /// Turns a server reply into analytics and callbacks. The callback order is onSuccess or
    /// onFailed, then onComplete, then a currency refresh.
    /// </summary>
    public void ItemBought(GSStoreItems selectedItem, ServerObjects.ServerObj_Response resp, menu_Shop.StoreCategory currentTab, Action<GSStoreItems, ServerObjects.ServerObj_Response> onSuccess, Action<GSStoreItems, ServerObjects.ServerObj_Response> onFailed, Action<GSStoreItems, ServerObjects.ServerObj_Response> onComplete)
    {
        CraftCosts CraftCost = CalculateCraftCosts(selectedItem);
        // Currency type 1 is labelled "Crowns", type 2 "Coins", and any other value "Unknown".
        string Currency = CraftCost.firstCurrencyCost.type == 1 ? "Crowns" : (CraftCost.firstCurrencyCost.type == 2 ? "Coins" : "Unknown");
        
        string StorePath = null;
        // Crafted items are tagged by crafting ID: craftingID 42 gives "craftingID_42". Any ID of
        // zero or below falls back to "itemMPID_" plus mpNameID.
        if (selectedItem.craftingID > 0)
            StorePath = "craftingID_" + selectedItem.craftingID;
        else
            StorePath = "itemMPID_" + selectedItem.mpNameID;

        if (resp != null)
        {
            // Item stacks add their quantity, while each unit or pet adds one. For example, stacks
            // of 3 and 2 plus one unit and one pet give 7.
            int amountPurchasedCount = 0;
            
            if (resp.itemsAdded != null)
            {
                foreach (ServerObjects.itemsAddedObj item in resp.itemsAdded)
                    amountPurchasedCount += item.quantity;
            }

            if (resp.unitsAdded != null)
            {
                foreach (KeyValuePair<int, ServerObjects.unitDataObj> unitValue in resp.unitsAdded)
                    amountPurchasedCount += 1;
            }

            if (resp.petAdded != null)
            {
                foreach (Pet item in resp.petAdded)
                    amountPurchasedCount += 1;
            }

            // A non-null list counts even when it is empty, and stamina counts from zero upward.
            // So a reply with an empty itemsAdded and stamina -1 still passes.
            bool rewardGiven = resp.itemsAdded != null || resp.unitsAdded != null || resp.curAdded != null || resp.petAdded != null || resp.stamina >= 0 || resp.quickLootStamina > 0;
            
            // Both the success flag and the reward test must hold; success with nothing granted is
            // reported as a failure.
            if (resp.success && rewardGiven)
            {
                AnalyticsManager.Instance.PurchaseMade(selectedItem.name, StorePath, amountPurchasedCount, CraftCost.firstCurrencyCost.amount, Currency,
                    currentTab: currentTab.ToString());

                onSuccess?.Invoke(selectedItem, resp);
                OnPurchase?.Invoke(selectedItem);
            }
            else
            {
                AnalyticsManager.Instance.PurchaseFailed(selectedItem.name, StorePath, amountPurchasedCount, CraftCost.firstCurrencyCost.amount, Currency,
                    currentTab: currentTab.ToString());

                onFailed?.Invoke(selectedItem, resp);
            }
        }
        else
        {
            // With no reply, the item's descQuantity is reported as the amount, and neither
            // onSuccess nor onFailed runs.
            AnalyticsManager.Instance.PurchaseFailed(selectedItem.name, StorePath, selectedItem.descQuantity, CraftCost.firstCurrencyCost.amount, Currency,
                currentTab: currentTab.ToString());
        }

        // onComplete runs on every path, including a null reply, followed by the currency refresh
        // from the current user.
        onComplete?.Invoke(selectedItem, resp);

        CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, context: "BuyItem");
    }

    /// <summary>
    /// Same counting and reward test as ItemBought, for gacha boxes. The currency label is
    /// CurrencyType when it has a value, otherwise CostItem. A success report carries the
    /// serialized itemsAdded, a failure report carries the tab, and OnPurchase is not raised.
    /// </summary>
    public void BoxBought(GSGachaBox selectedItem, ServerObjects.ServerObj_Response resp, menu_Shop.StoreCategory currentTab, Action<ServerObjects.ServerObj_Response> onSuccess, Action<ServerObjects.ServerObj_Response> onFailed, Action<ServerObjects.ServerObj_Response> onComplete)
    {
        string storePath = null;

        storePath = "gacha_" + selectedItem.id;

        if (resp != null)
        {
            int amountPurchasedCount = 0;

            if (resp.itemsAdded != null)
            {
                foreach (ServerObjects.itemsAddedObj item in resp.itemsAdded)
                    amountPurchasedCount += item.quantity;
            }

            if (resp.unitsAdded != null)
            {
                foreach (KeyValuePair<int, ServerObjects.unitDataObj> unitValue in resp.unitsAdded)
                    amountPurchasedCount += 1;
            }

            if (resp.petAdded != null)
            {
                foreach (Pet item in resp.petAdded)
                    amountPurchasedCount += 1;
            }

            bool rewardGiven = resp.itemsAdded != null || resp.unitsAdded != null || resp.curAdded != null || resp.petAdded != null || resp.stamina >= 0 || resp.quickLootStamina > 0;

            if (resp.success && rewardGiven)
            {
                AnalyticsManager.Instance.PurchaseMade(
                    selectedItem.id,
                    storePath,
                    amountPurchasedCount,
                    selectedItem.Cost,
                    selectedItem.CurrencyType.HasValue ? selectedItem.CurrencyType.ToString() : selectedItem.CostItem.ToString(),
                    null,
                    JsonConvert.SerializeObject(resp.itemsAdded)
                 );

                onSuccess?.Invoke(resp);
            }
            else
            {
                AnalyticsManager.Instance.PurchaseFailed(
                    selectedItem.id,
                    storePath,
                    amountPurchasedCount,
                    selectedItem.Cost,
                    selectedItem.CurrencyType.HasValue ? selectedItem.CurrencyType.ToString() : selectedItem.CostItem.ToString(),
                    null,
                    currentTab.ToString()
                 );

                onFailed?.Invoke(resp);
            }
        }
        else
        {
            // With no reply, the amount is reported as 1.
            AnalyticsManager.Instance.PurchaseFailed(
                selectedItem.id,
                storePath,
                1,
                selectedItem.Cost,
                selectedItem.CurrencyType.HasValue ? selectedItem.CurrencyType.ToString() : selectedItem.CostItem.ToString(),
                null,
                currentTab.ToString()
             );
        }

        onComplete?.Invoke(resp);

        CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, context: "BuyItem");
    }
}

/// <summary>
/// Shows a count by switching tokens on from the start of the list.
/// </summary>
public class SummonDynamicStar : MonoBehaviour
{
    [SerializeField]
    List<GameObject> m_Tokens;

    /// <summary>
    /// Turns on the first amount tokens and turns off the rest, returning how many are on. With 5
    /// tokens, amount 3 gives 3, amount 8 gives 5, and a negative amount gives 0.
    /// </summary>
    public int Init(int amount)
    {
        int colored = 0;
        for (int x = 0; x < m_Tokens.Count; x++)
        {
            if (x < amount)
                colored++;
            m_Tokens[x].SetActive(x < amount);
        }
        return colored;
    }
}

/// <summary>
/// Tracks summon keys by display group, with how many of each key the current user owns.
/// </summary>
public class SummonItemsCache
{
    public class GroupedSummonItem
    {
        /// <summary>
        /// Maps item ID to the quantity owned; IDs from the catalogue start at 0.
        /// </summary>
        public Dictionary<int, int> items;
        public int hidden;
        public int sortOrder;

        public GroupedSummonItem(Dictionary<int, int> items, int hidden, int sortOrder)
        {
            this.items = items;
            this.hidden = hidden;
            this.sortOrder = sortOrder;
        }

        /// <summary>
        /// True as soon as any quantity is above zero; an empty map gives false.
        /// </summary>
        public bool userHasAnItem()
        {
            foreach (int am in items.Values)
            {
                if (am > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Stays null until Init runs while the user's items are loaded.
    /// </summary>
    Dictionary<string, GroupedSummonItem> m_GroupedSummonItems;

    /// <summary>
    /// Retries Init if the constructor ran before the user's items were loaded; it still returns
    /// null while they are null.
    /// </summary>
    public Dictionary<string, GroupedSummonItem> GroupedSummonItems
    {
        get
        {
            if(m_GroupedSummonItems == null) 
            {
                Init();
            }
            return m_GroupedSummonItems;
        }
    }

    public SummonItemsCache()
    {
        Init();
    }

    void Init()
    {
        // Without the inventory the dictionary is not built, so the getter and UpdateItems try
        // again later.
        if (BlitzHelper.currentUser.items != null )
        {
            SortAndGroupItemsNew();
        } else
        {
            Debug.LogError($"[SUMMON ITEM CACHE] trying to init when user items are null!");
        }
    }

    void SortAndGroupItemsNew()
    {
        // Rebuilds from scratch, so each call drops all previous counts before the sync refills
        // them.
        m_GroupedSummonItems = new Dictionary<string, GroupedSummonItem>();

        // Every catalogue item in the summon-key category gets an entry, whether owned or not.
        List<GSItem> summonCritters = GSItem.ByCategoryId((int)ItemCategory.SummonKey);

        foreach(var item in summonCritters)
        {
            GSSummonKey key = GSSummonKey.ByItemID(item.ID);
            string prefabName = key?.prefabName;

            // A non-empty override group takes the place of the prefab name. Keys that share a
            // group end up in one entry.
            if (key != null && !String.IsNullOrEmpty(key.overrideDisplayGroup))
            {
                prefabName = key.overrideDisplayGroup;
            }

            if (key != null && !string.IsNullOrEmpty(prefabName))
            {
                if (m_GroupedSummonItems.ContainsKey(prefabName))
                {
                    if (!m_GroupedSummonItems[prefabName].items.ContainsKey(item.ID)) {
                        m_GroupedSummonItems[prefabName].items.Add(item.ID, 0);
                    }
                }
                else
                {
                    // The group's hidden flag and sort order come from whichever key created it;
                    // later keys in the same group only add their IDs.
                    m_GroupedSummonItems.Add(prefabName, new GroupedSummonItem(new Dictionary<int, int> { { item.ID, 0 } }, key.hidden, key.sortOrder));
                }
            }
            else
            {
                Debug.LogWarning("[DATA WARNING!] Trying to add item: " + item.ID + "[" + item.name + "] to summoning list, but it has no entry in GSSummonKey");
            }
        }

        // Must run after the loop above, because it only fills groups that already exist.
        SyncListWithPlayerInventory();
    }

    void SyncListWithPlayerInventory()
    {
        // This check also covers UpdateItems when Init could not build the dictionary: the user's
        // items are null then, so the dictionary is never touched.
        if ( BlitzHelper.currentUser.items != null)
        {
            foreach (var item in BlitzHelper.currentUser.items.Keys)
            {
                // doing this because we were getting null categories when new savage cards were received
                GSItem fullItem = DB.ItemDB.GetItem(item);
                if (fullItem == null) {
                    continue;
                }
                else if (fullItem.category == (int)ItemCategory.SummonKey)
                {
                    if (GSSummonKey.ByItemID(item) != null)
                    {
                        GSSummonKey key = GSSummonKey.ByItemID(fullItem.ID);
                        string prefabName = key.prefabName;

                        if (!String.IsNullOrEmpty(key.overrideDisplayGroup))
                        {
                            prefabName = key.overrideDisplayGroup;
                        }

                        if (m_GroupedSummonItems.ContainsKey(prefabName))
                        {
                            // Copies the owned amount, adding the ID if it was not yet listed.
                            // Counts for IDs no longer in the inventory are left as they were.
                            m_GroupedSummonItems[prefabName].items[item] = BlitzHelper.currentUser.items[item];
                        }
                        else
                        {
                            Debug.LogError("[SUMMON CACHE] Trying to add item: " + item + " to summon cache from user inventory. Key doesn't exist in the groupedList");
                        }
                    } else
                    {
                        Debug.LogError("[SUMMON CACHE] Trying to add item: " + item + " to summon cache from user inventory, but it has no entry in GSSummonKey");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the cache if needed, then copies owned amounts again from the current user's
    /// inventory.
    /// </summary>
    public void UpdateItems(Dictionary<int, int> newItems)
    {
        if (m_GroupedSummonItems == null)
        {
            Init();
        }
        SyncListWithPlayerInventory();
    }
}
