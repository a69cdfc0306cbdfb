/*
 * Runs a reward chest in three steps. show pops the chest in and starts a looping award sound,
 * buttonDidPress opens it and reveals itemToAward, and continueDidPress runs the completion and
 * stops the loop. unPop plays the claim animation toward a target transform. completion is set
 * only by show, so continueDidPress must come after it.
 */
using System;
using UnityEngine;

public sealed class ThreeStageCollectButton : MonoBehaviour
{
	private System.Action completion;

	private const string AwardSoundLoopId = "threeStageCollectLoop";

	public FreeGiftCrateButton itemIcon;

	public GameObject openButton;

	public GameObject continueButton;

	public SimpleAnimator readyToClaimAnimator;

	public SimpleAnimator openChestAnimator;

	public SimpleAnimator claimItemAnimator;

	public SimpleAnimationMoveToPositionXY moveToPositionAnimation;

	public string itemToAward;

	public void hide()
	{
		base.gameObject.SetActive(false);
	}

	public void unPop(Transform moveToPos, System.Action complete)
	{
		claimItemAnimator.goForward(complete);
		moveToPositionAnimation.endPoint = moveToPos;
	}

	public void show(string itemID, System.Action complete)
	{
		completion = complete;
		itemToAward = itemID;
		itemIcon.resetButton(0);
		openButton.SetActive(true);
		continueButton.SetActive(false);
		base.gameObject.SetActive(true);
		base.transform.localScale = Vector3.one;
		// Both animators are reset before the pop, so a reused button starts with the chest
		// closed.
		claimItemAnimator.stopAndMoveToFront();
		openChestAnimator.stopAndMoveToFront();
		// The ready-to-claim animation and the press sound start only after the pop finishes.
		BoingPopper.boingPop(base.transform, 1.3f, 0.35f, delegate
		{
			readyToClaimAnimator.restartAnimation();
			SoundController.playSoundEvent("UI_Button_Press");
		});
		SoundController.playLoopingEvent("UI_Award_Panel_Loop", "threeStageCollectLoop");
	}

	public void buttonDidPress()
	{
		SoundController.playSoundEvent("EVENT_Treasure_Drop_collectable");
		openButton.SetActive(false);
		continueButton.SetActive(true);
		itemIcon.setItem(itemToAward, true);
		openChestAnimator.goForward();
	}

	public void continueDidPress()
	{
		continueButton.SetActive(false);
		// The caller's completion runs before the looping sound stops.
		completion();
		SoundController.stopLoopingEvent("threeStageCollectLoop");
	}
}
