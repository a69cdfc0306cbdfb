/*
 * Autotest task that, after a wait, closes a panel by pressing the button named like this
 * GameObject, or the CloseButton. The manual action calls CloseButton's handler directly.
 */
using UnityEngine;

public sealed class AutotestJustClose : AutotestTask
{
	public bool						pressOwnPanelToClose = false;

	public override void queueTasks()
	{
		AutotestController.instance.queueWait();
		if(pressOwnPanelToClose == true)
		{
			AutotestController.instance.queueTask(pressPanel);
		} 
		else 
		{
			AutotestController.instance.queueTask(pressClose);
		}
	}

	public override void fillActionList()
	{
		if(pressOwnPanelToClose == true)
		{
			actions.Add(new AutotestAction("[" + name + "]", pressPanel));
		} 
		else 
		{
			actions.Add(new AutotestAction("[CloseButton]", delegate()
				{
					CloseButton.instance.closeButtonWasPressed();
				}));
		}
	}

	void pressPanel()
	{
		pressButtonWithName(name);
	}
}
