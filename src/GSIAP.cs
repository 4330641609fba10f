/*
 * Static data of an in-app purchase, with a product ID per store, VIP points and a price
 * reference.
 */
using UnityEngine;

[System.Serializable]
public class GSIAP : GSStaticData<GSIAP>
{
	public string androidProductID;
	public string iosProductID;
	public float priceDevReference;
	public int vipPoints;

	// The product id of this platform's store.
	public string ProductID()
	{
		// Every platform other than the iPhone player, the editor included, uses the Android ID.
		return Application.platform == RuntimePlatform.IPhonePlayer ? iosProductID : androidProductID;
	}

	public static bool IAPExists(string productID)
	{
		if (string.IsNullOrEmpty(productID) || data == null)
		{
			return false;
		}

		foreach (GSIAP iap in data.Values)
		{
			// Only the running platform's ID is compared, so an iOS ID is not found on Android.
			if (iap.ProductID() == productID)
			{
				return true;
			}
		}

		return false;
	}
}
