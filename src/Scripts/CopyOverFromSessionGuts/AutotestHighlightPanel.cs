/*
 * Autotest task that, after a wait, presses one randomly chosen Button among this object's
 * children; the manual "Continue" action does the same.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public sealed class AutotestHighlightPanel : AutotestTask
{
	public override void queueTasks()
	{
		AutotestController.instance.queueWait();
		AutotestController.instance.queueTask(pickButton);
		AutotestController.instance.queueWait();
	}

	public override void fillActionList()
	{
		actions.Add(new AutotestAction("Continue", pickButton));
	}

	public void pickButton()
	{
		List<Button> buttons = new List<Button>(GetComponentsInChildren<Button>());

		for(int i = 0; i < buttons.Count; i++)
		{
			// Logs every candidate's name before the pick.
			MDebug.LogGreen("BUTTONS: " + buttons[i].name);
		}

		pressButton(buttons.PickRandom());
	}
}
