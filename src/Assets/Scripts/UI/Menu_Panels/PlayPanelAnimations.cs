/*
 * Intro panel that hides its TapToContinue prompt on move-in, starts every non-null starting
 * animation, and shows the prompt again after allowedTapDelay seconds. Taps arriving sooner are
 * ignored. A later tap pops the UI and runs the Action passed as context, then clears it so it
 * runs at most once.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using I2.Loc;

public sealed class PlayPanelAnimations : MonoBehaviour
{
    Action completion;
    public NarrativePanelAnimation[] startingAnimations;
    float timePanelMovedIn;
    public float allowedTapDelay = 1.0f;


    public void setPanelContext(object context)
    {
        // Becomes null when the context is not an Action, and then a tap only pops the UI.
        completion = context as Action;
    }
    
    public void panelDidMoveIn()
    {
        var tapper = GetComponent<TapToContinue>();
        if (tapper != null)
        {
            tapper.setVisible(false);
        }
        for (int i = 0; i < startingAnimations.Length; i++)
        {
            if (startingAnimations[i] != null)
            {
                startingAnimations[i].startPanelAnimation();
            }
        }

        timePanelMovedIn = Time.timeSinceLevelLoad;
        AnimationHelper.playAfterDelay(this, allowedTapDelay, () => {
            if (tapper != null)
            {
                tapper.setVisible(true);
            }
        });
    }

    public void panelDidTap()
    {
        // Uses the same clock as the delayed prompt, so a tap counts only once the prompt could be
        // visible.
        if (Time.timeSinceLevelLoad - timePanelMovedIn < allowedTapDelay)
        {
            return;
        }
        MenuController.popUI();

        completion?.Invoke();
        completion = null;
    }
}
