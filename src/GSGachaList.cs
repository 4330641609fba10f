/*
 * Groups gacha entries from the shared static data by BoxID and returns each box's entries ordered
 * by sortOrder. A lazily built index maps each box id to its entry ids, and ByGachaBoxID resolves
 * those ids through data into a fresh list before sorting it. Clearing the static cache empties
 * the index so the next lookup rebuilds it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GSGachaList : GSStaticData<GSGachaList>, IComparable<GSGachaList> {
	public string	BoxID;
	public int		ItemID;
	public int		Quantity;
	public int		multiplier;
	public bool		rare;
	public int		sortOrder;

	// all items of this gacha box, sorted by sortOrder
	public static List<GSGachaList> ByGachaBoxID(string gachaBoxID) {
		// An empty index is the "not built" signal, so with no entries at all Initialize runs
		// again on every call.
		if(s_IdsByGachaBoxID.Count <= 0) { Initialize(); }

		if(s_IdsByGachaBoxID.ContainsKey(gachaBoxID)) {
			var matchingStaticData = new List<GSGachaList>(s_IdsByGachaBoxID[gachaBoxID].Count);
			for(int i = 0; i < s_IdsByGachaBoxID[gachaBoxID].Count; ++i) {
				matchingStaticData.Add(data[s_IdsByGachaBoxID[gachaBoxID][i]]);
			}
			// Sort uses CompareTo, so entries come out in ascending sortOrder.
			matchingStaticData.Sort();
			return matchingStaticData;
		}

		Debug.LogError("GSGachaList.ByGachaBoxID: Cannot find gacha list for gacha box with id \"" + gachaBoxID + "\".");
		// An unknown box logs an error and returns an empty list, never null.
		return new List<GSGachaList>();
	}
	
	public int CompareTo(GSGachaList other) {
		// A null other makes this instance sort before it.
		if(other == null) { return -1; }
		return sortOrder.CompareTo(other.sortOrder);
	}
	private static Dictionary<string, List<string>> s_IdsByGachaBoxID = new Dictionary<string, List<string>>();

	private static void Initialize() {
		s_IdsByGachaBoxID = new Dictionary<string, List<string>>(data.Count);
		foreach(var staticData in data.Values) {
			if(!s_IdsByGachaBoxID.ContainsKey(staticData.BoxID)) {
				s_IdsByGachaBoxID.Add(staticData.BoxID, new List<string>());
			}
			s_IdsByGachaBoxID[staticData.BoxID].Add(staticData.id);
		}
	}

	protected override void OnClearStaticCache() {
		base.OnClearStaticCache();
		s_IdsByGachaBoxID.Clear();
	}
}
