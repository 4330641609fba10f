/*
 * Static data for a gacha box sold as a store item, with its tab, texts, art and price. Lookups
 * scan the loaded rows by store item ID or by tier. A box with a tierIndex belongs to a tiered
 * gacha, whose event is found through GSTieredGacha. The price is either a currency (CurrencyType
 * set) or an item (CostItem). GetIcon, GetCostOwnedAmount, CanAfford and SetTooltip all branch on
 * that same choice, and the currency takes precedence.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GSGachaBox : GSStaticData<GSGachaBox>
{
	public int storeItemID;
	/// <summary>
	/// Null for a box outside any tiered gacha; IsTieredGacha and ByTierIndex rely on this.
	/// </summary>
	public int? tierIndex;
	public int tabSortOrder;
	public bool tabVisible = true;
	public string tabIcon;
	public string tabName;

	[JsonProperty("image")]
	public string Image;

	[JsonProperty("cost")]
	public int Cost;

	[JsonProperty("costItem")]
	public int CostItem;

	/// <summary>
	/// When set, the box is paid in this currency and the cost helpers ignore CostItem.
	/// </summary>
	[JsonProperty("currencyType")]
	public LocalUser.CurrencyEnum? CurrencyType;

	[JsonProperty("gachaHeaderText")]
	public string GachaHeaderText;

	[JsonProperty("belowChestText")]
	public string BelowChestText;

	[JsonProperty("aboveButtonText")]
	public string AboveButtonText;

	[JsonProperty("chest")]
	public string Chest;

	[JsonProperty("resettable")]
	public int Resettable;

	// The reward sequence box skin (a RewardSequenceScreen.Skintype name) and the card's spine animation.
	public string sequenceBox;
	public string spineAnimation;

	public string backgroundImage;
	public string backsplashImage;
	public string bannerColorHex;
	public string backgroundColorHex;

	public static GSGachaBox ByStoreItemID(int storeItemID)
	{
		if (data == null)
		{
			return null;
		}

		// The first box with this store item wins, and the result is null before data loads.
		foreach (GSGachaBox box in data.Values)
		{
			if (box.storeItemID == storeItemID)
			{
				return box;
			}
		}

		return null;
	}

	public static List<GSGachaBox> ByTierIndex(int tierIndex)
	{
		List<GSGachaBox> boxes = new List<GSGachaBox>();
		if (data != null)
		{
			foreach (GSGachaBox box in data.Values)
			{
				// Boxes without a tier never appear here, whatever tabSortOrder they have.
				if (box.tierIndex.HasValue && box.tierIndex.Value == tierIndex)
				{
					boxes.Add(box);
				}
			}
		}

		// Orders tabs by ascending tabSortOrder. List.Sort is unstable, so boxes with equal values
		// have no fixed order.
		boxes.Sort((x, y) => x.tabSortOrder.CompareTo(y.tabSortOrder));
		return boxes;
	}

	public static bool IsGachaBox(int storeItemID)
	{
		return ByStoreItemID(storeItemID) != null;
	}

	public static bool IsTieredGacha(int storeItemID)
	{
		GSGachaBox box = ByStoreItemID(storeItemID);
		return box != null && box.tierIndex.HasValue;
	}

	// The tiered gacha event that this box's store item belongs to.
	public string GetMasterEventID()
	{
		GSTieredGacha tieredGacha = GSTieredGacha.ByStoreId(storeItemID);
		// Empty when the store item is not part of a tiered gacha.
		return tieredGacha != null ? tieredGacha.event_id : string.Empty;
	}

	// The number of cards in the box: the quantities of its gacha list.
	public int BoxQuantity()
	{
		int quantity = 0;
		foreach (GSGachaList entry in GSGachaList.ByGachaBoxID(id))
		{
			quantity += entry.Quantity;
		}

		return quantity;
	}

	public string GetIcon()
	{
		if (CurrencyType.HasValue)
		{
			return DB.ItemDB.CurrencySpritePath(CurrencyType.Value, false);
		}

		// An item price of 0 or less, or an unknown item, gives an empty icon path.
		GSItem item = CostItem > 0 ? DB.ItemDB.GetItem(CostItem) : null;
		return item != null ? item.img : string.Empty;
	}

	// What the player holds of the currency or item the box is paid in.
	public long GetCostOwnedAmount()
	{
		// Reads the current user's holdings. A missing entry leaves the amount at 0, so an unowned
		// currency or item counts as none.
		LocalUser user = BlitzHelper.currentUser;
		if (CurrencyType.HasValue)
		{
			long amount = 0;
			user.currency.TryGetValue((int)CurrencyType.Value, out amount);
			return amount;
		}

		int count = 0;
		user.items.TryGetValue(CostItem, out count);
		return count;
	}

	public bool CanAfford()
	{
		// Compares holdings with Cost; for example, holding 40 against a Cost of 50 gives false.
		return GetCostOwnedAmount() >= Cost;
	}

	public void SetTooltip(TooltipButton tooltip)
	{
		// Only item-priced boxes get a tooltip. For a currency price or a missing cost item, the
		// tooltip is left untouched.
		if (CurrencyType.HasValue || CostItem <= 0)
		{
			return;
		}

		GSItem item = DB.ItemDB.GetItem(CostItem);
		if (item != null)
		{
			tooltip.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, GetIcon());
		}
	}
}
