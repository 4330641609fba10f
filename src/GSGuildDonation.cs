/*
 * Looks up guild donation data by rarity through an index that is filled on first use and emptied
 * when the static cache is cleared.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GSGuildDonation : GSStaticData<GSGuildDonation> {
	#region Public Fields
	public float rarity;
	public float points;
	public long coinReward;

	#endregion

	#region Public Methods

	public static GSGuildDonation ByRarity(int rarity)
	{
		if (data != null) {
			if (s_ByRarity.Count <= 0) {
				foreach(var gearData in data.Values)
				{
					// The float rarity is truncated to an int key, so 2.7 indexes as 2; two
					// records truncating alike make Add throw.
					s_ByRarity.Add((int)gearData.rarity, gearData);
				}
			}

			if(s_ByRarity.ContainsKey(rarity)) {
				return s_ByRarity[rarity];
			}
			else {
				Debug.LogError("Rarity " + rarity + " was not found!");
			}
		}
		// Reached when data is null, silently, or after logging a missing rarity.
		return null;
	}

	#endregion

	protected override void OnClearStaticCache() {
		base.OnClearStaticCache();
		s_ByRarity.Clear();
	}

	private static Dictionary<int, GSGuildDonation> s_ByRarity = new Dictionary<int, GSGuildDonation>();
}
