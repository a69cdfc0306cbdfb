// Stand-in for the game's SocialWrapper, which hands on to the platform's social service (Game Center, Google Play Games), not on this machine: a stand-in where nobody is signed in, so no achievement is loaded or reported.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public static class SocialWrapper
{
    public sealed class LocalUser
    {
        public bool authenticated
        {
            get { return false; }
        }

        public void Authenticate(Action<bool> callback)
        {
            Debug.Log("[SocialWrapper] No social platform here: nobody is signed in");
            if (callback != null)
            {
                callback(false);
            }
        }
    }

    static readonly LocalUser sharedLocalUser = new LocalUser();

    public static LocalUser localUser
    {
        get { return sharedLocalUser; }
    }

    public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
    {
        Debug.Log("[SocialWrapper] No social platform here: no achievement descriptions");
        if (callback != null)
        {
            callback(new IAchievementDescription[0]);
        }
    }

    public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
    {
        Debug.Log("[SocialWrapper] No social platform here: progress of " + achievementID + " is not reported");
        if (callback != null)
        {
            callback(false);
        }
    }
}
