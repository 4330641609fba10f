/*
 * Filters and looks up store items from the static game data, and works out and shows their
 * crafting costs against the current user's holdings. GetStoreItems collects items by tab or in
 * total and passes them to FilterStoreItems, which keeps visible, purchasable, VIP-eligible items
 * and then drops any item that another kept item names as hidden. The cost helpers build a
 * CraftCosts from a crafting ID or a multipurpose name ID. CanAfford checks every cost, and
 * DisplayCost shows the first cost and tints it by CanAfford. Other helpers resolve IAP records,
 * and OpenStoreMenu opens a gacha menu for gacha items.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace DB {

	public class StoreDB 
	{
		public StoreDB() { }
	
		public static void Reset () {}

		public static void InitFromEditor () {}

		public static void Init() {}

		private static void InitFromJSON() {}
		
		/// <summary>
		/// ByTabId gives null for a tab with no items, so an empty list is returned and callers can
		/// always iterate the result.
		/// </summary>
		public static List<GSStoreItems> GetStoreItems(int tabID) {
			List<GSStoreItems> filteredItems = GSStoreItems.ByTabId(tabID);
			if (filteredItems == null)
			{
				return new List<GSStoreItems>();
			}

			return FilterStoreItems(filteredItems);
		}

		/// <summary>
		/// Runs every store item in the static data through the same filter, whatever its tab.
		/// </summary>
		public static List<GSStoreItems> GetStoreItems() {
			return FilterStoreItems(GSStaticData<GSStoreItems>.data.Values);
		}
		
		/// <summary>
		/// Works in two passes: first it keeps items that pass the visibility, gift package and VIP
		/// checks, then it removes any kept item whose ID appears as another kept item's
		/// hideStoreItemID. For example, if kept item 5 has hideStoreItemID 7 and item 7 is kept,
		/// item 7 is removed and item 5 stays; an item that fails the first pass hides nothing.
		/// </summary>
		private static List<GSStoreItems> FilterStoreItems(ICollection<GSStoreItems> items)
		{
			List<GSStoreItems> returnItems = new List<GSStoreItems>(items.Count);

			foreach (GSStoreItems item in items)
			{
				if (IsItemVisible(item) && IsGiftPackageAvailable(item) && item.IsVipRequirementMet())
				{
					returnItems.Add(item);
				}
			}

			// remove hidden items
			HashSet<int> hiddenItems = new HashSet<int>();
			foreach (GSStoreItems item in returnItems)
			{	
				// A hideStoreItemID of 0 means the item hides nothing.
				if( item.hideStoreItemID != 0 && !hiddenItems.Contains( item.hideStoreItemID ) ) hiddenItems.Add(item.hideStoreItemID);
			}

			if (hiddenItems.Count > 0)
			{
				for( int i = 0; i < returnItems.Count; i++ )
				{
					GSStoreItems item = returnItems[i];
					if( hiddenItems.Contains( item.ID ) )
					{
						returnItems.RemoveAt(i);
						// RemoveAt shifts the next element into slot i, so stepping i back keeps
						// that element from being skipped.
						i--;
					}
				}
			}

			return returnItems;
		}

		public static GSStoreItems GetStoreItem(int storeItemID) 
		{
			GSStoreItems item = GSStaticData<GSStoreItems>.ByID(storeItemID.ToString());
			if (item != null) 
			{
				return item;
			}
			return null;
		}

		/// <summary>
		/// Gives the same result as GetStoreItem(int): the item for the ID's string form, or null.
		/// </summary>
		public static GSStoreItems GetStoreItemFaster(int storeItemID)
		{
			return GSStaticData<GSStoreItems>.ByID(storeItemID.ToString());
		}

		/// <summary>
		/// Maps a product ID to a store item in two steps, first through the Android IAP table to
		/// an IAP ID and then to the store item; null if either step finds nothing.
		/// </summary>
		public static GSStoreItems GetStoreItem(string productId) 
		{
			GSIAPDataAndroid iapDataAndroid = GSIAPDataAndroid.ByProductId(productId);
			if (iapDataAndroid != null)
			{
				GSStoreItems gsSI = GSStoreItems.ByIAPId( iapDataAndroid.IAPID );
				if (gsSI != null)
				{
					return gsSI;
				}
			}

			return null;
		}

		// is store object visible.
		public static bool IsItemVisible(GSStoreItems storeItem)
		{
			if( storeItem == null ) return false;

			// Both key checks run before the isVisible flag, so keys can hide an item flagged
			// visible but can never show one flagged invisible; a key of 0 or less disables its
			// check.
			if( storeItem.reqKey > 0 && !BlitzHelper.currentUser.keys.ContainsKey(storeItem.reqKey) ) return false;
			if ( storeItem.hideKey > 0 && BlitzHelper.currentUser.keys.ContainsKey(storeItem.hideKey) ) return false;

			return storeItem.isVisible;
		}

		// check is a gift package for this storeItem is available.
		public static bool IsGiftPackageAvailable(GSStoreItems storeItem)
		{
			if (storeItem == null)
			{
				return false;
			}
			
			// Items not sold through an IAP are not tied to gift packages, so they count as
			// available.
			if ( storeItem.IAPID <= 0)
			{
				return true;
			}

			GSGiftPackage giftPackageDB = GSGiftPackage.ByIapID(storeItem.IAPID);
			// An IAP item with no gift package is also available; only linked packages are
			// checked.
			if (giftPackageDB == null)
			{
				return true;
			}

			return GiftPackageManager.Instance.IsAvailableForPurchase( giftPackageDB.id );
		}

		public static GSIAPDataAndroid GetAndroidIAP(int IAPID)
		{
			GSIAPDataAndroid iapData = GSIAPDataAndroid.ByIAPId( IAPID );
			if (iapData != null)
			{
				return iapData;
			}

			return null;
		}

		public static GSIAPDataIOS GetIOSIAP(int IAPID)
		{
			GSIAPDataIOS iapData = GSIAPDataIOS.ByIAPId( IAPID );
			if (iapData != null)
			{
				return iapData;
			}

			return null;
		}

		/// <summary>
		/// Returns false at the first currency or item cost the user cannot cover; a null cost list
		/// counts as empty, so a cost with no entries is affordable. canOpenOORPopup is passed on
		/// only for currency costs.
		/// </summary>
		public static bool CanAfford(CraftingDB.CraftCosts costs, bool canOpenOORPopup = false)
		{
			int count = (costs.m_CurrencyCosts != null)
				? costs.m_CurrencyCosts.Count
				: 0;

			for (int i = 0; i < count; i++)
			{
				// Each currency cost type is cast to LocalUser.UserResoureType and checked by the
				// user object.
				if( !BlitzHelper.currentUser.UserHasResources((LocalUser.UserResoureType)costs.m_CurrencyCosts[i].type, costs.m_CurrencyCosts[i].amount, canOpenOORPopup ) ) return false;
			}

			count = (costs.m_ItemCosts != null)
				? costs.m_ItemCosts.Count
				: 0;

			for( int i = 0; i < count; i++ )
			{
				// user has items?
				if( BlitzHelper.currentUser.items.ContainsKey(costs.m_ItemCosts[i].type) )
				{
					// An item the user does not hold counts as zero, and holding exactly the
					// amount is enough.
					if (BlitzHelper.currentUser.items[costs.m_ItemCosts[i].type] >= costs.m_ItemCosts[i].amount) {
						continue;
					}
				}


				return false;
			}

			return true;
		}

		/// <summary>
		/// Shows only one cost: the first currency cost if any, otherwise the first item cost. The
		/// icon is hidden when there is no path, which also happens when the item is not in ItemDB;
		/// an amount of 0 shows the localized FREE text. Either UI target may be null.
		/// </summary>
		public static void DisplayCost( CraftingDB.CraftCosts costs, SpriteSwapper costIcon, Text costText )
		{

			string iconPath = null;
			int amount = 0;
			if( costs.m_CurrencyCosts != null && costs.m_CurrencyCosts.Count > 0 )
			{
				iconPath = UI.Util.GetCurrencyIconPath( costs.firstCurrencyCost.type );
				amount = costs.firstCurrencyCost.amount;
			}
			else if( costs.m_ItemCosts != null && costs.m_ItemCosts.Count > 0 )
			{
				GSItem item = ItemDB.GetItem( costs.firstItemCost.type );
				iconPath = item != null ? item.img : null;
				amount = costs.firstItemCost.amount;
			}

            if (costIcon != null)
            {
                costIcon.SetSprite(iconPath);
                costIcon.gameObject.SetActive(iconPath != null);
            }
			if (costText != null)
			{
				LocUtil.AssignText(costText, amount != 0 ? GameUtil.FormatNumber(amount) : I2.Loc.ScriptLocalization.TXT_UI_Village_FREE);
				// CanAfford is called with its default, so canOpenOORPopup is false here.
				UITintable.SetBaseColor(costText, CanAfford(costs) ? Color.white : ColorConstants.outOfResources);
			}
		}

		/// <summary>
		/// Only the first crafting item of the recipe is used. If that item has category 26 and has
		/// multipurpose entries, the cost comes from the multipurpose table by its name ID;
		/// otherwise it is built from the craft ID. Returns null when the recipe has no crafting
		/// items.
		/// </summary>
		public static CraftingDB.CraftCosts CalculateCraftCosts(int craftID)
		{
			List<GSCraftingItem> listCraftItems = GSCraftingItem.ByCraftingId(craftID);
			if( listCraftItems == null || listCraftItems.Count < 1 ) return null;

			GSCraftingItem craftingItem = listCraftItems.First();

			// check if the store item is a multipurpose
			var item = GSStaticData<GSItem>.ByID(craftingItem.itemID.ToString());
			if( item != null && item.category == 26 )
			{
				List<GSItemMultipurpose> multipurpose = GSItemMultipurpose.ByNameID(item.name_id);
				if (multipurpose != null)
				{
					return GSItemMultipurpose.Cost(item.name_id);
				}
			}

			return new CraftingDB.CraftCosts(craftID);
		}
		
		public static CraftingDB.CraftCosts CalculateCraftCosts(GSStoreItems item)
		{
			// craftingID wins over mpNameID when both are set; null is returned when neither is
			// set.
			if (item.craftingID > 0 )
			{
				return StoreDB.CalculateCraftCosts( item.craftingID );
			}
			else if( !string.IsNullOrEmpty(item.mpNameID) )
			{
				return StoreDB.CalculateCraftCosts( item.mpNameID );
			}

			return null;
		}

		public static CraftingDB.CraftCosts CalculateCraftCosts(string mpItemID)
		{
			return GSItemMultipurpose.Cost(mpItemID);
		}

		//This method returns the dev reference price of the iap
		public static float getDevReferencePrice(int iapID) {
			// Returns 0 when no IAP record exists, so callers cannot tell a missing IAP from a
			// price of zero.
			GSIAP iapData = GSStaticData<GSIAP>.ByID(iapID.ToString());
			if (iapData != null) {
				return iapData.priceDevReference;
			}

			return 0f;
		}

		public static void OpenStoreMenu(GSStoreItems storeObject)
		{
			// Checked in this order, so an item passing both checks opens the tiered menu; an item
			// passing neither opens nothing.
			if (GSGachaBox.IsTieredGacha(storeObject.ID))
			{
				GSGachaBox box = GSGachaBox.ByStoreItemID(storeObject.ID);
				VillageManager.Instance.OpenMenu<Menu_TieredGacha>(VillageManager.MenuType.Menu_EventTieredGacha, (menu) =>
				{
					menu.Init(box.tierIndex.Value);
				});
			}
			else if(GSGachaBox.IsGachaBox(storeObject.ID))
			{
				VillageManager.Instance.OpenMenu<menu_GachaBox>(VillageManager.MenuType.Menu_EventGachaBox, (menu_GachaBox menu) =>
				{
					menu.Setup(storeObject);
				});
			}
		}

		[System.Serializable]
		public class StoreItemIAP
		{
			public int		IAPID;
			public int		tabID;
			public int		expireTS;
			public string	image;
		}


	}

}
