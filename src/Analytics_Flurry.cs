using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using System.Text;
using System.Security.Cryptography;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using KHD;

public partial class Analytics_Flurry : Singleton<Analytics_Flurry>
{
	public Analytics_Flurry()
	{
        
	}

	public void Start()
	{
        Singleton<FlurryAnalytics>.Instance.StartSession(iosKey, androidKey, true);
        Singleton<FlurryAnalytics>.Instance.replicateDataToUnityAnalytics = true;
        Singleton<FlurryAnalytics>.Instance.SetAppVersion(Application.version);
    }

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

	public void sendEvent(string eventName, Dictionary<string, object> data, Dictionary<string, object> metrics, Dictionary<string, object> attributes)
	{
        Dictionary<string, object> combinedData = data;

        if (metrics.ContainsKey("days_since_install"))
        {
            combinedData["days_since_install"] = metrics["days_since_install"];
        }

        combinedData = combinedData.Concat(attributes.Where(x => !combinedData.ContainsKey(x.Key))).ToDictionary(d => d.Key, d => d.Value);
        combinedData = combinedData.Concat(metrics.Where(x => !combinedData.ContainsKey(x.Key))).ToDictionary(d => d.Key, d => d.Value);
        
        if (BlitzHelper.currentUser != null)
        {
            Singleton<FlurryAnalytics>.Instance.SetUserId(CreateMD5(BlitzHelper.currentUser.ID.ToString()));
        }

        sendEvent8Max(eventName, combinedData.Take(8).ToDictionary(x => x.Key, x => x.Value.ToString()));
    }

    void sendEvent8Max(string eventName, Dictionary<string, string> data)
    {
        Singleton<FlurryAnalytics>.Instance.LogEventWithParameters(eventName, data);
        Debug.Log("<color=#800080FF>Sending Flurry Analytics event: " + eventName + "</color>\n" + JsonConvert.SerializeObject(data, Formatting.Indented));
    }

	public void sendPaymentEvent(string productName, string productId, int quantity, double price, string currency, string transactionId, string category, string eventName, float priceUSD, Dictionary<string, object> data, Dictionary<string, object> metrics, Dictionary<string, object> commonData)
	{
        #if UNITY_ANDROID
            KHD.FlurryAnalyticsAndroid.LogPayment(productName, productId, quantity, price, currency, transactionId, null);
        #endif
        sendEvent(eventName, data, metrics, commonData);
    }
}
