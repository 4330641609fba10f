/*
 * Shows a timed in-app purchase offer for one store item. Setup keeps the platform purchase data
 * and fills in the name, icon, localized price and reward list, then sets m_SetupDone so that
 * Update starts the countdown. SpawnListItems builds the reward rows and calls itself again to
 * expand multipurpose entries. The buy button disables itself and passes the purchase to
 * ShopPurchaseManager, whose callback turns the button back on only if the purchase failed.
 */
using DB;
using VALBEVIK;
using I2.Loc;
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.UI;

public partial class menu_IAPOffer : GameMenu, IGameMenu
{
    public void Setup(GSStoreItems storeObj, int timeLeft, GSIAPDataIOS IAPObj = null, GSIAPDataAndroid IAPAndroid = null)
    {
        // A null argument leaves the stored platform data as it was instead of clearing it.
        if (IAPObj != null)
            m_IAPObj = IAPObj;
        if (IAPAndroid != null)
            m_IAPAndroid = IAPAndroid;
        m_TxtItemName.text = storeObj.localizedDisplayName;
        m_SelectedStoreObj = storeObj;
        m_ItemIcon.SetSprite(storeObj.image, false);
        List<CraftingDB.QuantityChanceItem> flattenStoreItemQC = CraftingDB.FlattenStoreItemQC(storeObj);
        SpawnListItems(flattenStoreItemQC);
        m_TimeLeft = timeLeft;
        // With no positive time left, the timer text stays blank, because Update only counts down
        // positive values.
        if (m_TimeLeft <= 0f)
        {
            m_TxtTimeLeft.text = string.Empty;
        }
        // When both platform objects are given, the Android product ID is used for the price
        // lookup.
        string productID = (IAPAndroid != null) ? IAPAndroid.productID : IAPObj.productID;
        m_TxtCost.text = UnityEngine.Object.FindObjectOfType<IAPPurchaser>().GetProductMetadata(productID).localizedPriceString;
        m_SetupDone = true;
    }

    public void Button_Buy()
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        BuyIAP();
    }

    private void SpawnListItems(List<CraftingDB.QuantityChanceItem> possibleRewards)
    {
        List<CraftingDB.QuantityChanceItem> list = new List<CraftingDB.QuantityChanceItem>();
        foreach (CraftingDB.QuantityChanceItem quantityChanceItem in possibleRewards)
        {
            if (quantityChanceItem.item.category == GSCategory.MULTIPURPOSE)
            {
                // Expanded multipurpose entries are collected here and spawned by the recursive
                // call after the loop, so they come after the direct rewards.
                list.AddRange(CraftingDB.FlattenMultipurposeQC(quantityChanceItem.item.name_id));
            }
            else
            {
                // Currency rows show the amount from ItemDB.CurrencyAmount instead of maxQuantity.
                // Rows with an amount of zero or less, and accessory rows, are skipped.
                int num = (quantityChanceItem.item.category == GSCategory.CURRENCY) ? ItemDB.CurrencyAmount(quantityChanceItem.item.ID) : quantityChanceItem.maxQuantity;
                if (num > 0 && quantityChanceItem.item.category != GSCategory.ACCESSORY)
                {
                    // The level stays -1 unless the quantity is a range. For example, min 2 and
                    // max 5 passes 5 as the level.
                    int level = -1;
                    if (quantityChanceItem.maxQuantity > quantityChanceItem.minQuantity)
                    {
                        level = quantityChanceItem.maxQuantity;
                    }
                    RectTransform item = null;
                    if (quantityChanceItem.currencyType != LocalUser.CurrencyEnum.none)
                    {
                        item = listItem_SpecialOfferItem.InstantiateAsGeneric(ItemDB.CurrencySpritePath(quantityChanceItem.currencyType, false), num, quantityChanceItem.item, -1, m_SelectedStoreObj).GetComponent<RectTransform>();
                    }
                    else
                    {
                        item = listItem_SpecialOfferItem.InstantiateAsItem(ItemDB.GetItem(quantityChanceItem.item.ID), num, level, m_SelectedStoreObj).GetComponent<RectTransform>();
                    }
                    m_ScrollboxRewards.AddItem(item);
                }
            }
        }
        if (list.Count > 0)
        {
            SpawnListItems(list);
        }
    }

    private void BuyIAP()
    {
        // The button stays disabled while the purchase is pending. Only a failed result from
        // IAPCompleteLocal enables it again.
        m_ButtBuy.interactable = false;
        if (m_IAPObj != null)
        {
            ShopPurchaseManager.Instance.BuyGSIAPDataIOS(m_IAPObj.productID, m_SelectedStoreObj, new Action<bool>(IAPCompleteLocal));
        }
        else if (m_IAPAndroid != null)
        {
            ShopPurchaseManager.Instance.BuyIAPAndroid(m_IAPAndroid.productID, m_SelectedStoreObj, new Action<bool>(IAPCompleteLocal));
        }
    }

    private void IAPCompleteLocal(bool success)
    {
        if (!success)
        {
            m_ButtBuy.interactable = true;
        }
    }

    private void Update()
    {
        // This check runs every frame, so the offer closes whenever the tutorial is active.
        if (IntroTutorialManager.isTutorial)
        {
            CloseMenu();
        }
        if (m_SetupDone && m_TimeLeft > 0f)
        {
            m_TimeLeft -= Time.deltaTime;
            // The (int) cast truncates, so 3.7 seconds left shows as 3.
            m_TxtTimeLeft.text = ScriptLocalization.TXT_SCRIPTS_Shop_TimeLeft + " " + TimeStringConverter.SecToString((int)m_TimeLeft, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            if (m_TimeLeft <= 0f)
            {
                // Once the time runs out, this text stays, because the countdown branch stops
                // running.
                m_TxtTimeLeft.text = ScriptLocalization.TXT_SCRIPTS_Shop_LastChance;
            }
        }
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }
}
