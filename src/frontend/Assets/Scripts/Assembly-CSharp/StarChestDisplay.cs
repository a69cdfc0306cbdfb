/*
 * Drives the map's star chest meter: it shows progress toward the per-chest star requirement,
 * flies the stars just earned from the played level's button into the meter, and opens a chest
 * when the player collects. Setup is lazy, because Bootstrap runs from panelWillMoveIn,
 * AwardStarsIfAppropriate or updateDisplayForHighlight while lastTotalStarCount is still -1.
 * AwardStarsIfAppropriate works out the stars from the last round and starts the
 * DoStarChestStarAwarding coroutine, which animates them and then calls UpdateDisplay.
 * UpdateDisplay tweens the slider from the previous progress to the new clamped progress and
 * switches the full and not-full views when that tween ends. CollectButtonWasPressed spends one
 * chest's worth of stars, counts the chest and shows its rewards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SVGImporter;

public sealed class StarChestDisplay : MonoBehaviour 
{
	/// <summary>
	/// Player-int key for the number of chests collected; Bootstrap reads it and
	/// CollectButtonWasPressed writes it.
	/// </summary>
	public const string StarChestsCollectedKey = "scd_scc";
	
	#region State/Bank Balance
	
	private int starRequirementPerChest;
	private List<int> coinRewards;
	private int starChestsCollected;

	/// <summary>
	/// -1 means Bootstrap has not run yet; every public entry point except updateDisplayToCurrent
	/// and CollectButtonWasPressed checks this first.
	/// </summary>
	private int lastTotalStarCount = -1;
	#endregion

	#region UI/Visuals
	
	public GameObject NeedMoreStarsDisplay;
	public GameObject HasEnoughStarsDisplay;
	public Slider StarChestSlider;
	public SVGImage StarChestSliderFill;
	
	public Text StarChestText;
	public List<SimpleAnimator> starChestStarAnimators;
	public GameObject inputBlocker;
	
	private Color lerpToColor;
	
	public SimpleAnimator hasEnoughStarsAnim;
	public GameObject hasEnoughStarsAlert;
	private bool animatedHasEnoughStars;
	
	/// <summary>
	/// Clamped progress shown by the last UpdateDisplay; the next slider tween starts here, so the
	/// first tween starts at 0.
	/// </summary>
	private int previousStarProgress;
	public float timeBeforeAnimationFallback = 3f;

	#endregion
	
	private void Bootstrap()
	{
		lastTotalStarCount = PlaytimeOverseer.instance.starCount;
		
		starRequirementPerChest = EnvironmentController.intForKey("star chest star requirement");
		
		if (starRequirementPerChest <= 0)
		{
			// A zero or negative config becomes 20, which also keeps the divisions in
			// UpdateDisplay from dividing by zero.
			starRequirementPerChest = 20;
		}
		
		
		coinRewards = EnvironmentController.intListForKey("star chest coin reward");
		
		// A missing or empty list becomes a single 20-coin reward, so PickRandom in
		// CollectButtonWasPressed always has a value.
		if (coinRewards == null || coinRewards.Count == 0)
		{
			coinRewards = new List<int>();
			coinRewards.Add(20);
		}
		
		starChestsCollected = GameStateController.playerIntForKey(StarChestsCollectedKey, 0);
		// Captured once; every UpdateDisplay flashes the fill from a whitened version of this
		// colour back to it.
		lerpToColor = StarChestSliderFill.color;
	}
	
	public void panelWillReShow()
	{
		panelWillMoveIn();
	}
	
	public void panelWillMoveIn()
	{
		inputBlocker.SetActive(false);
		
		if (lastTotalStarCount < 0)
		{
			Bootstrap();
		}

		UpdateDisplay(lastTotalStarCount, false);
	}

	public void tryShowStarChestTutorial() 
	{
		if (GameStateController.itemIsLocked(GameStateLocks.starChestTutorial)) 
		{
			AnimationHelper.playAfterDelay(this, 0.1f, () => 
			{
				OnboardingV3Panel.teachStarChest();
				});
		}
	}
	
	public void AwardStarsIfAppropriate(LevelMeta lastLevelPlayed, Action<bool> completion = null)
	{
		if (lastLevelPlayed == null)
		{
			return;
		}

		// The first call only bootstraps, taking the current total as the baseline, and awards
		// nothing; control falls through to completion(false).
		if (lastTotalStarCount < 0)
		{
			Bootstrap();
		}
		else
		{
			// calculate the number of stars awarded from the just played round
			int totalStarsEarned = PlaytimeOverseer.instance.starsEarnedThisLevel; 
			int previousLevelStarCount = PlaytimeOverseer.instance.starsPreviouslyEarnedThisLevel;
			
			lastTotalStarCount = PlaytimeOverseer.instance.starCount; 
			// Example: total 47 with 3 earned this round gives 44 before the round, so the meter
			// ends at 44 + 3, clamped to the requirement.
			int starCountBeforeRound = lastTotalStarCount - totalStarsEarned;

			// Cleared before the coroutine starts so a later call does not award the same stars
			// twice.
			PlaytimeOverseer.instance.resetStarsEarned();

			if (totalStarsEarned > 0)
			{
				StartCoroutine(DoStarChestStarAwarding(lastLevelPlayed, starCountBeforeRound, totalStarsEarned, previousLevelStarCount, completion));

				if (totalStarsEarned >= 3)
				{
					NotificationServer.instance.postNotification("MapThreeStarsAwarded");
				}
				
				// Returning here leaves completion to the coroutine, which invokes it once its own
				// branch finishes.
				return;
			}
		}

		// no stars to award, caller didn't need animation. return immediately.
		if (completion != null)
		{
			completion.Invoke(false);
		}
	}
	
	public System.Collections.IEnumerator DoStarChestStarAwarding(LevelMeta lastLevelPlayed, int starCountBeforeAward, int starsToAward, int previousLevelStarCount, Action<bool> completion = null)
	{
		MDebug.LogPink("DoStarChestStarAwarding...");
		// Waits one frame before touching the map button or the meter.
		yield return null;

		if (lastLevelPlayed == null)
		{
			UpdateDisplay(starCountBeforeAward + starsToAward, true);
			yield break;
		}
		
		if (EventsController.isDailyChallengeLevel(lastLevelPlayed)) 
		{
			// daily challenges don't grant stars.
			UpdateDisplay(starCountBeforeAward + starsToAward, true);

			if (completion != null)
			{
				completion.Invoke(false);
			}

			yield break;
		}
		
		////
		// star chest animation
		////
		
		LevelButton theButton = MapController.instance.buttonForLevel(lastLevelPlayed.levelNumber);
		if (theButton == null)
		{
			MDebug.LogError(string.Format("[MapPanel] Failed to find LevelButton for level number: {0}", lastLevelPlayed.levelNumber));

			if (completion != null)
			{
				completion.Invoke(false);
			}
			
			yield break;
		}


		// block input until we are done.

		inputBlocker.SetActive(true);
		
		WaitForSeconds delayBetweenStars = new WaitForSeconds(0.3f);
		yield return delayBetweenStars;
		
		
		// Clamps the award to 1..number of star animators; the clamped value is also what gets
		// added to the meter at the end.
		if (starsToAward < 1)
		{
			MDebug.LogError(string.Format("[MapPanel] Tried to award an invalid amount of stars '{0}' for level number '{1}'", starsToAward, lastLevelPlayed));	
			starsToAward = 1;
		}
		
		if (starsToAward > starChestStarAnimators.Count)
		{
			MDebug.LogError(string.Format("[MapPanel] Tried to award an invalid amount of stars '{0}' for level number '{1}'", starsToAward, lastLevelPlayed));
			starsToAward = starChestStarAnimators.Count;
		}
		
		List<SimpleAnimator> animatorsRunning = new List<SimpleAnimator>();
		
		for (int i = 0; i < starsToAward; i++)
		{
			SimpleAnimator theAnimator = starChestStarAnimators[i];

			// figure out where the animation should start
			int indexFromPrevLevelStarCount = i + previousLevelStarCount;
			
			
			// this ignores the display star count and looks at the stars earned on the level.
			if (indexFromPrevLevelStarCount < theButton.stars.Count && indexFromPrevLevelStarCount >= 0)
			{
				Transform startingStarLocation = theButton.stars[indexFromPrevLevelStarCount].transform;
				Vector3 startingPosition = MenuController.instance.uiPositionForWorldPosition(startingStarLocation.position, MapController.instance.mapCamera);
				theAnimator.GetComponent<SimpleAnimationMoveToPositionXY>().startPoint.position = startingPosition;
				
				// Captured per iteration so each callback plays the sound numbered for its own
				// star.
				int starCount = i + 1;

				theAnimator.gameObject.SetActive (true);

				theAnimator.goForward(() => 
				{
					theAnimator.gameObject.SetActive (false);
					SoundController.playSoundEvent(string.Format("UI_LevelProgress_Star{0}", starCount));
				});

				animatorsRunning.Add (theAnimator);
				
				// The 0.3 s stagger applies only to stars that launched; an out-of-range index is
				// skipped without waiting.
				yield return delayBetweenStars;
			}
			else
			{
				// still have the star chest displayed... this won't break anything, thankfully.
				MDebug.LogError("[STAR CHEST DISPLAY] Attempting to get a button star at an invalid index  (" + indexFromPrevLevelStarCount + "). This can cause errors so skipping over");
			}
		}
		
		
		// wait for animations to finish.

		float fallbackThreshold = Time.time + timeBeforeAnimationFallback;

		// Polls each frame while any launched animator still plays, giving up after
		// timeBeforeAnimationFallback seconds.
		while (animatorsRunning.Find (animator => animator.animationIsPlaying()) != null)
		{
			yield return null;

			if (Time.time >= fallbackThreshold)
			{
				MDebug.LogError("[STAR CHEST DISPLAY] Star chest animators have not finished after " + timeBeforeAnimationFallback + " seconds to continuing on!");
				break;
			}
		}
		
		UpdateDisplay(starCountBeforeAward + starsToAward, true);
		
		inputBlocker.SetActive(false);

		// complete: true, we did an animation.
		if (completion != null)
		{
			completion.Invoke(true);
		}

		// Runs only after the meter update; the tutorial is queued 0.1 s later, and only while its
		// lock is still set.
		tryShowStarChestTutorial();
	}
	
	public void updateDisplayForHighlight()
	{
		if (lastTotalStarCount < 0)
		{
			Bootstrap();
		}

		// Shows the meter as if the total were 3 stars, whatever the real count.
		UpdateDisplay(3, true);
	}

	public void updateDisplayToCurrent()
	{
		lastTotalStarCount = PlaytimeOverseer.instance.starCount;

		UpdateDisplay(lastTotalStarCount, false);
	}
	
	private void UpdateDisplay(int totalStarCount, bool updatingFromNewStar)
	{
		int starProgress = 0;
		starProgress = totalStarCount;
		
		// Example: requirement 20 and a total of 47 shows "20/20" and drives the slider to 1.
		starProgress = Mathf.Clamp(starProgress, 0, starRequirementPerChest);
		
		StarChestText.text = string.Format("{0}/{1}", starProgress, starRequirementPerChest);

		float starPos = (float)previousStarProgress / starRequirementPerChest;
		float endPos = (float)starProgress / starRequirementPerChest;

		// slider animation
		AnimationHelper.lerpMe(
			this
			, 0.5f
			, AnimationHelper.instance.easeOut
			, lerpValue => 
				{
					StarChestSlider.value = Mathf.Lerp(starPos, endPos, lerpValue);
				}
			, () =>
				{
					StarChestSlider.value = endPos;
					
					// The full and not-full views only switch once the 0.5 s slider tween has
					// finished.
					UpdateStarChestActivations(starProgress >= starRequirementPerChest);
					
					// animatedHasEnoughStars keeps the full animation to one play until
					// CollectButtonWasPressed clears it.
					if (starProgress == starRequirementPerChest && !animatedHasEnoughStars)
					{
						hasEnoughStarsAnim.goForward();
						animatedHasEnoughStars = true;
					}
				}
			);

		// color animation
		Color lerpFromColor = Color.Lerp(lerpToColor, UnityEngine.Color.white, 0.85f);
		AnimationHelper.lerpMe(
			this
			, 0.75f
			, AnimationHelper.instance.easeIn
			, lerpValue => 
				{
					StarChestSliderFill.color = Color.Lerp(lerpFromColor, lerpToColor, lerpValue);
				}
			, () =>
				{
					StarChestSliderFill.color = lerpToColor;
				}
			);

		// Checked before the slider tween completes, so activeSelf still reflects the view before
		// this update; the sound plays only when a new star newly fills the meter.
		if (updatingFromNewStar && !HasEnoughStarsDisplay.activeSelf && starProgress == starRequirementPerChest)
		{
			SoundController.playSoundEvent("UI_StarChest_Full");
		}
		
		// Becomes the start point of the next slider tween.
		previousStarProgress = Mathf.Clamp(starProgress, 0, starRequirementPerChest);
	}
	
	private void UpdateStarChestActivations(bool hasEnoughStars)
	{
		NeedMoreStarsDisplay.SetActive(!hasEnoughStars);
		HasEnoughStarsDisplay.SetActive(hasEnoughStars);
		hasEnoughStarsAlert.SetActive(hasEnoughStars);
	}
	
	public void CollectButtonWasPressed()
	{
		starChestsCollected++;
		// The new count is stored before the stars are spent.
		GameStateController.setPlayerIntForKey(StarChestsCollectedKey, starChestsCollected);
		
		// remove the stars
		PlaytimeOverseer.instance.useStars(starRequirementPerChest);
		lastTotalStarCount = PlaytimeOverseer.instance.starCount;
		
		// award coins, using the reward structure keys
		int coinsAmount = coinRewards.PickRandom();
		
		// Always true here, so the loot drop is always requested with the offer flag set.
		bool ChestKarmaOfferAvailable = true;
		
		if (ChestOpenPanel.useChestOpen())
		{
			var rewards = new List<string>();
		
			// add the coins, just award them.
			string coinRewardKey = "coins:" + coinsAmount.ToString();
			rewards.Add(coinRewardKey);

			// add the random key drop
			string itemDropKey = PowerupController.chestLootDrop (true, ChestKarmaOfferAvailable, "bouncevision");
			rewards.Add (itemDropKey);

			// star chest ingredient drop
			string chestDrop = CraftingController.instance.ingredientLootDrop(CraftingRarity.common, "bounceVision:1");
			if (chestDrop != null)
			{
				rewards.Add (chestDrop);
			}
			
			ChestOpenPanel.showChestOpen(rewards, "star_chest", BoxType.star, () =>
			{
				// star chest is opened, offer the notification permission prompt if enabled.
				if (EnvironmentController.boolForKey("show notification prompt after star chest"))
				{
					LocalNotificationController.instance.tryShowPermissionPanel();
				}
			});
		}
		else
		{
			// critical error, old award panel code is removed!
			// if this is necessary, build and implement a quick new award panel.
			MDebug.LogError("[StarChestDisplay] Attempting to award items from old award panel code flow which has been removed!");
		}
		
		// Logged with the picked coin amount in both branches.
		PiffleAnalyticsController.instance.logEventChestReward("stars", coinsAmount, string.Empty);
		
		// update the display
		UpdateDisplay(PlaytimeOverseer.instance.starCount, false);
		// Cleared so the full animation can play again for the next chest.
		animatedHasEnoughStars = false;
	}
}
