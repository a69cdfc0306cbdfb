/*
 * Replaces the button's onClick with a wrapper that forwards clicks to the original listeners at
 * most once per debounceTime seconds.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public sealed class ButtonDebouncer : MonoBehaviour 
{
	public float debounceTime = 0.5f;
	float lastClickedTime;
	Button theButton;
	Button.ButtonClickedEvent theButtonEvent;

	void Start () 
	{
		theButton = GetComponent<Button>();
		theButtonEvent = theButton.onClick;
        theButton.onClick = new Button.ButtonClickedEvent();
		theButton.onClick.AddListener(buttonWasPressed);
	}
	
    public void buttonWasPressed()
    {
        // lastClickedTime starts at 0, so clicks within debounceTime of a level load are ignored.
        if (Time.timeSinceLevelLoad - lastClickedTime < debounceTime)
        {
            return;
        }

        theButtonEvent.Invoke();
        lastClickedTime = Time.timeSinceLevelLoad;
    }
}
