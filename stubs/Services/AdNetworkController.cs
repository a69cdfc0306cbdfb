// Stand-in for the game's AdNetworkController, which hands on to the ad networks (no ad network is reachable from this machine): a stand-in where no ad is ever available, so callers take their "unavailable" path; nothing is ever granted.
using System;
using UnityEngine;

public sealed class AdNetworkController
{
    static readonly AdNetworkController sharedInstance = new AdNetworkController();

    Action<bool> pendingInterstitialCompletion;

    public static AdNetworkController instance
    {
        get { return sharedInstance; }
    }

    public static bool isSupportedPlatform
    {
        get { return false; }
    }

    public static bool adPlacementIsAvailable(string placementName)
    {
        return false;
    }

    public static void showVideoAdWithWait(string placementName, Action adFailed, Action<int> adCompleted)
    {
        Debug.Log("[AdNetworkController] No video ad available for " + placementName);
        if (adFailed != null)
        {
            adFailed();
        }
    }

    public static void unlockNoAdsIAP()
    {
        Debug.Log("[AdNetworkController] unlockNoAdsIAP: no ad network here, nothing is granted");
    }

    public void showInterstitial(string placementName, Action<bool> completion)
    {
        Debug.Log("[AdNetworkController] No interstitial available for " + placementName);
        pendingInterstitialCompletion = completion;
        interstitialDidComplete(false);
    }

    public void showInterstitialFromPresentationPanel(string placementName, Action<bool> completion)
    {
        showInterstitial(placementName, completion);
    }

    public void interstitialDidComplete(bool wasShown)
    {
        Action<bool> completion = pendingInterstitialCompletion;
        pendingInterstitialCompletion = null;
        if (completion != null)
        {
            completion(wasShown);
        }
    }
}
