/*
 * Base for autotest tasks. Subclasses implement queueTasks and fill the protected actions list in
 * fillActionList, and actionsAvailable returns that list rebuilt on each call. The button helpers
 * send presses through the AutotestController singleton and log instead of pressing when no button
 * is found.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class AutotestTask : MonoBehaviour
{
	protected List<AutotestAction> actions = new List<AutotestAction>();

	public abstract void queueTasks();

	public abstract void fillActionList();

	public List<AutotestAction> actionsAvailable()
	{
		// The list is cleared before each fill, so it shows only the current actions. Callers get
		// the same list instance, which the next call overwrites.
		actions.Clear();
		fillActionList();
		return actions;
	}

	public void pressButton(Button theButton)
	{
		if (theButton == null)
		{
			MDebug.LogOrange("[AutotestTask] " + name + " has no button to press");
			return;
		}
		AutotestController.resetActionInterval(0.35f);
		SingletonMono<AutotestController>.instance.pressFingerDownOnButton(theButton);
	}

	public void pressButtonWithName(string buttonName)
	{
		pressButton(SingletonMono<AutotestController>.instance.getButton(buttonName, true));
	}

	public void pressClose()
	{
		CloseButton closer = SingletonMono<CloseButton>.instance;
		// The CloseButton singleton's button is used when it is active in the hierarchy; otherwise
		// a button named "CloseButton" is looked up.
		if (closer != null && closer.closeButton != null && closer.closeButton.activeInHierarchy)
		{
			pressButton(closer.closeButton.GetComponent<Button>());
			return;
		}
		pressButtonWithName("CloseButton");
	}
}
