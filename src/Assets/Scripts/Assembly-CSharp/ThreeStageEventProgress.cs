/*
 * Drives the progress panel of a three-stage timed event. When the panel moves in, it reads from
 * EventsController the stage reached and the rewards already held, resets the chests, claim panels
 * and bar, and starts a countdown that ticks once a second. When the bar's animated fill from
 * panelDidMoveIn ends, updateProgressItemsPostAnimate may drop one loot item for stage 1 or 2 and
 * show its claim panel. Claiming flies the item to its slot, and claimComplete then records it and
 * redraws the slots and chests. stageProgress and stageRewardsCollected are the shared state that
 * every display decision compares.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class ThreeStageEventProgress : MonoBehaviour
{
	public Text titleLabel;
	public Text finishesInTimerText;
	public ThreeStageProgressBar progressBar;

	private TimedEventMeta myEvent;

	[Header("Stage 1")]
	public GameObject stage1ChestClosed;
	public GameObject stage1ChestOpen;
	public ThreeStageCollectButton stage1ClaimPanel;

	[Header("Stage 2")]
	public GameObject stage2ChestClosed;
	public GameObject stage2ChestOpen;
	public ThreeStageCollectButton stage2ClaimPanel;

	[Header("Stage 3")]
	public FreeGiftCrateButton[] items;

	/// <summary>
	/// Spinner found under each stage-3 item, filled lazily and indexed like items; an entry stays
	/// null when the item has no spinner.
	/// </summary>
	private SimpleSpinner[] itemGlow;
	private int stageProgress;
	/// <summary>
	/// Number of reward items held; compared with stageProgress to tell whether the reward for the
	/// reached stage is still unclaimed.
	/// </summary>
	private int stageRewardsCollected;

	public void setPanelContext(object context)
	{
		myEvent = (context as TimedEventMeta);
	}

	private void cancelWasPressed()
	{
		SingletonMono<CloseButton>.instance.closeButtonHandler = null;
		SingletonMono<EventsController>.instance.closeThreeStageEvent(false);
	}

	public void panelWillReShow()
	{
		SingletonMono<CloseButton>.instance.closeButtonHandler = cancelWasPressed;
	}

	public void panelWillMoveIn()
	{
		SingletonMono<CloseButton>.instance.closeButtonHandler = cancelWasPressed;
		MapPanel.switchToMapMain();
		titleLabel.text = EventsController.threeStageEventTitle();
		stageProgress = EventsController.threeStageProgress();
		stageRewardsCollected = 0;
		StartCoroutine(updateTimerDisplay());
		// Must run before updateChests, which reads the stageRewardsCollected value set here.
		updateStage3Items();
		updateChests();
		// Claim panels are hidden and the bar emptied so the animation in panelDidMoveIn starts
		// from zero with nothing showing.
		updateProgressItemsPreAnimate();
		progressBar.resetDisplay();
	}

	public void panelWillMoveOut()
	{
		SingletonMono<CloseButton>.instance.closeButtonHandler = null;
		StopAllCoroutines();
	}

	public void panelDidMoveIn()
	{
		// updateProgressItemsPostAnimate runs only when the bar animates; at stage 0 the bar sets
		// its fill directly and never calls it.
		progressBar.updateDisplay(animate: true, null, updateProgressItemsPostAnimate);
	}

	public void continueDidPress()
	{
		SingletonMono<CloseButton>.instance.closeButtonHandler = null;
		MenuController.showUI("ThreeStageEventStart", myEvent);
	}

	private IEnumerator updateTimerDisplay()
	{
		// One wait object is reused for every tick.
		WaitForSeconds wait = new WaitForSeconds(1f);
		while (true)
		{
			// Once the event is no longer playable the text keeps its last value.
			if (myEvent.isEventAvailableToPlay() && finishesInTimerText != null)
			{
				TimeSpan timeSpan = myEvent.timeTillEnd();
				// Hours use TotalHours so they keep counting past a day, e.g. 26h 5m 9s fills the
				// placeholders with "26", "05" and "09".
				finishesInTimerText.text = LocalizationController.stringForKey("events_timer_format").Replace("<1>", ((int)timeSpan.TotalHours).ToString("00")).Replace("<2>", timeSpan.Minutes.ToString("00")).Replace("<3>", timeSpan.Seconds.ToString("00"));
			}
			yield return wait;
		}
	}

	public void updateStage3Items()
	{
		List<string> list = EventsController.threeStageRewardItems();
		// With no list the slots are left as they were and only the count is zeroed.
		if (list == null)
		{
			stageRewardsCollected = 0;
			return;
		}
		stageRewardsCollected = list.Count;
		if (itemGlow == null)
		{
			itemGlow = new SimpleSpinner[items.Length];
		}
		for (int i = 0; i < items.Length; i++)
		{
			// Every slot is reset and its glow hidden, then the first list.Count slots are filled
			// in order, so slot i shows the i-th reward; list entries beyond items.Length are
			// ignored.
			items[i].resetButton(i);
			if (itemGlow[i] == null)
			{
				itemGlow[i] = items[i].GetComponentInChildren<SimpleSpinner>();
			}
			if (itemGlow[i] != null)
			{
				itemGlow[i].gameObject.SetActive(value: false);
			}
			if (i < list.Count)
			{
				items[i].setItem(list[i], true);
			}
		}
	}

	private void chest1Open(bool isOpen)
	{
		stage1ChestClosed.SetActive(!isOpen);
		stage1ChestOpen.SetActive(isOpen);
	}

	private void chest2Open(bool isOpen)
	{
		stage2ChestClosed.SetActive(!isOpen);
		stage2ChestOpen.SetActive(isOpen);
	}

	private void updateChests()
	{
		// Both chests start closed. Progress 1 with one reward opens chest 1; progress above 1
		// with fewer than two opens chest 1 only; progress above 1 with two or more opens both.
		// Any other pair, such as progress 1 with no reward, leaves both closed.
		chest1Open(isOpen: false);
		chest2Open(isOpen: false);
		if (stageProgress == 1 && stageRewardsCollected == 1)
		{
			chest1Open(isOpen: true);
			chest2Open(isOpen: false);
		}
		else if (stageProgress > 1 && stageRewardsCollected < 2)
		{
			chest1Open(isOpen: true);
			chest2Open(isOpen: false);
		}
		else if (stageProgress > 1 && stageRewardsCollected > 1)
		{
			chest1Open(isOpen: true);
			chest2Open(isOpen: true);
		}
	}

	public void updateProgressItemsPreAnimate()
	{
		stage1ClaimPanel.hide();
		stage2ClaimPanel.hide();
	}

	public void updateProgressItemsPostAnimate()
	{
		stage1ClaimPanel.hide();
		stage2ClaimPanel.hide();
		// index is captured by the nested delegates, so each branch sets it before show is called.
		int index = 0;
		// Past stage 2 there is nothing left to claim on this panel.
		if (stageProgress > 2)
		{
			return;
		}
		// Stage 2 reached with only the stage-1 reward held drops the stage-2 loot into slot 1.
		// The close button stays hidden until claimComplete shows it again.
		if (stageProgress == 2 && stageRewardsCollected == 1)
		{
			string item = EventsController.dropThreeStageLootItem(2);
			CloseButton.show(isShowing: false);
			index = 1;
			// show calls back when tapped; unPop then sends the panel to the slot's transform and
			// calls claimComplete when it lands.
			stage2ClaimPanel.show(item, delegate
			{
				stage2ClaimPanel.unPop(items[index].transform, delegate
				{
					claimComplete(stage2ClaimPanel, item, index);
				});
			});
		}
		else if (stageProgress == 1 && stageRewardsCollected == 0)
		{
			// Stage 1 reached with nothing held drops the stage-1 loot into slot 0. Other pairs,
			// such as stage 2 with no rewards, show no claim.
			string item2 = EventsController.dropThreeStageLootItem(1);
			CloseButton.show(isShowing: false);
			index = 0;
			stage1ClaimPanel.show(item2, delegate
			{
				stage1ClaimPanel.unPop(items[index].transform, delegate
				{
					claimComplete(stage1ClaimPanel, item2, index);
				});
			});
		}
	}

	private void claimComplete(ThreeStageCollectButton claimButton, string item, int index)
	{
		stage1ClaimPanel.hide();
		stage2ClaimPanel.hide();
		// The reward is added before the refresh so updateStage3Items re-reads a list that
		// includes it. For example, progress 2 with one reward becomes two, and updateChests opens
		// both chests.
		EventsController.addThreeStageReward(item);
		updateStage3Items();
		updateChests();
		CloseButton.show(isShowing: true);
		if (itemGlow[index] != null)
		{
			itemGlow[index].gameObject.SetActive(value: true);
		}
		// Glow and bounce mark the slot that was just filled.
		BoingPopper.boingPop(items[index].transform, 1.5f, 0.35f);
		SoundController.playSoundEvent("UI_Button_Press");
	}
}
