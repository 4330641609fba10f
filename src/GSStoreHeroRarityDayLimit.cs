/*
 * Looks up per-rarity hero purchase limits through a lazily filled index keyed by rarityID.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GSStoreHeroRarityDayLimit : GSStaticData<GSStoreHeroRarityDayLimit>
{
	public int rarityID;
	public int userLvl;
	public int maxQ; //The max number the user can purchase while hero of that rarity is in the group

	#region static utility methods
	
	static Dictionary<int, GSStoreHeroRarityDayLimit> s_ByRarity = new Dictionary<int, GSStoreHeroRarityDayLimit>();
	public static GSStoreHeroRarityDayLimit ByRarity(int rarity)
	{
		// Without loaded data the lookup returns null and builds nothing.
		if(data != null)
		{
			if(s_ByRarity.Count <= 0)
			{
				// Only the first row per rarityID is indexed; userLvl plays no part in the lookup.
				foreach(var item in data.Values)
				{
					if(!s_ByRarity.ContainsKey(item.rarityID))
					{
						s_ByRarity.Add(item.rarityID, item);
					}
				}
			}
			
			if(s_ByRarity.ContainsKey(rarity))
			{
				return s_ByRarity[rarity];
			}
		}
		
		return null;
	}
	
	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		s_ByRarity.Clear();
	}
	
	#endregion
}
