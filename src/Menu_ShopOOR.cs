/*
 * Drives the out-of-resources dialog shown for a store item the player cannot pay for. Setup
 * computes the item's cost, names the currency and the shortfall, fills the header, button and
 * description texts, and shows the item image. ButtonGotoShop switches the parent shop to the
 * currencies category, and ButtonBuyMissing hands leftButtonStoreItem to the parent's BuyItem if
 * one is set. Both buttons close the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using DB;

public partial class menu_ShopOOR : SubMenu, IGameMenu
{
    public menu_ShopOOR() {
    }

    public void Setup(listItem_Shop selectedItem, menu_Shop myParent)
    {
        ZoopAnimation.StartZoop(this.gameObject, true, null);
        CraftingDB.CraftCosts cost = StoreDB.CalculateCraftCosts(selectedItem.m_StoreObj);

        this.shopParent = myParent;
        this.buttLeft.gameObject.SetActive(true);

        // The shortfall is the cost minus the current balance: a 500-coin cost with 320 coins held
        // gives 180. It stays 0 for the none and default cases.
        int diffNeeded = 0;
        string currency = Core.Str.EMPTY;
        switch(cost.firstCurrencyCost.type) {
            case (int)LocalUser.CurrencyEnum.coins:
                currency = "Coins";
                diffNeeded = cost.firstCurrencyCost.amount - (int)CurrencyManager.getCurrency(LocalUser.UserResoureType.coin);
                break;
            case (int)LocalUser.CurrencyEnum.crowns:
                currency = "Crowns";
                diffNeeded = cost.firstCurrencyCost.amount - (int)CurrencyManager.getCurrency(LocalUser.UserResoureType.crown);
                break;
            case (int)LocalUser.CurrencyEnum.none:
                currency = "Not a Currency Cost";
                Debug.LogError("menu_ShopOOR.Setup: Cost of craft with id " + selectedItem.m_StoreObj.craftingID + " is in an unsupported NON-currency type.");
                break;
            default:
                currency = "Unsupported Currency Cost";
                Debug.LogError("menu_ShopOOR.Setup: Cost of craft with id " + selectedItem.m_StoreObj.craftingID + " is in an unsupported currency type.");
                break;
        }

        this.txtHeader.text = ScriptLocalization.TXT_SCRIPTS_Shop_NotEnough.ToUpper() + " " + currency.ToUpper();
        this.TxtButtonLHeader.text = ScriptLocalization.TXT_SCRIPTS_Shop_Buys + " " + diffNeeded + " " + currency + "!";
        this.TxtButtonRHeader.text = ScriptLocalization.TXT_SCRIPTS_Shop_GoToShop + " " + currency;
        this.TxtButtonR.text = currency;

        // Fills the description with the full cost, the currency, the shortfall and the currency
        // again, in that order.
        LocUtil.LocalizeAndAssignText(this.txtDesc, "TXT_SCRIPTS_Shop_Description", new object[] { cost.firstCurrencyCost.amount, currency, diffNeeded, currency });

        this.gameObject.SetActive(true);
        UI.Util.SetShopItemImage(this.itemAvatar, selectedItem.m_StoreObj, false, true);

        bool showCrownButton = false;

        if(!showCrownButton) {
            this.buttLeft.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Closes the dialog whether or not a store item was assigned.
    /// </summary>
    public void ButtonBuyMissing() {
        if (this.leftButtonStoreItem != null) {
            this.shopParent.BuyItem(this.leftButtonStoreItem);
        }

        this.CloseMenu();
    }

    public void ButtonGotoShop() {
        // Switches the parent shop to the currencies category before closing this dialog.
        this.shopParent.SetMenuState(menu_Shop.StoreCategory.currencies, false, LocalUser.UserResoureType.none);
        this.CloseMenu();
    }

    public void ChangeTopConfig() {
        if (VillageManager.Instance != null) {
        }
    }
}
