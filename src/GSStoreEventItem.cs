/*
 * Links store event entries to store items, with a lazily built index by store item ID and
 * optional localized bonus text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GSStoreEventItem : GSStaticData<GSStoreEventItem>
{
	static Dictionary<int, GSStoreEventItem> s_ByStoreItemId = null;
	
	public string storeEventID;
	public int storeItemID;
	public int visibleOverride;
	public string bonusText;
	public string bonusBgColor;
	public string timerBgColor;
	public int quantitySlashed = -1;
	public int bonusPercent = -1;

	public string localizedBonusText
	{
		// Null unless both text and percent are set; the -1 default keeps the bonus hidden.
		get { return (bonusText == null || bonusPercent < 0 ? null : LocUtil.Localize(bonusText, bonusPercent)); }
	}

	#region static utility methods
	
	public static GSStoreEventItem ByStoreItemId(int id)
	{
		if(s_ByStoreItemId == null)
		{
			s_ByStoreItemId = new Dictionary<int, GSStoreEventItem>();
			foreach(var storeEventItem in data.Values)
			{
				// If several entries share a store item ID, the first one enumerated is kept.
				if(!s_ByStoreItemId.ContainsKey(storeEventItem.storeItemID))
				{
					s_ByStoreItemId.Add(storeEventItem.storeItemID, storeEventItem);
				}
			}
		}
		
		if(s_ByStoreItemId.ContainsKey(id))
		{
			return s_ByStoreItemId[id];
		}
		else
		{
			Debug.LogError("StoreEventItem missing with StoreItemID " + id);
			return null;
		}
	}
	
	protected override void OnClearStaticCache()
	{
		if(s_ByStoreItemId != null)
		{
			s_ByStoreItemId.Clear();
			// Null marks the index as unbuilt so the next lookup rebuilds it.
			s_ByStoreItemId = null;
		}
	}
	
	#endregion
}
