/*
 * Shows a double through FastLossyDoubleToString in one of three label layouts. The formatter is
 * built on first use from valueAloneCutoff and then reused; clearFLDTS drops it so the next update
 * rebuilds it. Without a number name, only valueLabelAlone shows the digits; with one,
 * useSingleLabel still shows the digits alone, and otherwise valueLabel and numberNameLabel show
 * digits and name. Every label is null-checked, so any of them may be left unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class BigNumberDisplay : MonoBehaviour
{
    public Text valueLabel;
    public Text numberNameLabel;
    public Text valueLabelAlone;
    public bool useSingleLabel;
    /// <summary>
    /// Read only when the formatter is built, so a change takes effect after clearFLDTS.
    /// </summary>
    public double valueAloneCutoff = 1000000;

    private FastLossyDoubleToString fldToString;

    public void clearFLDTS()
    {
        fldToString = null;
    }

    public void updateBigNumber(double theNumber)
    {
        if (fldToString == null)
        {
            fldToString = new FastLossyDoubleToString(valueAloneCutoff, 3);
        }
        fldToString.setDouble(theNumber);

        if (!fldToString.needsName)
        {
            if (valueLabel != null)
            {
                valueLabel.gameObject.SetActive(false);
            }
            if (valueLabelAlone != null)
            {
                valueLabelAlone.gameObject.SetActive(true);
            }
            if (numberNameLabel != null)
            {
                numberNameLabel.gameObject.SetActive(false);
            }

            if (valueLabelAlone != null)
            {
                valueLabelAlone.text = fldToString.digits();
            }
            return;
        }

        if (useSingleLabel)
        {
            if (valueLabelAlone != null)
            {
                valueLabelAlone.text = fldToString.digits();
            }
            if (valueLabelAlone != null)
            {
                valueLabelAlone.gameObject.SetActive(true);
            }
            if (valueLabel != null)
            {
                valueLabel.gameObject.SetActive(false);
            }
            if (numberNameLabel != null)
            {
                numberNameLabel.gameObject.SetActive(false);
            }
            return;
        }

        if (valueLabel != null)
        {
            valueLabel.text = fldToString.digits();
            if (valueLabelAlone != null)
            {
                // The hidden single label is kept in step with the digits shown in valueLabel.
                valueLabelAlone.text = valueLabel.text;
            }
        }
        if (numberNameLabel != null)
        {
            numberNameLabel.text = fldToString.numberName();
        }
        if (valueLabelAlone != null)
        {
            valueLabelAlone.gameObject.SetActive(false);
        }
        if (valueLabel != null)
        {
            valueLabel.gameObject.SetActive(true);
        }
        if (numberNameLabel != null)
        {
            numberNameLabel.gameObject.SetActive(true);
        }
    }
}
