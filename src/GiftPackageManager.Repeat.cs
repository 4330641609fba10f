using System;
using System.Collections.Generic;
using ServerObjects;

public partial class GiftPackageManager : Singleton<GiftPackageManager> {
	private GiftPackageManager()
	{
		m_PurchaseTimestamps = new Dictionary<string, int>();
	}

	public int GetPurchaseTimestamp(string giftPackageID)
	{
		int timestamp;
		// Unknown IDs leave timestamp at 0, the default, so unbought packages report a zero
		// purchase time.
		m_PurchaseTimestamps.TryGetValue(giftPackageID, out timestamp);
		return timestamp;
	}

	public DateTime GetPurchaseDate(string giftPackageID)
	{
		// Only the calendar date is kept, so expiry counts whole days from midnight of the
		// purchase day.
		return DBTimeHelper.ConvertToDateTime(GetPurchaseTimestamp(giftPackageID)).Date;
	}

	/// <summary>
	/// Returns the timestamp at which the input gift package expires
	/// </summary>
	/// <param name="giftPackageID"></param>
	/// <returns> 
	/// The timestamp in UTC at which the input gift package expires
	/// </returns>
	public int GetExpiryTimestamp(string giftPackageID)
	{
		GSGiftPackage GiftPackage = GSStaticData<GSGiftPackage>.ByID(giftPackageID);

		if (GiftPackage == null) 
		{
			// Unknown packages give timestamp 0, which IsAvailableForPurchase treats as available.
			return 0;
		}

		DateTime purchaseDate = GetPurchaseDate(giftPackageID);
		// Example: bought at any hour on day D, Days 7, offset 3 gives expiry at D+7 03:00.
		int utcOffset = GSProperties.ByIdAsInt("UTC offset gift packages");
		DateTime expiryTimeInTimezone = purchaseDate.AddDays(GiftPackage.Days).AddHours(utcOffset);
		return (int)DBTimeHelper.ConvertToTimestamp(expiryTimeInTimezone);
	}

	/// <summary>
	/// Calculates the amount of seconds until the gift package expires.
	/// </summary>
	/// <param name="giftPackageID"></param>
	/// <returns>
	/// Number of seconds until the gift package expires and becomes available for purchase again.
	/// </returns>
	public int GetTimeToExpiry(string giftPackageID)
	{
		return (int)DBTimeHelper.SecondsUntilTimestamp(GetExpiryTimestamp(giftPackageID));
	}

	public bool IsAvailableForPurchase(string giftPackageID)
	{
		// Zero or negative means expired or never bought, so the package can be bought again.
		return GetTimeToExpiry(giftPackageID) <= 0;
	}

	public void UpdateCachedDataFromServer(ServerObj_Response response)
	{
		if(response == null || response.giftPackageData == null)
		{
			return;
		}

		if(response.giftPackageData.giftPackages != null)
		{
			foreach(KeyValuePair<string, int> keyValuePair in response.giftPackageData.giftPackages)
			{
				// Entries are overwritten or added, never removed, so packages missing from a
				// response keep their old timestamp.
				m_PurchaseTimestamps[keyValuePair.Key] = keyValuePair.Value;
			}
		}

		// Mail may become available from gift packages, so we should trigger a check for new mail.
		if(response.giftPackageData.refreshMail)
		{
			MailManager.CheckForMail(null);
		}
	}
}
