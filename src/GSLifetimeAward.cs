/*
 * Describes a lifetime award tier, read from JSON into private fields and exposed through
 * read-only properties. The colour and texts are parsed or localized on every access, while the
 * effect prefab is loaded from an asset bundle and kept per instance. Awards are grouped by
 * linking ID in a lazily built static index. GetAwardsByLinkingID enumerates that index, and
 * GetAwardForRank searches it for the closest tier that covers a rank.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using UnityExtensions;

[Serializable]
public class GSLifetimeAward : GSStaticData<GSLifetimeAward> 
{
	#region Serialized Properties

	[JsonPropertyAttribute("linkingID")]
	string m_LinkingID = String.Empty;

	[JsonPropertyAttribute("iconImage")]
	string m_IconImage = String.Empty;

	[JsonPropertyAttribute("backgroundImage")]
	string m_BackgroundImage = String.Empty;

	[JsonPropertyAttribute("fxPrefab")]
	string m_FxPrefab = String.Empty;

	[JsonPropertyAttribute("rankTextColor")]
	string m_RankTextColor = String.Empty;

	[JsonPropertyAttribute("minRank")]
	int m_MinRank = 0;

	[JsonPropertyAttribute("shortText")]
	string m_ShortText = String.Empty;

	[JsonPropertyAttribute("nameText")]
	string m_NameText = String.Empty;

	[JsonPropertyAttribute("descriptionText")]
	string m_DescriptionText = String.Empty;

	#endregion

	#region Properties

	public string LinkingID { get { return m_LinkingID; } }

	public string IconImage { get { return m_IconImage; } }

	public string BackgroundImage { get { return m_BackgroundImage; } }

	/// <summary>
	/// Parsed from the hex string on each get; nothing is cached.
	/// </summary>
	public Color RankTextColor { get { return UnityExtensions.ColorConstants.FromHex( m_RankTextColor ); } }

	public int MinRank { get { return m_MinRank; } }

	public string LocalizedShortText { get { return m_ShortText.Localize(); } }

	public string LocalizedName { get { return m_NameText.Localize(); } }

	public string LocalizedDescription { get { return m_DescriptionText.Localize(); } }

	[NonSerialized]
	GameObject m_FxPrefabObject = null;
	public GameObject FxPrefab
	{
		get
		{
			// Only a non-null load result is kept, so when the load gives null the next get tries
			// again. An empty name skips loading and gives null.
			if( null == m_FxPrefabObject )
			{ m_FxPrefabObject = String.IsNullOrEmpty( m_FxPrefab ) ? null : DMBundleUtil.LoadAsset<GameObject>( m_FxPrefab ); }
			
			return m_FxPrefabObject;
		}
	}

	#endregion
	
	#region Class Functions

	/// <summary>
	/// Null marks the index as unbuilt; OnClearStaticCache sets it back to null, so the next lookup
	/// rebuilds it from the reloaded data.
	/// </summary>
	static Dictionary<string, List<GSLifetimeAward>> s_ByLinkingID = null;

	static Dictionary<string, List<GSLifetimeAward>> ByLinkingID
	{
		get 
		{ 
			if( null == s_ByLinkingID )
			{
				s_ByLinkingID = new Dictionary<string, List<GSLifetimeAward>>();
				foreach( KeyValuePair<string, GSLifetimeAward> kvp in data )
				{
					List<GSLifetimeAward> list = null;
					if( !s_ByLinkingID.TryGetValue( kvp.Value.LinkingID, out list ) )
					{
						list = new List<GSLifetimeAward>();
						s_ByLinkingID.Add( kvp.Value.LinkingID, list );
					}

					list.Add( kvp.Value );
				}
			}

			return s_ByLinkingID;
		}
	}

	/// <summary>
	/// Runs lazily, only when the result is enumerated; an unknown linking ID yields nothing.
	/// </summary>
	public static IEnumerable<GSStaticData> GetAwardsByLinkingID( string linkingID )
	{
		List<GSLifetimeAward> list = null;
		if( ByLinkingID.TryGetValue( linkingID, out list ) )
		{
			for( int i = 0; i < list.Count; i++ ) { yield return list[i]; }
		}

		yield break;
	}

	/// <summary>
	/// Picks, among the awards whose MinRank is at least rank, the one with the smallest MinRank.
	/// Example: with tiers at MinRank 10, 50 and 100, rank 30 gives the 50 tier and rank 120 gives
	/// null. When two awards have equal MinRank, the earlier one in the list is kept.
	/// </summary>
	public static GSLifetimeAward GetAwardForRank( string linkingID, int rank )
	{
		List<GSLifetimeAward> list = null;
		GSLifetimeAward bestAward = null;
		if( ByLinkingID.TryGetValue( linkingID, out list ) )
		{
			for( int i = 0; i < list.Count; i++ )
			{ 
				if( rank <= list[i].MinRank )
				{
					if( null == bestAward || list[i].MinRank < bestAward.MinRank )
					{ bestAward = list[i]; }
				}
			}
		}

		return bestAward;
	}

	protected override void OnClearStaticCache()
	{
		s_ByLinkingID = null;
	}

	#endregion
}
