/*
 * Maps a talent's level, property and rarity to its upgrade cost row. Initialize builds a static
 * index from that triple to each row's id, GetCost reads the index (building it first if it is
 * null) and then fetches the row from the shared data, and GetMaxTalentPoints probes GetCost level
 * by level. ClearStaticCache drops the index, and the next lookup or fill rebuilds it.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GSTalentUpgradeCost : GSStaticData<GSTalentUpgradeCost>
{
	[JsonProperty("rarity")]
	public int m_Rarity;

	[JsonProperty("level")]
	public int m_Level;

	[JsonProperty("property")]
	public string m_Property = string.Empty;

	[JsonProperty("costItemMpNameID")]
	public string m_CostItemMpNameID = string.Empty;

	[JsonProperty("returnItemMpNameID")]
	public string m_ReturnItemMpNameID = string.Empty;

	/// <summary>
	/// Null means the index is not built yet; GetCost and PostRuntimeFillComplete both test for
	/// this and build it on demand.
	/// </summary>
	static Dictionary<TalentUpgradeLookup, string> s_TalentUpgradeCostIDs = null;

	static public GSTalentUpgradeCost GetCost(int level, string property, int rarity)
	{
		if (s_TalentUpgradeCostIDs == null)
		{
			Initialize();
		}

		TalentUpgradeLookup key = new TalentUpgradeLookup (level, property, rarity);
		string id = string.Empty;

		s_TalentUpgradeCostIDs.TryGetValue (key, out id);

		// A key found in the index is still checked against data before the row is returned, and
		// either miss gives null.
		if (!Core.Str.IsEmpty (id) && data.ContainsKey (id))
		{
			return data [id];
		}

		return null;
	}

	static public void Initialize()
	{
		s_TalentUpgradeCostIDs = new Dictionary<TalentUpgradeLookup, string> ();

		foreach (GSTalentUpgradeCost item in GSStaticData<GSTalentUpgradeCost>.data.Values) 
		{
			TalentUpgradeLookup key = new TalentUpgradeLookup (item.m_Level, item.m_Property, item.m_Rarity);

			// When two rows share level, property and rarity, the first one enumerated keeps the
			// slot and later ones are only logged.
			if (s_TalentUpgradeCostIDs.ContainsKey (key)) 
			{
				Debug.LogWarning (Core.Str.Build("[GSTalentUpgradeCost] Redundant entry! level: ", item.m_Level.ToString(), 
					", property: ", item.m_Property, ", rarity: ", item.m_Rarity.ToString())); 

				continue;
			}

			s_TalentUpgradeCostIDs.Add (key, item.id);
		}
	}

	public override void PostRuntimeFillComplete ()
	{
		if (s_TalentUpgradeCostIDs == null) 
		{
			Initialize ();
		}
	}

	public override void ClearStaticCache ()
	{
		s_TalentUpgradeCostIDs = null;

		base.ClearStaticCache ();
	}

	public static int GetMaxTalentPoints(string property, int rarity)
	{
		int maxPoints = 0;
		bool atMaxLevel = false;
		int level = 1;

		// Counts consecutive levels from 1 that have a cost row and stops at the first gap: rows
		// for levels 1 to 5 and 7 give 5, a missing level 1 gives 0, and the result never exceeds
		// 98.
		while(!atMaxLevel && level < 99)
		{
			GSTalentUpgradeCost cost = GetCost(level, property, rarity);

			if(cost == null)
			{
				atMaxLevel = true;
			}
			else
			{
				maxPoints = level;
				level++;
			}
		}

		return maxPoints;
	}

	#region Internal classes

	/// <summary>
	/// Key equality uses the default struct comparison of all three fields, with the property
	/// string compared by value.
	/// </summary>
	struct TalentUpgradeLookup
	{
		private int m_Level;
		private string m_Property;
		private int m_Rarity;

		public TalentUpgradeLookup(int level, string property, int rarity)
		{
			m_Level = level;
			m_Property = property;
			m_Rarity = rarity;
		}
	}
		
	#endregion
}
