/*
 * Autotest task for the gameplay screen. queueTasks queues one automatic throw between two waits.
 * fillActionList offers that throw, an autoplay mode, and a press of each button currently
 * available under this object. A throw waits for drag input to be ready and then hands off to the
 * aim helper, with isThrowing blocking overlapping throws. Autoplay switches the controller to
 * scripted autoplay, and Update or OnDisable switch it back to scripted mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class AutotestPlayGame : AutotestTask
{
	public AutotestAimHelper aimHelper;
	public float secondsToWaitForThrow = 10f;

	private bool isThrowing;
	private bool autoplayingTilPanelChange;

	public override void queueTasks()
	{
		SingletonMono<AutotestController>.instance.queueWait();
		SingletonMono<AutotestController>.instance.queueTask(autoThrowSingle);
		SingletonMono<AutotestController>.instance.queueWait();
	}

	public override void fillActionList()
	{
		actions.Add(new AutotestAction("AutoThrowSingle", autoThrowSingle));
		actions.Add(new AutotestAction("Autoplay til panel Change", autoplayTilPanelChange));

		List<Button> buttons = AutotestController.currentlyAvailableButtons(gameObject);
		for (int i = 0; i < buttons.Count; i++)
		{
			// A fresh local per iteration, so each delegate presses its own button.
			Button theButton = buttons[i];
			actions.Add(new AutotestAction("[" + theButton.name + "]", delegate()
			{
				pressButton(theButton);
			}));
		}
	}

	public void autoThrowSingle()
	{
		// Ignores calls during a throw or while inactive, since StartCoroutine needs an active
		// object.
		if (isThrowing || !gameObject.activeInHierarchy)
		{
			return;
		}
		if (aimHelper == null)
		{
			aimHelper = FindObjectOfType<AutotestAimHelper>();
		}
		if (aimHelper == null)
		{
			MDebug.LogError("[AutotestPlayGame] Cannot find an AutotestAimHelper to throw with.");
			return;
		}
		isThrowing = true;
		StartCoroutine(throwWhenReady());
	}

	private IEnumerator throwWhenReady()
	{
		float waited = 0f;
		while (!DragInput.isActiveAndWaitingForDragInput())
		{
			// Gives up after secondsToWaitForThrow of frame time, 10 by default, and clears
			// isThrowing so later throws can run.
			if (waited > secondsToWaitForThrow)
			{
				MDebug.LogOrange("[AutotestPlayGame] the game did not get ready for a throw");
				isThrowing = false;
				yield break;
			}
			waited += Time.deltaTime;
			yield return null;
		}
		AutotestController.logAction("[AutoThrowSingle]");
		AutotestController.resetActionInterval(1.5f);
		// isThrowing stays set until the aim helper calls back.
		aimHelper.beginAim(delegate()
		{
			isThrowing = false;
		});
	}

	private void autoplayTilPanelChange()
	{
		AutotestController controller = SingletonMono<AutotestController>.instance;
		autoplayingTilPanelChange = true;
		// Script processing is turned off and the queue emptied before the mode changes.
		controller.shouldProcessTestScripts = false;
		controller.forceEmptyWorkQueue();
		controller.changeMode(AutotestMode.scriptedAutoplay);
	}

	private void Update()
	{
		if (!autoplayingTilPanelChange)
		{
			return;
		}
		AutotestController controller = SingletonMono<AutotestController>.instance;
		// If the mode was changed elsewhere, the flag is just dropped and nothing is restored.
		if (controller == null || controller.mode != AutotestMode.scriptedAutoplay)
		{
			autoplayingTilPanelChange = false;
			return;
		}
		// Another task taking priority is treated as a panel change.
		if (controller.highestPriorityTask() != this)
		{
			handBackToScript();
		}
	}

	private void OnDisable()
	{
		// Clears isThrowing so that a throw cut off by disabling cannot block later throws.
		isThrowing = false;
		if (autoplayingTilPanelChange)
		{
			handBackToScript();
		}
	}

	private void handBackToScript()
	{
		autoplayingTilPanelChange = false;
		AutotestController controller = SingletonMono<AutotestController>.instance;
		// Restores scripted mode only if the controller is still in scripted autoplay.
		if (controller == null || controller.mode != AutotestMode.scriptedAutoplay)
		{
			return;
		}
		MDebug.LogLtBlue("[AutotestPlayGame] panel changed to " + AutotestController.currentPanelName() + ": back to the script");
		controller.forceEmptyWorkQueue();
		controller.changeMode(AutotestMode.scripted);
		controller.shouldProcessTestScripts = true;
	}
}
