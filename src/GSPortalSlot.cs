/*
 * Holds portal slot rows that tie a portal id and index to a slot id, tier and weights.
 * GetPortalSlotForIndex scans the base class data directly. GetPortalSlot returns a static list
 * that PostRuntimeFillComplete fills from the same data and ClearStaticCache sets back to null.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using Core;

[System.Serializable]
public class GSPortalSlot : GSStaticData<GSPortalSlot>
{
	//////////////////////////////////////////
	//STANDARD
	//////////////////////////////////////////	
	[JsonProperty("portalID")]
	public string m_PortalID = Str.EMPTY;

	/// <summary>
	/// Stays -1 when the JSON omits the key, so such a row never matches a non-negative index.
	/// </summary>
	[JsonProperty("index")]
	public int m_Index = -1;	

	[JsonProperty("slotID")]
	public string m_SlotID = Str.EMPTY;

	[JsonProperty("slotTier")]
	public int m_SlotTier = -1;

	[JsonProperty("weight")]
	public int m_Weight = -1;

	[JsonProperty("multiPullWeight")]
	public int m_MultiPullWeight = -1;

	//////////////////////////////////////////
	//CONSTRUCTOR
	//////////////////////////////////////////
	public GSPortalSlot()
	{
	}

	public static List<GSPortalSlot> GetPortalSlot(int index)
	{
		// Returns the whole cached list of every slot row; the index argument is not read. The
		// list is null outside the fill-to-clear window.
		return s_PortalSlots;
	}

	public static GSPortalSlot GetPortalSlotForIndex(string portalID, int index)
	{
		if (data != null)
		{
			// Scans every row and returns the first one whose portal id and index both match.
			// Because it reads data rather than the cached list, it works before
			// PostRuntimeFillComplete too.
			foreach (GSPortalSlot v in data.Values)
			{
				if (v.m_PortalID == portalID && v.m_Index == index)
				{
					return v;
				}
			}
		}
		else
		{
			// Null data logs this error and then returns null, the same result as no match.
			Debug.LogError("GSPortalSlot data is null!");
		}
		return null;
	}

	//////////////////////////////////////////
	//PROTECTED
	//////////////////////////////////////////	
	private static List<GSPortalSlot> s_PortalSlots = null;


	private static void Initialize()
	{ 
		s_PortalSlots = new List<GSPortalSlot>();

		foreach (GSPortalSlot item in data.Values)
		{
			s_PortalSlots.Add(item);			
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
		s_PortalSlots = null;
		base.ClearStaticCache();
	}
}
