// Stand-in for the AppsFlyer attribution SDK for Unity: AppsFlyer and AppsFlyerTrackerCallbacks.
// Records what the game would send, sends nothing; no conversion data ever arrives.
using System.Collections.Generic;

public static class AppsFlyer
{
    public static readonly List<KeyValuePair<string, Dictionary<string, string>>> SentEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();

    public static string CustomerUserID { get; private set; }

    public static void setIsDebug(bool shouldEnable)
    {
    }

    public static void setAppsFlyerKey(string key)
    {
    }

    public static void loadConversionData(string callbackObject)
    {
    }

    public static void setCustomerUserID(string id)
    {
        CustomerUserID = id;
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        SentEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, new Dictionary<string, string>(eventValues)));
    }
}

public static class AppsFlyerTrackerCallbacks
{
    public static string conversionData;
}
