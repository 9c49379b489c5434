// Stand-in for the GameAnalytics service: events are only logged.
namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void NewDesignEvent(string eventName)
        {
            UnityEngine.Debug.Log("[game analytics] " + eventName);
        }
    }
}
