/*
 * Caches purchase timestamps per gift package from server responses and derives each package's
 * expiry and whether it can be bought. Expiry is the start of the purchase day plus the package's
 * Days and a configured hour offset; a package can be bought again once that moment is not in the
 * future.
 */
using System.Collections.Generic;
using System;

using ServerObjects;

public partial class GiftPackageManager : Singleton<GiftPackageManager>
{
    private Dictionary<string, int> m_PurchaseTimestamps; // { giftPackageID : purchaseTimestamp }

    private GiftPackageManager()
    {
        m_PurchaseTimestamps = new Dictionary<string, int>();
    }

    public int GetPurchaseTimestamp(string giftPackageID)
    {
        int purchaseTimestamp;
        // TryGetValue leaves 0 for an unknown ID, so a package never bought reads as timestamp 0.
        m_PurchaseTimestamps.TryGetValue(giftPackageID, out purchaseTimestamp);
        return purchaseTimestamp;
    }

    public DateTime GetPurchaseDate(string giftPackageID)
    {
        return DBTimeHelper.ConvertToDateTime(GetPurchaseTimestamp(giftPackageID)).Date;
    }

    public int GetExpiryTimestamp(string giftPackageID)
    {
        GSGiftPackage data = GSStaticData<GSGiftPackage>.ByID(giftPackageID);
        if (data == null)
            return 0;

        DateTime purchaseDate = GetPurchaseDate(giftPackageID);
        int utcOffset = GSProperties.ByIdAsInt("UTC offset gift packages");
        // With Days 7 and offset 2, a purchase at any hour of a day expires at 02:00 seven days
        // after that day's start.
        DateTime expiryDate = purchaseDate.AddDays(data.Days).AddHours(utcOffset);
        return (int)DBTimeHelper.ConvertToTimestamp(expiryDate);
    }

    public int GetTimeToExpiry(string giftPackageID)
    {
        return (int)DBTimeHelper.SecondsUntilTimestamp(GetExpiryTimestamp(giftPackageID));
    }

    public bool IsAvailableForPurchase(string giftPackageID)
    {
        return GetTimeToExpiry(giftPackageID) <= 0;
    }

    public void UpdateCachedDataFromServer(ServerObj_Response response)
    {
        if (response == null || response.giftPackageData == null)
            return;

        if (response.giftPackageData.giftPackages != null)
        {
            foreach (KeyValuePair<string, int> entry in response.giftPackageData.giftPackages) {
                // Entries are merged, so packages absent from this response keep their earlier
                // timestamps.
                m_PurchaseTimestamps[entry.Key] = entry.Value;
            }
        }

        if (response.giftPackageData.refreshMail)
        {
            MailManager.CheckForMail(null);
        }
    }
}
