/*
 * Plays the opening animatic and hands control back through a completion callback. The callback
 * arrives as the panel context and runs once the panel has moved out. The player skips in two
 * taps: the first tap arms skipping and shows the prompt 0.35 s later, and the second tap hides
 * the panel. Each tap is ignored if it comes within 0.8 s of the panel moving in or of the last
 * accepted tap. The animation can also end the panel itself through completeSequenceFromAnimation.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public sealed class OpeningAnimaticPanel : MonoBehaviour, IPointerClickHandler
{
    #region EditorConfig
    public TapToContinue continueBits;
    #endregion EditorConfig

    private Action completion;
    /// <summary>
    /// Starts at MaxValue, so the elapsed time is negative and taps are ignored until
    /// panelWillMoveIn sets it.
    /// </summary>
    private float timePanelMovedIn = float.MaxValue;
    private bool canContinue = false;
    public Animator openingAnimator;

    public static void ShowOpeningAnimaticPanel(Action complete)
    {
        MenuController.showUI("OpeningAnimaticPanel", complete);
    }

    public void setPanelContext(object context)
    {
        completion = context as Action;
    }

    public void panelWillMoveIn()
    {
        timePanelMovedIn = Time.timeSinceLevelLoad;
        continueBits.setVisible(false);
        canContinue = false;

        PiffleAnalyticsController.instance.logEventOnboardingStep(1, "begin_animatic", "v3");
        // Animation layer 1 starts switched off. turnAnimationLayerOn and turnAnimationLayerOff
        // set a layer's weight to 1 or 0.
        turnAnimationLayerOff(1);
    }

    void Update()
    {
        // Playback speed is held at 0 while SaveGamePanel is showing, which freezes the animatic
        // under it.
        var settingsPanelIsShowing = MenuController.panelIsShowing("SaveGamePanel");
        if (openingAnimator.isInitialized)
        {
            openingAnimator.SetFloat("animationSpeed", settingsPanelIsShowing ? 0f : 1f);
        }
    }

    public void panelWillMoveOut()
    {
        PiffleAnalyticsController.instance.logEventOnboardingStep(2, "end_animatic", "v3");
    }

    public void panelDidMoveOut()
    {
        completion();
    }

    /// <summary>
    /// Example: the panel moves in at 0.0. A tap at 0.5 is ignored, and a tap at 1.0 arms skipping,
    /// resets the timer to 1.0 and shows the prompt at 1.35. A tap at 1.5 is ignored (0.5 &lt;
    /// 0.8), and a tap at 1.9 hides the panel.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (Time.timeSinceLevelLoad - timePanelMovedIn < 0.8f)
        {
            return;
        }

        if (canContinue)
        {
            StopAllCoroutines();
            MenuController.hideUI("OpeningAnimaticPanel");
        }
        else
        {
            AnimationHelper.playAfterDelay(this, 0.35f, () =>
            {
                continueBits.setVisible(true);
                canContinue = true;
            });
            timePanelMovedIn = Time.timeSinceLevelLoad;
        }
    }

    public void turnAnimationLayerOn(int index)
    {
        openingAnimator.SetLayerWeight(index, 1);
    }

    public void turnAnimationLayerOff(int index)
    {
        openingAnimator.SetLayerWeight(index, 0);
    }

    public void completeSequenceFromAnimation()
    {
        MenuController.hideUI("OpeningAnimaticPanel");
    }
}
