/*
 * Keeps a cache of per-shop state, keyed by shop ID, in step with the server. Each server call
 * goes through ServerManager with a callback. That callback first merges the response's shop data
 * into the cache via UpdateCachedDataFromServer, then reads the updated entry back for events and
 * the caller's callback. Every merge also recomputes feature-shop alerts across all static shop
 * definitions. Slot lookups map a shop item ID to its static definition's shop ID, then scan that
 * shop's slots.
 */
using System;
using System.Collections.Generic;

public partial class FeatureShopManager : Singleton<FeatureShopManager> {
   FeatureShopManager() : base () {
      // Only server responses fill the cache, so lookups fail until a shop has been fetched.
      m_Shops = new Dictionary<string, FeatureShopData>();
   }

   //===================================
   #region Public Events

   public static event Action<FeatureShopSlotData> OnPurchase;
   public static event Action<FeatureShopData> OnRefresh;

   #endregion // Public Events

   //===================================
   #region Public interface

   public bool TryGetShopData ( string shopID, out FeatureShopData shopData ) {
      return m_Shops.TryGetValue(shopID, out shopData);
   }

   /// <summary>
   /// Returns false if the item ID has no static definition, its shop isn't cached, or no non-null
   /// slot among the first TotalSlots holds it; slotData stays null in every false case.
   /// </summary>
   public bool TryGetShopSlotData ( string shopItemID, out FeatureShopSlotData slotData ) {
      slotData = null;
      GSShopItem item = GSStaticData<GSShopItem>.ByID(shopItemID);
      if(item == null) return false;

      FeatureShopData shopData = null;
      if(!TryGetShopData(item.ShopID, out shopData)) return false;

      for(int i = 0; i < shopData.TotalSlots; ++i) {
         FeatureShopSlotData slot = shopData.GetSlot(i);
         if(slot != null && slot.ShopItemID == shopItemID) {
            slotData = slot;
            return true;
         }
      }

      return false;
   }

   public void GetShopData ( string shopID, Action<FeatureShopData> onComplete ) {
      ServerManager.Instance.SendMSG_GetShop(shopID, (response) => {
         // The merge runs before the lookup so the callback sees the fresh state; shopData is null
         // if neither the response nor the cache holds this shop.
         UpdateCachedDataFromServer(response);
         FeatureShopData shopData = null;
         TryGetShopData(shopID, out shopData);

         if(onComplete != null) {
            onComplete(shopData);
         }
      });
   }

   public void PurchaseRefresh ( string shopID, Action onComplete ) {
      ServerManager.Instance.SendMSG_PurchaseShopRefresh(shopID, (response) => {
         UpdateCachedDataFromServer(response);
         // The lookup happens only when OnRefresh has subscribers, and the event fires before
         // onComplete.
         if(OnRefresh != null) {
            FeatureShopData shopData = null;
            TryGetShopData(shopID, out shopData);
            OnRefresh(shopData);
         }

         if(onComplete != null) {
            onComplete();
         }
      });
   }

   public void FreeRefresh ( string shopID, Action onComplete ) {
      ServerManager.Instance.SendMSG_FreeShopRefresh(shopID, (response) => {
         // The tracking call runs before the cache merge, using the shop ID plus a fixed suffix as
         // its key.
         Singleton<AnalyticsManager>.Instance.FreeShopRefreshTracking(shopID + ".purchaseRefresh");
         UpdateCachedDataFromServer(response);
         if(OnRefresh != null) {
            FeatureShopData shopData = null;
            TryGetShopData(shopID, out shopData);
            OnRefresh(shopData);
         }

         if(onComplete != null) {
            onComplete();
         }
      });
   }

   public void PurchaseItem ( string shopItemID, Action<ServerObjects.ServerObj_Response> onComplete ) {
      ServerManager.Instance.SendMSG_PurchaseShopItem(shopItemID, (response) => {
         UpdateCachedDataFromServer(response);

         FeatureShopSlotData slotData = null;
         // The slot is resolved after the merge; if it isn't found, null still goes to OnPurchase
         // and to the analytics call.
         TryGetShopSlotData(shopItemID, out slotData);

         if(OnPurchase != null) {
            OnPurchase(slotData);
         }

         if(onComplete != null) {
            onComplete(response);
         }

         // Analytics is sent last, after subscribers and the caller's callback have run.
         SendShopAnalyticsAsPurchase(slotData);
      });
   }

   void SendShopAnalyticsAsPurchase ( FeatureShopSlotData slotData ) {
      // These placeholders are sent unchanged when slotData is null, for example quantity -1 and
      // cost 0.0.
      string itemID = "uninitialized";
      string shopItemID = "uninitialized";
      int quantity = -1;
      double costAmount = 0.0;
      string currencyItemID = "uninitialized";
      string currencyItemType = "uninitialized";
      string shopKey = "uninitialized";

      if(slotData != null) {
         itemID = slotData.ShopItem.GiveItemMpNameID;
         shopItemID = slotData.ShopItemID;
         quantity = slotData.ShopItem.GetQuantityInt();
         costAmount = slotData.ShopItem.ShopCurrencyCost;
         currencyItemID = slotData.ShopItem.Shop.CurrencyItem.ID.ToString();
         currencyItemType = "N/A";
         shopKey = slotData.ShopItem.Shop.id;
      }

      UnityEngine.Debug.Log("New Purchase made analytics");
      Singleton<AnalyticsManager>.Instance.PurchaseMade(
         itemID
         , shopItemID
         , quantity
         , costAmount
         , currencyItemID
         , currencyItemType
         , shopKey
         );
   }

   /// <summary>
   /// The dev calls only merge the response and raise no events.
   /// </summary>
   public void DevResetRefreshTime ( string shopID, Action onComplete ) {
      ServerManager.Instance.SendMSG_DevResetShopRefreshTime(shopID, (response) => {
         UpdateCachedDataFromServer(response);
         if(onComplete != null) {
            onComplete();
         }
      });
   }

   public void DevResetPurchases ( string shopID, Action onComplete ) {
      ServerManager.Instance.SendMSG_DevResetShopPurchases(shopID, (response) => {
         UpdateCachedDataFromServer(response);
         if(onComplete != null) {
            onComplete();
         }
      });
   }

   public void DevCreateNewShop ( string shopID, Action onComplete ) {
      ServerManager.Instance.SendMSG_DevCreateShop(shopID, (response) => {
         UpdateCachedDataFromServer(response);
         if(onComplete != null) {
            onComplete();
         }
      });
   }

   #endregion // Public interface

   //===================================
   #region Notifications

   void UpdateCachedDataFromServer ( ServerObjects.ServerObj_Response response ) {
      // A null response, or one without shopData, leaves both the cache and the alerts untouched.
      if(response == null || response.shopData == null) return;

      foreach(KeyValuePair<string, FeatureShopData> pair in response.shopData) {
         FeatureShopData cachedShop = null;
         // An already cached object is kept and updated in place through UpdateFromServer, while a
         // new key stores the response's own object.
         if(m_Shops.TryGetValue(pair.Key, out cachedShop)) {
            cachedShop.UpdateFromServer(pair.Value);
         } else {
            m_Shops.Add(pair.Key, pair.Value);
         }
      }

      UpdateNotifications();
   }

   void UpdateNotifications () {
      // For each static shop, clears its New alert and raises it again only if the shop is cached
      // and a free refresh is available. Uncached shops end with no alert.
      foreach(KeyValuePair<string, GSShop> pair in GSStaticData<GSShop>.data) {
         AlertManager.Unnotify(pair.Value.NotificationID, AlertManager.AlertType.New, AlertManager.AlertCategory.FeatureShop);
         // This clears the shared default ActionAvailable alert once per static shop, and nothing
         // here raises it again.
         AlertManager.Unnotify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.FeatureShop);
         FeatureShopData shopData = null;
         if(TryGetShopData(pair.Key, out shopData) && shopData.FreeRefreshAvailable) {
            AlertManager.Notify(pair.Value.NotificationID, AlertManager.AlertType.New, AlertManager.AlertCategory.FeatureShop);
         }
      }
   }

   #endregion // Notifications
}
