/*
 * Accepts payment events from Analytics; its method body is empty, so nothing is sent.
 */
using System.Collections.Generic;

public class Analytics_Pushwoosh : Singleton<Analytics_Pushwoosh>
{
	public Analytics_Pushwoosh()
	{
	}

    public void sendPaymentEvent(string productName, string productId, int quantity, double price, string currency, string transactionId, string category, string eventName, float priceUSD, Dictionary<string, object> data, Dictionary<string, object> metrics, Dictionary<string, object> commonData)
    {
    }
}
