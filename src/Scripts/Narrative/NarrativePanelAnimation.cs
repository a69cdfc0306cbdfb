/*
 * Plays a flip-book by showing one frame object at a time. It advances with Invoke every 1/fps
 * seconds, optionally after a start delay, and when the loops are used up it starts nextAnimation,
 * if one is set.
 */
using UnityEngine;

public sealed class NarrativePanelAnimation : MonoBehaviour
{
    public GameObject[] frames;
    public float fps = 1f;
    public int loops = 1;
    public float startDelay;
    public NarrativePanelAnimation nextAnimation;

    #region private
    private int loopCount;
    private int panelIndex;
    #endregion

    public void startPanelAnimation()
    {
        // Cancelling pending invokes lets a restart replace a running sequence instead of running
        // two timers at once.
        CancelInvoke();
        if (startDelay > 0)
        {
            Invoke("startStuff", startDelay);
            return;
        }
        startStuff();
    }

    private void startStuff()
    {
        loopCount = 0;
        panelIndex = 0;
        setPanel(panelIndex);
        Invoke("moveToNextPanel", 1f / fps);
    }

    private void moveToNextPanel()
    {
        //advance the panel
        panelIndex++;

        //loop if necessary
        if (panelIndex >= frames.Length)
        {
            loopCount++;
            panelIndex = 0;
        }

        //are we done?
        if (loopCount > loops)
        {
            moveToNextAnimation();
            return;
        }

        //show the new panel
        setPanel(panelIndex);
        Invoke("moveToNextPanel", 1f / fps);
    }

    private void moveToNextAnimation()
    {
        if (nextAnimation == null)
        {
            return;
        }
        nextAnimation.startPanelAnimation();
    }

    private void setPanel(int index)
    {
        // Exactly one frame stays active. An index outside the array, if passed, would hide them
        // all.
        for (int i = 0; i < frames.Length; i++)
        {
            frames[i].gameObject.SetActive(i == index);
        }
    }
}
