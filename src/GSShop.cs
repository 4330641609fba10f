/*
 * Reads shop settings from JSON into private fields and exposes them read-only, with JsonIgnore
 * keeping the getters out of serialization. Integer flags count as true only when exactly 1. The
 * refresh period is in seconds, item name IDs are resolved to GSItem through GSItem.ByNameId on
 * each read, and the title is localized on each read.
 */
using Newtonsoft.Json;
using System;

[Serializable]
public class GSShop : GSStaticData<GSShop>
{
	[JsonProperty("allowFreeRefresh")]
	private int m_AllowFreeRefresh = 0;
	/// <summary>
	/// Seconds, so 3600 makes RefreshTimeSpan one hour.
	/// </summary>
	[JsonProperty("refreshPeriod")]
	private int m_RefreshPeriod = 0;
	[JsonProperty("refreshCoinCost")]
	private int m_RefreshCoinCost = 0;
	[JsonProperty("refreshCrownCost")]
	private int m_RefreshCrownCost = 0;
	[JsonProperty("refreshItemCost")]
	private int m_RefreshItemCost = 0;
	[JsonProperty("autoRefreshOnBuyout")]
	private int m_AutoRefreshOnBuyout = 0;
	[JsonProperty("refreshItemNameID")]
	private string m_RefreshItemNameID = string.Empty;
	[JsonProperty("currencyItemNameID")]
	private string m_CurrencyItemNameID = string.Empty;
	[JsonProperty("titleLoc")]
	private string m_TitleLoc = string.Empty;
	[JsonProperty("backgroundImage")]
	private string m_BackgroundImage = string.Empty;
	[JsonProperty("notificationID")]
	private int m_NotificationID = 0;

	public GSShop()
	{
	}

    // Currency item getters

	[JsonIgnore]
	public string CurrencyItemNameID
    {
		get { return m_CurrencyItemNameID; }
    }

	[JsonIgnore]
	public GSItem CurrencyItem
	{
		// Not cached; the lookup runs again on every access.
		get { return GSItem.ByNameId (m_CurrencyItemNameID); }
	}

	// End currency item getters

    // Refresh rate getters

	[JsonIgnore]
	public bool AllowFreeRefresh {
		get { return m_AllowFreeRefresh == 1; }
	}
		
	[JsonIgnore]
	public int RefreshPeriod {
		get { return m_RefreshPeriod; }
	}

	[JsonIgnore]
	public TimeSpan RefreshTimeSpan {
		get { return TimeSpan.FromSeconds (m_RefreshPeriod); }
	}

	[JsonIgnore]
	public int RefreshCoinCost {
		get { return m_RefreshCoinCost; }
	}
		
	[JsonIgnore]
	public int RefreshCrownCost {
		get { return m_RefreshCrownCost; }
	}
		
	[JsonIgnore]
	public int RefreshItemCost {
		get { return m_RefreshItemCost; }
	}

	[JsonIgnore]
	public string RefreshItemNameID
	{
		get { return m_RefreshItemNameID; }
	}

	[JsonIgnore]
	public GSItem RefreshItem
	{
		get { return GSItem.ByNameId (m_RefreshItemNameID); }
	}
		
	/// <summary>
	/// False for any stored value other than 1, such as 2 or -1.
	/// </summary>
	[JsonIgnore]
	public bool AutoRefreshOnBuyout {
		get { return m_AutoRefreshOnBuyout == 1; }
	}
	// End refresh rate getters


	/// <summary>
	/// Gets the localized title.
	/// </summary>
	/// <value>The localized title.</value>
	[JsonIgnore]
	public string LocalizedTitle
	{
		get { return LocUtil.Localize(m_TitleLoc); }
	}

	/// <summary>
	/// Gets the background image.
	/// </summary>
	/// <value>The background image.</value>
	[JsonIgnore]
	public string BackgroundImage
	{
		get { return m_BackgroundImage; }
	}

	/// <summary>
	/// Gets the notification ID.
	/// </summary>
	/// <value>The notification ID.</value>
	[JsonIgnore]
	public int NotificationID
	{
		get { return m_NotificationID; }
	}
}
