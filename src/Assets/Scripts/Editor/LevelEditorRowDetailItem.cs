/*
 * A numeric stepper row for the level editor. reset sets the default, the step size and the texts.
 * The increase, decrease and default buttons go through changeValue, which rounds and shows the
 * value and sends LevelEditorRowDetailItemDidChange up the hierarchy only when the rounded value
 * really changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public sealed class LevelEditorRowDetailItem : MonoBehaviour
{
    public Text titleLabel;
    public Text descriptionLabel;
    public Text valueLabel;
    public Image background;

    public bool doNotifyChanges = true;

    public float currentValue { get; private set; }

    private float defaultValue;
    private float increment = 1f;
    private bool onlyIntegers;

    public void reset(float defaultVal, float current, string itemTitle, string itemDescription, float itemIncrement)
    {
        defaultValue = defaultVal;
        increment = itemIncrement;
        titleLabel.text = itemTitle;
        descriptionLabel.text = itemDescription;
        setCurrent(current);
    }

    public void setOnlyIntegers(bool integersOnly)
    {
        onlyIntegers = integersOnly;
        // Re-applying the current value makes turning on integer mode snap an existing fraction at
        // once.
        setCurrent(currentValue);
    }

    public void setCurrent(float value)
    {
        // In integer mode Mathf.Round sends .5 to the even integer, so 2.5 becomes 2. Otherwise
        // the value is kept to 4 decimals and shown with at most 2: 1.23456 is stored as 1.2346
        // and shown as "1.23".
        currentValue = onlyIntegers ? Mathf.Round(value) : (float)Math.Round(value, 4);
        valueLabel.text = onlyIntegers ? ((int)currentValue).ToString() : currentValue.ToString("0.##");
    }

    public void setImageBackground(Color color)
    {
        background.color = color;
    }

    public void increaseWasPressed()
    {
        changeValue(currentValue + increment);
    }

    public void decreaseWasPressed()
    {
        changeValue(currentValue - increment);
    }

    public void defaultWasPressed()
    {
        changeValue(defaultValue);
    }

    void changeValue(float newValue)
    {
        float previous = currentValue;
        setCurrent(newValue);
        // The comparison happens after rounding, so a step that rounds back to the same value
        // sends nothing. In integer mode with increment 0.4, a press at 2 gives 2.4, which rounds
        // back to 2.
        if (Mathf.Approximately(previous, currentValue))
        {
            return;
        }
        // DontRequireReceiver means no error is raised when no ancestor handles the message.
        SendMessageUpwards("LevelEditorRowDetailItemDidChange", this, SendMessageOptions.DontRequireReceiver);
    }
}
