// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK). The code names the namespace only
// (EventMenu.cs); nothing in it is called.
namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
    }
}
