/*
 * Acts as the analytics front end: it holds shared metrics and attributes and fans each event out
 * to the per-service singletons. Before every send it raises OnUpdateCommonData so subscribers can
 * refresh the shared dictionaries through UpdateCommonMetric and UpdateCommonAttribute. The same
 * dictionary instances are then passed to each service. Payment events also get product, price,
 * VIP and per-currency purchase-count fields written into the caller's data. They go to Flurry,
 * TALDAVIO, AppsFlyer and Pushwoosh.
 */
using System.Collections.Generic;
using Core;
using ca.melvario.analytics;
using UnityEngine;

public partial class Analytics : Singleton<Analytics>
{
    public delegate void AddCommonDataDelegate();
    /// <summary>
    /// Raised with no arguments right before each send, so handlers can only affect the event by
    /// writing to the common dictionaries.
    /// </summary>
    public static event AddCommonDataDelegate OnUpdateCommonData;

    public Analytics()
    {
        commonAttributes = new Dictionary<string, object>();
        commonMetrics = new Dictionary<string, object>();
    }

    public void UpdateCommonMetric(string key, object data)
    {
        commonMetrics[key] = data;
    }

    /// <summary>
    /// Returns null both for a missing key and for a key stored with a null value.
    /// </summary>
    public object GetCommonMetric(string key)
    {
        if (commonMetrics.ContainsKey(key))
        {
            return commonMetrics[key];
        }

        return null;
    }

    public void UpdateCommonAttribute(string key, object data)
    {
        commonAttributes[key] = data;
    }

    public void sendEvent(string eventName, Dictionary<string, object> data)
    {
        if (OnUpdateCommonData != null)
        {
            OnUpdateCommonData();
        }

        Singleton<Analytics_Flurry>.Instance.sendEvent(eventName, data, commonMetrics, commonAttributes);
        // Ordinary events go only to Flurry and TALDAVIO.
        Analytics_TALDAVIO.Instance.sendEvent(eventName, data, commonMetrics, commonAttributes);
    }

    public void sendPaymentEvent(string productName, string productId, int quantity, double price, string currency, string transactionId, string category, string eventName, float priceUSD, Dictionary<string, object> data, int vipPointsEarned = 0)
    {
        // These fields are written into the caller's dictionary, which is then passed on to every
        // service.
        data["item_name"] = productName;
        data["item_product_id"] = productId;
        data["item_category"] = category;
        data["quantity"] = quantity;
        data["currency"] = currency;

        string key = "AnalyticsPurchaseCountForCurrency" + currency;
        // The count reported is the number of earlier purchases in that currency: the first USD
        // purchase sends 0 and stores 1, and the next sends 1 and stores 2.
        int purchaseCount = PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) : 0;
        data["purchase_count_for_currency"] = purchaseCount;
        PlayerPrefs.SetInt(key, purchaseCount + 1);

        data["price"] = price;
        data["price_usd"] = priceUSD;
        data["custom_int_1"] = VipManager.Instance.VipPoints;
        data["custom_int_2"] = vipPointsEarned;

        if (OnUpdateCommonData != null)
        {
            OnUpdateCommonData();
        }

        Singleton<Analytics_Flurry>.Instance.sendPaymentEvent(productName, productId, quantity, price, currency, transactionId, category, eventName, priceUSD, data, commonMetrics, commonAttributes);
        Analytics_TALDAVIO.Instance.sendPaymentEvent(productName, productId, quantity, price, currency, transactionId, category, eventName, priceUSD, data, commonMetrics, commonAttributes);
        Singleton<Analytics_AppsFlyer>.Instance.sendPaymentEvent(productName, productId, quantity, price, currency, transactionId, category, eventName, priceUSD, data, commonMetrics, commonAttributes);
        Singleton<Analytics_Pushwoosh>.Instance.sendPaymentEvent(productName, productId, quantity, price, currency, transactionId, category, eventName, priceUSD, data, commonMetrics, commonAttributes);
    }
}
