/*
 * Forwards app pause and resume events to registered IPauseable objects once booting is done.
 * Registration and pause state are static. The instance property finds or creates the scene
 * component that receives OnApplicationPause, and Awake and OnDestroy keep the shared reference in
 * step.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class ApplicationPauseController : MonoBehaviour
{
    private static ApplicationPauseController sharedInstance;
    private static List<IPauseable> pauseables = new List<IPauseable>();
    private static bool hasCompletedBooting;
    private static bool isPaused;

    public static ApplicationPauseController instance
    {
        get
        {
            if (sharedInstance == null)
            {
                sharedInstance = FindObjectOfType<ApplicationPauseController>();
                if (sharedInstance == null)
                {
                    sharedInstance = new GameObject("ApplicationPauseController").AddComponent<ApplicationPauseController>();
                }
            }

            return sharedInstance;
        }
    }

    public static void registerForPauses(IPauseable pauseable)
    {
        if (pauseable == null || pauseables.Contains(pauseable))
        {
            return;
        }

        pauseables.Add(pauseable);
    }

    public void appDidCompleteBooting()
    {
        hasCompletedBooting = true;
    }

    private void Awake()
    {
        if (sharedInstance == null)
        {
            sharedInstance = this;
        }
    }

    private void OnDestroy()
    {
        if (sharedInstance == this)
        {
            sharedInstance = null;
        }
    }

    private void OnApplicationPause(bool paused)
    {
        // Events before appDidCompleteBooting are ignored, and an event repeating the current
        // state notifies no one.
        if (!hasCompletedBooting || paused == isPaused)
        {
            return;
        }

        isPaused = paused;
        MDebug.LogOrange("[ApplicationPauseController] " + (paused ? "prepareForPause" : "appDidReturnFromPause") + " on " + pauseables.Count + " pauseables");

        // Iterating a copy lets dead entries be removed, and lets pauseables register others,
        // during the loop.
        IPauseable[] toNotify = pauseables.ToArray();
        for (int i = 0; i < toNotify.Length; i++)
        {
            IPauseable pauseable = toNotify[i];
            Object unityObject = pauseable as Object;
            // A destroyed Unity object compares equal to null while its reference is not null, so
            // it is dropped from the list instead of being called; plain C# pauseables are never
            // removed here.
            if (!ReferenceEquals(unityObject, null) && unityObject == null)
            {
                pauseables.Remove(pauseable);
                continue;
            }

            if (paused)
            {
                pauseable.prepareForPause();
            }
            else
            {
                pauseable.appDidReturnFromPause();
            }
        }
    }
}
