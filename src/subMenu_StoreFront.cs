/*
 * Fills a fixed array of store-front pack tiles and routes their clicks. Setup gathers
 * pack-category store items that pass StoreItemsPredicate, tops them up from a JSON id list in a
 * game property when too few qualify, sorts them by order, and gives one to each tile; tiles left
 * without an item are hidden. Each tile calls back into OnItemClicked. That method sends
 * currency-tab items to an Android purchase and all other items to a gacha menu, a pack preview,
 * or the callback given to Setup.
 */
using UnityEngine;
using DB;
using VALBEVIK;
using System;
using System.Collections.Generic;
using I2.Loc;
using Newtonsoft.Json;

public partial class subMenu_StoreFront : MonoBehaviour
{
    public void Setup(Action<GSStoreItems> onPackClicked)
    {
        // Stored before the tiles are set up, since tile clicks pass through OnItemClicked, which
        // can end in this callback.
        m_OnPackClickedCallback = onPackClicked;
        
        var storeItems = GetStoreItems();
        // Too few items is logged but not fatal; the loop below hides the spare tiles.
        if (storeItems.Count < m_FrontPacks.Length)
        {
            Debug.LogErrorFormat("Not enough store items to fill Store Front. Found {0}, need {1}", storeItems.Count, m_FrontPacks.Length);
        }
        
        for (int i = 0; i < m_FrontPacks.Length; ++i)
        {
            if (i < storeItems.Count)
            {
                m_FrontPacks[i].gameObject.SetActive(true);
                m_FrontPacks[i].Setup(storeItems[i], OnItemClicked);
            }
            else
            {
                m_FrontPacks[i].gameObject.SetActive(false);
            }
        }
    }
    
    private List<GSStoreItems> GetStoreItems()
    {
        // Only pack-tab items that pass the predicate are taken here.
        var storeItems = StoreDB.GetStoreItems((int)menu_Shop.StoreCategory.packs).FindAll(StoreItemsPredicate);
        
        // When GSStoreItems are missing, fill up with the ids listed in the GSProperty "store front default store item ids"
        if (storeItems.Count < m_FrontPacks.Length)
        {
            var defaultIdsJSON = GSProperties.ByIdAsString("store front default store item ids");
            // The default id list must be a JSON int array. The do/while reads element 0 before it
            // checks the length, so the list needs at least one id. The default items skip the
            // predicate, and an id that ByID does not find is not added.
            var storeItemIds = JsonConvert.DeserializeObject<int[]>(defaultIdsJSON);
            int i = 0;
            do
            {
                var defaultItem = GSStoreItems.ByID(storeItemIds[i].ToString());
                if (defaultItem != null)
                {
                    storeItems.Add(defaultItem);
                }
                i++;
            }
            while (storeItems.Count < m_FrontPacks.Length && i < storeItemIds.Length);
        }
        
        // Sorting comes after the defaults are added, so a default with a lower order goes ahead
        // of queried items. List.Sort is not stable, so items with equal order may appear in
        // either sequence.
        storeItems.Sort((x,y) => x.order.CompareTo(y.order));
        
        return storeItems;
    }

    /// <summary>
    /// Any rejection returns false and the item is left out. With the dev option on, every queried
    /// item is rejected, and only the property's default ids can fill the tiles.
    /// </summary>
    private bool StoreItemsPredicate(GSStoreItems item)
    {
        // DevOption to disallow IAP purchases
        if (DevOptions.FailDevPurchases)
        {
            return false;
        }
        
        if (item == null)
        {
            return false;
        }
        
        if (String.IsNullOrEmpty(item.frontImage))
        {
            return false;
        }

        // An item qualifies only if its IAP has Android data and the purchaser already holds
        // metadata for that product.
        var iap = StoreDB.GetAndroidIAP(item.IAPID);
        if (iap == null)
        {
            return false;
        }
        
        var productMetaData = IAPPurchaser.Instance.GetProductMetadata(iap.productID);
        if (productMetaData == null)
        {
            return false;
        }
        
        return true;
    }
    
    private void OnItemClicked(GSStoreItems storeItem)
    {
        // Routing depends on the item's tab: currency-tab items go straight to an Android IAP
        // purchase, and every other item goes to HandlePack.
        if (storeItem.tabID == (int)menu_Shop.StoreCategory.currencies)
        {
            HandleAndroidCurrency(storeItem);
        }
        else
        {
            HandlePack(storeItem);
        }
    }
    
    private void HandleIosCurrency(GSStoreItems storeItem)
    {
        // Follows the same steps as HandleAndroidCurrency, using the iOS IAP table and purchase
        // call.
        var iap = StoreDB.GetIOSIAP(storeItem.IAPID);
        if (iap == null)
        {
            Debug.LogErrorFormat("Could not find iOS IAP data for {0}: {1}", storeItem.ID, storeItem.IAPID);
            return;
        }
        
        if (String.IsNullOrEmpty(iap.productID))
        {
            Debug.LogErrorFormat("iOS IAP data for {0} does not have a product ID: {1}", iap.id, storeItem.IAPID);
            return;
        }
        
        ShopPurchaseManager.Instance.BuyGSIAPDataIOS(iap.productID, storeItem, null);
    }
    
    private void HandleAndroidCurrency(GSStoreItems storeItem)
    {
        // A missing IAP record or an empty product ID is logged, and no purchase is started.
        var iap = StoreDB.GetAndroidIAP(storeItem.IAPID);
        if (iap == null)
        {
            Debug.LogErrorFormat("Could not find Android IAP data for {0}: {1}", storeItem.ID, storeItem.IAPID);
            return;
        }
        
        if (String.IsNullOrEmpty(iap.productID))
        {
            Debug.LogErrorFormat("Android IAP data for {0} does not have a product ID: {1}", iap.id, storeItem.IAPID);
            return;
        }
        
        ShopPurchaseManager.Instance.BuyIAPAndroid(iap.productID, storeItem, null);
    }
    
    private void HandlePack(GSStoreItems storeItem)
    {
        // A pack counts as random if any flattened entry has a chance below 1; chances 1, 1, 0.5
        // set the flag at the third entry. A null or empty list counts as not random.
        var qci = CraftingDB.FlattenStoreItemQC(storeItem);
        bool hasRandomChances = false;
        if (qci != null && qci.Count > 0)
        {
            for (int i = 0; i < qci.Count; ++i)
            {
                if (qci[i].chance < 1.0f)
                {
                    hasRandomChances = true;
                    break;
                }
            }
        }
        
        // Gacha boxes are checked first and ignore the random flag. Tiered boxes open at the box's
        // tierIndex, and reading Value throws if tierIndex is null.
        if (GSGachaBox.IsGachaBox(storeItem.ID))
        {
            if (GSGachaBox.IsTieredGacha(storeItem.ID))
            {
                var gachaBox = GSGachaBox.ByStoreItemID(storeItem.ID);
                VillageManager.Instance.OpenMenu<Menu_TieredGacha>(VillageManager.MenuType.Menu_EventTieredGacha, menu =>
                {
                    menu.Init(gachaBox.tierIndex.Value);
                });
            }
            else
            {
                VillageManager.Instance.OpenMenu<menu_GachaBox>(VillageManager.MenuType.Menu_EventGachaBox, menu =>
                {
                    menu.Setup(storeItem);
                });
            }
        }
        else if ((IsIosIAP(storeItem) || !storeItem.useTextDescriptionPopup) && !hasRandomChances)
        {
            // Non-random packs open the preview when they have an iOS IAP with a product ID or do
            // not ask for a text-description popup.
            VillageManager.Instance.OpenMenu<menu_ShopPackPreview>(VillageManager.MenuType.Menu_ShopPackPreview, menu =>
            {
                menu.Setup(storeItem);
            });
        }
        else if ((IsAndroidIAP(storeItem) || !storeItem.useTextDescriptionPopup) && !hasRandomChances)
        {
            // Reached only after the first test failed. That test already covers items without
            // useTextDescriptionPopup, so this branch opens the preview for non-random packs that
            // ask for the popup and have Android IAP data.
            VillageManager.Instance.OpenMenu<menu_ShopPackPreview>(VillageManager.MenuType.Menu_ShopPackPreview, menu =>
            {
                menu.Setup(storeItem);
            });
        }
        else if (m_OnPackClickedCallback != null)
        {
            // Generic store item that will lead to a purchase confirmation popup
            m_OnPackClickedCallback(storeItem);
        }
    }

    /// <summary>
    /// IsIosIAP and IsAndroidIAP both require a record in their platform's table with a non-empty
    /// product ID.
    /// </summary>
    private bool IsIosIAP(GSStoreItems storeItem)
    {
        var iap = StoreDB.GetIOSIAP(storeItem.IAPID);
        return iap != null && !String.IsNullOrEmpty(iap.productID);
    }

    private bool IsAndroidIAP(GSStoreItems storeItem)
    {
        var iap = StoreDB.GetAndroidIAP(storeItem.IAPID);
        return iap != null && !String.IsNullOrEmpty(iap.productID);
    }
}
