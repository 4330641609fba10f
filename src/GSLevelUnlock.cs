/*
 * Answers which level unlocks a feature and which image and text its level-up sequence uses, from
 * three maps keyed by feature name. Each map is built from every row the first time it is read
 * while empty. OnClearStaticCache empties all three so they refill on the next call.
 */
using System.Collections.Generic;

using UnityEngine;

using Newtonsoft.Json;

using UnityExtensions;


[System.Serializable]
public class GSLevelUnlock : GSStaticData<GSLevelUnlock>
{
	private static Dictionary<string, int> s_ByFeature = new Dictionary<string, int>();
	private static Dictionary<string, string> s_ImgByFeature = new Dictionary<string, string>();
	private static Dictionary<string, string> s_LocStringByFeature = new Dictionary<string, string>();

	#region Data

	public int level;
	public string feature;
	public string levelUpSequenceImg;
	public string levelUpSequenceText;
	public int isVisible;
	
	#endregion
	
	#region Class Functions

	public static int ByFeature(string featureRequested)
	{
		if (s_ByFeature.Count <= 0)
		{
			s_ByFeature = new Dictionary<string, int>(data.Count);
			foreach (GSLevelUnlock gsLevelUnlock in GSStaticData<GSLevelUnlock>.data.Values) 
			{
				// Assigning by index rather than with Add means a feature listed in several rows
				// keeps the value of the last row enumerated.
				s_ByFeature[gsLevelUnlock.feature] = gsLevelUnlock.level;
			}
		}
		
		if (s_ByFeature.ContainsKey(featureRequested))
		{
			return s_ByFeature[featureRequested];
		}

		// A feature with no row gives level 0.
		return 0;
	}
	
	#endregion
	
	#region Class Imp Functions
	
	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		
		s_ByFeature.Clear();
		s_ImgByFeature.Clear();
		s_LocStringByFeature.Clear();
	}
	
	/// <summary>
	/// An unknown feature gives an empty string, and LocStringForFeature behaves the same way.
	/// </summary>
	public static string SpriteNameForFeature( string featureRequested )
	{
		if (s_ImgByFeature.Count <= 0)
		{
			s_ImgByFeature = new Dictionary<string, string>(data.Count);
			foreach (GSLevelUnlock gsLevelUnlock in GSStaticData<GSLevelUnlock>.data.Values) 
			{
				s_ImgByFeature[gsLevelUnlock.feature] = gsLevelUnlock.levelUpSequenceImg;
			}
		}
		
		if (s_ImgByFeature.ContainsKey(featureRequested))
		{
			return s_ImgByFeature[featureRequested];
		}
		
		return string.Empty;
	}

	public static string LocStringForFeature( string featureRequested )
	{
		if (s_LocStringByFeature.Count <= 0)
		{
			s_LocStringByFeature = new Dictionary<string, string>(data.Count);
			foreach (GSLevelUnlock gsLevelUnlock in GSStaticData<GSLevelUnlock>.data.Values) 
			{
				s_LocStringByFeature[gsLevelUnlock.feature] = gsLevelUnlock.levelUpSequenceText;
			}
		}
		
		if (s_LocStringByFeature.ContainsKey(featureRequested))
		{
			return s_LocStringByFeature[featureRequested];
		}
		
		return string.Empty;
	}

	/// <summary>
	/// Scans all rows on every call. It lists only rows at exactly the given level whose isVisible
	/// equals 1, in enumeration order.
	/// </summary>
	public static List<string> GetUnlocksForLevel( int level )
	{
		List<string> result = new List<string>();

		foreach(GSLevelUnlock levelUnlock in GSStaticData<GSLevelUnlock>.data.Values )
		{
			if( levelUnlock.level == level && levelUnlock.isVisible == 1 )
			{
				result.Add( levelUnlock.feature );
			}
		}

		return result;
	}
	
	#endregion
}
