/*
 * Pre-level panel for the three-stage event: it shows the title and countdown, prepares the
 * starting-boost toggles and, on play, queues the chosen boosts and starts the level for the next
 * stage. The map name comes from the "three stage event map" key and the level number from "three
 * stage event level N", where N is the stage progress plus one. The close button cancels the event
 * only while no stage is done; panelWillMoveOut clears its handler and stops the timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class ThreeStageEventStart : MonoBehaviour
{
	public ThreeStageProgressBar progressBar;
	public Text titleLabel;
	public Text finishesInTimerText;

	[Header("Start With Boost")]
	public GameObject startWithBoostParent;
	public List<StartWithBoostButton> boostButtons;

	private TimedEventMeta myEvent;

	public void setPanelContext(object context)
	{
		myEvent = (context as TimedEventMeta);
	}

	private void cancelWasPressed()
	{
		SingletonMono<CloseButton>.instance.closeButtonHandler = null;
		SingletonMono<EventsController>.instance.closeThreeStageEvent(false);
	}

	public void panelWillMoveIn()
	{
		titleLabel.text = EventsController.threeStageEventTitle();
		// Once a stage is done this panel no longer wires the close button to cancel the event.
		if (EventsController.threeStageProgress() == 0)
		{
			SingletonMono<CloseButton>.instance.closeButtonHandler = cancelWasPressed;
		}
		for (int i = 0; i < boostButtons.Count; i++)
		{
			boostButtons[i].boostrap();
		}
		StartCoroutine(updateDisplay());
	}

	public void panelDidMoveIn()
	{
		if (progressBar != null)
		{
			progressBar.updateDisplay(animate: true);
		}
	}

	public void panelWillReShow()
	{
		if (EventsController.threeStageProgress() == 0)
		{
			SingletonMono<CloseButton>.instance.closeButtonHandler = cancelWasPressed;
		}
		for (int i = 0; i < boostButtons.Count; i++)
		{
			boostButtons[i].updateOnPanelReshow();
		}
	}

	public void panelWillMoveOut()
	{
		SingletonMono<CloseButton>.instance.closeButtonHandler = null;
		StopAllCoroutines();
	}

	public void playDidPress()
	{
		// Boosts are cleared first so earlier picks don't carry over, then each toggled-on button
		// adds its type.
		SingletonMono<PlaytimeOverseer>.instance.clearStartingBoosts();
		for (int i = 0; i < boostButtons.Count; i++)
		{
			if (boostButtons[i].isToggledOn)
			{
				SingletonMono<PlaytimeOverseer>.instance.addStartBoost(boostButtons[i].boostType);
			}
		}
		string mapName = EnvironmentController.stringForKey("three stage event map");
		int stageNumber = myEvent.threeStageProgress();
		// Progress is completed stages, so progress 1 reads "three stage event level 2"; a missing
		// key yields level 0.
		stageNumber++;
		string keyName = "three stage event level " + stageNumber;
		myEvent.markEventDirty();
		int levelNumber = EnvironmentController.intForKey(keyName, 0);
		MDebug.LogPink("load level: " + mapName + " " + levelNumber);
		MapPanel.tryStartLevel(levelNumber, null, mapName);
		NotificationServer.instance.postNotification("turnOnDiscoPartyEffects");
	}

	private IEnumerator updateDisplay()
	{
		WaitForSeconds wait = new WaitForSeconds(1f);
		while (true)
		{
			// Same countdown as the progress panel; it stops updating once the event is not
			// playable.
			if (myEvent.isEventAvailableToPlay() && finishesInTimerText != null)
			{
				TimeSpan timeSpan = myEvent.timeTillEnd();
				finishesInTimerText.text = LocalizationController.stringForKey("events_timer_format").Replace("<1>", ((int)timeSpan.TotalHours).ToString("00")).Replace("<2>", timeSpan.Minutes.ToString("00")).Replace("<3>", timeSpan.Seconds.ToString("00"));
			}
			yield return wait;
		}
	}
}
