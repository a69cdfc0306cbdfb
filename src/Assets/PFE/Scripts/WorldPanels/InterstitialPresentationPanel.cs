/*
 * Wraps an interstitial ad in a panel. presentInterstitial packs the placement ID and a completion
 * callback into a dictionary for MenuController, and setPanelContext reads them back. On move-in
 * the panel shows its pre-ad content, waits two seconds and asks AdNetworkController to show the
 * ad. adDidReturn then swaps to the post-ad content, shows the close button and may show a starter
 * pack offer. The completion callback gets the ad result at most once, from panelDidMoveOut or
 * from shopWasPressed, whichever runs first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class InterstitialPresentationPanel : MonoBehaviour
{
	public GameObject preAdStuff = null;
	public GameObject postAdStuff = null;
    /// <summary>
    /// Set to null after its first call, so the second of panelDidMoveOut and shopWasPressed does
    /// not report again.
    /// </summary>
    private Action<bool> completion = null;
    private string placementID = null;
    [Header("Starter Pack")]
    public ShopBundleButton starterPack = null;
    private bool adDidSucceed = false;

    public static void presentInterstitial(string placementID, Action<bool> panelComplete)
    {
        var setup = new Dictionary<string, object>();
        setup["placementID"] = placementID;
        setup["panelComplete"] = panelComplete;

        MenuController.showUI("InterstitialPresentationPanel", setup);
    }

    public void setPanelContext(object context)
    {
        var contextSetup = context as Dictionary<string, object>;
        placementID = contextSetup["placementID"] as string;
        completion = contextSetup["panelComplete"] as Action<bool>;
    }

	public void panelWillMoveIn()
	{
        CloseButton.show(false);
        // Reset on every move-in, so the result is false unless the ad returns success during this
        // showing.
        adDidSucceed = false;
		preAdStuff.SetActive(true);
		postAdStuff.SetActive(false);
	}
	
	public void panelDidMoveIn()
	{
        // The only way to be here, there HAS to be an interstitial ready to show
        AnimationHelper.playAfterDelay(this, 2.0f, showInterstitial);
    }

    private void showInterstitial()
    {
        AdNetworkController.instance.showInterstitialFromPresentationPanel(placementID, adDidReturn);
    }

    /// <summary>
    /// Runs the successful post-ad path without showing an ad.
    /// </summary>
    public void fakeReturn() {
        adDidReturn(true);
    }

    private void adDidReturn(bool success)
    {
		preAdStuff.SetActive(false);
		postAdStuff.SetActive(true);
		CloseButton.show(true);
        tryShowStarterPack();
        // Stored after the UI swap; if the panel leaves before the ad returns, the callback
        // receives the false set in panelWillMoveIn.
        adDidSucceed = success;
    }

    public void panelDidMoveOut()
    {
        if (completion != null)
        {
            completion(adDidSucceed);
        }
        completion = null;
    }

    public void shopWasPressed() {
        if (completion != null) {
            completion(adDidSucceed);
        }
        completion = null;
        BottomBar.instance.shopButtonWasPressed();
    }

    /// <summary>
    /// Returns true only when an active starter pack item exists and is shown; with no button
    /// assigned, nothing is changed.
    /// </summary>
    private bool tryShowStarterPack() {
        if (starterPack == null) { return false; }
        var starterPackItem = EconomyController.getActiveStarterPack();
        MDebug.LogGreen("starterPackItem " + starterPackItem);
        if (starterPackItem != null) {
            starterPack.theItem = starterPackItem;
            starterPack.resetDisplay();
            starterPack.gameObject.SetActive(true);
            return true;
        } else {
            starterPack.gameObject.SetActive(false);
            return false;
        }
    }
}
