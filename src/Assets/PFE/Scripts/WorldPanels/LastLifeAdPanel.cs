/*
 * Offers a rewarded video before a level while the life bar shows zero lives. showLastLifeAdPanel
 * packs level number, revision and map into a dictionary for MenuController, and setPanelContext
 * reads them back. Move-in logs the offer and poses the character, which waves after a short
 * delay. A completed ad starts the stored level and logs the post-ad action, while a failed ad
 * closes the panel like Cancel.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class LastLifeAdPanel : MonoBehaviour {
    public LifeDisplayBar lifeBar = null;
    public Animator animatorController = null;

    private int level = 0;
    private string revision = null;
    private string map = null;

    public static void showLastLifeAdPanel(int levelNumber, string rev = "", string map = "")
    {
        var contextSetup = new Dictionary<string, object>();
        contextSetup["levelNumber"] = levelNumber;
        contextSetup["levelRevision"] = rev;
        contextSetup["map"] = map;

        MenuController.showUI("LastLifeAdPanel", contextSetup);
    }

    public void setPanelContext(object context)
    {
        Dictionary<string, object> contextSetup = context as Dictionary<string, object>;
        // The unboxing cast requires an int under levelNumber, which showLastLifeAdPanel always
        // stores.
        level = (int)contextSetup["levelNumber"];
        revision = contextSetup["levelRevision"] as string;
        map = contextSetup["map"] as string;
    }

    public void panelWillMoveIn()
    {
        lifeBar.updateLivesDisplay(0);
        PiffleAnalyticsController.instance.logEventAdOffered(true, "adPlacement_rewardedVideo_activateLastLife");

        animatorController.CrossFade("Character_UI_WaveHelloStatic", 0.1f);
    }

    public void panelDidMoveIn()
    {
        // Replaces the static pose set in panelWillMoveIn with the animated wave after 0.75
        // seconds.
        AnimationHelper.playAfterDelay(this, 0.75f, () =>
        {
            animatorController.CrossFade("Character_UI_WaveHello", 0.05f);
        });
    }

    public void watchAdWasPressed()
    {
        AdNetworkController.showVideoAdWithWait("adPlacement_rewardedVideo_activateLastLife", adFailed, adWasCompleted);
    }

    public void cancelWasPressed()
    {
        if (CloseButton.instance != null)
        {
            CloseButton.instance.closeButtonWasPressed();
        }
    }

    private void adWasCompleted(int amount)
    {
        // Uses the level, revision and map read in setPanelContext.
        MapPanel.forceStartLevel(level, revision, map);
        PiffleAnalyticsController.instance.logEventPostAdAction(true, "adPlacement_rewardedVideo_activateLastLife");
    }

    private void adFailed()
    {
        // A failed ad ends the offer the same way Cancel does.
        cancelWasPressed();
    }
}
