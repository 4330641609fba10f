// Stand-in for the ca.melvario.analytics client (Analytics_TALDAVIO). Records every event and payment
// event in memory with the values it was handed (the payment's product, price and currency come in its
// data); sends nothing.
using System.Collections.Generic;
using UnityEngine;

namespace ca.melvario.analytics
{
    public class Analytics_TALDAVIO : MonoBehaviour
    {
        public class SentEvent
        {
            public string eventName;
            public Dictionary<string, object> data;
            public Dictionary<string, object> metrics;
            public Dictionary<string, object> attributes;
            public string transactionId;
        }

        static Analytics_TALDAVIO s_Instance;

        public readonly List<SentEvent> SentEvents = new List<SentEvent>();

        public static Analytics_TALDAVIO Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    GameObject go = new GameObject(nameof(Analytics_TALDAVIO));
                    DontDestroyOnLoad(go);
                    s_Instance = go.AddComponent<Analytics_TALDAVIO>();
                }
                return s_Instance;
            }
        }

        public void sendEvent(string eventName, Dictionary<string, object> data, Dictionary<string, object> metrics, Dictionary<string, object> attributes)
        {
            SentEvents.Add(new SentEvent { eventName = eventName, data = Copy(data), metrics = Copy(metrics), attributes = Copy(attributes) });
        }

        public void sendPaymentEvent(string productName, string productId, int quantity, double price, string currency, string transactionId, string category, string eventName, float priceUSD, Dictionary<string, object> data, Dictionary<string, object> metrics, Dictionary<string, object> attributes)
        {
            SentEvents.Add(new SentEvent { eventName = eventName, data = Copy(data), metrics = Copy(metrics), attributes = Copy(attributes), transactionId = transactionId });
        }

        static Dictionary<string, object> Copy(Dictionary<string, object> d)
        {
            return d == null ? null : new Dictionary<string, object>(d);
        }
    }
}
