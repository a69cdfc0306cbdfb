/*
 * A map button drawn as a chest that opens once its level is unlocked. showLevel picks one of
 * three looks from two facts: whether the chest's narrative has been seen, and whether the level
 * is unlocked. Pressing the chest plays the open animation, then tries to award the chest and
 * switches to the open look.
 */
using UnityEngine;

public sealed class MapChestButton : NarrativeMapButton
{
	public GameObject closedChest;

	public GameObject readyChest;

	public GameObject openChest;

	public GameObject glow;

	public SimpleAnimator readyAnimation;

	public SimpleAnimator openAnimation;

	public override void levelButtonWasPressed()
	{
		readyAnimation.stopAndMoveToFront();
		openAnimation.goForward(delegate
		{
			NarrativeController.tryAwardChestForLevel(unlockAfterLevel, delegate
			{
				if (EnvironmentController.boolForKey("show notification prompt after map chest", false))
				{
					SingletonMono<LocalNotificationController>.instance.tryShowPermissionPanel(null);
				}
			});
			openChest.SetActive(true);
			glow.SetActive(false);
			readyChest.SetActive(false);
		});
		SoundController.playSoundEvent("UI_Button_Press_MapLevel", null);
	}

	public override void showLevel(bool isUnlocked)
	{
		if (theButton == null)
		{
			theButton = buttonIcon.GetComponent<UnityEngine.UI.Button>();
			theButton.name = base.name;
		}
		// The chest defaults to open, so a level with no chest narrative on this map shows an
		// opened, disabled chest.
		bool chestIsOpen = true;
		NarrativeHolder narrativeHolder = SingletonMono<NarrativeController>.instance.mapChestForLevel(unlockAfterLevel, SingletonMono<MapController>.instance.mapID());
		if (narrativeHolder != null)
		{
			chestIsOpen = narrativeHolder.narrativeHasBeenSeen();
		}
		showChest(chestIsOpen, isUnlocked);
		// Only a chest that is unlocked and not yet opened can be pressed. For example, an
		// unlocked, open chest shows the open look with the disabled icon.
		bool canOpenChest = isUnlocked && !chestIsOpen;
		theButton.enabled = canOpenChest;
		buttonIcon.SetActive(canOpenChest);
		buttonDisabledIcon.SetActive(!canOpenChest);
	}

	private void showChest(bool isOpen, bool isUnlocked)
	{
		closedChest.SetActive(!isOpen && !isUnlocked);
		readyChest.SetActive(!isOpen && isUnlocked);
		glow.SetActive(!isOpen && isUnlocked);
		if (!isOpen && isUnlocked)
		{
			readyAnimation.goForward(null);
		}
		openChest.SetActive(isOpen);
		if (isOpen)
		{
			readyAnimation.stop();
		}
	}
}
