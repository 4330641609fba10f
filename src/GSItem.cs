/*
 * Static data of an item, with lookups by name ID and by category served from static dictionaries
 * built lazily over the loaded rows. Both caches fill on first use and are dropped by
 * OnClearStaticCache, so they rebuild after the data changes. GetCurrency combines the category
 * cache with GSItemAttributes to find the consumable item for a currency amount.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GSItem : GSStaticData<GSItem>
{
	public static class Category
	{
		public const int Currency = 1;
		public const int Exp = 2;
		public const int Energy = 4;
		public const int LootSlot = 5;
		public const int LootToken = 6;
		public const int LootTokenBundle = 7;
		public const int FreebieToken = 8;
		public const int VIP = 9;
		public const int Consumable = 10;
		public const int Booster = 28;
	}

	public enum CATEGORY
	{
		TOKEN = 11,
		CHARACTER_TOKEN = 11,
	}

	public enum CATEGORY_ENUM
	{
		CHARACTER = 3,
		CURRENCY = 10,
		EGG = 12,
		STACK_ITEM = 13,
	}

	public string name_id;
	public string name;
	public string img;
	public int category;
	public int property;
	public int rarity;
	public int val0;
	public string display_name;
	public string display_description;

	/// <summary>
	/// Lazy index keyed by name_id; it stays null until the first ByNameId call after data loads.
	/// </summary>
	private static Dictionary<string, GSItem> s_ByNameId = null;
	private static Dictionary<int, List<GSItem>> s_ByCategoryId = null;

	[JsonIgnore]
	public int ID
	{
		get
		{
			int value = 0;
			// A non-numeric id gives 0.
			int.TryParse(id, out value);
			return value;
		}
	}

	[JsonIgnore]
	public string localizedDisplayName
	{
		get { return LocUtil.Localize(display_name); }
	}

	[JsonIgnore]
	public string localizedDisplayDescription
	{
		get { return LocUtil.Localize(display_description); }
	}

	// The item's description as the gear tooltips show it.
	[JsonIgnore]
	public string description
	{
		get { return localizedDisplayDescription; }
	}

	public static GSItem ByNameId(string nameId)
	{
		if (nameId == null || data == null)
		{
			return null;
		}

		// Built once from the current rows. A later row with the same name_id replaces an earlier
		// one.
		if (s_ByNameId == null)
		{
			s_ByNameId = new Dictionary<string, GSItem>();
			foreach (GSItem item in data.Values)
			{
				if (item.name_id != null)
				{
					s_ByNameId[item.name_id] = item;
				}
			}
		}

		GSItem found = null;
		s_ByNameId.TryGetValue(nameId, out found);
		return found;
	}

	public static List<GSItem> ByCategoryId(int categoryId)
	{
		if (s_ByCategoryId == null)
		{
			s_ByCategoryId = new Dictionary<int, List<GSItem>>();
			if (data != null)
			{
				foreach (GSItem item in data.Values)
				{
					List<GSItem> categoryItems = null;
					if (!s_ByCategoryId.TryGetValue(item.category, out categoryItems))
					{
						categoryItems = new List<GSItem>();
						s_ByCategoryId[item.category] = categoryItems;
					}

					categoryItems.Add(item);
				}
			}
		}

		List<GSItem> found = null;
		// Returns a copy, so callers can change the list without touching the cache. An unknown
		// category gives an empty list.
		return s_ByCategoryId.TryGetValue(categoryId, out found) ? new List<GSItem>(found) : new List<GSItem>();
	}

	// The consumable item that gives this amount of this currency: its first attribute holds the
	// currency type in val1 and the amount in val2 (see ItemDB.CurrencyAmount).
	public static GSItem GetCurrency(LocalUser.CurrencyEnum currency, int amount)
	{
		foreach (GSItem item in ByCategoryId(Category.Consumable))
		{
			List<GSItemAttributes> attributes = GSItemAttributes.ByItemId(item.ID);
			// Only the first attribute row is checked. For example, currency 2 with amount 100
			// needs val1 to be 2 and val2 to be 100.
			if (attributes.Count > 0 && attributes[0].val1 == (int)currency && attributes[0].val2 == amount)
			{
				return item;
			}
		}

		return null;
	}

	/// <summary>
	/// Dropping both caches makes the next lookup rebuild them from the current data.
	/// </summary>
	protected override void OnClearStaticCache()
	{
		s_ByNameId = null;
		s_ByCategoryId = null;
	}
}
