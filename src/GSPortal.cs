/*
 * Holds portal rows from server data (pull cost, currency item, multi-pull amount, refresh
 * settings, pulls to epic) and looks portals up by id. PostRuntimeFillComplete builds a static
 * id-to-portal map from the base class data, and GetPortal reads that map. ClearStaticCache drops
 * the map, so lookups find portals only between a fill and the next clear.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using Core;

[System.Serializable]
public class GSPortal : GSStaticData<GSPortal>
{
	//////////////////////////////////////////
	//STANDARD
	//////////////////////////////////////////	
	[JsonProperty("pullCost")]
	public int m_PullCost;

	[JsonProperty("currencyItemNameID")]
	public string m_CurrenctyItemNameID = Str.EMPTY;

	/// <summary>
	/// Each int setting keeps its -1 default when the JSON omits its key.
	/// </summary>
	[JsonProperty("multiPullAmount")]
	public int m_MultiPullAmount = -1;

	[JsonProperty("autoRefreshPeriod")]
	public int m_AutoRefreshPeriod = -1;

	[JsonProperty("refreshCrownCost")]
	public int m_RefreshCrownCost = -1;

	[JsonProperty("pullsToEpic")]
	public int m_PullsToEpic = -1;

	//////////////////////////////////////////
	//CONSTRUCTOR
	//////////////////////////////////////////
	public GSPortal()
	{
	}

	public static GSPortal GetPortal(string portalID)
	{
		// Returns null before PostRuntimeFillComplete has run, and again after ClearStaticCache,
		// because s_Portals is null then.
		if (s_Portals != null && s_Portals.ContainsKey(portalID))
		{
			return s_Portals[portalID];
		}
		return null;
	}

	//////////////////////////////////////////
	//PROTECTED
	//////////////////////////////////////////	
	private static Dictionary<string, GSPortal> s_Portals = null;

	private static void Initialize()
	{
		// A new dictionary replaces any earlier one, so a repeated fill rebuilds the map from the
		// current data instead of adding to it.
		s_Portals = new Dictionary<string, GSPortal>();
		foreach (GSPortal portal in data.Values)
		{
			// When several rows share an id, the first one met in data.Values is kept and later
			// ones are skipped.
			if(!s_Portals.ContainsKey(portal.id))
			{
				s_Portals.Add(portal.id, portal);
			}
		}
	}

	//////////////////////////////////////////
	//OVERRIDES
	//////////////////////////////////////////	
	public override void PostRuntimeFillComplete()
	{
		Initialize();
	}
	public override void ClearStaticCache()
	{ 
		s_Portals = null;
		base.ClearStaticCache();
	}
}
