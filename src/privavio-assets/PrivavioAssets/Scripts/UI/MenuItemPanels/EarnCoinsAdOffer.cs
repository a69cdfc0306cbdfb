/*
 * Shows a rewarded-video coin offer only while its cooldown has elapsed and the ad placement is
 * available, and hides it otherwise. Pressing the offer logs the acceptance and asks the ad
 * network for the video, passing a failure callback and a completion callback. Completion restarts
 * the cooldown, grants coins and hides the offer; failure only logs, so the offer stays on screen.
 */
using UnityEngine;

public sealed class EarnCoinsAdOffer : MonoBehaviour
{
    private const string adPlacement = "adPlacement_rewardedVideo_earnCoins";

    public bool tryShowOffer()
    {
        // Either check failing deactivates the panel, so the return value tells the caller whether
        // the offer is visible.
        if (!TimeController.earnCoinsAdCooldownHasElapsed() || !AdNetworkController.adPlacementIsAvailable(adPlacement))
        {
            gameObject.SetActive(false);
            return false;
        }

        gameObject.SetActive(true);
        PiffleAnalyticsController.instance.logEventAdOffered(true, adPlacement);
        return true;
    }

    public void offerWasPressed()
    {
        PiffleAnalyticsController.instance.logEventAdOfferAccepted(adPlacement);
        AdNetworkController.showVideoAdWithWait(adPlacement, adFailed, adWasCompleted);
    }

    private void adFailed()
    {
        MDebug.Log("[EarnCoinsAdOffer] No coins: the video did not complete");
    }

    private void adWasCompleted(int amount)
    {
        // The amount reported by the ad callback is handed to EnvironmentController.intForKey
        // along with a key, and only that lookup's result is awarded.
        int coins = EnvironmentController.intForKey("earn coins with ad amount", amount);
        // The cooldown restarts before the amount check, so a zero result still uses up the offer.
        TimeController.resetEarnCoinsAdCooldown();
        if (coins > 0)
        {
            SingletonMono<PlaytimeOverseer>.instance.awardCoins(coins, false, "earn_coins_ad");
        }

        PiffleAnalyticsController.instance.logEventPostAdAction(true, adPlacement);
        gameObject.SetActive(false);
    }
}
