/*
 * Drives the confirmation dialog for buying one store item. Setup fills the name, description,
 * image, price and tooltip from the item, then CheckAffordableState colours the price and
 * re-enables the buy button. ButtonOk either starts a real-money purchase through
 * ShopPurchaseManager or passes the item to the parent shop's BuyItemConfirmed. ItemBought takes
 * the server response, picks a sound, runs DoRewardSequence and closes the dialog if the item has
 * left the parent's current category list. While the dialog is enabled, each currency update
 * re-runs the affordability check.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using ServerObjects;
using VALBEVIK;
using System.Linq;
using DG.Tweening;
using DB;

public partial class menu_ShopBuyConfirm : SubMenu, IGameMenu
{
    public menu_ShopBuyConfirm() {
    }

    /// <summary>
    /// Must run before ButtonOk or the reward methods, since it sets shopParent, selectedStoreObj
    /// and m_Cost, which those methods read.
    /// </summary>
    public void Setup(GSStoreItems aStoreObj, menu_Shop myParent) {
        ZoopAnimation.StartZoop(this.gameObject, true, null);
        this.shopParent = myParent;
        this.selectedStoreObj = aStoreObj;
        // The cost is computed even for real-money items, but CheckAffordableState and ButtonOk
        // only consult it when IAPID is zero or less.
        this.m_Cost = StoreDB.CalculateCraftCosts(aStoreObj);
        this.m_TxtName.text = this.selectedStoreObj.localizedDisplayName;
        this.m_TxtDesc.text = this.selectedStoreObj.localizedDescription;
        UI.Util.SetShopItemImage(this.itemAvatar, this.selectedStoreObj, false, true);
        // A positive IAPID marks a real-money item: the price text comes from the store metadata
        // of the item's Android product, and the in-game currency icon is hidden.
        if (aStoreObj.IAPID > 0) {
            this.m_TxtCost.text = UnityEngine.Object.FindObjectOfType<IAPPurchaser>().GetProductMetadata(StoreDB.GetAndroidIAP(aStoreObj.ID).productID).localizedPriceString;
            this.currencyIcon.gameObject.SetActive(false);
        } else {
            StoreDB.DisplayCost(this.m_Cost, this.currencyIcon, this.m_TxtCost);
        }

        this.gameObject.SetActive(true);

        // Tab 2 items show the tooltip button without custom text; other items show it only when
        // both a header ID and a body ID are non-empty.
        if (aStoreObj.tabID == 2) {
            this.m_TooltipButton.gameObject.SetActive(true);
        } else if (!Core.Str.IsEmpty(aStoreObj.GetTooltipBodyID()) && !Core.Str.IsEmpty(aStoreObj.GetTooltipHeaderID())) {
            this.m_TooltipButton.gameObject.SetActive(true);
            this.m_TooltipButton.SetCustomTooltip(LocUtil.Localize(aStoreObj.GetTooltipHeaderID()), LocUtil.Localize(aStoreObj.GetTooltipBodyID()));
        } else {
            this.m_TooltipButton.gameObject.SetActive(false);
        }

        // Runs last so the cost text set above gets its affordability colour.
        this.CheckAffordableState();
    }

    public Button GetBuyButton() {
        return this.m_ButtonBuy;
    }

    private void CheckAffordableState() {
        // Real-money items always count as affordable. CanAfford is called here with false,
        // whereas ButtonOk passes true.
        this.m_affordable = (this.selectedStoreObj.IAPID > 0 || StoreDB.CanAfford(this.m_Cost, false));
        if (this.m_ButtonBuy != null) {
            // The button is re-enabled whether or not the item is affordable, which undoes the
            // disable in DoRewardSequence once the sequence finishes.
            this.m_ButtonBuy.interactable = true;
        }

        if (this.m_TxtCost != null) {
            this.m_TxtCost.color = (!this.m_affordable) ? ColorConstants.outOfResources : Color.white;
        }
    }

    public void ItemBought(GSStoreItems boughtItem, ServerObj_Response servResponse, menu_Shop myParent) {
        string sound = "ui_shop_newitems_generic";

        // Later checks override earlier ones, so currency types 1 or 2 beat keys or items, which
        // beat the generic sound. For example, a response with itemsAdded and one currencyType 2
        // entry plays the crowns sound.
        if (servResponse.keysAdded != null || servResponse.itemsAdded != null) {
            sound = "ui_shop_newitems_key";	
        }

        if (servResponse.curAdded != null) {
            for (int i = 0; i < servResponse.curAdded.Length; ++i) {
                if (servResponse.curAdded[i].currencyType == 1 || servResponse.curAdded[i].currencyType == 2) {
                    sound = "ui_shop_newitems_crowns";	
                }
            }
        }
        Singleton<AudioManager>.Instance.PlaySoundAndForget(sound, false);

        // Switching the active icon off and on again re-triggers whatever its components do when
        // enabled.
        if (this.currencyIcon.gameObject.activeInHierarchy) {
            this.currencyIcon.gameObject.SetActive(false);
            this.currencyIcon.gameObject.SetActive(true);
        }

        StartCoroutine(this.DoRewardSequence(servResponse));

        // Regular items are matched by ID and event items by storeEventItem.storeItemID. The
        // dialog closes only when no match is left in the parent's list for its current category.
        if (!boughtItem.isStoreEventItem ?
            !StoreDB.GetStoreItems((int)myParent.CurrentMenuState).Any((GSStoreItems x) => x.ID == boughtItem.ID) :
            !StoreDB.GetStoreItems((int)myParent.CurrentMenuState).Any((GSStoreItems x) => x.isStoreEventItem && x.storeEventItem.storeItemID == boughtItem.storeEventItem.storeItemID))
        {
            CloseMenu();
        }
    }

    private IEnumerator DoRewardSequence(ServerObj_Response servResponse)
    {
        // The buy button stays disabled until CheckAffordableState runs at the end of either
        // branch.
        this.m_ButtonBuy.interactable = false;

        menu_Shop shopMenu = VillageManager.Instance.GetMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop);
        // Outside the currencies category, or when no shop menu is found, the reward screen takes
        // over and re-checks affordability from its callback. In the currencies category a local
        // animation plays instead.
        if(shopMenu != null && shopMenu.CurrentMenuState != menu_Shop.StoreCategory.currencies)
        {
            VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (RewardSequenceScreen menu) =>
            {
                menu.Setup(servResponse, RewardSequenceScreen.Skintype.Treasure, () =>
                    {
                        this.CheckAffordableState();
                    }, null, false);
            });
        }
        else
        {
            // Timing: a 0.1 s wait, a 0.15 s fade-out, the currency flyer, then 0.8 s before the
            // fade-in, for about 1.05 s before the buy button returns.
            yield return new WaitForSeconds(0.1f);

            this.rewardAnim.Stop(true);
            this.rewardAnim.Play(true);

            this.itemAvatar.myImg.DOColor(new Color(1,1,1,0), 0.15f);
            yield return new WaitForSeconds(0.15f);

            VillageManager.Instance.OpenMenu<Menu_CurrencyFlyer>(VillageManager.MenuType.Menu_CurrencyFlyer, (Menu_CurrencyFlyer menu) =>
                {
                    menu.Setup(servResponse, null);
                });

            yield return new WaitForSeconds(0.8f);
            this.itemAvatar.myImg.DOColor(new Color(1,1,1,1), 0.15f);

            this.CheckAffordableState();
        }

        yield return null;
    }

    public void ButtonOk()
    {
        // Unaffordable in-game items stop here, with CanAfford called with true.
        if(this.selectedStoreObj.IAPID <= 0 && !StoreDB.CanAfford(m_Cost, true)) {
            return;
        }

        tutorialButtonPressed = true;
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // While the parent waits for a server reply, a tap only plays the sound, so a pending
        // request is not sent a second time.
        if (!shopParent.IsWaitingForServer) {
            if(selectedStoreObj.IAPID > 0) {
                BuyIAP();
            } else {
                shopParent.BuyItemConfirmed(selectedStoreObj);
            }
        }
    }

    void BuyIAP() {
        // Disabled until the purchase callback, which re-enables it whether the purchase succeeded
        // or failed.
        m_ButtonBuy.interactable = false;

        ShopPurchaseManager.Instance.BuyIAP(selectedStoreObj, (bool success) => {
            this.m_ButtonBuy.interactable = true;
        });
    }

    //User clicked cancel button
    public override void CloseMenu()
    {
        // Closes any open tooltip before the base close runs.
        Tooltip.Get().CloseTooltip();
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.BACK);

        base.CloseMenu();
    }

    public void SetupTutorialState() {
        // Used during the tutorial so neither close button can dismiss the dialog.
        if (this.m_ButtonClose1 != null) {
            this.m_ButtonClose1.interactable = false;
            this.m_ButtonClose2.interactable = false;
        }
    }

    private void CurrencyChanged(long crownChange, long coinChange, string source) {
        // The change amounts and source are ignored; only the affordability check runs again.
        this.CheckAffordableState();
    }

    protected override void OnEnable() {
        // Subscribing on enable and unsubscribing on disable keeps a hidden dialog from reacting
        // to currency changes.
        CurrencyManager.OnCurrencyUpdate += this.CurrencyChanged;
        base.OnEnable();
    }

    protected override void OnDisable() {
        CurrencyManager.OnCurrencyUpdate -= this.CurrencyChanged;
        base.OnDisable();
    }

    public void ChangeTopConfig() {
        if (VillageManager.Instance != null) {
        }
    }
}
