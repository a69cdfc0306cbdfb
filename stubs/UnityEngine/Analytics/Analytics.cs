// Stand-in for UnityEngine.Analytics and UnityEngine.Analytics.Experimental (Unity is not on this machine): there is no analytics server; each custom event and transaction it is given is printed, and each call answers AnalyticsResult.Ok at once.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Ok is the only value here; Unity's enum also has failure values such as AnalyticsDisabled
    /// and TooManyItems, which these stub calls never return.
    /// </summary>
    public enum AnalyticsResult
    {
        Ok
    }

    public static partial class Analytics
    {
        /// <summary>
        /// Nothing here reads this flag: when it is false, calls still print and still answer Ok,
        /// whereas Unity answers AnalyticsDisabled.
        /// </summary>
        public static bool enabled { get; set; } = true;

        public static AnalyticsResult SetUserId(string userId)
        {
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            Debug.Log("[Analytics] Transaction " + productId + " " + amount + " " + currency);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log("[Analytics] " + customEventName + (eventData == null ? "" : " " + string.Join(", ", eventData.Select(e => e.Key + "=" + e.Value))));
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult FlushEvents()
        {
            return AnalyticsResult.Ok;
        }
    }

    public static partial class PerformanceReporting
    {
        public static bool enabled { get; set; }
    }
}

namespace UnityEngine.Analytics.Experimental
{
    public enum AcquisitionSource
    {
        Store,
        Earned,
        Promotion,
        Gift,
        TimedReward
    }

    public enum AcquisitionType
    {
        Soft,
        Premium
    }

    public enum AdvertisingNetwork
    {
        AdMob
    }

    public enum ShareType
    {
        Image
    }

    public enum StoreType
    {
        Premium
    }

    public static partial class AnalyticsEvent
    {
        /// <summary>
        /// None of these standard events is printed or passed to Analytics.CustomEvent here,
        /// whereas Unity's AnalyticsEvent sends each one as a custom event.
        /// </summary>
        public static AnalyticsResult PostInstallAction(string actionId, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
        public static AnalyticsResult LevelStart(int levelIndex, string levelName, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
        public static AnalyticsResult LevelComplete(int levelIndex, string levelName, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
        public static AnalyticsResult ConsumableSpent(string itemId, int amount, int balance, string itemType, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
        public static AnalyticsResult ConsumableAcquired(string itemId, AcquisitionType acquisitionType, AcquisitionSource acquisitionSource, int amount, int balance, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
        public static AnalyticsResult TutorialStart(string tutorialId, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
        public static AnalyticsResult TutorialComplete(string tutorialId, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
        public static AnalyticsResult AchievementUnlocked(string achievementId, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
        public static AnalyticsResult AdOffer(bool rewarded, AdvertisingNetwork network, string placementId, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
        public static AnalyticsResult AdStart(bool rewarded, AdvertisingNetwork network, string placementId, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
        public static AnalyticsResult AdComplete(bool rewarded, AdvertisingNetwork network, string placementId, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
        public static AnalyticsResult AdSkip(bool rewarded, AdvertisingNetwork network, string placementId, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
        public static AnalyticsResult PostAdAction(bool rewarded, AdvertisingNetwork network, string placementId, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
        public static AnalyticsResult PushNotificationEnable(IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
        public static AnalyticsResult PushNotificationClick(string messageId, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
        public static AnalyticsResult StoreOpened(StoreType storeType, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
        public static AnalyticsResult StoreItemClick(StoreType storeType, string itemId, string itemName, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
        public static AnalyticsResult SocialShare(ShareType shareType, string socialNetwork, IDictionary<string, object> eventData = null) { return AnalyticsResult.Ok; }
    }
}
