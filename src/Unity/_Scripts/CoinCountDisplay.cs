/*
 * Keeps a label showing the coin count, updated by the "CoinCountDidChange" notification while the
 * component is enabled, and can animate the label counting up.
 */
using UnityEngine;
using UnityEngine.UI;


public sealed class CoinCountDisplay : MonoBehaviour
{
    public Text label;
    public bool waitToIncrement = false;

    private void OnEnable()
    {
        NotificationServer.instance.addObserver(this.gameObject, "CoinCountDidChange", updateCount);

        // With waitToIncrement set, the label keeps its old text until the first notification or a
        // call to lerpCount.
        if (!waitToIncrement)
        {
            // Falls back to 0 when the overseer instance is missing.
            updateCount(SingletonMono<PlaytimeOverseer>.instance?.coinCount ?? 0);
        }
    }

    private void OnDisable()
    {
        NotificationServer.instance.removeObserver(this.gameObject, "CoinCountDidChange");
    }

    public void updateCount(object note)
    {
        // A null note shows "0"; otherwise the note must be a boxed int, which is shown with
        // thousands separators.
        if (note == null)
        {
            label.text = "0";
            return;
        }

        int total = (int)note;
        label.text = total.ToString("N0");
    }

    public void lerpCount(int count, float time)
    {
        int lerpCoinCount = 0;

        label.rectTransform.localScale = Vector3.one;

        AnimationHelper.lerpMe(this, time, delegate (float alpha)
        {
            // Counts from the current coin total up to that total plus count while growing the
            // label scale from 1.1 to 1.25; afterwards a 0.1-second lerp eases the scale back
            // toward 1. coinCount is read on every step, so the range shifts if the total changes
            // during the animation.
            lerpCoinCount = (int)Mathf.Lerp(SingletonMono<PlaytimeOverseer>.instance.coinCount, SingletonMono<PlaytimeOverseer>.instance.coinCount + count, alpha);
            label.rectTransform.localScale = Vector3.Lerp(Vector3.one * 1.1f, Vector3.one * 1.25f, alpha);
            label.text = lerpCoinCount.ToString("N0");
            return;
        }, delegate
        {
            AnimationHelper.lerpMe(this, 0.1f, delegate(float alpha)
            {
                label.rectTransform.localScale = Vector3.Lerp(label.rectTransform.localScale, Vector3.one, alpha);
            });
        });
    }
}
