/*
 * Holds store item banner settings read from JSON and answers lookups through two lazily built
 * indexes: store item ID to its display rows, and store item ID plus item ID to one row. The
 * second index is built from the first, so both reflect the same data until OnClearStaticCache
 * drops them for rebuilding.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Defines the UI Behavior of the Store Items
/// </summary>
[Serializable]
public class GSStoreItemDisplay : GSStaticData<GSStoreItemDisplay>
{
	#region Static Cache

	private static Dictionary<int, List<GSStoreItemDisplay>> s_ByStoreItemID;
	private static Dictionary<int, Dictionary<int, GSStoreItemDisplay>> s_ByStoreAndItemID;

	#endregion

	#region Fields

	[JsonProperty("storeItemID")]
	private int m_StoreItemID = default(int);

	[JsonProperty("itemID")]
	private int m_ItemID = default(int);

	[JsonProperty("bannerLoc")]
	private string m_BannerLoc = string.Empty;

	[JsonProperty("bannerColor")]
	private string m_BannerColor = string.Empty;

	#endregion

	#region Properties

	[JsonIgnore]
	public int StoreItemID
	{
		get { return m_StoreItemID; }
	}

	[JsonIgnore]
	public int ItemID
	{
		get { return m_ItemID; }
	}

	[JsonIgnore]
	public string LocalizedBannerText
	{
		// Looked up on each read; the result is not stored.
		get { return LocUtil.Localize(m_BannerLoc); }
	}

	[JsonIgnore]
	public Color BannerColor
	{
		get { return ColorConstants.FromHex(m_BannerColor); }
	}

	#endregion

	#region Static Methods

	public static GSStoreItemDisplay[] ByStoreItemID(int storeItemID)
	{
		InitByStoreItemID();

		List<GSStoreItemDisplay> tempList = null;
		s_ByStoreItemID.TryGetValue(storeItemID, out tempList);

		// Returns a new array on each call, or an empty one for an unknown ID, never null.
		return tempList != null ? tempList.ToArray() : new GSStoreItemDisplay[0];
	}

	public static GSStoreItemDisplay ByStoreItemAndItemID(int storeItemID, int itemID)
	{
		InitByStoreAndItemID();

		Dictionary<int, GSStoreItemDisplay> tempDict = null;
		// Null when the store item is unknown or has no row for this item ID.
		if (!s_ByStoreAndItemID.TryGetValue(storeItemID, out tempDict))
		{
			return null;
		}

		GSStoreItemDisplay retVal = null;
		tempDict.TryGetValue(itemID, out retVal);
		return retVal;
	}

	private static void InitByStoreItemID()
	{
		if(s_ByStoreItemID != null)
		{
			return; // Already Initialized, no need to recalculate
		}

		s_ByStoreItemID = new Dictionary<int, List<GSStoreItemDisplay>>();

		foreach (var entry in data)
		{
			List<GSStoreItemDisplay> tempList = null;
			if (!s_ByStoreItemID.TryGetValue(entry.Value.m_StoreItemID, out tempList))
			{
				tempList = new List<GSStoreItemDisplay>();
				s_ByStoreItemID.Add(entry.Value.m_StoreItemID, tempList);
			}

			tempList.Add(entry.Value);
		}
	}

	private static void InitByStoreAndItemID()
	{
		if(s_ByStoreAndItemID != null)
		{
			return; // Already Initialized, no need to recalculate
		}

		// The nested index is built by regrouping the first index, so that one must exist first.
		InitByStoreItemID();

		s_ByStoreAndItemID = new Dictionary<int, Dictionary<int, GSStoreItemDisplay>>();

		foreach (var entry in s_ByStoreItemID)
		{
			var tempDict = new Dictionary<int, GSStoreItemDisplay>();

			var tempList = entry.Value;
			for (int i = 0; i < tempList.Count; ++i)
			{
				// Add throws if two rows under one store item share an item ID, so item IDs must
				// be unique per store item.
				tempDict.Add(tempList[i].m_ItemID, tempList[i]);
				Debug.LogWarningFormat("Item ID {0} belongs to Store Item ID {1}", tempList[i].m_ItemID, entry.Key);
			}

			s_ByStoreAndItemID.Add(entry.Key, tempDict);
		}
	}

	protected override void OnClearStaticCache()
	{
		s_ByStoreItemID = null;
		// Both go null together so the nested index is never kept over a rebuilt first index.
		s_ByStoreAndItemID = null;
	}

	#endregion
}
