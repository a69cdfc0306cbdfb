/*
 * Drives the options menu. Each time it opens, panelWillMoveIn sets which buttons are shown from
 * the platform, environment flags, purchase state and Facebook login. setButtonSpacing then
 * spreads the visible buttons apart. The other methods are button handlers, mostly opening other
 * panels or logging analytics. The no-ads purchase hides its button as soon as it starts and shows
 * it again only on failure. Restore results are reported in a follow-up panel.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class OptionsPanel : MonoBehaviour
{
    #region EditorVars
    public VerticalLayoutGroup buttonsLayoutGroup;
    public GameObject videoOptionsButton;
    public GameObject otherGamesButton;
    public GameObject restorePurchasesButton;
    public GameObject noAdsButton;
    public Text noAdsLabel;
    public GameObject reportBugButton;

    // Facebook
    public GameObject facebookLogoutButton;
    public GameObject facebookLoginButton;

    public GameObject compassButton;

    public GameObject debugButton;

    public GameObject controlButton;
    public Text controlLabel;

    public Text tokenLabel;
    #endregion

    /// <summary>
    /// Product id for the no-ads purchase. It also serves as the localization key for the button's
    /// label.
    /// </summary>
    public string noAdsIAP = "piffle_no_ads";

    /// <summary>
    /// Hides the button while the purchase is in progress, and re-spaces the list to match.
    /// purchaseBad shows it again. purchaseGood leaves it hidden and unlocks the durable item, so
    /// it stays hidden on the next open.
    /// </summary>
    public void noAdsButtonWasPressed()
    {
        EconomyController.startPurchaseWithWaitUI(noAdsIAP, purchaseGood, purchaseBad);
        noAdsButton.SetActive(false);
        setButtonSpacing();
    }

    public void purchaseBad(string context)
    {
        noAdsButton.SetActive(true);
        setButtonSpacing();
    }

    public void purchaseGood(string context)
    {
        SingletonMono<EconomyController>.instance.unlockDurableItem(noAdsIAP);
    }

    public void panelWillMoveIn()
    {

        // Shown only if there is at least one durable item, and then hidden on Android whatever
        // the count.
        restorePurchasesButton.SetActive(SingletonMono<EconomyController>.instance.durableItemDefinitionCount() > 0);

        if (EnvironmentController.marketplace() == EnvironmentMarketplace.Android)
        {
            restorePurchasesButton.SetActive(false);
        }

        // No Ads
        if (!AdNetworkController.isSupportedPlatform || !EnvironmentController.boolForKey("enable no ads iap", false) ||
            SingletonMono<EconomyController>.instance.durableItemIsUnlocked(noAdsIAP))
        {
            noAdsButton.SetActive(false);
        }
        else
        {
            noAdsButton.SetActive(true);
            noAdsLabel.text = LocalizationController.stringForKey(noAdsIAP) + "\n" + EconomyController.priceStringForItem(noAdsIAP);
        }

        // Facebook
        facebookLogoutButton.SetActive(FacebookWrapper.canShowFacebookUI() && FacebookWrapper.isLoggedIn());
        facebookLoginButton.SetActive(FacebookWrapper.canShowFacebookUI() && !FacebookWrapper.isLoggedIn());

        videoOptionsButton.SetActive(false);

        updateDeviceTokenLabel();

        updateControlButton();
        updateCompassButton();
        debugButton.SetActive(EnvironmentController.boolForKey("showDebugButtons", false));

        setButtonSpacing();
    }

    private void updateCompassButton()
    {
        // A missing EventsController counts as no active map event, so the compass button is
        // shown.
        bool mapEventIsActive = (SingletonMono<EventsController>.instance != null && SingletonMono<EventsController>.instance.mapEventIsActive());
        if (mapEventIsActive)
        {
            compassButton.SetActive(false);
        }
        else
        {
            compassButton.SetActive(true);
        }
    }

    private void updateDeviceTokenLabel()
    {
        if (tokenLabel != null)
        {
            tokenLabel.text = string.Empty;
        }
        if (tokenLabel != null)
        {
            tokenLabel.text = SingletonMono<PushNotificationController>.instance.FirebaseDeviceToken;
        }
    }

    /// <summary>
    /// The label shows the current control style. The button appears only when the style-changing
    /// flag is on.
    /// </summary>
    private void updateControlButton()
    {
        controlButton.SetActive(EnvironmentController.boolForKey("enable aiming style changing", false));
        if (DragInput.UseForwardControlStyle)
        {
            controlLabel.text = LocalizationController.stringForKey("menu_forward_control");
        }
        else
        {
            controlLabel.text = LocalizationController.stringForKey("menu_reverse_control");
        }
    }

    /// <summary>
    /// Flips the control style and refreshes the label right away.
    /// </summary>
    public void controlButtonWasPressed()
    {
        DragInput.UseForwardControlStyle = !DragInput.UseForwardControlStyle;
        updateControlButton();
        PiffleAnalyticsController.instance.logNonCriticalEvent("OPTIONS_CONTROL");
    }

    public void videoOptionsButtonWasPressed()
    {
        MenuController.showUI("OptionsVideoMenu", null);
    }

    public void otherGamesWasPressed()
    {
        MenuController.showUI("OtherGamesPanel", null);
        PiffleAnalyticsController.instance.logNonCriticalEvent("OPTIONS_OTHERGAMES");
    }

    public void restoreButtonWasPressed()
    {
        SingletonMono<EconomyController>.instance.restorePurchases(restoreComplete);
    }

    private void restoreComplete(bool success)
    {
        MDebug.LogYellow("RESTORE COMPLETE IN OPTIONS " + success);
        // The result panel is shown 0.1 s after the restore callback.
        AnimationHelper.playAfterDelay(this, 0.1f, () =>
        {
            if (success)
            {
                RestoreCompletePanel.showRestoreCompletePanel(null);
            }
            else
            {
                PurchaseErrorPanel.showErrorPanel(null);
            }
        });
    }

    public void achievementButtonWasPressed()
    {
        MenuController.showUI("AchievementPanel", null);
    }

    public void creditsButtonWasPressed()
    {
        MenuController.showUI("Credits", null);
        PiffleAnalyticsController.instance.logNonCriticalEvent("OPTIONS_CREDITS");
    }

    public void facebookLogoutWasPressed()
    {
        FacebookWrapper.logout();
        MenuController.clearToMain();
    }

    public void facebookLoginWasPressed()
    {
        MenuController.showUI("FacebookNotLoggedInPanel", null);
    }

    public void compassWasPressed()
    {
        MenuController.showUI("CompassPanel", null);
    }


    /// <summary>
    /// Counts children whose own active flag is set (activeSelf), then spacing = 20 * (6 - count).
    /// With 4 visible, spacing is 40. With 6 it is 0, and with 8 it is -40, pulling buttons closer
    /// together.
    /// </summary>
    private void setButtonSpacing()
    {
        var activeObjectCount = buttonsLayoutGroup.transform.childCount;
        var incrementer = 0;
        for (int i = 0; i < activeObjectCount; i++)
        {
          if (buttonsLayoutGroup.transform.GetChild(i).gameObject.activeSelf)
          {
              incrementer++;
          }
        }

        buttonsLayoutGroup.spacing = 20 * (6 - incrementer);
    }
}
