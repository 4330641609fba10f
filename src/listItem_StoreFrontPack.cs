/*
 * Fills one store-front pack tile from a GSStoreItems record and passes taps to a callback
 * supplied by the caller. Setup stores the item and callback, then runs four steps in turn: the
 * front art (a sprite, or else a prefab named after it with a "_Prefab" suffix), the cost label,
 * the description, timer and limit banners, and a capped list of reward rows. SetupBanners arms
 * m_Timer only for items with time left, and Update then refreshes the countdown text once for
 * each second that passes. The art and list steps first destroy what a previous Setup created, so
 * the tile can be set up again for another item.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using DB;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public partial class listItem_StoreFrontPack : MonoBehaviour
{
    /// <summary>
    /// Awake runs once per component, so the listener is added once however often Setup is called.
    /// </summary>
    private void Awake()
    {
        m_Button.onClick.AddListener(OnButtonClicked);
    }
    
    private void Update()
    {
        // A null timer means SetupBanners found no time left, so no countdown is drawn.
        if (!m_Timer.HasValue)
        {
            return;
        }
        
        // m_Timer adds up frame time as a fraction of one second, and the clamp stops it at 1.
        // After 0.7 s plus a 0.5 s frame it reads 1, the text refreshes and the count restarts
        // from 0, so the extra 0.2 s is not carried over.
        m_Timer = Mathf.Clamp01(m_Timer.Value + Time.deltaTime);
        if (m_Timer >= 1.0f)
        {
            m_Timer = 0.0f;
            // The time left is cast to whole seconds before formatting, so a fractional remainder
            // is dropped.
            var timeLeftSec = m_StoreItem.GetTimeLeft();
            m_TimerText.text = TimeStringConverter.SecToString((int)timeLeftSec, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
        }
    }
    
    /// <summary>
    /// Setup must run before the tile is clicked or updated, because Update and OnButtonClicked
    /// read m_StoreItem and m_OnClickCallback. Calling it again replaces both and rebuilds the
    /// tile's art, cost, banners and rows.
    /// </summary>
    public void Setup(GSStoreItems storeItem, Action<GSStoreItems> onClick)
    {
        m_StoreItem = storeItem;
        m_OnClickCallback = onClick;
        
        m_NameText.text = m_StoreItem.localizedDisplayName;
        
        SetupFrontImage();
        SetupCostText();
        SetupBanners();
        SetupListItems();
    }

    private void SetupFrontImage()
    {
        // Removes the prefab instance that a previous Setup spawned, so a reused tile does not
        // stack front art.
        if (m_MainImageObject != null)
        {
            Destroy(m_MainImageObject);
        }
        
        // With no frontImage name, the image and prefab parent keep whatever visibility and sprite
        // they had before.
        if (String.IsNullOrEmpty(m_StoreItem.frontImage))
        {
            Debug.LogErrorFormat("GSStoreItem with id {0} does not have a frontImage assigned!", m_StoreItem.id);
            return;
        }
        
        // A sprite asset takes priority: when it loads, the image is shown and the prefab parent
        // is hidden.
        if (DMBundleUtil.AssetExists(m_StoreItem.frontImage))
        {
            var img = DMBundleUtil.LoadAsset<Sprite>(m_StoreItem.frontImage);
            if (img != null)
            {
                m_MainImage.gameObject.SetActive(true);
                m_MainPrefabParent.gameObject.SetActive(false);
                m_MainImage.sprite = img;
                return;
            }
        }
        
        // Fallback asset name is frontImage plus "_Prefab", e.g. "PackA" becomes "PackA_Prefab".
        // The image is hidden and the parent shown before the load is confirmed.
        if (DMBundleUtil.AssetExists(m_StoreItem.frontImage + "_Prefab"))
        {
            m_MainImage.gameObject.SetActive(false);
            m_MainPrefabParent.gameObject.SetActive(true);
            
            var prefab = DMBundleUtil.LoadAsset<GameObject>(m_StoreItem.frontImage + "_Prefab");
            if (prefab != null)
            {
                m_MainImageObject = Instantiate(prefab, m_MainPrefabParent, false);
                return;
            }
        }
        
        // Reached when neither asset exists or both loads returned null.
        Debug.LogErrorFormat("Could not find Sprite or Prefab for GSStoreItem: {0}", m_StoreItem.ID);
    }
    
    private void SetupCostText()
    {
        // Tiered gacha tiles hide the cost area; the cost values below are still computed.
        m_CostTextContainer.SetActive(!GSGachaBox.IsTieredGacha(m_StoreItem.ID));
        
        // A store cost, if any, is drawn first. A matching Android IAP then hides the cost icon
        // and replaces the text with the store's localized price.
        var buyCost = GetBuyCost();
        if (buyCost != null)
        {
            m_CostItemImage.gameObject.SetActive(true);
            DB.StoreDB.DisplayCost(buyCost, m_CostItemImage, m_CostText);
        }
        
        GSIAPDataAndroid iap = null;
        if (GSIAPDataAndroid.TryGetByIAPID(m_StoreItem.IAPID, out iap))
        {
            if (iap != null)
            {
                m_CostItemImage.gameObject.SetActive(false);
                
                // Without product metadata, the cost text keeps whatever DisplayCost wrote or its
                // earlier value.
                var productMetaData = VALBEVIK.IAPPurchaser.Instance.GetProductMetadata(iap.productID);
                if (productMetaData != null)
                {
                    m_CostText.text = productMetaData.localizedPriceString;
                }
            }
        }
    }
    
    /// <summary>
    /// Gacha boxes with no cost set (Cost &lt;= 0, no currency type and CostItem &lt;= 0) fall back
    /// to the store item's own crafting cost, as non-gacha items do. Otherwise the box's single
    /// cost is used: a currency cost when CurrencyType is set, or else Cost units of CostItem.
    /// </summary>
    private CraftingDB.CraftCosts GetBuyCost()
    {
        CraftingDB.CraftCosts craftCosts = null;
        
        if (GSGachaBox.IsGachaBox(m_StoreItem.ID))
        {
            var gachaBox = GSGachaBox.ByStoreItemID(m_StoreItem.ID);
            
            if (gachaBox.Cost <= 0 && !gachaBox.CurrencyType.HasValue && gachaBox.CostItem <= 0)
            {
                craftCosts = StoreDB.CalculateCraftCosts(m_StoreItem);
            }
            else
            {
                craftCosts = new CraftingDB.CraftCosts();
                
                if (gachaBox.CurrencyType.HasValue)
                {
                    // With CurrencyType set and Cost 300, this gives one currency cost of 300, and
                    // CostItem is ignored.
                    craftCosts.AddCurrencyCost((int)gachaBox.CurrencyType.Value, gachaBox.Cost);
                }
                else
                {
                    craftCosts.AddItemCost(gachaBox.CostItem, gachaBox.Cost);
                }
            }
        }
        else
        {
            craftCosts = StoreDB.CalculateCraftCosts(m_StoreItem);
        }
        
        return craftCosts;
    }
    
    private void SetupBanners()
    {
        // Hidden first and set again below, so every banner ends in a state decided by this item.
        m_LimitBanner.SetActive(false);
        
        if (!String.IsNullOrEmpty(m_StoreItem.localizedBannerText))
        {
            m_DescriptionBanner.SetActive(true);
            m_DescriptionBannerText.text = m_StoreItem.localizedBannerText;
        }
        else
        {
            m_DescriptionBanner.SetActive(false);
        }
        
        // Only items with time left start the countdown. Starting m_Timer at 0 makes Update wait
        // about one second before the first timer text refresh.
        var timeLeft = m_StoreItem.GetTimeLeft();
        if (timeLeft > 0.0f)
        {
            m_TimerBanner.SetActive(true);
            m_Timer = 0.0f;
        }
        else
        {
            m_TimerBanner.SetActive(false);
            m_Timer = null;
        }
        
        if (m_StoreItem.limit > 0)
        {
            m_LimitBanner.SetActive(true);
            // Shows the localized limit label followed by the number, e.g. the label then "3" for
            // a limit of 3.
            m_LimitBannerText.text = String.Format("{0} {1}", ScriptLocalization.TXT_SCRIPTS_Shop_Limit, m_StoreItem.limit);
        }
        else
        {
            m_LimitBanner.SetActive(false);
        }
        
        // Event data only adjusts banners already set: a slashed quantity hides the description,
        // and a hex timer colour re-tints the timer banner.
        var storeEventItem = m_StoreItem.storeEventItem;
        if (storeEventItem == null)
        {
            return;
        }
        
        if (storeEventItem.quantitySlashed > 0)
        {
            m_DescriptionBanner.SetActive(false);
        }
        
        if (storeEventItem.timerBgColor != null)
        {
            m_TimerBanner.GetComponent<Image>().color = ColorConstants.FromHex(storeEventItem.timerBgColor);
        }
    }

    private void SetupListItems()
    {
        // Unparenting before Destroy takes the old rows out of the layout at once, since Destroy
        // only takes effect at the end of the frame.
        for (int i = 0; i < m_ListItems.Count; ++i)
        {
            m_ListItems[i].transform.SetParent(null);
            Destroy(m_ListItems[i]);
        }
        
        m_ListItems.Clear();
        
        // VIP points are appended after the flattened pack contents, so they come last and can
        // fall outside m_MaxItemsToShow.
        var storeFrontItems = CraftingDB.FlattenStoreItemQC(m_StoreItem);
        AddVipPointsToPossibleRewards(storeFrontItems);
        
        List<CraftingDB.QuantityChanceItem> rewards = new List<CraftingDB.QuantityChanceItem>();
        for (int i = 0; i < storeFrontItems.Count; ++i)
        {
            var qci = storeFrontItems[i];
            // Multipurpose items are replaced by their own flattened contents and are not shown
            // themselves.
            if (qci.item.category == (int)ItemCategory.Multipurpose)
            {
                rewards.AddRange(CraftingDB.FlattenMultipurposeQC(qci.item.name_id));
            }
            else
            {
                // Currency entries use the amount from ItemDB rather than maxQuantity. Entries
                // whose amount is 0 and all Currency2 items are left out.
                var amount = qci.item.category == (int)ItemCategory.Currency ? ItemDB.CurrencyAmount(qci.item.ID) : qci.maxQuantity;
                if (amount != 0 && qci.item.category != (int)ItemCategory.Currency2)
                {
                    rewards.Add(qci);
                }
            }
        }
        
        // Rows beyond m_MaxItemsToShow are dropped in list order; 7 rewards with a cap of 4 show
        // the first 4.
        int maxLength = Mathf.Min(rewards.Count, m_MaxItemsToShow);
        for (int i = 0; i < maxLength; ++i)
        {
            CreateListItem(rewards[i]);
        }
    }
    
    private void CreateListItem(CraftingDB.QuantityChanceItem qci)
    {
        // Create a new list item in the list
        GameObject newListItemGO = Instantiate(m_ListItemPrefab, m_ListItemParent, false);
        // Entries without a currency type are laid out by item category. Entries with a currency
        // type show that currency's sprite and ItemDB amount, whatever their category.
        listItem_HorizontalReward newListItem = newListItemGO.GetComponent<listItem_HorizontalReward>();
        
        if (qci.currencyType == LocalUser.CurrencyEnum.none)
        {
            switch ((ItemCategory)qci.item.category)
            {
                case ItemCategory.UnitPiece:
                    SetupUnitPieceListItem(newListItem, qci);
                    break;
                case ItemCategory.GiveCurrency:
                    SetupCurrencyListItem(newListItem, qci);                    
                    break;
                case ItemCategory.Unit:
                    SetupUnitListItem(newListItem,qci);
                    break;                
                default:
                    // Null image names are normalised before SetupAsGeneric.
                    var img = !string.IsNullOrEmpty(qci.item.img) ? qci.item.img : string.Empty;
                    newListItem.SetupAsGeneric(img, qci.maxQuantity, qci.item);
                    break;
            }
        }
        else
        {
            var img = ItemDB.CurrencySpritePath(qci.currencyType, false);
            var amount = ItemDB.CurrencyAmount(qci.item.ID);
            newListItem.SetupAsGeneric(img, amount, -1);
        }
        
        // Tracked so the next SetupListItems can destroy it.
        m_ListItems.Add(newListItemGO);
    }

    private void SetupUnitListItem(listItem_HorizontalReward listItem, CraftingDB.QuantityChanceItem qci)
    {
        // The first attribute's val1 is used as the hero's class ID. Without attributes the row
        // content is not set up, but CreateListItem still creates and keeps the row object.
        var classIDAttribs = ItemDB.GetItemAttributes(qci.item.ID);
        if (classIDAttribs == null || classIDAttribs.Count == 0)
        {
            Debug.LogErrorFormat("No Item Attributes for {0}", qci.item.name_id);
            return;
        }
                
        var character = GSCharacter.ByClassID(classIDAttribs[0].val1);        
        listItem.SetupAsHero(character, 0);
    }

    private void SetupUnitPieceListItem(listItem_HorizontalReward listItem, CraftingDB.QuantityChanceItem qci)
    {
        // Hero pieces get their class from the rank-up item; a class ID of 0 or less leaves the
        // row unset but still listed.
        var classID = ClassDB.GetRankupItemClass(qci.item.ID);
        if (classID <= 0)
        {
            Debug.LogErrorFormat("No Class ID found for {0}", qci.item.name_id);
            return;
        }
        
        var character = GSCharacter.ByClassID(classID);        
        listItem.SetupAsHeroPiece(character, qci.maxQuantity, -1);
    }
    
    private void SetupCurrencyListItem(listItem_HorizontalReward listItem, CraftingDB.QuantityChanceItem qci)
    {
        // Sprite and amount are both looked up by item ID, so the entry's quantity fields are not
        // used here.
        var img = ItemDB.CurrencySpritePath(qci.item.ID, false);
        var amount = ItemDB.CurrencyAmount(qci.item.ID);
        listItem.SetupAsGeneric(img, amount, -1);
    }
    
    /// <summary>
    /// Adds a VIP-points entry only when the whole chain resolves: a positive IAPID, an Android IAP
    /// record with a positive IAPID, a GSIAP with positive vipPoints, and an item found through the
    /// "vip points item id" property. Any failed step returns quietly.
    /// </summary>
    private void AddVipPointsToPossibleRewards(List<CraftingDB.QuantityChanceItem> rewards)
    {
        if (m_StoreItem.IAPID <= 0)
        {
            return;
        }
        
        var iap = StoreDB.GetAndroidIAP(m_StoreItem.IAPID);
        if (iap == null)
        {
            return;
        }
        
        var iapId = iap.IAPID;
        if (iapId <= 0)
        {
            return;
        }

        var gsIap = GSIAP.ByID(iapId.ToString());
        if (gsIap == null || gsIap.vipPoints <= 0)
        {
            return;
        }
        
        var vipPointsItemId = GSProperties.ByIdAsInt("vip points item id");
        var vipPointsItem = ItemDB.GetItem(vipPointsItemId);
        if (vipPointsItem == null)
        {
            return;
        }
        
        // Built with 1.0, the vipPoints count in both quantity arguments, and no currency type.
        rewards.Add(new CraftingDB.QuantityChanceItem(vipPointsItem, 1.0f, gsIap.vipPoints, gsIap.vipPoints, LocalUser.CurrencyEnum.none));
    }

    private void OnButtonClicked()
    {
        // The click sound plays even when no callback was supplied.
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        
        if (m_OnClickCallback != null)
        {
            m_OnClickCallback(m_StoreItem);
        }
    }
}
