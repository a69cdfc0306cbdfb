/*
 * Awards a world's selfie and shows a panel with the world's title and selfie image, calling an
 * optional completion once the panel has moved out. awardSelfie marks the world completed if it
 * was not, then passes the world ID and completion to the menu controller; setPanelContext reads
 * them back and fills the panel through forceWorldChange. A tap pops the panel only once, and
 * panelDidMoveOut clears completion before running it so it cannot run twice.
 */
using System;
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

public sealed class SelfieAwardPanel : MonoBehaviour
{
    public Text titleLabel;
    public SVGImage selfieImage;

    private Action completion;
    private bool debounce;

    public static void awardSelfie(string worldID, Action completion = null)
    {
        LevelController levelController = SingletonMono<LevelController>.instance;
        WorldMeta theWorld = levelController.worldWithID(worldID);
        if (theWorld == null)
        {
            MDebug.LogError("[SelfieAwardPanel] No world '" + worldID + "' to award a selfie for");
            // An unknown world still runs completion, so the caller's flow carries on with no
            // panel shown.
            if (completion != null)
            {
                completion();
            }
            return;
        }

        // A world already completed is not completed again, but the panel still shows.
        if (!levelController.worldIsCompleted(theWorld.worldID))
        {
            MDebug.Log("[SelfieAwardPanel] Selfie awarded for " + theWorld.worldID);
            levelController.worldDidComplete(theWorld);
        }

        Dictionary<string, object> context = new Dictionary<string, object>();
        context["worldID"] = theWorld.worldID;
        context["completion"] = completion;
        MenuController.showUI("SelfieAwardPanel", context);
    }

    public void setPanelContext(object context)
    {
        Dictionary<string, object> contextSetup = context as Dictionary<string, object>;
        if (contextSetup == null)
        {
            return;
        }

        completion = contextSetup["completion"] as Action;
        forceWorldChange(contextSetup["worldID"] as string);
    }

    public void forceWorldChange(string worldID)
    {
        WorldMeta theWorld = SingletonMono<LevelController>.instance.worldWithID(worldID);
        if (theWorld == null)
        {
            MDebug.LogError("[SelfieAwardPanel] No world '" + worldID + "'");
            return;
        }

        if (titleLabel != null)
        {
            titleLabel.text = theWorld.localizedTitle();
        }

        if (selfieImage != null)
        {
            selfieImage.vectorGraphics = SvgLibrary.svgWithName(theWorld.selfieSvgName);
        }
    }

    public void panelWillMoveIn()
    {
        // debounce is reset each time the panel moves in, so the first tap closes it again.
        debounce = false;
        CloseButton.show(false);
        SoundController.playSoundEvent("UI_Whoosh_Reward");
    }

    public void panelDidTap()
    {
        if (debounce)
        {
            return;
        }
        debounce = true;

        MenuController.popUI();
    }

    public void panelDidMoveOut()
    {
        Action done = completion;
        completion = null;
        if (done != null)
        {
            done();
        }
    }
}
