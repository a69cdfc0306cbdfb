/*
 * A map button that unlocks after a given level and plays that level's narrative chat. The level
 * controller decides whether the button is enabled and whether it hosts the waffles marker, and a
 * highlight animation runs until the narrative is seen. When a narrative closes, the button may
 * show a world-complete screen, grant a pattern unlock, or return to the main menu.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class NarrativeMapButton : MonoBehaviour {
	#region member variables
	public GameObject buttonIcon;
	public GameObject buttonDisabledIcon;
	protected Button theButton;

	[Header("Animation")]
	public Vibrate highlightAnimator;
	#endregion

	#region impl
	/// <summary>
	/// Level key for every lookup the button makes: unlock state, narrative, pattern and the object
	/// name.
	/// </summary>
	public int unlockAfterLevel = 10;

	/// <summary>
	/// Lets OnEnable refresh the highlight only after the first updateDisplay, so the highlight is
	/// never read before the icons are set.
	/// </summary>
	private bool hasBeenUpdated = false;
	#endregion

	#region public methods
	private void OnEnable() {
		// switching maps
		if(hasBeenUpdated) {
			updateHighlightAnimator();
		}
	}

	public void setUnlockAfter(int level, bool isChest = false) {
		this.unlockAfterLevel = level;

		if (isChest) {
			// For example, a chest after level 12 is renamed "MapChestButton-[12]".
			base.name = "MapChestButton-[" + level + "]";
		} else {
			base.name = "MapNarrativeButton-[" + level + "]";
		}
	}

	// startup and updates
	public virtual void updateDisplay() {
		if(SingletonMono<LevelController>.instance.narrativeMapButtonIsUnlocked(this.unlockAfterLevel)) {
			showLevel(true);
		} else {
			showLevel(false);
		}

		if(SingletonMono<LevelController>.instance.narrativeButtonIsShowingWaffles(this.unlockAfterLevel)) {
			// Sends this button as the note object, which the waffles component reparents itself
			// under.
			NotificationServer.instance.postNotification("WafflesTargetUpdated", this);
		}

		updateHighlightAnimator();
		hasBeenUpdated = true;
	}

	public virtual void showLevel(bool isUnlocked) {
		if(theButton == null) {
			// The Button is fetched on first use and renamed to match this object.
			theButton = buttonIcon.GetComponent<Button>();
			theButton.name = this.name;
		}

		theButton.enabled = isUnlocked;
		buttonIcon.SetActive(isUnlocked);
		buttonDisabledIcon.SetActive(!isUnlocked);
	}

	public virtual void levelButtonWasPressed() {
		NarrativeController.showNarrativeChat(this.unlockAfterLevel, () => {
			var currentWorld = SingletonMono<LevelController>.instance.currentWorld();
			// Only the narrative at the current world's last level can trigger the world-complete
			// screen, and the pattern unlock or return to main waits for that screen's callback.
			if (currentWorld.endLevel == unlockAfterLevel && SingletonMono<LevelController>.instance.worldShouldComplete(currentWorld)) {
				SingletonMono<MapController>.instance.showWorldCompleted(currentWorld, () => {
					if (!doUnlockPatternAfterNarrative()) {
						MenuController.clearToMain();
						tryShowPermissionPanel();
                    }
				});
			} else if (!doUnlockPatternAfterNarrative()) {
				MenuController.clearToMain();
				tryShowPermissionPanel();
			}
			// Runs right after the branch above starts, not after the world-complete callback, so
			// the button refreshes while that screen may still be up.
			updateDisplay();
		});

		SoundController.playSoundEvent("UI_Button_Press_MapLevel");
	}

	private void tryShowPermissionPanel() {
		// ask for notification permission after a narrative, if enabled in config
		if (EnvironmentController.boolForKey("show notification prompt after narrative", false)) {
			SingletonMono<LocalNotificationController>.instance.tryShowPermissionPanel(null);
		}
	}

	/// <summary>
	/// Returns true only when an unlock panel is shown, which callers use to skip clearing to the
	/// main menu.
	/// </summary>
	public bool doUnlockPatternAfterNarrative() {
		var patternID = NarrativeController.patternUnlockAfterNarrative(unlockAfterLevel);
		if (patternID == null) {
			return false;
		}

		// A generic unlock is swapped for a random loot drop, and a drop that turns out to be an
		// ingredient unlocks nothing here.
		if (CraftingController.isGenericPatternUnlock(patternID)) {
			patternID = SingletonMono<CraftingController>.instance.patternLootDrop();

			if (SingletonMono<CraftingController>.instance.isIngredient(patternID)) {
				return false;
			}
		}

		// mark pattern as unlocked here, need to sit above showing the popup
		if (SingletonMono<CraftingController>.instance.patternIsUnlocked(patternID)) {
			return false;
		}

		SingletonMono<CraftingController>.instance.namedPatternDidDrop(patternID);
		PiffleAnalyticsController.instance.logEventItemAcquired(patternID, 1, 1, 0, "mapPatternUnlock");

		var currentFirstPattern = SingletonMono<CraftingController>.instance.firstPattern();
		// Unlocking the tutorial's first pattern also grants its ingredients.
		if (String.Equals(currentFirstPattern, patternID, StringComparison.OrdinalIgnoreCase)) {
			SingletonMono<CraftingController>.instance.forceAwardTutorialPatternIngredients();
		}

		CraftingPatternUnlockPanel.showPatternUnlockPanel(patternID);
		return true;
	}
	#endregion

	#region private methods
	void updateHighlightAnimator() {
		// Skipped while the enabled icon is hidden; otherwise the highlight animates until the
		// level's narrative has been seen.
		if (buttonIcon.activeInHierarchy && highlightAnimator != null) {
			bool seen = NarrativeController.hasNarrativeBeenSeen(unlockAfterLevel);

			if (seen) {
				highlightAnimator.StopAnimation();
			} else {
				highlightAnimator.StartAnimation();
			}
		}
	}
	#endregion
}
