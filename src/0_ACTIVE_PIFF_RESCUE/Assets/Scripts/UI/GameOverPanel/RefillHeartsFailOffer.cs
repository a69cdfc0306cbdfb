/*
 * Offers a rewarded video that refills one life after a failed level. The offer appears only when
 * lives are finite and below the maximum, the ad cooldown has elapsed, and the placement has an
 * ad. A tap logs the acceptance and plays the ad. On completion the cooldown restarts, a life is
 * added, the bar is redrawn and the offer hides, while a failed ad is only logged.
 */
using UnityEngine;

public sealed class RefillHeartsFailOffer : MonoBehaviour
{
    private const string adPlacement = "adPlacement_rewardedVideo_refillLife";

    public LifeDisplayBar lifeBar;

    public bool tryShowOffer()
    {
        LifeController lifeController = SingletonMono<LifeController>.instance;
        if (lifeController == null || lifeController.hasInfiniteLives() || lifeController.livesLeft >= lifeController.maxLives)
        {
            hide();
            return false;
        }

        if (!TimeController.refillLifeAdCooldownHasElapsed() || !AdNetworkController.adPlacementIsAvailable(adPlacement))
        {
            hide();
            return false;
        }

        showOffer();
        return true;
    }

    public void showOffer()
    {
        gameObject.SetActive(true);
        PiffleAnalyticsController.instance.logEventAdOffered(true, adPlacement);
    }

    public void hide()
    {
        gameObject.SetActive(false);
    }

    public void offerWasPressed()
    {
        PiffleAnalyticsController.instance.logEventAdOfferAccepted(adPlacement);
        AdNetworkController.showVideoAdWithWait(adPlacement, adFailed, adWasCompleted);
    }

    private void adFailed()
    {
        MDebug.Log("[RefillHeartsFailOffer] No life: the video did not complete");
    }

    private void adWasCompleted(int amount)
    {
        // The cooldown is restarted only here, so an offer that was shown but not watched leaves
        // the cooldown untouched.
        TimeController.resetRefillLifeAdCooldown();
        LifeController.addLife();
        PiffleAnalyticsController.instance.logEventPostAdAction(true, adPlacement);

        if (lifeBar != null)
        {
            lifeBar.updateLivesDisplay(0);
        }

        hide();
    }
}
