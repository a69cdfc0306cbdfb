/*
 * Sends events to Unity Analytics as custom events and refuses any whose name or data key begins
 * with the reserved "unity" prefix. Purchase events also produce a transaction record before the
 * custom event. The outcome of each sent event is kept in lastResult; on failure it is also logged
 * and handed to AnalyticsController for the next boot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public sealed class UnityAnalyticsProvider : AnalyticsProvider
{
    /// <summary>
    /// Stays -1 until an event reaches CustomEvent; events rejected by the prefix checks leave it
    /// unchanged.
    /// </summary>
    public static int lastResult { private set; get; } = -1;

    public UnityAnalyticsProvider() { }

    public override void bootstrap()
    {
    }

    public override void setUserID(string userID)
    {
        Analytics.SetUserId(userID);
    }

    public override void setUserProperty(string propertyName, string propertyValue)
    {
    }

    public override void logEvent(string eventName, Dictionary<string, object> eventData)
    {
        if (eventName.StartsWithFast("unity"))
        {
            MDebug.LogError($"[UnityAnalyticsProvider] Unable to log event {eventName}: unity is a reserved prefix. https://docs.unity3d.com/Manual/UnityAnalyticsCustomEventScripting.html");
            return;
        }
        // One reserved key drops the whole event, not just that key.
        foreach (KeyValuePair<string, object> entry in eventData)
        {
            if (entry.Key.StartsWithFast("unity"))
            {
                MDebug.LogError($"[UnityAnalyticsProvider] Unable to log event data key {eventName} {entry.Key}: unity is a reserved prefix. https://docs.unity3d.com/Manual/UnityAnalyticsCustomEventScripting.html");
                return;
            }
        }
        //log transactions for IAP events.
        if (eventName == "EVENT_IAP_PURCHASED")
        {
            // localized_price must be a boxed decimal and the other fields strings; missing keys
            // fall back to empty strings, 0 or null.
            Analytics.Transaction(
                eventData.ContainsKey("iap_id_string") ? (string)eventData["iap_id_string"] : string.Empty,
                eventData.ContainsKey("localized_price") ? (decimal)eventData["localized_price"] : new decimal(0),
                eventData.ContainsKey("iso_currency_code") ? (string)eventData["iso_currency_code"] : string.Empty,
                eventData.ContainsKey("receipt") ? (string)eventData["receipt"] : null,
                eventData.ContainsKey("signature") ? (string)eventData["signature"] : null);
            //remove the keys
            if (eventData.ContainsKey("transaction_id"))
            {
                // Removal changes the caller's dictionary, so neither the custom event below nor
                // the caller afterwards holds these keys.
                eventData.Remove("transaction_id");
            }
            if (eventData.ContainsKey("receipt"))
            {
                eventData.Remove("receipt");
            }
            if (eventData.ContainsKey("signature"))
            {
                eventData.Remove("signature");
            }
        }
        AnalyticsResult eventResult = Analytics.CustomEvent(eventName, eventData);
        if (eventResult != AnalyticsResult.Ok)
        {
            MDebug.LogError($"[UnityAnalyticsProvider] Unity Analytics error for event {eventName}: {eventResult.ToString()}");
            AnalyticsController.addErrorToLogNextBoot(eventName, eventResult.ToString());
        }
        lastResult = (int)eventResult;
    }

    public override void flushEvents()
    {
        Analytics.FlushEvents();
    }
}
