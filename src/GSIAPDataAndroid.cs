/// <summary>
/// Maps Android IAP IDs to store product IDs by scanning the loaded rows.
/// </summary>
[System.Serializable]
public class GSIAPDataAndroid : GSStaticData<GSIAPDataAndroid>
{
	public int IAPID;
	public string productID;

	public static GSIAPDataAndroid ByIAPId(int iapID)
	{
		GSIAPDataAndroid found = null;
		// Null when no row matches or data is not loaded.
		TryGetByIAPID(iapID, out found);
		return found;
	}

	public static bool TryGetByIAPID(int iapID, out GSIAPDataAndroid found)
	{
		found = null;
		if (data == null)
		{
			return false;
		}

		foreach (GSIAPDataAndroid iap in data.Values)
		{
			// The first row with this ID wins.
			if (iap.IAPID == iapID)
			{
				found = iap;
				return true;
			}
		}

		return false;
	}

	public static GSIAPDataAndroid ByProductId(string productID)
	{
		if (data == null)
		{
			return null;
		}

		foreach (GSIAPDataAndroid iap in data.Values)
		{
			// The product ID must match exactly, including case.
			if (iap.productID == productID)
			{
				return iap;
			}
		}

		return null;
	}
}
