// Stand-in for the Flurry Analytics plugin (KHD.FlurryAnalytics). Records the session settings and
// every event the game logs in memory; sends nothing.
using System.Collections.Generic;
using UnityEngine;

namespace KHD
{
    public class FlurryAnalytics : MonoBehaviour
    {
        public bool replicateDataToUnityAnalytics;

        public readonly List<KeyValuePair<string, Dictionary<string, string>>> LoggedEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();

        public bool SessionStarted { get; private set; }
        public string AppVersion { get; private set; }
        public string UserId { get; private set; }

        public void StartSession(string iOSApiKey, string androidApiKey, bool sendErrorsToFlurry)
        {
            SessionStarted = true;
        }

        public void SetAppVersion(string appVersion)
        {
            AppVersion = appVersion;
        }

        public void SetUserId(string userId)
        {
            UserId = userId;
        }

        public void LogEventWithParameters(string eventName, Dictionary<string, string> parameters)
        {
            LoggedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, new Dictionary<string, string>(parameters)));
        }
    }
}
