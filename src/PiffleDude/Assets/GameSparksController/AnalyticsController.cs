/*
 * Collects analytics events, passes them to providers, and carries provider failures across runs.
 * bootstrap reads the send flag, loads and clears the errors saved by the previous run, creates
 * the Unity provider when sending is on, and reports those errors as one event. After that,
 * logEvent either sends to every provider at once or queues a copy until flushEvents, which sends
 * the queue and then asks each provider to flush. Provider exceptions are logged and saved to
 * PlayerPrefs so the next bootstrap reports them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnalyticsController : BootableMonoBehaviour
{
    private const string ERROR_LOG_KEY = "ALYT_ERRLOG";
    private const string ERROR_LOG_SEPARATOR = "\n";
    private const int MAX_LOGGED_ERRORS = 20;
    private const string ERRORS_EVENT = "EVENT_ANALYTICS_ERRORS";

    /// <summary>
    /// Set only in bootstrap, with true passed as the fallback to EnvironmentController.
    /// </summary>
    public static bool sendAnalytics { get; private set; }

    /// <summary>
    /// Scratch dictionary for building event data. logEvent copies it, so callers may clear and
    /// refill it right after logging.
    /// </summary>
    protected Dictionary<string, object> analyticsDictCache = new Dictionary<string, object>();

    private readonly List<AnalyticsProvider> providers = new List<AnalyticsProvider>();
    private readonly List<KeyValuePair<string, Dictionary<string, object>>> queuedEvents = new List<KeyValuePair<string, Dictionary<string, object>>>();
    private List<string> errorsFromLastBoot = new List<string>();
    private bool hasBooted;

    public override void bootstrap(Action complete)
    {
        sendAnalytics = EnvironmentController.boolForKey("send analytics", true);

        // Errors are read and then deleted before anything is sent, so each saved error is
        // reported by a single boot, and failures during this boot are written back for the next
        // one.
        errorsFromLastBoot = loggedErrors();
        PlayerPrefs.DeleteKey(ERROR_LOG_KEY);

        providers.Clear();
        if (sendAnalytics)
        {
            providers.Add(new UnityAnalyticsProvider());
            for (int i = 0; i < providers.Count; i++)
            {
                providers[i].bootstrap();
            }
        }

        hasBooted = true;
        MDebug.Log(string.Format("[AnalyticsController] Booted, sending analytics: {0}, errors from last boot: {1}", sendAnalytics, errorsFromLastBoot.Count));

        // ready() needs hasBooted, so this report has to come after the flag is set.
        if (errorsFromLastBoot.Count > 0 && ready())
        {
            initialiseAnalyticsDict();
            analyticsDictCache["error_count"] = errorsFromLastBoot.Count;
            analyticsDictCache["errors"] = string.Join(ERROR_LOG_SEPARATOR, errorsFromLastBoot.ToArray());
            logEvent(ERRORS_EVENT, analyticsDictCache, true);
        }

        if (complete != null)
        {
            complete();
        }
    }

    public bool ready()
    {
        return hasBooted && sendAnalytics;
    }

    public void initialiseAnalyticsDict()
    {
        if (analyticsDictCache == null)
        {
            analyticsDictCache = new Dictionary<string, object>();
        }
        else
        {
            analyticsDictCache.Clear();
        }
    }

    public void logEvent(string eventName, Dictionary<string, object> eventData, bool sendImmediately)
    {
        if (!ready())
        {
            return;
        }

        // The caller's dictionary is copied at log time, and a null dictionary becomes an empty
        // event.
        Dictionary<string, object> eventCopy = eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData);

        if (sendImmediately)
        {
            sendEvent(eventName, eventCopy);
        }
        else
        {
            // Queued events wait for flushEvents, and stay queued if flushEvents runs while not
            // ready.
            queuedEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(eventName, eventCopy));
        }
    }

    public void flushEvents()
    {
        if (!ready())
        {
            return;
        }

        // Queued events are sent before the providers are asked to flush.
        for (int i = 0; i < queuedEvents.Count; i++)
        {
            sendEvent(queuedEvents[i].Key, queuedEvents[i].Value);
        }
        queuedEvents.Clear();

        for (int i = 0; i < providers.Count; i++)
        {
            try
            {
                providers[i].flushEvents();
            }
            catch (Exception e)
            {
                MDebug.LogError(string.Format("[AnalyticsController] {0} failed to flush events: {1}", providers[i].GetType().Name, e.Message));
                addErrorToLogNextBoot("flushEvents", e.Message);
            }
        }
    }

    public bool isDataDodgy()
    {
        // True when bootstrap loaded errors from the previous run; this stays true for the rest of
        // the run.
        return errorsFromLastBoot.Count > 0;
    }

    /// <summary>
    /// Rounds to the nearest multiple of step, e.g. 37 seconds with step 10 gives RoundToInt(3.7) *
    /// 10 = 40. A step of zero or less just rounds the seconds.
    /// </summary>
    public int roundTime(float seconds, int step)
    {
        if (step <= 0)
        {
            return Mathf.RoundToInt(seconds);
        }

        return Mathf.RoundToInt(seconds / step) * step;
    }

    /// <summary>
    /// Static, so it works without an instance. Keeps the newest 20 entries, dropping the oldest
    /// first, and saves at once.
    /// </summary>
    public static void addErrorToLogNextBoot(string eventName, string error)
    {
        List<string> errors = loggedErrors();
        errors.Add(string.Format("{0}: {1}", eventName, error));
        while (errors.Count > MAX_LOGGED_ERRORS)
        {
            errors.RemoveAt(0);
        }

        PlayerPrefs.SetString(ERROR_LOG_KEY, string.Join(ERROR_LOG_SEPARATOR, errors.ToArray()));
        PlayerPrefs.Save();
    }

    private static List<string> loggedErrors()
    {
        List<string> errors = new List<string>();
        string saved = PlayerPrefs.GetString(ERROR_LOG_KEY, string.Empty);
        if (!string.IsNullOrEmpty(saved))
        {
            // Empty pieces are dropped when splitting the newline-joined log.
            errors.AddRange(saved.Split(new string[] { ERROR_LOG_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries));
        }
        return errors;
    }

    private void sendEvent(string eventName, Dictionary<string, object> eventData)
    {
        for (int i = 0; i < providers.Count; i++)
        {
            try
            {
                // Each provider gets its own copy of the data, and a failing provider is logged
                // without stopping the rest.
                providers[i].logEvent(eventName, new Dictionary<string, object>(eventData));
            }
            catch (Exception e)
            {
                MDebug.LogError(string.Format("[AnalyticsController] {0} failed to log event {1}: {2}", providers[i].GetType().Name, eventName, e.Message));
                addErrorToLogNextBoot(eventName, e.Message);
            }
        }
    }
}
