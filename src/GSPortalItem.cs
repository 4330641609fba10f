/*
 * Holds portal item rows (slot id, item to give, spawn weight, player level range) and exposes all
 * of them as one static list. PostRuntimeFillComplete copies every row from the base class data
 * into that list, and GetPortalItems returns it. ClearStaticCache sets the list back to null.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using Core;

[System.Serializable]
public class GSPortalItem : GSStaticData<GSPortalItem>
{
	//////////////////////////////////////////
	//STANDARD
	//////////////////////////////////////////	
	[JsonProperty("slotID")]
	public string m_SlotID = Str.EMPTY;

	[JsonProperty("giveItemMpNameID")]
	public string m_GiveItemMpNameID = Str.EMPTY;

	/// <summary>
	/// The weight and both level bounds keep -1 when the JSON omits the key.
	/// </summary>
	[JsonProperty("spawnWeight")]
	public int m_SpawnWeight = -1;

	[JsonProperty("minPlayerLv")]
	public int m_MinPlayerLv = -1;

	[JsonProperty("maxPlayerLv")]
	public int m_MaxPlayerLv = -1;

	//////////////////////////////////////////
	//CONSTRUCTOR
	//////////////////////////////////////////
	public GSPortalItem()
	{
	}

	public static List<GSPortalItem> GetPortalItems()
	{
		// Returns the shared static list itself, so a change made by one caller is seen by every
		// later caller. The result is null before PostRuntimeFillComplete and after
		// ClearStaticCache.
		return s_PortalItems;
	}

	//////////////////////////////////////////
	//PROTECTED
	//////////////////////////////////////////	
	private static List<GSPortalItem> s_PortalItems = null;

	private static void Initialize()
	{
		// Starts a fresh list each time, so a repeated fill does not add rows twice.
		s_PortalItems = new List<GSPortalItem>();

		foreach (GSPortalItem item in data.Values)
		{
			s_PortalItems.Add(item);			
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
		s_PortalItems = null;
		base.ClearStaticCache();
	}	
}
