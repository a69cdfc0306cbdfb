/*
 * An autotest task for a button-based selection screen. It registers a scroll and a press action
 * for each available button plus three selector actions. It can press a random button, the next
 * button whose action key matches a prefix, or a random match. Buttons whose names appear in
 * exclusionList, compared case-insensitively, are left out of both the action list and the random
 * pick.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class AutotestCharacterSelect : AutotestTask
{
    public List<string> exclusionList = new List<string>();
	public string iterationPrefix = "none";
	/// <summary>
	/// Persists across calls, so repeated next-prefix picks rotate through the matches.
	/// </summary>
	private int lastActionIndex = -1;
	private List<AutotestAction> pickListActions = new List<AutotestAction>(8);
	List<Button> pickListButtons = new List<Button>(8);

	public override void queueTasks()
	{
		SingletonMono<AutotestController>.instance.queueWait();
		// Queues a wait, one random press, then another wait on the controller.
		SingletonMono<AutotestController>.instance.queueTask(pickButton);
		SingletonMono<AutotestController>.instance.queueWait();
	}

	public void nextActionThatMatchesPrefix()
	{
		pickListActions.Clear();
		// Matching checks every registered action, the three selector actions included, against
		// the lowered prefix.
		for(int i = 0; i < actions.Count; i++)
		{
			if(actions[i].keyToLowered.StartsWithFast(iterationPrefix.ToLower()))
			{
				MDebug.LogWhite("these match: " + actions[i].keyToLowered + " " + iterationPrefix.ToLower());
				pickListActions.Add(actions[i]);
			}
		}

		MDebug.LogWhite("FOUND ACTIONS: " + pickListActions.Count);

		if(pickListActions.Count == 0)
		{
			AutotestController.logActionError("Cannot find item that matches prefix: " + iterationPrefix);
			return;
		}

		// A single match is performed without advancing lastActionIndex.
		if(pickListActions.Count == 1)
		{
			pickListActions[0].performAction();
		}
		else
		{
			// Round robin: with three matches the index goes 0, 1, 2, 0 across calls, and it wraps
			// to 0 if the match count has shrunk below it.
			lastActionIndex++;
			if(lastActionIndex >= pickListActions.Count)
			{
				lastActionIndex = 0;
			}

			AutotestAction action = pickListActions[lastActionIndex];
			action.performAction();
		}
	}

	public void randomActionThatMatchesPrefix()
	{
		pickListActions.Clear();
		for (int i = 0; i < actions.Count; i++)
		{
			if (actions[i].keyToLowered.StartsWithFast(iterationPrefix.ToLower()))
			{
				MDebug.LogWhite("these match: " + actions[i].keyToLowered + " " + iterationPrefix.ToLower());
				pickListActions.Add(actions[i]);
			}
		}

		MDebug.LogWhite("FOUND ACTIONS: " + pickListActions.Count);

		if (pickListActions.Count == 0)
		{
			AutotestController.logActionError("Cannot find item that matches prefix: " + iterationPrefix);
			return;
		}

		AutotestAction action = pickListActions.PickRandom();
		action.performAction();
	}

	public override void fillActionList()
	{
		actions.Add(new AutotestAction("Pick Random Button", pickButton));
		actions.Add(new AutotestAction("Next Prefix Button", nextActionThatMatchesPrefix));
		actions.Add(new AutotestAction("Random Prefix Button", randomActionThatMatchesPrefix));

		List<Button> list = AutotestController.currentlyAvailableButtons(gameObject);
		for (int i = 0; i < list.Count; i++)
		{
			if (excludeButton(list[i]))
			{
				continue;
			}
			Button thebutton = list[i];
			// thebutton is a fresh variable on each iteration, so each lambda targets its own
			// button rather than the last one in the list.
			actions.Add(new AutotestAction("Scroll To [" + thebutton.name + "]", () =>
			{
				scrollToButton(thebutton);
			}));

			actions.Add(new AutotestAction("[" + thebutton.name + "]", () =>
			{
				pressButton(thebutton);
			}));
		}
	}

	void scrollToButton(Button thebutton)
	{

	}

    bool excludeButton(Button theButton)
    {
        // An exact name match after lowering both sides: "Back" excludes a button named "back" but
        // not "BackButton".
        string compare = theButton.name.ToLower();
        for (int i = 0; i < exclusionList.Count; i++)
        {
            if (exclusionList[i].ToLower() == compare)
            {
                return true;
            }
        }

        return false;
    }

	public void pickButton()
	{
		pickListButtons.Clear();

		List<Button> list = AutotestController.currentlyAvailableButtons(gameObject);
		for (int i = 0; i < list.Count; i++)
		{
			if (excludeButton(list[i]))
			{
				continue;
			}
			pickListButtons.Add(list[i]);
		}

		pressButton(pickListButtons.PickRandom());
	}

}
