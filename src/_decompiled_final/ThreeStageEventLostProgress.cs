/*
 * Panel shown when three-stage event progress is lost. It first shows the chests, rewards and
 * progress bar at the current stage, then after move-in resets the stored progress and animates
 * the bar fill away, closing both chests and clearing the rewards when the animation ends. While
 * the panel is open it takes over the shared close button, so closing acts like continue, which
 * reopens the event screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class ThreeStageEventLostProgress : MonoBehaviour
{
	private int stageProgress;

	[Header("Chests")]
	public GameObject stage1ChestClosed;

	public GameObject stage1ChestOpen;

	public GameObject stage2ChestClosed;

	public GameObject stage2ChestOpen;

	[Header("Rewards")]
	public FreeGiftCrateButton[] items;

	[Header("Progress Bar")]
	public ThreeStageProgressBar progressBar;

	[Header("Animation Config")]
	public float startDelay = 0.5f;

	public float progressRemovalDuration = 1f;

	private void panelWillMoveIn()
	{
		stageProgress = EventsController.threeStageProgress();
		// The stage 1 chest is open from progress 1 and the stage 2 chest from progress 2; for
		// example, progress 1 shows the first chest open and the second closed.
		updateChestDisplays(stageProgress >= 1, stage1ChestOpen, stage1ChestClosed);
		updateChestDisplays(stageProgress >= 2, stage2ChestOpen, stage2ChestClosed);
		updateRewards();
		progressBar.forceDisplayToIndex(stageProgress, false);
		SingletonMono<CloseButton>.instance.closeButtonHandler = continueButtonWasPressed;
	}

	private void panelDidMoveIn()
	{
		// The reset comes after panelWillMoveIn has captured the progress, so the panel still
		// shows what was lost before the animation removes it.
		SingletonMono<EventsController>.instance.resetThreeStageEventLevelProgress();
		runningRemovingItemsAnimation();
	}

	private void panelWillMoveOut()
	{
		SingletonMono<CloseButton>.instance.closeButtonHandler = null;
	}

	/// <summary>
	/// When the list is null, the slots are left untouched. Otherwise every slot is reset by index
	/// and only as many as the list holds get an item, so any extra slots stay empty.
	/// </summary>
	private void updateRewards()
	{
		List<string> list = EventsController.threeStageRewardItems();
		if (list == null)
		{
			return;
		}
		for (int i = 0; i < items.Length; i++)
		{
			items[i].resetButton(i);
			if (i < list.Count)
			{
				items[i].setItem(list[i], true);
			}
		}
	}

	private void updateChestDisplays(bool isOpen, GameObject openChest, GameObject closedChest)
	{
		openChest.SetActive(isOpen);
		closedChest.SetActive(!isOpen);
	}

	private void runningRemovingItemsAnimation()
	{
		// Waits startDelay, then empties the bar over progressRemovalDuration before the chests
		// close and the rewards clear.
		AnimationHelper.playAfterDelay(this, startDelay, delegate
		{
			progressBar.removeCurrentProgressFill(progressRemovalDuration, delegate
			{
				updateChestDisplays(false, stage1ChestOpen, stage1ChestClosed);
				updateChestDisplays(false, stage2ChestOpen, stage2ChestClosed);
				for (int i = 0; i < items.Length; i++)
				{
					items[i].resetButton(i);
				}
			});
		});
	}

	public void continueButtonWasPressed()
	{
		// The handler is cleared before popping, so the shared close button no longer calls into
		// this panel once it leaves.
		SingletonMono<CloseButton>.instance.closeButtonHandler = null;
		MenuController.popUI();
		SingletonMono<EventsController>.instance.showThreeStageEvent();
	}
}
