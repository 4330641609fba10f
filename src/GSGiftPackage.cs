/*
 * Holds an IAP gift package that grants daily crowns, coins, VIP and an item over a number of
 * days. Private JSON fields are exposed through read-only getters marked JsonIgnore. Iap and
 * DailyItem look up other static data on every access. ByIapID serves from a lazily built index
 * that OnClearStaticCache discards.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

[Serializable]
public class GSGiftPackage : GSStaticData<GSGiftPackage>
{
	#region PUBLIC_FIELDS

	[JsonProperty("iapID")]
	private int			m_IapID;
	[JsonProperty("days")]
	private int			m_Days;
	[JsonProperty("dailyCrownsQuantity")]
	private int			m_DailyCrownsQuantity;
	[JsonProperty("dailyCoinsQuantity")]
	private int			m_DailyCoinsQuantity;
	[JsonProperty("dailyItemNameID")]
	private string		m_DailyItemNameID = string.Empty;
	[JsonProperty("dailyItemQuantity")]
	private int			m_DailyItemQuantity;
    [JsonProperty("dailyVipQuantity")]
    private int			m_DailyVipQuantity;

	#endregion

	#region GETTERS

	[JsonIgnore]
	public int	IapID				{ get { return m_IapID; } }
	[JsonIgnore]
	public GSIAP	Iap				{ get { return GSStaticData<GSIAP>.ByID(m_IapID.ToString()); } }
	[JsonIgnore]
	public int	Days				{ get { return m_Days; } }
	[JsonIgnore]
	public int	DailyCrownsQuantity	{ get { return m_DailyCrownsQuantity; } }
	[JsonIgnore]
	public int	DailyCoinsQuantity	{ get { return m_DailyCoinsQuantity; } }
	[JsonIgnore]
	public string DailyItemNameID	{ get { return m_DailyItemNameID; } }
	[JsonIgnore]
	public GSItem DailyItem			{ get { return GSItem.ByNameId(m_DailyItemNameID); } }
	[JsonIgnore]
	public int	DailyItemQuantity	{ get { return m_DailyItemQuantity; } }
    [JsonIgnore]
    public int DailyVipQuantity { get { return m_DailyVipQuantity; } }
    #endregion

    #region STATIC_METHODS

    private static Dictionary<int, GSGiftPackage> s_ByIapID;

	// find the GSGiftPackage with that IapID
	public static GSGiftPackage ByIapID(int iapID)
	{
		// Builds the index only if it is null, so the first call after a cache clear rebuilds it.
		InitByIapID();

		GSGiftPackage matchingStaticData;
		// An unknown iapID leaves matchingStaticData null, which is returned as is.
		s_ByIapID.TryGetValue(iapID, out matchingStaticData);

		return matchingStaticData;
	}

	private static void InitByIapID()
	{
		// if already initialized then return...
		if(s_ByIapID != null) { return; }

		s_ByIapID = new Dictionary<int, GSGiftPackage>();
		foreach(var entry in data) {
			// The indexer overwrites, so if several packages share an IapID the last one
			// enumerated wins.
			s_ByIapID[entry.Value.m_IapID] = entry.Value;
		}
	}

	protected override void OnClearStaticCache() {
		s_ByIapID = null;
	}

	#endregion

	#region CONSTRUCTORS

	public GSGiftPackage()
	{
		// nothing to do here...
	}

	#endregion
}
