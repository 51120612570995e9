// Stand-in for the GameAnalytics SDK's GameAnalyticsSDK.GameAnalytics: it accepts the game's
// configuration and events and sends nothing anywhere.
namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void SetBuildAllPlatforms(string build)
        {
        }

        public static void Initialize(string gameKey, string secretKey)
        {
        }

        public static void SetCustomId(string customId)
        {
        }

        public static void NewDesignEvent(string eventName)
        {
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
        }

        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
        {
        }
    }
}
