using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Linq;
using UnityEngine;

public class Analytics_AppsFlyer : Singleton<Analytics_AppsFlyer>
{
	public Analytics_AppsFlyer()
	{
	}

    public void sendPaymentEvent(string productName, string productId, int quantity, double price, string currency, string transactionId, string category, string eventName, float priceUSD, Dictionary<string, object> data, Dictionary<string, object> commonMetrics, Dictionary<string, object> commonData)
    {
        // Set the Customer User ID.  Hash wherever possible.  Max length=36 characters.
        if (BlitzHelper.currentUser != null)
        {
            // The hex MD5 is 32 characters, which fits the 36-character limit.
            AppsFlyer.setCustomerUserID(CreateMD5(BlitzHelper.currentUser.ID.ToString()));
        }

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        // price is formatted with the invariant culture, so the decimal separator is always a period.
        eventValues.Add("af_revenue", price.ToString(System.Globalization.CultureInfo.InvariantCulture)); // Required Parameter
        eventValues.Add("af_content_type", productName);
        eventValues.Add("af_content_id", productId);
        eventValues.Add("af_currency", currency); // Required Parameter

        // Purchases with a USD price of zero or less are not tracked, though the customer ID above
        // is still set.
        if(priceUSD > 0)
            AppsFlyer.trackRichEvent("af_purchase", eventValues); // trackRichEvent is similar to logEvent, but wraps all custom event values in the "eventData" dictionary.
    }

    /// <summary>
    /// Non-ASCII characters are replaced before hashing. 16 hash bytes × "X2" give 32 uppercase hex
    /// characters.
    /// </summary>
    public static string CreateMD5(string input)
    {
        // Use input string to calculate MD5 hash
        using (MD5 md5 = MD5.Create())
        {
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hashBytes = md5.ComputeHash(inputBytes);

            // Convert the byte array to hexadecimal string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++)
            {
                sb.Append(hashBytes[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
