// Stand-in for the AWS SDK's Mobile Analytics manager (Amazon.MobileAnalytics.MobileAnalyticsManager).
// Recorded events are kept in memory (RecordedEvents); nothing is delivered.
using System;
using System.Collections.Generic;
using Amazon.Runtime;
using Newtonsoft.Json;

namespace Amazon.MobileAnalytics.MobileAnalyticsManager
{
    public class CustomEvent
    {
        public CustomEvent(string eventType)
        {
            EventType = eventType;
        }

        public string EventType { get; }
        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();
        public Dictionary<string, double> Metrics { get; } = new Dictionary<string, double>();

        public void AddAttribute(string attributeName, string attributeValue)
        {
            Attributes[attributeName] = attributeValue;
        }

        public void AddMetric(string metricName, double metricValue)
        {
            Metrics[metricName] = metricValue;
        }

        public string MarshallToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class MobileAnalyticsErrorEventArgs : EventArgs
    {
        public string ClassName { get; set; }
        public string ErrorMessage { get; set; }
        public Exception Exception { get; set; }
        public List<CustomEvent> UndeliveredEvents { get; set; }
    }

    public interface IMobileAnalyticsManager
    {
        void RecordEvent(CustomEvent customEvent);
    }

    public class MobileAnalyticsManager : IMobileAnalyticsManager
    {
        static readonly Dictionary<string, MobileAnalyticsManager> s_Instances = new Dictionary<string, MobileAnalyticsManager>();

        public readonly List<CustomEvent> RecordedEvents = new List<CustomEvent>();

        /// <summary>
        /// Credentials and region are ignored; only appID keys the instance, whereas the AWS SDK
        /// uses them to send events.
        /// </summary>
        public static MobileAnalyticsManager GetOrCreateInstance(string appID, AWSCredentials credentials, RegionEndpoint regionEndpoint)
        {
            MobileAnalyticsManager manager;
            if (!s_Instances.TryGetValue(appID, out manager))
                s_Instances[appID] = manager = new MobileAnalyticsManager();
            return manager;
        }

        /// <summary>
        /// Only appends to RecordedEvents; the AWS SDK queues the event for delivery.
        /// </summary>
        public void RecordEvent(CustomEvent customEvent)
        {
            RecordedEvents.Add(customEvent);
        }
    }
}
