/*
 * Maps the game's named analytics events onto Unity's standard-event calls and tags each one with
 * a shared group payload. Anything without a mapping goes to UnityAnalyticsProvider as a custom
 * event. bootstrap must run before logEvent or setUserProperty, because both use the inner
 * provider it creates. Each logEvent first checks a player flag so that a post-install action is
 * sent once, on the first event. It then switches on the event name and reads typed values from
 * eventData, with fallbacks for missing keys.
 */
using System.Collections.Generic;
using UnityEngine.Analytics.Experimental;

public sealed class StandardEventsProvider : AnalyticsProvider
{
    /// <summary>
    /// The single dictionary behind groupData; every call clears and refills it, so a caller
    /// holding an earlier result sees it reset.
    /// </summary>
    private Dictionary<string, object> grpData;
    /// <summary>
    /// Player bool key that records that the post-install action has been sent.
    /// </summary>
    private string FIRST_INTERACTION_EVENT_SAVE_KEY = "ALYT_FIE";

    /// <summary>
    /// Created in bootstrap; it receives unmapped events, ad failures other than skips, and user
    /// properties.
    /// </summary>
    private UnityAnalyticsProvider unityAnalytics;
    public StandardEventsProvider()
    {

    }

    /// <summary>
    /// Returns the same instance on every call with exactly one entry, group = "A"; two calls in a
    /// row give one object that still holds only that pair.
    /// </summary>
    public Dictionary<string, object> groupData()
    {
        if (grpData == null)
        {
            grpData = new Dictionary<string, object>();
        }
        else
        {
            grpData.Clear();
        }

        grpData.Add("group", "A");
        return grpData;
    }

    public override void bootstrap()
    {
        unityAnalytics = new UnityAnalyticsProvider();
        unityAnalytics.bootstrap();
    }

    string safeEventDataString(string key, Dictionary<string, object> eventData)
    {
        // A missing key yields "NoData"; a present value is turned into a string, so an itemID of
        // 42 becomes "42".
        return eventData.ContainsKey(key) ? eventData[key].ToString() : "NoData";
    }

    /// <summary>
    /// Only a boxed int is accepted: a missing key, a long 5 or the string "5" all give 0.
    /// </summary>
    int safeEventDataInt(string key, Dictionary<string, object> eventData)
    {
        object tempValue = null;
        eventData.TryGetValue(key, out tempValue);
        if (tempValue != null && tempValue is int)
        {
            return (int)tempValue;
        }
        return 0;
    }

    public override void logEvent(string eventName, Dictionary<string, object> eventData)
    {
        // Post install event is always sent for the first event
        // So lets test it here
        if (!GameStateController.playerBoolForKey(FIRST_INTERACTION_EVENT_SAVE_KEY))
        {
            // This runs before the switch, so whichever event comes first triggers the
            // post-install action with the group payload. Setting the flag right after keeps later
            // calls from sending it again.
            AnalyticsEvent.PostInstallAction(null, groupData());

            // Mark as true
            GameStateController.setPlayerBoolForKey(FIRST_INTERACTION_EVENT_SAVE_KEY, true);
        }
        
        // Unmatched names fall to default and are sent as custom events with their original name
        // and data.
        switch (eventName)
        {
            case "EVENT_LEVEL_START":
                {
                    if (!GameStateController.playerBoolForKey(FIRST_INTERACTION_EVENT_SAVE_KEY))
                    {
                        AnalyticsEvent.PostInstallAction("A");

                        // Mark as true
                        GameStateController.setPlayerBoolForKey(FIRST_INTERACTION_EVENT_SAVE_KEY, true);
                    }

                    // Level start and level complete both send the int level_id (0 when absent or
                    // not an int) with the fixed string "standard".
                    AnalyticsEvent.LevelStart(
                        safeEventDataInt("level_id", eventData),
                        "standard",
                        groupData());
                }
                break;
            case "EVENT_CONSUMABLE_SPENT":
                {
                    // itemID falls back to "NoData"; amount and balance default to 0 when the key
                    // is absent.
                    AnalyticsEvent.ConsumableSpent(

                        safeEventDataString("itemID", eventData),
                        eventData.ContainsKey("amount") ? (eventData["amount"] as int?).Value : 0,
                        eventData.ContainsKey("balance") ? (eventData["balance"] as int?).Value :0,
                        null,
                        groupData());
                }
                break;
            case "EVENT_CONSUMABLE_ACQUIRED":
                {
                    // Gift is the fallback when source is missing or matches none of the strings
                    // below. The comparisons are exact and case-sensitive, so "Paid" stays Gift.
                    AcquisitionSource aq = AcquisitionSource.Gift;
                    if (eventData.ContainsKey("source"))
                    {
                        string cv = eventData["source"] as string;
                        if(cv == "earned")
                        {
                            aq = AcquisitionSource.Earned;
                        }
                        else if (cv == "paid")
                        {
                            // "paid" maps to the Store source.
                            aq = AcquisitionSource.Store;
                        }
                        else if (cv == "promotion")
                        {
                            aq = AcquisitionSource.Promotion;
                        }
                        else if (cv == "timedreward")
                        {
                            aq = AcquisitionSource.TimedReward;
                        }
                        else if (cv == "gift")
                        {
                            aq = AcquisitionSource.Gift;

                        }
                    }

                    // Premium only when hardCurrency holds a boxed true; false or a non-bool value
                    // gives Soft.
                    AnalyticsEvent.ConsumableAcquired(
                        safeEventDataString("itemID",eventData),
                        (eventData["hardCurrency"] as bool?) == true ? AcquisitionType.Premium : AcquisitionType.Soft,
                       aq,
                      eventData.ContainsKey("amount") ? (eventData["amount"] as int?).Value : 0,
                      eventData.ContainsKey("balance") ? (eventData["balance"] as int?).Value : 0,
                       groupData());
                }
                break;
            case "EVENT_LEVEL_CONCLUDE":
                {
                    AnalyticsEvent.LevelComplete(
                        safeEventDataInt("level_id", eventData),
                        "standard",
                        groupData());
                }
                break;
            case "EVENT_TUTORIAL_STARTED":
                {
                    AnalyticsEvent.TutorialStart(
                        safeEventDataString("tutorialID", eventData), groupData());
                }
                break;
            case "EVENT_TUTORIAL_COMPLETED":
                {
                    AnalyticsEvent.TutorialComplete(
                        safeEventDataString("tutorialID", eventData), groupData());
                }
                break;
            case "EVENT_ACHIEVEMENT_COMPLETED":
                {
                    AnalyticsEvent.AchievementUnlocked(
                        safeEventDataString("achievementID", eventData), groupData());
                }
                break;
            case "EVENT_AD_WATCHED":
                {
                    // The ad events report rewarded as true and the AdMob network; only the
                    // placement name comes from eventData.
                    AnalyticsEvent.AdComplete(
                        true, AdvertisingNetwork.AdMob, safeEventDataString("placementName", eventData), groupData());
                }
                break;
            case "EVENT_AD_FAILED":
                {
                    // Only the reason "skip" becomes a standard AdSkip. Every other reason,
                    // including the "NoData" fallback, is forwarded unchanged as a custom event.
                    string reason = safeEventDataString("reason", eventData);
                    if (reason == "skip")
                    {
                        AnalyticsEvent.AdSkip(
                            true, AdvertisingNetwork.AdMob, safeEventDataString("placementName", eventData), groupData());
                    }
                    else
                    {
                        // Unity analytics doesn't log errors
                        unityAnalytics.logEvent(eventName, eventData);
                    }
                }
                break;
            case "EVENT_POST_AD_ACTION":
                {
                    AnalyticsEvent.PostAdAction(
                        true, AdvertisingNetwork.AdMob, safeEventDataString("placementName", eventData), groupData());
                }
                break;
            case "EVENT_AD_OFFERED":
                {
                    AnalyticsEvent.AdOffer(
                        true, AdvertisingNetwork.AdMob, safeEventDataString("placementName", eventData), groupData());
                }
                break;
            case "EVENT_AD_STARTED":
                {
                    AnalyticsEvent.AdStart(
                        true, AdvertisingNetwork.AdMob, safeEventDataString("placementName", eventData), groupData());
                }
                break;
            case "EVENT_NOTIFICATIONS_ENABLED":
                {
                    AnalyticsEvent.PushNotificationEnable(groupData());
                }
                break;
            case "EVENT_NOTIFICATIONS_CLICKED":
                {
                    AnalyticsEvent.PushNotificationClick(safeEventDataString("notifID", eventData), groupData());
                }
                break;
            case "EVENT_STORE_OPENED":
                {
                    AnalyticsEvent.StoreOpened(StoreType.Premium, groupData());
                }
                break;
            case "EVENT_SOCIAL_SHARE":
                {
                    // Share type is fixed to Image, and the runtime platform's name, such as
                    // Android, is the second argument.
                    AnalyticsEvent.SocialShare(ShareType.Image, UnityEngine.Application.platform.ToString(), groupData());
                }
                break;
            case "EVENT_IAP_CLICKED":
                {
                    // itemID is the only value read from eventData; store type is fixed to Premium
                    // and the third argument is null.
                    AnalyticsEvent.StoreItemClick(StoreType.Premium, safeEventDataString("itemID", eventData), null, groupData());
                }
                break;
            default:
                {
                    // Forwarded events still go through the inner provider's reserved-prefix
                    // checks and may be dropped there.
                    unityAnalytics.logEvent(eventName, eventData);
                }
                break;
        }
    }

    public override void setUserProperty(string propertyName, string propertyValue)
    {
        // Delegates to the inner provider, so bootstrap must have run first.
        unityAnalytics.setUserProperty(propertyName, propertyValue);
    }
}
