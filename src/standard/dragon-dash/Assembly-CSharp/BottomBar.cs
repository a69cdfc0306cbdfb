/*
 * Drives the singleton bottom bar UI. It covers the in-game powerup buttons and a magnet button
 * that slide in and out through SimpleAnimators, a depth meter chosen by screen aspect ratio, and
 * a row of five navigation buttons with badges. Most entry points are static or act on
 * SingletonMono<BottomBar>.instance. The navigation buttons are gathered on first enable, sorted
 * into sibling order and indexed through animatorToIndexMapping; the press handlers and the
 * controller triggers keep currentNavButtonIndex in step with that index. Moving the game buttons
 * in also moves the magnet out, and the magnet move-in routine ends by moving the game buttons
 * out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using InControl;
using SVGImporter;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class BottomBar : SingletonMono<BottomBar>
{
	public static void showDepthMeter(bool isVisible)
	{
		if (EnvironmentController.boolForKey("depth meter enabled", false))
		{
			// Width over height decides the layout: 1920x1080 gives about 1.78 and uses the
			// vertical meter, while 1080x1920 gives 0.5625 and uses the horizontal one.
			float aspectRatio = (float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height;
			if (aspectRatio > 0.7f)
			{
				SingletonMono<BottomBar>.instance.depthMeter = SingletonMono<BottomBar>.instance.depthMeterVert;
				SingletonMono<BottomBar>.instance.depthMeterHoriz.transform.parent.gameObject.SetActive(false);
			}
			else
			{
				SingletonMono<BottomBar>.instance.depthMeter = SingletonMono<BottomBar>.instance.depthMeterHoriz;
				SingletonMono<BottomBar>.instance.depthMeterVert.transform.parent.gameObject.SetActive(false);
			}
			// depthMeter is only assigned here, so setDepthMeter and incrementDepthMeter need this
			// branch to have run at least once.
			SingletonMono<BottomBar>.instance.depthMeter.transform.parent.gameObject.SetActive(isVisible);
		}
		else
		{
			// With the flag off, both meters are hidden and depthMeter keeps whatever it held
			// before.
			SingletonMono<BottomBar>.instance.depthMeterVert.transform.parent.gameObject.SetActive(false);
			SingletonMono<BottomBar>.instance.depthMeterHoriz.transform.parent.gameObject.SetActive(false);
		}
	}

	public void setDepthMeter(int count, int total)
	{
		// Goes through the singleton instance rather than this, and updates whichever meter
		// showDepthMeter last chose.
		SingletonMono<BottomBar>.instance.depthMeter.setFillValue(count, total);
	}

	public void incrementDepthMeter(int newCount)
	{
		SingletonMono<BottomBar>.instance.depthMeter.updateCount(newCount);
	}

	public static void showNavButtons(bool isVisible)
	{
		if (isVisible)
		{
			// navIsShowing makes repeated calls no-ops, so the nav animation plays only once per
			// show or hide transition; the badges are refreshed each time the bar appears.
			if (!SingletonMono<BottomBar>.instance.navIsShowing)
			{
				SingletonMono<BottomBar>.instance.navIsShowing = true;
				SingletonMono<BottomBar>.instance.bottomNavAnimator.goForward(null);
				SingletonMono<BottomBar>.instance.updateProgressBadge();
				SingletonMono<BottomBar>.instance.updateCraftingBadge();
			}
		}
		else if (SingletonMono<BottomBar>.instance.navIsShowing)
		{
			SingletonMono<BottomBar>.instance.navIsShowing = false;
			SingletonMono<BottomBar>.instance.bottomNavAnimator.goReverse(null);
		}
	}

	public void updateProgressBadge()
	{
		// The first call subscribes this method to achievement collection; the flag keeps later
		// calls from adding duplicate observers.
		if (!this.listeningForAchievementCollection)
		{
			this.listeningForAchievementCollection = true;
			NotificationServer.instance.addObserver(base.gameObject, "AchievementWasCollected", delegate()
			{
				this.updateProgressBadge();
			});
		}
		// The badge shows when achievements are uncollected or when a previous seeded event prize
		// is available, the same prize condition that progressButtonWasPressed uses to pick a tab.
		if (SingletonMono<AchievementController>.instance.hasUncollectedAchievements())
		{
			this.progressBadge.SetActive(true);
		}
		else if (SingletonMono<EventsController>.instance.isPreviousSeededEventPrizeAvailable())
		{
			this.progressBadge.SetActive(true);
		}
		else
		{
			this.progressBadge.SetActive(false);
		}
	}

	public void updateCraftingBadge()
	{
		// This only hides the crafting nav button and never makes it active again. It also needs
		// navButtons and the mapping, which OnEnable builds.
		if (!CraftingController.canShowCrafting())
		{
			this.navButtons[this.animatorToIndexMapping[this.craftingButtonAnimator]].gameObject.SetActive(false);
		}
	}

	public void moveGameButtonsIn(float delay = 0f)
	{
		if (SingletonMono<PlaytimeOverseer>.instance.isTutorialLevel)
		{
			return;
		}
		// Cancels coroutines on this component, such as a pending magnetMoveInRoutine, so that a
		// delayed magnet move-in cannot push the game buttons back out afterwards.
		base.StopAllCoroutines();
		AnimationHelper.playAfterDelay(this, delay, delegate
		{
			if (!this.gameButtonsAreIn)
			{
				this.gameButtonsAnimator.goForward(delegate
				{
					// The powerup buttons are enabled only once the slide-in animation has
					// finished.
					BottomBar.enableBottomButtons(true);
				});
				this.gameButtonsAreIn = true;
				// The canvas group's interactable flag mirrors gameButtonsAreIn.
				this.gameButtonsCanvasGroup.interactable = this.gameButtonsAreIn;
			}
			this.moveMagnetOut(0f);
		});
	}

	public void moveGameButtonsOut(float delay = 0f)
	{
		base.StopAllCoroutines();
		AnimationHelper.playAfterDelay(this, delay, delegate
		{
			if (this.gameButtonsAreIn)
			{
				this.gameButtonsAnimator.goReverse(null);
				this.gameButtonsAreIn = false;
				this.gameButtonsCanvasGroup.interactable = this.gameButtonsAreIn;
			}
			// Runs even when the buttons were already out, so the powerup buttons always end up
			// disabled.
			BottomBar.enableBottomButtons(false);
		});
	}

	public void moveMagnetIn(float delay = 0f)
	{
		base.StopAllCoroutines();
		base.StartCoroutine(this.magnetMoveInRoutine(delay));
	}

	/// <summary>
	/// Waits out the delay in scaled frame time, advancing faster on the launcher's last ball. With
	/// the default multiplier of 2.5, a delay of 1 elapses after 0.4 of game time.
	/// </summary>
	private IEnumerator magnetMoveInRoutine(float delay = 0f)
	{
		if (delay > 0f)
		{
			BallLauncher launcher = SingletonMono<PlaytimeOverseer>.instance.characterBallLauncher;
			float timer = 0f;
			float multiplier = 1f;
			while (timer < delay)
			{
				multiplier = ((!launcher.IsLastBall()) ? 1f : this.lastBallMoveInMultiplier);
				timer += Time.deltaTime * multiplier;
				yield return null;
			}
		}
		if (!this.magnetButtonIsIn)
		{
			// While the fast-forward tutorial is still locked, gameplay pauses and the tutorial is
			// taught only after the magnet finishes sliding in.
			if (GameStateController.itemIsLocked(GameStateLocks.fastForwardTutorial))
			{
				SingletonMono<PlaytimeOverseer>.instance.pauseGamePlay(true);
				this.magnetAnimator.goForward(delegate
				{
					OnboardingV3Panel.teachFastForward();
				});
			}
			else
			{
				this.magnetAnimator.goForward(null);
			}
			this.magnetButtonIsIn = true;
		}
		// Kept as the last step because moveGameButtonsOut calls StopAllCoroutines, which also
		// stops this routine at its next yield.
		this.moveGameButtonsOut(0f);
		yield break;
	}

	public void moveMagnetOut(float delay = 0f)
	{
		// During the fast-forward tutorial, any playfield highlight is cleared before the magnet
		// leaves.
		if (GameStateController.itemIsLocked(GameStateLocks.fastForwardTutorial))
		{
			PlayfieldHighlightPanel.clearIfActive();
		}
		base.StopAllCoroutines();
		AnimationHelper.playAfterDelay(this, delay, delegate
		{
			if (this.magnetButtonIsIn)
			{
				this.magnetAnimator.goReverse(null);
				this.magnetButtonIsIn = false;
			}
		});
	}

	private void Start()
	{
		// Each observer added here is removed by the same name in OnDestroy.
		NotificationServer.instance.addObserver(base.gameObject, "ScreenResolutionChanged", delegate()
		{
			this.ScreenResolutionChanged();
		});
		NotificationServer.instance.addObserver(base.gameObject, "EventConfigUpdated", delegate()
		{
			this.UpdateEventsButton();
		});
		NotificationServer.instance.addObserver(base.gameObject, "MapSectionsReloaded", delegate()
		{
			this.UpdateEventsButton();
		});
		NotificationServer.instance.addObserver(base.gameObject, "LevelDidEnd", delegate()
		{
			this.UpdateEventsButton();
		});
	}

	private void OnEnable()
	{
		// navButtons is null only before the first enable, so the buttons are collected once and
		// reused afterwards.
		if (this.navButtons == null)
		{
			this.initialiseNavButtons();
		}
		this.magnetAnimator.moveToFront();
		// The magnet animator is reset to its front position, and the flag is cleared to match it.
		this.magnetButtonIsIn = false;
		InputManager.OnActiveDeviceChanged += this.OnActiveDeviceChanged;
		// Calling the handler with null applies the current device's trigger images and navigation
		// mode at once, without waiting for a device change.
		this.OnActiveDeviceChanged(null);
	}

	private void OnDisable()
	{
		InputManager.OnActiveDeviceChanged -= this.OnActiveDeviceChanged;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		NotificationServer.instance.removeObserver(base.gameObject, "ScreenResolutionChanged");
		NotificationServer.instance.removeObserver(base.gameObject, "EventConfigUpdated");
		NotificationServer.instance.removeObserver(base.gameObject, "MapSectionsReloaded");
		NotificationServer.instance.removeObserver(base.gameObject, "LevelDidEnd");
	}

	private void Update()
	{
		// Polls the events button only once Time.time reaches the scheduled check;
		// UpdateEventsButton either pushes that time to float.MaxValue or schedules another check
		// one second later.
		if (Time.time >= this.timeOfNextEventsCheck)
		{
			this.UpdateEventsButton();
		}
		if (SingletonMono<ControllerSupportManager>.instance == null)
		{
			return;
		}
		if (this.navIsShowing)
		{
			// The triggers step through navButtons in sibling order and click the button at the
			// new index, stopping at both ends; with five buttons the index stays within 0 to 4.
			if (InputManager.ActiveDevice.LeftTrigger.WasPressed && this.currentNavButtonIndex > 0)
			{
				this.currentNavButtonIndex--;
				this.navButtons[this.currentNavButtonIndex].onClick.Invoke();
			}
			if (InputManager.ActiveDevice.RightTrigger.WasPressed && this.currentNavButtonIndex < this.navButtons.Count - 1)
			{
				this.currentNavButtonIndex++;
				this.navButtons[this.currentNavButtonIndex].onClick.Invoke();
			}
		}
		if (!SingletonMono<ControllerSupportManager>.instance.IsActiveDeviceAppleTvRemote)
		{
			return;
		}
		if (!DragInput.isActiveAndWaitingForDragInput())
		{
			return;
		}
		// The isSelectingSpecials check means the specials picker is opened only once, until
		// bottomButtonWasPressed closes it.
		if (this.areButtonsEnabled && !this.isSelectingSpecials)
		{
			if (SingletonMono<ControllerSupportManager>.instance.PlayerActions.OpenSpecials.WasPressed)
			{
				SingletonMono<PlaytimeOverseer>.instance.pauseGamePlay(true);
				SingletonMono<CloseButton>.instance.pauseButton.SetActive(false);
				this.appleTvRemoteCloseButton.gameObject.SetActive(true);
				this.appleTvRemoteDefaultSpecial.Select();
				this.isSelectingSpecials = true;
			}
		}
	}

	public static PlayerPowerupButton getPowerupButton(string powerupId)
	{
		BottomBar instance = SingletonMono<BottomBar>.instance;
		// A linear search that returns the first button with a matching powerupId, or null if none
		// matches.
		for (int i = 0; i < instance.powerupButtons.Length; i++)
		{
			if (instance.powerupButtons[i].powerupId == powerupId)
			{
				return instance.powerupButtons[i];
			}
		}
		return null;
	}

	public static void enableBottomButtons(bool isEnabled)
	{
		BottomBar instance = SingletonMono<BottomBar>.instance;
		for (int i = 0; i < instance.powerupButtons.Length; i++)
		{
			instance.powerupButtons[i].enableButton(isEnabled);
		}
		// The flag is recorded so that bottomButtonWasPressed can reapply the same enabled state
		// later.
		instance.areButtonsEnabled = isEnabled;
	}

	private void bootGameButtons()
	{
		int buttonCount = this.powerupButtons.Length;
		for (int i = 0; i < buttonCount; i++)
		{
			// If any button fails to boot, the method returns before sorting and before
			// hasBootedGameButtons is set, so showGameButtons will retry on its next call.
			bool didBoot = this.powerupButtons[i].boot();
			if (!didBoot)
			{
				return;
			}
		}
		List<PlayerPowerupButton> sortedButtons = new List<PlayerPowerupButton>(this.powerupButtons);
		// Sorts by the level each powerup unlocks at, ascending; buttons tied on the same level
		// may come out in any order.
		sortedButtons.Sort((PlayerPowerupButton a, PlayerPowerupButton b) => a.myPowerup.levelUnlocked.CompareTo(b.myPowerup.levelUnlocked));
		for (int j = 0; j < buttonCount; j++)
		{
			// The buttons take sibling indices 1 to n, leaving index 0 untouched. For example,
			// unlock levels 5, 1 and 10 end up at indices 2, 1 and 3.
			sortedButtons[j].transform.SetSiblingIndex(j + 1);
		}
		this.hasBootedGameButtons = true;
	}

	public static void showGameButtons(bool visible)
	{
		BottomBar instance = SingletonMono<BottomBar>.instance;
		if (!instance.hasBootedGameButtons)
		{
			instance.bootGameButtons();
		}
		instance.holderAnimator.gameObject.SetActive(visible);
		for (int i = 0; i < instance.powerupButtons.Length; i++)
		{
			instance.powerupButtons[i].show(visible);
		}
		// The slide animator is set to its end or front state to match gameButtonsAreIn, so a
		// freshly shown bar agrees with the last move.
		if (instance.gameButtonsAreIn)
		{
			instance.gameButtonsAnimator.moveToEnd();
		}
		else
		{
			instance.gameButtonsAnimator.moveToFront();
		}
		instance.appleTvRemoteCloseButton.gameObject.SetActive(false);
		// On wide screens the game backdrop stays hidden even when the buttons are visible.
		if (ResolutionController.isWideScreen)
		{
			instance.barBackdropGame.SetActive(false);
		}
		else
		{
			instance.barBackdropGame.SetActive(visible);
		}
	}

	public static void bottomButtonWasPressed()
	{
		BottomBar instance = SingletonMono<BottomBar>.instance;
		// This undoes what Update did when it opened the remote's specials picker: gameplay
		// resumes, the pause button returns, the close button hides and the UI selection is
		// cleared.
		if (instance.isSelectingSpecials)
		{
			SingletonMono<PlaytimeOverseer>.instance.pauseGamePlay(false);
			SingletonMono<CloseButton>.instance.pauseButton.SetActive(true);
			instance.appleTvRemoteCloseButton.gameObject.SetActive(false);
			EventSystem.current.SetSelectedGameObject(null);
			instance.isSelectingSpecials = false;
		}
		// Reapplies the enabled state that was recorded before, rather than changing it.
		BottomBar.enableBottomButtons(instance.areButtonsEnabled);
	}

	public void appleTvRemoteCloseButtonPressed()
	{
		BottomBar.bottomButtonWasPressed();
	}

	private void OnActiveDeviceChanged(InputDevice newActiveDevice)
	{
		if (SingletonMono<ControllerSupportManager>.instance == null)
		{
			return;
		}
		// The update is deferred by one frame through AnimationHelper.
		AnimationHelper.playOnNextFrame(this, delegate
		{
			this.appleTvRemoteBacking.SetActive(SingletonMono<ControllerSupportManager>.instance.IsActiveDeviceAppleTvRemote);
			ControllerSupportManager.InputDeviceSvgMapping currentInputDeviceSvgMapping = SingletonMono<ControllerSupportManager>.instance.CurrentInputDeviceSvgMapping;
			// When the current device has no SVG mapping, both trigger images are cleared.
			if (currentInputDeviceSvgMapping == null)
			{
				this.controllerLeftTriggerImage.vectorGraphics = null;
				this.controllerRightTriggerImage.vectorGraphics = null;
			}
			else
			{
				this.controllerLeftTriggerImage.vectorGraphics = currentInputDeviceSvgMapping.LeftTriggerSvg;
				this.controllerRightTriggerImage.vectorGraphics = currentInputDeviceSvgMapping.RightTriggerSvg;
			}
			Navigation navigation = default(Navigation);
			// Automatic selection navigation between the nav buttons is turned on only for the
			// Apple TV remote; every other device gets none.
			navigation.mode = ((!SingletonMono<ControllerSupportManager>.instance.IsActiveDeviceAppleTvRemote) ? Navigation.Mode.None : Navigation.Mode.Automatic);
			for (int i = 0; i < this.navButtons.Count; i++)
			{
				this.navButtons[i].navigation = navigation;
			}
		});
	}

	public void animateNavButton(SimpleAnimator buttonToAnimate)
	{
		// The previously pressed animator is reversed before the new one plays. Pressing the same
		// button twice reverses it and then plays it forward again.
		if (this.lastButtonPressed != null)
		{
			this.lastButtonPressed.goReverse(null);
		}
		this.lastButtonPressed = buttonToAnimate;
		this.lastButtonPressed.goForward(null);
	}

	private void initialiseNavButtons()
	{
		this.navButtons = new List<Button>();
		this.animatorToIndexMapping = new Dictionary<SimpleAnimator, int>();
		SingletonMono<BottomBar>.instance.navIsShowing = false;
		SingletonMono<BottomBar>.instance.bottomNavAnimator.moveToFront();
		// For each animator, the first Button found among its parents is taken, inactive ones
		// included.
		Button shopNavButton = this.shopButtonAnimator.GetComponentsInParent<Button>(true)[0];
		this.navButtons.Add(shopNavButton);
		Button mapNavButton = this.mapButtonAnimator.GetComponentsInParent<Button>(true)[0];
		this.navButtons.Add(mapNavButton);
		Button progressNavButton = this.progressButtonAnimator.GetComponentsInParent<Button>(true)[0];
		this.navButtons.Add(progressNavButton);
		Button eventsNavButton = this.eventsButtonAnimator.GetComponentsInParent<Button>(true)[0];
		this.navButtons.Add(eventsNavButton);
		Button craftingNavButton = this.craftingButtonAnimator.GetComponentsInParent<Button>(true)[0];
		this.navButtons.Add(craftingNavButton);
		// Sorting by sibling index makes the list order match the on-screen order, which the
		// trigger stepping in Update relies on.
		this.navButtons.Sort((Button b1, Button b2) => b1.transform.GetSiblingIndex().CompareTo(b2.transform.GetSiblingIndex()));
		// The indices are recorded after the sort. For example, if the crafting button is the
		// second sibling, its mapping is 1.
		this.animatorToIndexMapping.Add(this.shopButtonAnimator, this.navButtons.IndexOf(shopNavButton));
		this.animatorToIndexMapping.Add(this.mapButtonAnimator, this.navButtons.IndexOf(mapNavButton));
		this.animatorToIndexMapping.Add(this.progressButtonAnimator, this.navButtons.IndexOf(progressNavButton));
		this.animatorToIndexMapping.Add(this.eventsButtonAnimator, this.navButtons.IndexOf(eventsNavButton));
		this.animatorToIndexMapping.Add(this.craftingButtonAnimator, this.navButtons.IndexOf(craftingNavButton));
	}

	public void animateMapButton()
	{
		// The button is animated only when it is not already the current one, so its highlight is
		// not replayed.
		if (this.currentNavButtonIndex != this.animatorToIndexMapping[this.mapButtonAnimator])
		{
			this.animateNavButton(this.mapButtonAnimator);
			this.currentNavButtonIndex = this.animatorToIndexMapping[this.mapButtonAnimator];
		}
	}

	public void animateShopButton()
	{
		if (this.currentNavButtonIndex != this.animatorToIndexMapping[this.shopButtonAnimator])
		{
			this.animateNavButton(this.shopButtonAnimator);
			this.currentNavButtonIndex = this.animatorToIndexMapping[this.shopButtonAnimator];
		}
	}

	public void animateEventsButton()
	{
		if (this.currentNavButtonIndex != this.animatorToIndexMapping[this.eventsButtonAnimator])
		{
			this.animateNavButton(this.eventsButtonAnimator);
			this.currentNavButtonIndex = this.animatorToIndexMapping[this.eventsButtonAnimator];
		}
	}

	public void animationProgressButton()
	{
		if (this.currentNavButtonIndex != this.animatorToIndexMapping[this.progressButtonAnimator])
		{
			this.animateNavButton(this.progressButtonAnimator);
			this.currentNavButtonIndex = this.animatorToIndexMapping[this.progressButtonAnimator];
		}
	}

	public void shopButtonWasPressed()
	{
		// Unlike animateShopButton, this always replays the animation, even when shop is already
		// the current button.
		this.animateNavButton(this.shopButtonAnimator);
		this.currentNavButtonIndex = this.animatorToIndexMapping[this.shopButtonAnimator];
		MenuController.showUI("ShopPanel", "bonuses");
	}

	public void activeMapButtonWasPressed()
	{
		// Scrolls the map to the highest level the player has unlocked.
		int highestLevel = SingletonMono<LevelController>.instance.highestLevelUnlocked();
		SingletonMono<MapController>.instance.scrollToLevelIndex(highestLevel, false, false);
	}

	public void mapButtonWasPressed()
	{
		// The highlight moves to the map button only when the events button was current; otherwise
		// the highlight is left as it is.
		if (this.currentNavButtonIndex == this.animatorToIndexMapping[this.eventsButtonAnimator])
		{
			this.animateNavButton(this.mapButtonAnimator);
			this.currentNavButtonIndex = this.animatorToIndexMapping[this.mapButtonAnimator];
		}
		NotificationServer.instance.postNotification("MapButtonWasPressed");
		// Any active event is unloaded before the map panel is shown.
		SingletonMono<EventsController>.instance.unloadActiveEvent();
		MenuController.showUI("MapPanel", null);
	}

	public void progressButtonWasPressed()
	{
		this.animationProgressButton();
		if (SingletonMono<EventsController>.instance.isPreviousSeededEventPrizeAvailable())
		{
			MenuController.showUI("ProgressPanel", "leaderboards");
		}
		else
		{
			MenuController.showUI("ProgressPanel", "achievements");
		}
	}

	public void eventsButtonWasPressed()
	{
		// When a map event is active, this shows the map panel and leaves the nav highlight
		// unchanged.
		if (SingletonMono<EventsController>.instance.mapEventIsActive())
		{
			MenuController.showUI("MapPanel", null);
		}
		else
		{
			this.animateNavButton(this.eventsButtonAnimator);
			this.currentNavButtonIndex = this.animatorToIndexMapping[this.eventsButtonAnimator];
			MenuController.showUI("EventsListPanel", null);
		}
	}

	public void craftingButtonWasPressed()
	{
		PiffleAnalyticsController.instance.logNonCriticalEvent("EVENT_CRAFTING_PANEL_OPEN");
		this.openCraftingDisplay(string.Empty, string.Empty);
	}

	public void openCraftingDisplay(string startingPanel = "", string highlightedPatternId = "")
	{
		// All menus are cleared before the crafting panel opens.
		MenuController.clearToMain();
		this.animateNavButton(this.craftingButtonAnimator);
		this.currentNavButtonIndex = this.animatorToIndexMapping[this.craftingButtonAnimator];
		// Keys are matched case-insensitively, and each key is added only for a non-empty
		// argument, so the empty strings passed by craftingButtonWasPressed produce an empty
		// dictionary.
		Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		if (!string.IsNullOrEmpty(startingPanel))
		{
			dictionary["startingPanel"] = startingPanel;
		}
		if (!string.IsNullOrEmpty(highlightedPatternId))
		{
			dictionary["highlightedPatternId"] = highlightedPatternId;
		}
		MenuController.showUI("CraftingPanel", dictionary);
	}

	private void ScreenResolutionChanged()
	{
		if (this.depthMeter == null)
		{
			return;
		}
		// The meter choice is redone only if a meter is currently visible, since the new aspect
		// ratio may cross 0.7.
		bool activeSelf = this.depthMeter.transform.parent.gameObject.activeSelf;
		if (activeSelf)
		{
			// The count and total are read before showDepthMeter, which may switch depthMeter to
			// the other meter, and are then copied onto it.
			int myCount = this.depthMeter.myCount;
			int myTotal = this.depthMeter.myTotal;
			BottomBar.showDepthMeter(true);
			this.setDepthMeter(myCount, myTotal);
		}
	}

	private void UpdateEventsButton()
	{
		if (this.eventsButton == null)
		{
			// The events button is looked up on first use from the events animator's parents.
			this.eventsButton = this.eventsButtonAnimator.GetComponentsInParent<Button>(true)[0];
		}
		if (SingletonMono<EventsController>.instance == null)
		{
			// Without an events controller, the button hides and another check is scheduled one
			// second later.
			this.eventsButton.gameObject.SetActive(false);
			this.timeOfNextEventsCheck = Time.time + 1f;
			return;
		}
		bool isEventActive = SingletonMono<EventsController>.instance.eventIsActive();
		if (isEventActive || CloudTime.IsReady())
		{
			bool showEventsButton = true;
			this.eventsButton.gameObject.SetActive(showEventsButton);
			// This value is float.MaxValue, so Time.time never reaches it and Update stops
			// polling; the notifications registered in Start still trigger refreshes.
			this.timeOfNextEventsCheck = 3.40282347E+38f;
			if (showEventsButton)
			{
				this.eventsBadge.SetActive(this.shouldEventCalloutBadgeBeShowing());
			}
		}
		else
		{
			this.eventsButton.gameObject.SetActive(false);
			this.timeOfNextEventsCheck = Time.time + 1f;
		}
	}

	private bool shouldEventCalloutBadgeBeShowing()
	{
		TimedEventMeta firstEventInListAvailableToPlay = SingletonMono<EventsController>.instance.getFirstEventInListAvailableToPlay();
		// The badge shows when a playable event exists and it is not the most recently loaded one.
		return firstEventInListAvailableToPlay != null && firstEventInListAvailableToPlay.eventId != SingletonMono<EventsController>.instance.lastLoadedEventId;
	}

	public GameObject barBackdropMenu;

	public GameObject barBackdropMap;

	public GameObject barBackdropGame;

	public ChunkedProgressMeter depthMeterVert;

	public ChunkedProgressMeter depthMeterHoriz;

	/// <summary>
	/// The meter currently in use, either depthMeterVert or depthMeterHoriz, as chosen by
	/// showDepthMeter.
	/// </summary>
	public ChunkedProgressMeter depthMeter;

	public CanvasGroup gameButtonsCanvasGroup;

	public SimpleAnimator gameButtonsAnimator;

	public SimpleAnimator magnetAnimator;

	private bool gameButtonsAreIn;

	private bool magnetButtonIsIn;

	public SimpleAnimator holderAnimator;

	public PlayerPowerupButton[] powerupButtons;

	public PlayerMagnetButton magnetButton;

	public GameObject appleTvRemoteBacking;

	public Selectable appleTvRemoteDefaultSpecial;

	public Button appleTvRemoteCloseButton;

	private bool areButtonsEnabled;

	private bool isSelectingSpecials;

	public SimpleAnimator bottomNavAnimator;

	private bool navIsShowing;

	public GameObject progressBadge;

	private bool listeningForAchievementCollection;

	/// <summary>
	/// This multiplier speeds up the magnet delay countdown on the last ball; values above 1
	/// shorten the wait.
	/// </summary>
	public float lastBallMoveInMultiplier = 2.5f;

	private bool hasBootedGameButtons;

	private SimpleAnimator lastButtonPressed;

	public SimpleAnimator shopButtonAnimator;

	public SimpleAnimator mapButtonAnimator;

	public SimpleAnimator progressButtonAnimator;

	public SimpleAnimator eventsButtonAnimator;

	public SimpleAnimator craftingButtonAnimator;

	/// <summary>
	/// This list is null until the first OnEnable and is then kept in sibling order.
	/// </summary>
	private List<Button> navButtons;

	private Dictionary<SimpleAnimator, int> animatorToIndexMapping;

	/// <summary>
	/// This index starts at 0, the first nav button in sibling order, until a press handler sets
	/// it.
	/// </summary>
	private int currentNavButtonIndex;

	public SVGImage controllerLeftTriggerImage;

	public SVGImage controllerRightTriggerImage;

	private Button eventsButton;

	/// <summary>
	/// The value starts at 0, so the first Update checks the events button at once.
	/// </summary>
	private float timeOfNextEventsCheck;

	public GameObject eventsBadge;
}
