/*
 * Draws a horizontal fill bar: setFillValue sizes the front rect to a fraction of the back rect's
 * width and shifts it left by half the unfilled width, which keeps the left edges lined up when
 * both rects are centred. The int overload also writes a current/total label; the float overload
 * clears it, so the label is written after that call.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class BasicFillImageRectangle : MonoBehaviour
{
    public RectTransform imageBack;
    public RectTransform imageFront;
    public Text amountLabel;
    private Vector3 pos;

    public void setFillValue(int current, int total)
    {
        // A zero total shows an empty bar and leaves the label cleared.
        if (total == 0)
        {
            this.setFillValue(0);
            return;
        }

        this.setFillValue( ((float)(current) / (float)(total)) );

        if (this.amountLabel != null)
        {
            this.amountLabel.text = current + "/" + total;
        }
    }

    public void setFillValue(float percent)
    {
        //Get the original image size
        var backWidth = (this.imageBack.rect.size.x);

        //Get the new size
        var newWidth = backWidth * percent;

        //Set the new size
        this.imageFront.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal , newWidth);

        //Shift the new resized element
        var diff =  backWidth - newWidth;
        // Example: a back width of 200 at 0.25 gives width 50, unfilled width 150, and x equal to
        // the back's x minus 75.
        this.pos = this.imageFront.localPosition;
        this.pos.x = this.imageBack.localPosition.x - (diff / 2);
        this.imageFront.localPosition = this.pos;

        this.show(true);

        if (this.amountLabel != null)
        {
            this.amountLabel.text = string.Empty;
        }
    }

    public float xOffsetForValue(int current, int total)
    {
        return this.xOffsetForPercent( ((float)(current) / (float)(total)) );
    }

    public float xOffsetForPercent(float percent)
    {
        var backWidth = (this.imageBack.rect.size.x);

        var newWidth = backWidth * percent;
        var diff =  backWidth - newWidth;
        // Returns the unfilled width minus half the back width: with width 200, 0.25 gives 50, 1
        // gives -100 and 0 gives 100.
        return ((backWidth / 2) - diff) * -1;
    }

    public void show(bool doShow)
    {
        this.imageBack.gameObject.SetActive(doShow);
        this.imageFront.gameObject.SetActive(doShow);
    }
}
