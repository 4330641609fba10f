/*
 * Holds one shop offer loaded as static JSON data and answers lookups of offers by shop, and by
 * shop plus slot. Both lookups go through lazily built static indexes. The shop index is grouped
 * from the base data set, and the slot index is grouped from the shop index, so it is built after
 * it. OnClearStaticCache drops both indexes so the next lookup rebuilds them from current data.
 * Per-offer display helpers resolve the offer's reward list by its multipurpose name ID and branch
 * on whether it holds no entry, one entry or several.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable()]
public class GSShopItem : GSStaticData<GSShopItem>
{
	/// <summary>
	/// Maps each shop ID to every offer of that shop and is built on first use; null means it has
	/// not been built yet.
	/// </summary>
	private static Dictionary<string, List<GSShopItem>> s_ByShopID;
	/// <summary>
	/// Maps shop ID, then slot ID, to the offers in that slot; it is derived from s_ByShopID rather
	/// than from the raw data.
	/// </summary>
	private static Dictionary<string, Dictionary<string, List<GSShopItem>>> s_BySlotID;

	[JsonProperty("shopID")]
	private string m_ShopID = string.Empty;

	[JsonProperty("giveItemMpNameID")]
	private string m_GiveItemMpNameID = string.Empty;

	[JsonProperty("shopCurrencyCost")]
	private int m_ShopCurrencyCost;

	[JsonProperty("slotID")]
	private string m_SlotID = string.Empty;

	[JsonProperty("limit")]
	private int m_Limit;

	[JsonProperty("weight")]
	private int m_Weight;

	[JsonProperty("minUserLevel")]
	private int m_MinUserLevel;

	[JsonProperty("maxUserLevel")]
	private int m_MaxUserLevel;

	[JsonProperty("vipLimitGroup")]
	private string m_VipLimitGroup = string.Empty;

	[JsonProperty("vipWeightGroup")]
	private string m_VipWeightGroup = string.Empty;

	[JsonProperty("multipleItemNameLoc")]
	private string m_MultipleItemNameLoc = string.Empty;

	[JsonProperty("multipleItemDescriptionLoc")]
	private string m_MultipleItemDescriptionLoc = string.Empty;

	[JsonProperty("multipleItemImage")]
	private string m_MultipleItemImage = string.Empty;

	public GSShopItem(){}

	/// <summary>
	/// Returns a new array on each call, so callers cannot change the cached list; an unknown shop
	/// ID yields an empty array.
	/// </summary>
	public static GSShopItem[] ByShopID( string shopID )
	{
		InitByShopID();

		List<GSShopItem> shopItemList = null;
		s_ByShopID.TryGetValue( shopID, out shopItemList );

		return shopItemList != null ? shopItemList.ToArray() : new GSShopItem[ 0 ];
	}

	/// <summary>
	/// Two-level lookup: a missing shop, or a missing slot within a known shop, both yield an empty
	/// array, never null.
	/// </summary>
	public static GSShopItem[] BySlotID( string shopID, string slotID )
	{
		InitBySlotID();

		Dictionary<string, List<GSShopItem>> bySlotID = null;
		if(s_BySlotID.TryGetValue( shopID, out bySlotID ) == false)
		{
			return new GSShopItem[ 0 ];
		}

		List<GSShopItem> shopItemList = null;
		bySlotID.TryGetValue( slotID, out shopItemList );

		return shopItemList != null ? shopItemList.ToArray() : new GSShopItem[ 0 ];
	}

	private static void InitByShopID()
	{
		// The index is already built; it is rebuilt only after OnClearStaticCache sets it back to
		// null.
		if(s_ByShopID != null)
		{
			return;
		}

		s_ByShopID = new Dictionary<string, List<GSShopItem>>();

		// Groups every loaded offer by its shop ID, creating each list the first time that ID is
		// seen.
		foreach(KeyValuePair<string, GSShopItem> item in data)
		{
			List<GSShopItem> shopItemList = null;
			if(s_ByShopID.TryGetValue( item.Value.m_ShopID, out shopItemList ) == false)
			{
				shopItemList = new List<GSShopItem>();
				s_ByShopID[ item.Value.m_ShopID ] = shopItemList;
			}

			shopItemList.Add( item.Value );
		}
	}

	private static void InitBySlotID()
	{
		if(s_BySlotID != null)
		{
			return;
		}

		// The slot index is built by splitting each shop group, so the shop index must exist
		// first.
		InitByShopID();

		s_BySlotID = new Dictionary<string, Dictionary<string, List<GSShopItem>>>();

		// Each shop key appears once in s_ByShopID, so the TryGetValue below creates a fresh inner
		// dictionary per shop; offers keep their order from the shop list.
		foreach(KeyValuePair<string, List<GSShopItem>> kvp in s_ByShopID)
		{
			Dictionary<string, List<GSShopItem>> bySlotID = null;
			if(s_BySlotID.TryGetValue( kvp.Key, out bySlotID ) == false)
			{
				bySlotID = new Dictionary<string, List<GSShopItem>>();
				s_BySlotID[ kvp.Key ] = bySlotID;
			}

			foreach(GSShopItem item in kvp.Value)
			{
				List<GSShopItem> shopItemList = null;
				if(bySlotID.TryGetValue( item.m_SlotID, out shopItemList ) == false)
				{
					shopItemList = new List<GSShopItem>();
					bySlotID[ item.m_SlotID ] = shopItemList;
				}

				shopItemList.Add( item );
			}
		}
	}

	/// <summary>
	/// Nulling both indexes makes the next ByShopID or BySlotID call rebuild them from the current
	/// data.
	/// </summary>
	protected override void OnClearStaticCache()
	{
		s_ByShopID = null;
		s_BySlotID = null;
	}

	[JsonIgnore]
	public string ShopID
	{
		get{ return m_ShopID; }
	}

	[JsonIgnore]
	public GSShop Shop
	{
		get{ return GSShop.ByID( m_ShopID ); }
	}

	[JsonIgnore]
	public int ShopCurrencyCost
	{
		get{ return m_ShopCurrencyCost; }
	}

	[JsonIgnore]
	public string GiveItemMpNameID
	{
		get{ return m_GiveItemMpNameID; }
	}

	[JsonIgnore]
	public List<GSItemMultipurpose> GiveItemMultipurpose
	{
		// Looked up again on each access and not stored; the display helpers below each start from
		// this list.
		get{ return GSItemMultipurpose.ByNameID( m_GiveItemMpNameID ); }
	}

	[JsonIgnore]
	public string SlotID
	{
		get{ return m_SlotID; }
	}

	[JsonIgnore]
	public int Limit
	{
		get{ return m_Limit; }
	}

	[JsonIgnore]
	public int Weight
	{
		get{ return m_Weight; }
	}

	[JsonIgnore]
	public int MinUserLevel
	{
		get{ return m_MinUserLevel; }
	}

	[JsonIgnore]
	public int MaxUserLevel
	{
		get{ return m_MaxUserLevel; }
	}

	[JsonIgnore]
	public string VipLimitGroup
	{
		get{ return m_VipLimitGroup; }
	}

	[JsonIgnore]
	public string VipWeightGroup
	{
		get{ return m_VipWeightGroup; }
	}

	/// <summary>
	/// An empty or missing reward list gives NONE, a single entry gives that item's own category,
	/// and two or more entries give MultipurposeItem.
	/// </summary>
	public ItemCategory GetItemCategory()
	{
		List<GSItemMultipurpose> gsItemMultipurpose = GiveItemMultipurpose;
		if((gsItemMultipurpose == null) || (gsItemMultipurpose.Count == 0))
		{
			return ItemCategory.NONE;
		}

		if(gsItemMultipurpose.Count == 1)
		{
			GSItem gsItem = GSItem.ByNameId( gsItemMultipurpose[ 0 ].item_nameid );
			return gsItem == null ? ItemCategory.NONE : (ItemCategory)gsItem.category;
		}

		// There are more than one item, meaning it is a MultipurposeItem
		return ItemCategory.MultipurposeItem;
	}

	/// <summary>
	/// Returns the GSItem ID only when the offer grants exactly one entry that resolves to an item;
	/// every other case returns 0.
	/// </summary>
	public int GetSingleItemID()
	{
		List<GSItemMultipurpose> gsItemMultipurpose = GiveItemMultipurpose;
		if((gsItemMultipurpose == null) || (gsItemMultipurpose.Count == 0))
		{
			return 0;
		}

		if(gsItemMultipurpose.Count == 1)
		{
			GSItem gsItem = GSItem.ByNameId( gsItemMultipurpose[ 0 ].item_nameid );
			return gsItem != null ? gsItem.ID : 0;
		}

		return 0;
	}

	/// <summary>
	/// Units are named through the character whose class ID is stored in the first attribute's
	/// val1, unit pieces through the character found by token ID, and any other single item through
	/// its own display name. Bundles use the multipleItemNameLoc key.
	/// </summary>
	public string GetLocalizedName()
	{
		List<GSItemMultipurpose> gsItemMultipurpose = GiveItemMultipurpose;

		if((gsItemMultipurpose == null) || (gsItemMultipurpose.Count == 0))
		{
			return string.Empty;
		}

		if(gsItemMultipurpose.Count == 1)
		{
			switch(GetItemCategory())
			{
			case ItemCategory.Unit:
				
				// GetSingleItemID resolves the same single entry again; with no attributes there
				// is no class ID to look up.
				List<GSItemAttributes> itemAttrsUnit = DB.ItemDB.GetItemAttributes( GetSingleItemID() );
				if(itemAttrsUnit.Count == 0)
				{
					return string.Empty;
				}

				GSCharacter unit = GSCharacter.ByClassID( itemAttrsUnit[ 0 ].val1 );
				return string.Format( "{0} {1}", unit.localizedDisplayName, unit.localizedName );
			case ItemCategory.UnitPiece:
				GSCharacter unitPiece = GSCharacter.ByTokenID( GetSingleItemID() );
				return string.Format( "{0} {1}", unitPiece.localizedDisplayName, unitPiece.localizedName );
			default:
				GSItem redeemableItem = GSItem.ByNameId( gsItemMultipurpose[ 0 ].item_nameid );
				return redeemableItem != null ? redeemableItem.localizedDisplayName : string.Empty;
			}
		}

		// Every single-entry case returns inside the switch, so only counts above one reach here.
		if(gsItemMultipurpose.Count > 1)
		{
			return LocUtil.Localize( m_MultipleItemNameLoc );
		}

		return string.Empty;
	}

	/// <summary>
	/// Follows the same branching as GetLocalizedName, but for a unit it picks the token text when
	/// the current user already owns that class and the hero text otherwise.
	/// </summary>
	public string GetLocalizedDescription()
	{
		List<GSItemMultipurpose> gsItemMultipurpose = GiveItemMultipurpose;

		if((gsItemMultipurpose == null) || (gsItemMultipurpose.Count == 0))
		{
			return string.Empty;
		}

		if(gsItemMultipurpose.Count == 1)
		{
			switch(GetItemCategory())
			{
			case ItemCategory.Unit:
				List<GSItemAttributes> itemAttrsUnit = DB.ItemDB.GetItemAttributes( GetSingleItemID() );
				if(itemAttrsUnit.Count == 0)
				{
					return string.Empty;
				}

				GSCharacter unit = GSCharacter.ByClassID( itemAttrsUnit[ 0 ].val1 );
				return BlitzHelper.currentUser.GetUnitByClassID( itemAttrsUnit[ 0 ].val1 ) != null
							? LocUtil.Localize( "TXT_UI_FeatureShop_HeroToken_Description", unit.localizedDisplayName, unit.localizedName )
							: LocUtil.Localize( "TXT_UI_FeatureShop_Hero_Description", unit.localizedRarityName, unit.localizedDisplayName, unit.localizedName );
			case ItemCategory.UnitPiece:
				GSCharacter unitPiece = GSCharacter.ByTokenID( GetSingleItemID() );
				return LocUtil.Localize( "TXT_UI_FeatureShop_HeroToken_Description", unitPiece.localizedDisplayName, unitPiece.localizedName );
			default:
				GSItem redeemableItem = GSItem.ByNameId( gsItemMultipurpose[ 0 ].item_nameid );
				return redeemableItem != null ? redeemableItem.localizedDisplayDescription : string.Empty;
			}
		}

		if(gsItemMultipurpose.Count > 1)
		{
			return LocUtil.Localize( m_MultipleItemDescriptionLoc );
		}

		return string.Empty;
	}

	/// <summary>
	/// A single entry uses its item's image; a bundle uses the configured multipleItemImage value.
	/// </summary>
	public string GetImage()
	{
		List<GSItemMultipurpose> gsItemMultipurpose = GiveItemMultipurpose;

		if((gsItemMultipurpose == null) || (gsItemMultipurpose.Count == 0))
		{
			return string.Empty;
		}

		if(gsItemMultipurpose.Count == 1)
		{
			GSItem redeemableItem = GSItem.ByNameId( gsItemMultipurpose[ 0 ].item_nameid );
			return redeemableItem != null ? redeemableItem.img : string.Empty;
		}

		if(gsItemMultipurpose.Count > 1)
		{
			return m_MultipleItemImage;
		}

		return string.Empty;
	}

	/// <summary>
	/// A single entry formats its own quantity. A bundle whose entries all have the chance action
	/// shows the range across them: entries with min 2/max 5 and min 3/max 8 give "x2-8", and equal
	/// bounds give one number such as "x3". Any other bundle counts as one pack, "x1".
	/// </summary>
	public string GetQuantityString()
	{
		List<GSItemMultipurpose> gsItemMultipurpose = GiveItemMultipurpose;

		if((gsItemMultipurpose == null) || (gsItemMultipurpose.Count == 0))
		{
			return string.Empty;
		}

		if(gsItemMultipurpose.Count == 1)
		{
			return gsItemMultipurpose[ 0 ].GetQuantityString();
		}

		if(gsItemMultipurpose.Count > 1)
		{
			if(AllItemsHaveAction( gsItemMultipurpose, GSItemMultipurpose.ItemAction.chance ))
			{
				int minValue, maxValue;
				GetMinMaxValues( gsItemMultipurpose, out minValue, out maxValue );

				if(minValue == maxValue)
				{
					return string.Format( "x{0}", minValue );
				}

				return string.Format( "x{0}-{1}", minValue, maxValue );
			}

			return "x1";
		}

		return string.Empty;
	}

	/// <summary>
	/// Numeric counterpart of GetQuantityString: returns the single entry's min, a chance bundle's
	/// lowest min, or 1 for any other bundle.
	/// </summary>
	public int GetQuantityInt()
	{
		List<GSItemMultipurpose> gsItemMultipurpose = GiveItemMultipurpose;

		if((gsItemMultipurpose == null) || (gsItemMultipurpose.Count == 0))
		{
			return 0;
		}

		if(gsItemMultipurpose.Count == 1)
		{
			return (int)gsItemMultipurpose[ 0 ].min;
		}

		if(gsItemMultipurpose.Count > 1)
		{
			if(AllItemsHaveAction( gsItemMultipurpose, GSItemMultipurpose.ItemAction.chance ))
			{
				int minValue, maxValue;
				GetMinMaxValues( gsItemMultipurpose, out minValue, out maxValue );
				return minValue;
			}

			return 1;
		}

		return 0;
	}

	/// <summary>
	/// Null entries count as a mismatch; an empty sequence returns true.
	/// </summary>
	private bool AllItemsHaveAction( IEnumerable<GSItemMultipurpose> items, GSItemMultipurpose.ItemAction action )
	{
		foreach(GSItemMultipurpose item in items)
		{
			if((item == null) || (item.action_type != action))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Starts min at int.MaxValue and max at 0 so the first non-null bound replaces them; null
	/// entries and missing bounds are skipped.
	/// </summary>
	private void GetMinMaxValues( IEnumerable<GSItemMultipurpose> items, out int min, out int max )
	{
		min = int.MaxValue;
		max = 0;

		foreach(GSItemMultipurpose item in items)
		{
			if(item == null)
			{
				continue;
			}

			if(item.min.HasValue && (item.min.Value < min))
			{
				min = (int)item.min;
			}
			if(item.max.HasValue && (item.max.Value > max))
			{
				max = (int)item.max;
			}
		}
	}

	/// <summary>
	/// Fills the localized quantity-and-name template with GetQuantityString, then
	/// GetLocalizedName, in that order.
	/// </summary>
	public string GetQuantityAndNameString()
	{
		return LocUtil.Localize( "TXT_UI_FeatureShop_QuantityNameFormat", GetQuantityString(), GetLocalizedName() );
	}

	/// <summary>
	/// Unlike the helpers above, this checks only entries with the give action, skips those without
	/// an item name ID, and stops at the first match.
	/// </summary>
	public bool ContainsItemCategory( ItemCategory category )
	{
		List<GSItemMultipurpose> itemList = GSItemMultipurpose.ActionByNameID( m_GiveItemMpNameID, GSItemMultipurpose.ItemAction.give );

		for(int i = 0; i < itemList.Count; ++i)
		{
			if(string.IsNullOrEmpty( itemList[ i ].item_nameid ))
			{
				continue;
			}

			GSItem item = GSItem.ByNameId( itemList[ i ].item_nameid );
			if((item != null) && (item.category == (int)category))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Uses the same filter as ContainsItemCategory but collects every match in entry order;
	/// returns an empty list when none match.
	/// </summary>
	public List<GSItem> GetItemsOfCategory( ItemCategory category )
	{
		List<GSItem> itemsFound = new List<GSItem>();

		List<GSItemMultipurpose> itemList = GSItemMultipurpose.ActionByNameID( m_GiveItemMpNameID, GSItemMultipurpose.ItemAction.give );
		for(int i = 0; i < itemList.Count; ++i)
		{
			if(string.IsNullOrEmpty( itemList[ i ].item_nameid ))
			{
				continue;
			}

			GSItem item = GSItem.ByNameId( itemList[ i ].item_nameid );
			if((item != null) && (item.category == (int)category))
			{
				itemsFound.Add( item );
			}
		}

		return itemsFound;
	}
}
