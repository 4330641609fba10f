/*
 * Drives shop purchases in two ways. Real-money purchases go through the scene's IAPPurchaser,
 * using success and failure closures built here that hide the loading indicator, play the reward
 * sequence and report back to the caller. Non-IAP store items and gacha boxes are settled from a
 * server response: rewards are counted, analytics logs a purchase or a failure, and then the
 * caller's success or failure callback and its completion callback run. Both response handlers end
 * by refreshing the currency from the current user's currency. The static OnPurchase event fires
 * after successful store-item purchases, not after boxes.
 */
using UnityEngine;
using Core;
using System;
using UnityEngine.Purchasing;
using VALBEVIK;
using I2.Loc;
using ServerObjects;
using DB;

public class ShopPurchaseManager : Singleton<ShopPurchaseManager>
{
	/// <summary>
	/// Static, so listeners anywhere in the game hear of a successful store-item purchase; it is
	/// raised by ItemBought on success and by the IAP success closure, never by BoxBought.
	/// </summary>
	public static event Action<GSStoreItems> OnPurchase;

	/// <summary>
	/// Looks up the product ID in StoreDB by the item's ID and routes it through BuyIAPAndroid
	/// whatever the platform; onComplete later receives true on success, false on failure.
	/// </summary>
	public void BuyIAP(GSStoreItems selectedStoreObj, Action<bool> onComplete = null)
	{
		Debug.Log($"ShopPurchaseManager.BuyIAP: Starting iap of \"{selectedStoreObj.name}\"\n" +
			$" timestamp {Time.realtimeSinceStartup}");
		BuyIAPAndroid(StoreDB.GetAndroidIAP(selectedStoreObj.ID).productID, selectedStoreObj, onComplete);
	}

	/// <summary>
	/// Takes the product ID directly instead of looking it up; the loading indicator shown here is
	/// hidden again by IAPComplete or IAPFailure.
	/// </summary>
	public void BuyGSIAPDataIOS(string productID, GSStoreItems selectedStoreObj, Action<bool> onComplete = null)
    {
        LoadingManager.Instance.ShowSmallLoad(0.6f);
        Debug.Log($"ShopPurchaseManager.BuyGSIAPDataIOS: Starting iap of \"{selectedStoreObj.name}\"\n" +
            $" timestamp {Time.realtimeSinceStartup}");
        // FindObjectOfType searches the loaded scene on each call, so an IAPPurchaser must be
        // present or the call throws a NullReferenceException.
        GameObject.FindObjectOfType<IAPPurchaser>().BuyConsumable(
            productID,
            OnSuccessCallback(selectedStoreObj, onComplete),
            OnFailureCallback(onComplete));
    }

    public void BuyIAPAndroid(string productID, GSStoreItems selectedStoreObj, Action<bool> onComplete = null)
    {
        // Matches the iOS variant apart from the extra loading arguments.
        LoadingManager.Instance.ShowSmallLoad(0.6f,null,0);
        Debug.Log($"ShopPurchaseManager.BuyIAPAndroid: Starting iap of \"{selectedStoreObj.name}\"\n" +
            $" timestamp {Time.realtimeSinceStartup}");
        GameObject.FindObjectOfType<IAPPurchaser>().BuyConsumable(
            productID,
            OnSuccessCallback(selectedStoreObj, onComplete),
            OnFailureCallback(onComplete));
    }

	/// <summary>
	/// Daily event items (daily == 1) are claimed with the event item and schedule IDs; every other
	/// item goes through the non-IAP purchase message tagged "store"; both routes pass the response
	/// to ItemBought.
	/// </summary>
	public void BuyItem(GSStoreItems selectedItem, menu_Shop.StoreCategory currentTab, System.Action<GSStoreItems, ServerObj_Response> onSuccess,
		System.Action<GSStoreItems, ServerObj_Response> onFailed, System.Action<GSStoreItems, ServerObj_Response> onComplete)
	{
		if (selectedItem.storeEvent != null && selectedItem.storeEvent.daily == 1)
		{
			// A missing event item or schedule falls back to Str.EMPTY so the message is still
			// sent; the asserts only log it.
			string eventItemID = (selectedItem.storeEventItem == null) ? Str.EMPTY : selectedItem.storeEventItem.id;
			Debug.Assert(selectedItem.storeEventItem != null, Str.Build("ShopPurchaseManager.BuyItem() ", selectedItem.name, " has null storeEventItem"));
			string scheduleid = (selectedItem.storeEvent.schedule == null) ? Str.EMPTY : selectedItem.storeEvent.schedule.id;
			Debug.Assert(selectedItem.storeEvent.schedule != null, Str.Build("ShopPurchaseManager.BuyItem() ", selectedItem.name, " has null schedule"));
			ServerManager.Instance.SendMSG_storeClaimDailyStoreItem(eventItemID, scheduleid, resp =>
			{
				ItemBought(selectedItem, resp, currentTab, onSuccess, onFailed, onComplete);
			});
		}
		else
		{
			ServerManager.Instance.SendMSG_storeNonIAPPurchase(selectedItem.id, "store", resp =>
			{
				ItemBought(selectedItem, resp, currentTab, onSuccess, onFailed, onComplete);
			}
			);
		}
	}

	/// <summary>
	/// Reports success only when resp.success is true and at least one reward field is set; a null
	/// response logs a failure using descQuantity but calls neither onSuccess nor onFailed.
	/// </summary>
	public void ItemBought(GSStoreItems selectedItem, ServerObj_Response resp, menu_Shop.StoreCategory currentTab, System.Action<GSStoreItems, ServerObj_Response> onSuccess,
	System.Action<GSStoreItems, ServerObj_Response> onFailed, System.Action<GSStoreItems, ServerObj_Response> onComplete)
	{
		var craftingCost = StoreDB.CalculateCraftCosts(selectedItem);
		// Analytics label only: type 1 gives "Crowns", 2 gives "Coins", anything else "Unknown".
		string currencyType = craftingCost.firstCurrencyCost.type == 1 ? "Crowns" :
							craftingCost.firstCurrencyCost.type == 2 ? "Coins" : "Unknown";

		string storeType = null;


		// For example craftingID 12 gives "craftingID_12"; items without a positive crafting ID
		// are labelled by mpNameID.
		if (selectedItem.craftingID > 0)
		{
			storeType = "craftingID_" + selectedItem.craftingID;
		}
		else
		{
			storeType = "itemMPID_" + selectedItem.mpNameID;
		}


		if (resp != null)
		{
			// Items add their quantity while each unit or pet adds one, so items of quantity 5 and
			// 3 plus one unit count as 9.
			int quantityBought = 0;
			if (resp.itemsAdded != null)
			{
				foreach (var item in resp.itemsAdded)
					quantityBought += item.quantity;
			}

			if (resp.unitsAdded != null)
			{
				foreach (var unit in resp.unitsAdded)
					quantityBought++;
			}

			if (resp.petAdded != null)
			{
				foreach (var pet in resp.petAdded)
					quantityBought++;
			}

			// A non-null list counts even when empty; stamina counts at zero or more, quick-loot
			// stamina only above zero.
			bool hadRewards = resp.itemsAdded != null || resp.unitsAdded != null || resp.curAdded != null ||
							  resp.petAdded != null || resp.stamina >= 0 || resp.quickLootStamina > 0;
			if (resp.success && hadRewards)
			{
				AnalyticsManager.Instance.PurchaseMade(selectedItem.name, storeType, quantityBought, craftingCost.firstCurrencyCost.amount, currencyType,
				null, currentTab.ToString());

				onSuccess?.Invoke(selectedItem, resp);
				OnPurchase?.Invoke(selectedItem);
			}
			else
			{
				AnalyticsManager.Instance.PurchaseFailed(selectedItem.name, storeType, quantityBought, craftingCost.firstCurrencyCost.amount, currencyType, null, currentTab.ToString());
				onFailed?.Invoke(selectedItem, resp);
			}
		}
		else
		{
			AnalyticsManager.Instance.PurchaseFailed(selectedItem.name, storeType, selectedItem.descQuantity, craftingCost.firstCurrencyCost.amount, currencyType, null, currentTab.ToString());
		}


		// Runs after success, failure and a null response alike.
		onComplete?.Invoke(selectedItem, resp);
		// Pushes the current user's currency into CurrencyManager so displays reflect the spend.
		CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "BuyItem");
	}

	/// <summary>
	/// Mirrors ItemBought for gacha boxes: cost comes from the box, the currency label is
	/// CurrencyType if set, else CostItem, and a null response logs a failure with quantity 1;
	/// OnPurchase is not raised.
	/// </summary>
	public void BoxBought(GSGachaBox selectedItem, ServerObj_Response resp, menu_Shop.StoreCategory currentTab, Action<ServerObj_Response> onSuccess,
		Action<ServerObj_Response> onFailed, Action<ServerObj_Response> onComplete)
	{
		string storeType = null;
		storeType = "gacha_" + selectedItem.id;

		if (resp != null)
		{
			int quantityBought = 0;
			if (resp.itemsAdded != null)
			{
				foreach (var item in resp.itemsAdded)
					quantityBought += item.quantity;
			}

			if (resp.unitsAdded != null)
			{
				foreach (var unit in resp.unitsAdded)
					quantityBought++;
			}

			if (resp.petAdded != null)
			{
				foreach (var pet in resp.petAdded)
					quantityBought++;
			}

			bool hadRewards = resp.itemsAdded != null || resp.unitsAdded != null || resp.curAdded != null ||
							  resp.petAdded != null || resp.stamina >= 0 || resp.quickLootStamina > 0;
			if (resp.success && hadRewards)
			{
				AnalyticsManager.Instance.PurchaseMade(selectedItem.id, storeType, quantityBought, selectedItem.Cost, 
					(selectedItem.CurrencyType.HasValue)?(selectedItem.CurrencyType.Value.ToString()):(selectedItem.CostItem.ToString()),
					null, Newtonsoft.Json.JsonConvert.SerializeObject(resp.itemsAdded));

				onSuccess?.Invoke(resp);
			}
			else
			{
				AnalyticsManager.Instance.PurchaseFailed(selectedItem.id, storeType, quantityBought, selectedItem.Cost, 
					(selectedItem.CurrencyType.HasValue)?(selectedItem.CurrencyType.Value.ToString()):(selectedItem.CostItem.ToString()), 
					null, currentTab.ToString());
				if (onFailed != null) onFailed(resp);
			}
		}
		else
		{
			AnalyticsManager.Instance.PurchaseFailed(selectedItem.id, storeType, 1, selectedItem.Cost, 
				(selectedItem.CurrencyType.HasValue)?(selectedItem.CurrencyType.Value.ToString()):(selectedItem.CostItem.ToString()), 
				null, currentTab.ToString());
		}


		if (onComplete != null) onComplete(resp);
		CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "BuyItem");
	}


	/// <summary>
	/// The closure captures the store item and caller callback so IAPPurchaser can report back; it
	/// runs the reward UI first, then onComplete(true), then the static event.
	/// </summary>
	private Action<Product, ServerObj_Response> OnSuccessCallback(GSStoreItems selectedStoreObj, Action<bool> onComplete)
	{
		return (Product product, ServerObj_Response resp) =>
		{
			IAPComplete(product, selectedStoreObj, resp);
			if (onComplete != null) onComplete(true);
			OnPurchase?.Invoke(selectedStoreObj);
		};
	}

	/// <summary>
	/// Only the error text is passed on; product and productID are ignored.
	/// </summary>
	private Action<Product, string, string> OnFailureCallback(Action<bool> onComplete)
	{
		return (Product product, string productID, string error) =>
		{
			IAPFailure(error);
			if (onComplete != null) onComplete(false);
		};
	}

	/// <summary>
	/// Hides the loading indicator and shows the reward sequence for resp. With the pack-preview
	/// menu open it is closed after the sequence and the shop is refreshed; otherwise the shop is
	/// refreshed only when open on a tab other than currencies.
	/// </summary>
	void IAPComplete(Product product, GSStoreItems storeObj, ServerObj_Response resp)
	{
		Debug.Log($"ShopPurchaseManager.IAPComplete: Finishing iap of \"{storeObj.name}\"\n" +
			$" timestamp {Time.realtimeSinceStartup}");

		LoadingManager.Instance.HideSmallLoad();
		menu_Shop menuShop = VillageManager.Instance.GetMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop);
		menu_ShopPackPreview bundleMenu = VillageManager.Instance.GetMenu<menu_ShopPackPreview>(VillageManager.MenuType.Menu_ShopPackPreview);

		if (bundleMenu == null)
        {
			Debug.LogError("bundleMenu was null");
		} else
        {
			Debug.Log("bundleMenu was found!");
        }

		if (bundleMenu != null)
		{
			VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, menu =>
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
			if (menuShop != null)
				menuShop.Setup(menuShop.CurrentMenuState, false, true, LocalUser.UserResoureType.none);
		}
		else if (menuShop != null && menuShop.CurrentMenuState != menu_Shop.StoreCategory.currencies)
		{
			VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, menu =>
			{
				menu.Setup(resp, RewardSequenceScreen.Skintype.Treasure);
			});
			menuShop.Setup(menuShop.CurrentMenuState, false, true, LocalUser.UserResoureType.none);
		}
		else
		{
			VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, menu =>
			{
				menu.Setup(resp, RewardSequenceScreen.Skintype.Treasure);
			});
		}
	}

	/// <summary>
	/// A user cancellation closes quietly; any other error shows a localized purchase-error popup.
	/// </summary>
	void IAPFailure(string error)
	{
		Debug.LogWarning($"[STORE MENU FIXES TEST] IAP failure: cancelled {error}\n" +
			$"timestamp {Time.realtimeSinceStartup}");

		LoadingManager.Instance.HideSmallLoad();
		if (error != USER_CANCELLED_ERROR)
			PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_UI_Options_PurchaseIssue, ScriptLocalization.TXT_UI_Purchase_Error);
	}

	/// <summary>
	/// Compared as text, so the failure reason must arrive as the enum's name.
	/// </summary>
	static string USER_CANCELLED_ERROR = PurchaseFailureReason.UserCancelled.ToString();
}
