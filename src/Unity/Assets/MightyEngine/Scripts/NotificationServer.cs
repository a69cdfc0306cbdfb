/*
 * Process-wide publish/subscribe by notification name, reached through the lazily created
 * instance. Observers register a GameObject plus a callback with or without a payload.
 * postNotification calls every live observation for a name in registration order. Observations
 * whose GameObject has been destroyed are pruned during posting and by clearAllNotifications.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class NotificationServer
{
    private sealed class Observation
    {
        public GameObject observer;
        public Action callback;
        public Action<object> payloadCallback;
        /// <summary>
        /// This flag is set when an observation is removed, so a post already running over its copy
        /// skips the observation.
        /// </summary>
        public bool removed;
    }

    private static NotificationServer sharedInstance;

    private Dictionary<string, List<Observation>> observations = new Dictionary<string, List<Observation>>();

    public static NotificationServer instance
    {
        get
        {
            if (sharedInstance == null)
            {
                sharedInstance = new NotificationServer();
            }

            return sharedInstance;
        }
    }

    public void addObserver(GameObject observer, string name, Action callback)
    {
        // Adding the same observer and callback twice stores two entries, so both fire on each
        // post.
        addObservation(observer, name, new Observation { observer = observer, callback = callback });
    }

    public void addObserver(GameObject observer, string name, Action<object> callback)
    {
        addObservation(observer, name, new Observation { observer = observer, payloadCallback = callback });
    }

    public void removeObserver(GameObject observer, string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        List<Observation> list;
        if (!observations.TryGetValue(name, out list))
        {
            return;
        }

        for (int i = list.Count - 1; i >= 0; i--)
        {
            // The reference comparison drops every observation this GameObject holds under the
            // name, whichever callback it used.
            if (ReferenceEquals(list[i].observer, observer))
            {
                list[i].removed = true;
                list.RemoveAt(i);
            }
        }
    }

    public void postNotification(string name, object payload = null, object sender = null)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        List<Observation> list;
        if (!observations.TryGetValue(name, out list) || list.Count == 0)
        {
            return;
        }

        // The loop runs over a copy, so callbacks may add or remove observers for this name
        // mid-loop. Newly added observers wait for the next post.
        Observation[] toNotify = list.ToArray();
        for (int i = 0; i < toNotify.Length; i++)
        {
            Observation observation = toNotify[i];
            if (observation.removed)
            {
                continue;
            }

            // Unity's null check is also true for a destroyed GameObject, so stale observers are
            // removed here rather than called.
            if (observation.observer == null)
            {
                observation.removed = true;
                list.Remove(observation);
                continue;
            }

            // Only one of the two callbacks is set, chosen by which addObserver overload was used.
            if (observation.payloadCallback != null)
            {
                observation.payloadCallback(payload);
            }
            else if (observation.callback != null)
            {
                observation.callback();
            }
        }
    }

    public void clearAllNotifications()
    {
        foreach (var pair in observations)
        {
            // Only observations with destroyed observers are dropped; live registrations and the
            // name lists themselves remain.
            pair.Value.RemoveAll(observation => observation.observer == null);
        }
    }

    private void addObservation(GameObject observer, string name, Observation observation)
    {
        if (observer == null)
        {
            MDebug.LogError("[NotificationServer] addObserver() was given a null observer for notification: '" + name + "'");
            return;
        }

        if (string.IsNullOrEmpty(name))
        {
            MDebug.LogError("[NotificationServer] addObserver() was given an empty notification name by: '" + observer.name + "'");
            return;
        }

        List<Observation> list;
        if (!observations.TryGetValue(name, out list))
        {
            list = new List<Observation>();
            observations[name] = list;
        }

        list.Add(observation);
    }
}
