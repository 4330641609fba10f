/*
 * Looks up guild gift definitions by name_id through a cached index. The index is rebuilt when the
 * data object it was built from is replaced, or when it is empty.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GSGuildGifts : GSStaticData<GSGuildGifts> {
	#region Public Variables

	public string               name_id;
    public string               title;
	public string               desc;
	public string               img;
	public bool					show_giver;
    public int                  reward_item_id;
    public int                  priority;
    public RewardSequenceScreen.Skintype chestArt = RewardSequenceScreen.Skintype.GotachBox;

	#endregion
	#region Public Methods

	public static GSGuildGifts ByNameId(string nameid)
	{
		if (data != null) {
			// Rebuilt whenever the data object differs from the one last indexed.
			if (!ReferenceEquals (s_IndexedData, data)) {
				s_ByNameId.Clear ();
				s_IndexedData = data;
			}
			if (s_ByNameId.Count <= 0) {
				foreach (var gearData in data.Values) {
					// For a repeated name_id only the first record enumerated is kept.
					if (!s_ByNameId.ContainsKey (gearData.name_id)) {
						s_ByNameId.Add (gearData.name_id, gearData);
					}
				}
			}

			if(s_ByNameId.ContainsKey(nameid)) {
				return s_ByNameId[nameid];
			}
		}
		// Both a null data and an unknown name id give null without logging.
		return null;
	}

    #endregion

    private static Dictionary<string, GSGuildGifts> s_ByNameId = new Dictionary<string, GSGuildGifts>();
    /// <summary>
    /// Holds the data reference the index was last built from, compared by identity only.
    /// </summary>
    private static object s_IndexedData;
}
