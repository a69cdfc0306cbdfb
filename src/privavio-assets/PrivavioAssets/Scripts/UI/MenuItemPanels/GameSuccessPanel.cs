/*
 * Drives the level-complete screen. The static showGameSuccess picks which panel fits the current
 * level; the panel lifecycle methods (setPanelContext, panelWillMoveIn, panelDidMoveIn,
 * panelDidMoveOut) then reset the layout, count the score up along a star thermometer, play
 * celebration particles, post scores and fill a friends leaderboard. Star and score logic read the
 * current level and score from PlaytimeOverseer each time, while panelWillMoveIn caches the level
 * in theLevel for the leaderboard callbacks. Button handlers close the level and route back to the
 * map, events list or leaderboards after an interstitial ad or rate prompt.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using GameSparks.Core;

public class GameSuccessPanel : MonoBehaviour {
	public GameObject shareButton;
	
	[Header("Text")]
	public Text titleLabel;
	public LocalizedUIDynamicText highScore;
	public Text thisScore;
	public Text levelNumber;
	
	/// <summary>
	/// Shown or hidden together according to showScore in panelWillMoveIn.
	/// </summary>
	public List<GameObject> scoreObjects = new List<GameObject>();
	[Header("Star Parents")]
	public GameObject levelStarsParent;
	public GameObject threeStarsParent;
	public GameObject heroStarParent;
	
	[Header("Star Animations")]
	public BasicFillImageRectangle starThermometer;
	public SimpleAnimator heroStar;
	public List<SimpleAnimator> stars = new List<SimpleAnimator>();
	/// <summary>
	/// Its last key's time sets the count-up duration, and its value scales both the shown score
	/// and the thermometer fill at each step; the default rises from 0 to 1 over a time of 1.
	/// </summary>
	public AnimationCurve starThermometerFillSpeed = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1, 1));
	
	[Header("Victory Animations")]
	public Animator piffleVictoryAnimator;
	public RawImage confettiParticlesRawImage;
	public RawImage fireworksParticlesRawImage;
	
	[Header("Offers")]
	public GameObject coinOfferBanner;
	public EarnCoinsAdOffer earnCoinsOffer;

	[Header("Facebook")]
	public GameObject facebookParent;
	public GameObject facebookLogInParent;
	public GameObject facebookScoresParent;
	public GameObject facebookLoadingDisplay;
	public GameObject facebookNoScores;
	public GameSparksScoreDisplay firstFacebookScoreDisplay;
	public GameObject facebookScoreSeparator;

	/// <summary>
	/// Created once, in clearFacebookDisplay, around firstFacebookScoreDisplay, and reset before
	/// each fill.
	/// </summary>
	TypedObjectPool<GameSparksScoreDisplay> facebookScoreDisplayPool;
	
	public string singleConfettiParticleKey = "UI_Confetti_Single";
	public string loopingConfettiParticleKey = "UI_Confetti";
	public string loopingFireworksParticleKey = "UI_LoopingFireworks";
	
	/// <summary>
	/// Chosen in panelWillMoveIn from perfectLevel and played in panelDidMoveIn.
	/// </summary>
	string victoryParticlesKey = string.Empty;
	/// <summary>
	/// IDs returned by playEventInUI, kept so panelDidMoveOut can stop the looping particles.
	/// </summary>
	string confettiParticleID;
	string fireworksParticleID;
	
	/// <summary>
	/// Defaults to true and is replaced by the context passed to setPanelContext.
	/// </summary>
	bool showScore = true;
	bool perfectLevel;
	
	EventPaletteSwapUI[] paletteSwaps;
	/// <summary>
	/// Cached in panelWillMoveIn; updateFacebookDisplay and its asynchronous callback read this
	/// copy.
	/// </summary>
	LevelMeta theLevel;
	
	/// <summary>
	/// Daily seeded levels open their own success panel, three-stage levels hand off to the event
	/// flow without this panel, and all other levels open GameSuccessPanel with showScore as
	/// context.
	/// </summary>
	public static void showGameSuccess(bool showScore) {
		LevelMeta theLevel = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
		
		// When the game succeeds, kill ambient sound
		if (SingletonMono<EventsController>.instance.isInsideSpecialEvent(theLevel)) {
			SoundController.stopCompoundEvent(theLevel.world.ambientSoundEvent);
		}
		
		if (EventsController.isDailySeededLevel(theLevel)) {
			MenuController.showUI("DailySeededSuccessPanel", showScore);
		}
		else if (EventsController.isThreeStageLevel(theLevel)) {
			SingletonMono<EventsController>.instance.showThreeStageEvent(null);
		}
		else {
			MenuController.showUI("GameSuccessPanel", showScore);
		}
	}
	
	// MenuItemPanel Protocol
	public void setPanelContext(object context) {
		// The context must be a boxed bool; any other value makes the cast throw.
		showScore = (bool)context;
	}
	
	public void panelWillMoveIn() {
		// Stops coroutines still running on this component from an earlier showing.
		StopAllCoroutines();	

		// Enter the main level
		MapPanel.switchToMapMain();

		for (int i = 0; i < scoreObjects.Count; i++) {
			scoreObjects[i].SetActive(showScore);
		}
		
		// Check to see if we beat the level with all three stars
		perfectLevel = checkForPerfectLevel();
		theLevel = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
		
		// Big Title
		string levelkey = LocalizationController.stringForKey ("achievement_level");
		// The "<1>" placeholder takes the level number, so a template "Level <1>" on level 12
		// reads "Level 12".
		levelNumber.text = levelkey.Replace ("<1>", theLevel.levelNumber.ToString());
		// The high score stays hidden and the score reads "0" until the star animation counts up
		// and reveals them.
		highScore.gameObject.SetActive(false);
		thisScore.text = "0";
		
		// Animation
		victoryParticlesKey = perfectLevel ? loopingConfettiParticleKey : singleConfettiParticleKey;
		
		// Paint over all the events!
		if (paletteSwaps == null) {
			// Looked up once, including inactive children, and reused on later showings.
			paletteSwaps = GetComponentsInChildren<EventPaletteSwapUI>(true);
		}
		bool usePaletteSwap = SingletonMono<EventsController>.instance.isInsideSpecialEvent(theLevel);
		
		for (int i = 0; i < paletteSwaps.Length; i++) {
			paletteSwaps[i].updateUIElement(usePaletteSwap);
		}
		
		// These calls deal with star design elements, and are therefore needed only if
		// there is a star design associated with them. 
		if (EventsController.isDailyChallengeLevel(theLevel)) {
			levelNumber.text = LocalizationController.stringForKey("daily_challenge_title");
			levelStarsParent.SetActive(false);
		}
		else {
			levelStarsParent.SetActive(true);
			
			// The thermometer and stars go back to their start state because tryAnimateStarAward
			// only fires a star that is idle and at its front position.
			starThermometer.setFillValue(0);
			for (int i = 0; i < stars.Count; i++) {
				stars[i].stopAndMoveToFront();
				stars[i].GetComponentInChildren<SimpleAnimationUIParticles>().renderImage.gameObject.SetActive(false);
			}
			
			// Exactly one of the three-star row and the single hero star is shown.
			bool playingForHeroStar = SingletonMono<HeroesJourneyController>.instance.isPlayingForAHeroStar(theLevel.levelNumber);
			threeStarsParent.SetActive(!playingForHeroStar);
			heroStarParent.SetActive(playingForHeroStar);
		}

		shareButton.SetActive(ShareController.IsSupportedPlatform() && EnvironmentController.boolForKey("enable high score share popup"));

		showTitle();
		tryShowEarnCoinsOffer();
		animateAvatar();
		checkUnlocks();
		// Daily seeded levels post a tiered score and keep the leaderboard area hidden.
		if (EventsController.isDailySeededLevel(theLevel)) {
			GameSparksController.TryPostTieredDailyHighScore("seeded", SingletonMono<PlaytimeOverseer>.instance.scoreThisLevel, null);
			updateFacebookDisplay(false);
		}
		else if (theLevel.levelNumber > 0) { // Real level
			clearFacebookDisplay();
			// An empty map id falls back to the "main" leaderboard category.
			string tabKey = string.IsNullOrEmpty(theLevel.mapId) ? "main" : theLevel.mapId;
			GameSparksController.TryPostHighScore(tabKey, theLevel.levelNumber, SingletonMono<PlaytimeOverseer>.instance.scoreThisLevel, delegate(bool postSuccess) {
				updateFacebookDisplay(true);
			});
			GameSparksController.TryPostHighLevel(tabKey, theLevel.levelNumber);
		}
		else {
			// Level numbers of zero or below post nothing and show the leaderboard straight away.
			updateFacebookDisplay(true);
		}
	}
	
	/// <summary>
	/// Only the coin offer is re-evaluated when the panel is shown again.
	/// </summary>
	public void panelWillReShow() {
		tryShowEarnCoinsOffer();
	}
	
	public void panelDidMoveIn() {
		// Without a score, no count-up or star animation runs.
		if (showScore) {
			showStars();
		}
		SoundController.playSoundEvent("UI_Character_Celebrate_Piffle");
		// An empty or null particle ID leaves the render image hidden.
		confettiParticleID = ParticleController.playEventInUI(victoryParticlesKey, confettiParticlesRawImage);
		if (!string.IsNullOrEmpty(confettiParticleID)) {
			confettiParticlesRawImage.gameObject.SetActive(true);
		}
		if (perfectLevel) {
			fireworksParticleID = ParticleController.playEventInUI(loopingFireworksParticleKey, fireworksParticlesRawImage);
			if (!string.IsNullOrEmpty(fireworksParticleID)) {
				fireworksParticlesRawImage.gameObject.SetActive(true);
			}
		}
	}
	
	/// <summary>
	/// Stops the particles started in panelDidMoveIn and hides their render images.
	/// </summary>
	public void panelDidMoveOut() {
		ParticleController.instance.stopLoopingParticles(confettiParticleID);
		confettiParticlesRawImage.gameObject.SetActive(false);
		ParticleController.instance.stopLoopingParticles(fireworksParticleID);
		fireworksParticlesRawImage.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// A level counts as perfect with three or more stars this attempt; special levels return -1
	/// and so are never perfect.
	/// </summary>
	bool checkForPerfectLevel() {
		int starCount = starCountThisAttempt();
		if (starCount >= 3) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Outside special levels the count is floored at 1, so a score of 0 still counts as one star.
	/// </summary>
	int starCountThisAttempt() {
		if (SingletonMono<PlaytimeOverseer>.instance.isPlayingSpecialLevel()) {
			return -1;
		}
		LevelMeta theLevel = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
		
		int starCount = starCountThisAttempt(theLevel, SingletonMono<PlaytimeOverseer>.instance.scoreThisLevel);
		starCount = Mathf.Max(starCount, 1);
		return starCount;
	}
	
	/// <summary>
	/// Counts every threshold from star 1 to the level's maximum that the score reaches; thresholds
	/// 100/200/300 and score 250 give 2.
	/// </summary>
	int starCountThisAttempt(LevelMeta theLevel, int score) {
		int starCount = 0;
		
		int allStars  = SingletonMono<LevelController>.instance.maxStarsForLevel(theLevel);
		
		for (int s = 1; s <= allStars; s++) {
			if (score >= theLevel.scoreNeededForStar(s)) {
				starCount++;
			}
		}
		
		return starCount;
	}
	
	void showTitle() {
		if (perfectLevel) {
			titleLabel.text = LocalizationController.stringForKey("menu_level_end_perfect");
		}
		else {
			titleLabel.text = LocalizationController.stringForKey("menu_level_end_good");
		}
	}
	
	/// <summary>
	/// With no offer assigned, the banner is left untouched and false is returned; otherwise the
	/// banner mirrors whether the offer showed.
	/// </summary>
	bool tryShowEarnCoinsOffer() {
		if (earnCoinsOffer == null) {
			return false;
		}
		bool offerShowing = earnCoinsOffer.tryShowOffer();
		coinOfferBanner.SetActive(offerShowing);
		return offerShowing;
	}
	
	void animateAvatar() {
		piffleVictoryAnimator.gameObject.SetActive(true);
		if (perfectLevel) {
			piffleVictoryAnimator.CrossFade("Character_UI_Victory_Perfect", 0.1f);
		}
		else {
			piffleVictoryAnimator.CrossFade("Character_UI_Victory", 0.1f);
		}
	}
	
	/// <summary>
	/// With no current level, nothing animates, the score stays at "0" and the high score stays
	/// hidden.
	/// </summary>
	void showStars() {
		LevelMeta theLevel = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
		if (theLevel == null) {
			return;
		}

		showStars(theLevel, SingletonMono<PlaytimeOverseer>.instance.scoreThisLevel);
	}

	/// <summary>
	/// Each met threshold adds a full 1/allStars of fill, and the first unmet one adds the fraction
	/// of the way from the previous threshold. With thresholds 100/200/300 and score 250: two stars
	/// give 0.667, then (250-200)/(300-200)=0.5 adds 0.333*0.5, for 0.833.
	/// </summary>
	void showStars(LevelMeta theLevel, int theScore) {
		int allStars = SingletonMono<LevelController>.instance.maxStarsForLevel(theLevel);
		float oneStarPercent = 1 / (float) allStars;

		int starCount = 0;
		float completionPercent = 0;
		
		for (int s = 1; s <= allStars; s++) {
			int starScore = theLevel.scoreNeededForStar(s);
			if (theScore >= starScore) {
				starCount++;
				completionPercent += oneStarPercent;
			} else {
				// Finishing below the first threshold is logged as an error and shows one star's
				// worth of fill.
				if (starCount == 0) {
					showStars(allStars, 1, oneStarPercent);
					string levelId = theLevel.levelID;
					MDebug.LogError("[GameSuccessPanel] The player somehow managed to finished level '" + levelId + "' in map '" + theLevel.mapId 
							+ "' without getting any stars with a score of '" + theScore + "'. " 
							+ "A level designer should look at this level to see if it is possible to beat."
						);
					return;
				}
				
				int previousStarScore = s == 1 ? 0 : theLevel.scoreNeededForStar(s - 1);
				float additionalPercentage = (float) (theScore - previousStarScore) / (starScore - previousStarScore);
				showStars(allStars, starCount, completionPercent + oneStarPercent * additionalPercentage);
				return;
			}
		}
		
		// maxed out
		showStars(allStars, allStars, 1);
	}
	
	/// <summary>
	/// Clamps the target fill to 0..1, then animates: each step scales both the shown score and the
	/// fill by the curve's value, and the completion step sets the exact final values and reveals
	/// the high score.
	/// </summary>
	void showStars(int maxStars, int starsAttained, float completionPercent) {
		completionPercent = Mathf.Clamp01(completionPercent);

		int scoreCount = SingletonMono<PlaytimeOverseer>.instance.scoreThisLevel;
		// get this from the thermometer curve
		float animationTime = starThermometerFillSpeed.keys[starThermometerFillSpeed.length - 1].time;
		AnimationHelper.lerpMe(animationTime, (t) => {
			float animationMod = starThermometerFillSpeed.Evaluate(t * animationTime);
			// With a score of 12,345 and a curve value of 0.25, the label shows 3,086.
			int scoreForNow = Mathf.RoundToInt(scoreCount * animationMod);
			float percentForNow = completionPercent * animationMod;
			if (thisScore != null) {
				thisScore.text = scoreForNow.ToString("N0");
			}
			starThermometer.setFillValue(percentForNow);
			checkForShowStar(percentForNow);
		}, () => {
			if (thisScore != null) {
				thisScore.text = scoreCount.ToString("N0");
			}
			starThermometer.setFillValue(completionPercent);
			checkForShowStar(completionPercent);
			LevelMeta theLevel = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
			if (theLevel != null) {
				int highscore = SingletonMono<LevelController>.instance.scoreForLevel(theLevel);
				// If they don't have any stored score, just show the current score.
				if (highscore < 0) {
					highscore = scoreCount;
				}
				if (highScore != null) {
					string text = highscore.ToString("N0");
					highScore.updateReplacements(text, string.Empty, string.Empty);
					highScore.gameObject.SetActive(true);
				}
			}
		});
	}
	
	/// <summary>
	/// Checks the highest threshold first and returns once one star starts, so at most one star
	/// begins per call and lower stars start on later calls; the thresholds 0.33, 0.66 and 1 are
	/// fixed whatever the level's star count, and stars needs at least three entries.
	/// </summary>
	void checkForShowStar(float percent) {
		// if three stars are active, animate those repsectively
		if (levelStarsParent.activeSelf) {
			if (threeStarsParent.activeSelf) {
				if (tryAnimateStarAward(stars[2], "UI_LevelSuccess_Star3", percent, 1)) {
					return;
				}
				if (tryAnimateStarAward(stars[1], "UI_LevelSuccess_Star2", percent, .66f)) {
					return;
				}
				if (tryAnimateStarAward(stars[0], "UI_LevelSuccess_Star1", percent, .33f)) {
					return;
				}
			}
			else if (heroStarParent.activeSelf) {
				tryAnimateStarAward(heroStar, "UI_LevelSuccess_Star3", percent, 1);
			}
		}
	}
	
	/// <summary>
	/// Requiring the star to be idle and at its front keeps the repeated per-step calls from
	/// restarting it; the sound plays only when the animation starts.
	/// </summary>
	bool tryAnimateStarAward(SimpleAnimator theStar, string successSound, float percent, float activationThreshold) {
		bool starAnimating = false;
		if (percent >= activationThreshold && !theStar.animationIsPlaying() && theStar.isAtFront()) {
			theStar.goForward(null);
			SoundController.playSoundEvent(successSound);
			starAnimating = true;
		}
		return starAnimating;
	}
	
	/// <summary>
	/// Each locked feature is unlocked once the level number reaches its configured level; a
	/// missing key defaults to 0, so any level of number 0 or above unlocks it.
	/// </summary>
	void checkUnlocks() {
		LevelMeta theLevel = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
		if (theLevel != null) {
			checkUnlock(theLevel, GameStateLocks.freeGifts, "free gift after level");
			checkUnlock(theLevel, GameStateLocks.dailyChallenge, "daily challenge after level");
			checkUnlock(theLevel, GameStateLocks.dynamicDifficulty, "dynamic difficulty after level");
		}
	}
	
	void checkUnlock(LevelMeta thisLevel, GameStateLocks gameStateLock, string unlockLevelKey) {
		if (GameStateController.itemIsLocked(gameStateLock)) {
			int unlockLevel = EnvironmentController.intForKey(unlockLevelKey, 0);
			// Newly unlocked!
			if (thisLevel.levelNumber >= unlockLevel) {
				GameStateController.unlockItem(gameStateLock);
			}
		}
	}
	
	// Return to map
	public void mapButtonWasPressed() {
		// Clears the close-button handler before leaving.
		SingletonMono<CloseButton>.instance.closeButtonHandler = null;
		
		// If this was the first daily challenge of this "session" (ie, since you opened the challenges menu)
		// then give an award
		LevelMeta theLevel = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
		
		// Daily challenges unload their event and award loot, then return to the events list.
		if (EventsController.isDailyChallengeLevel(theLevel)) {
			// Coming back from map level so unload event
			SingletonMono<EventsController>.instance.unloadActiveEvent();
			
			EventsController.awardDailyChallengeLoot(() => returnToEventListPanel());
		}
		else if (EventsController.isDailySeededLevel(theLevel)) {
			// Coming back from map level so unload event
			SingletonMono<EventsController>.instance.unloadActiveEvent();

			// Dailies go to the leaderboards panel
			returnToLeaderboardsPanel();
		}
		else {
			// After level 1, if the environment flag is on, the notification permission prompt
			// shows first and the return to the map runs from its callback.
			if (theLevel != null && theLevel.levelNumber == 1) {
				if (EnvironmentController.boolForKey("show notification prompt after level 1", false)) {
					SingletonMono<LocalNotificationController>.instance.tryShowPermissionPanel(() => returnToMapProcess(theLevel));
				}
				else {
					returnToMapProcess(theLevel);
				}
			}
			else {
				returnToMapProcess(theLevel);
			}
			// The celebration sound fades out over 0.75 whichever path was taken.
			SingletonMono<SoundController>.instance.fadeOutAllPlayingEvents("EVENT_LevelComplete_Celebration", .75f);
		}
	}
	
	/// <summary>
	/// Cleans up the level, then shows either the rate panel, when allowed for this level number,
	/// or the post-level interstitial, never both.
	/// </summary>
	void returnToMapProcess(LevelMeta theLevel) {
		SingletonMono<PlaytimeOverseer>.instance.cleanUpAfterLevelClose();
		SingletonMono<CloseButton>.instance.closeButtonHandler = null;
		
		if (SingletonMono<RateMeController>.instance.canShowRatePanelAfterLevelWin(theLevel.levelNumber)) {
			SingletonMono<RateMeController>.instance.showRateMe(theLevel.levelNumber);
		}
		else {
			AdNetworkController.instance.showInterstitial("adPlacement_interstitial_postLevel", interstitialDidReturn);
		}
	}

	void returnToEventListPanel() {
		SingletonMono<PlaytimeOverseer>.instance.cleanUpAfterLevelClose();
		SingletonMono<CloseButton>.instance.closeButtonHandler = null;

		// The events list opens whether or not the ad was shown.
		AdNetworkController.instance.showInterstitial("adPlacement_interstitial_postLevel", (wasShown) => {
			MenuController.showUI("EventsListPanel", null);
		});
	}

	void returnToLeaderboardsPanel() {
		SingletonMono<PlaytimeOverseer>.instance.cleanUpAfterLevelClose();
		SingletonMono<CloseButton>.instance.closeButtonHandler = null;
		AdNetworkController.instance.showInterstitial("adPlacement_interstitial_postLevel", (wasShown) => {
			MenuController.showUI("ProgressPanel", "leaderboards");
		});
	}

	/// <summary>
	/// Players who came from the heroes journey return to its panel; everyone else returns to the
	/// main menu.
	/// </summary>
	void interstitialDidReturn(bool wasShown) {
		if (SingletonMono<HeroesJourneyController>.instance.isPlayingFromHeroesJourney()) {
			MenuController.showUI("HeroesJourneyPanel", null);
		}
		else {
			MenuController.clearToMain();
		}
	}
	
	#region Share
	public void shareButtonWasPressed () {
		// Shares this level's score and the current level's number, so a current level must exist.
		HighScorePanel.showHighScoreShare(SingletonMono<PlaytimeOverseer>.instance.scoreThisLevel, SingletonMono<PlaytimeOverseer>.instance.currentLevel().levelNumber);
	}
	#endregion

	#region Facebook

	public void facebookLogInButtonWasPressed() {
		// The leaderboard is refreshed after the login attempt whatever its result.
		GameSparksController.ConnectToGameSparksWithFacebook(true, delegate(bool success) {
			updateFacebookDisplay(true);
		});
	}

	/// <summary>
	/// Resets the leaderboard area: hidden when GameSparks is disabled; otherwise the login prompt
	/// shows when logged out, and the scores area with its loading display when logged in, and
	/// pooled rows are returned.
	/// </summary>
	void clearFacebookDisplay() {
		if (facebookParent == null) return;
		if (!GameSparksController.IsGameSparksEnabled()) {
			facebookParent.SetActive(false);
			return;
		}
		facebookParent.SetActive(true);

		bool loggedIn = GameSparksController.IsLoggedIn();
		facebookLogInParent.SetActive(!loggedIn);
		facebookScoresParent.SetActive(loggedIn);
		facebookLoadingDisplay.SetActive(loggedIn);
		facebookNoScores.SetActive(false);
		facebookScoreSeparator.SetActive(false);

		if (facebookScoreDisplayPool == null) {
			// Create a pool with the predefined instance
			facebookScoreDisplayPool = new TypedObjectPool<GameSparksScoreDisplay>(firstFacebookScoreDisplay, 10);
		}
		facebookScoreDisplayPool.reset();
	}

	void updateFacebookDisplay(bool tryToShow) {
		if (facebookParent == null) return;
		// Shown only when asked to, GameSparks is enabled and the "enable per level leaderboards"
		// flag is on.
		if (!tryToShow || !GameSparksController.IsGameSparksEnabled() || !EnvironmentController.boolForKey("enable per level leaderboards")) {
			facebookParent.SetActive(false);
			return;
		}

		clearFacebookDisplay();
		if (GameSparksController.IsLoggedIn()) {
			// Requests four entries for the cached level's category and number.
			string gsCategory = string.IsNullOrEmpty(theLevel.mapId) ? "main" : theLevel.mapId;
			GameSparksController.TryGetHighScores(gsCategory, theLevel.levelNumber, 4, false, delegate(List<GameSparksScoreEntry> scores) {
				// The panel may have closed before the scores arrive; the callback then does
				// nothing.
				if (!gameObject.activeInHierarchy) return;
				facebookLoadingDisplay.SetActive(false);
				if (scores == null || scores.Count == 0) {
					facebookNoScores.SetActive(true);
				}
				else {
					int previousRank = 0;
					for (int scoreIndex = 0; scoreIndex < scores.Count; scoreIndex++) {
						// The single separator moves after the previous row whenever ranks jump by
						// more than one; ranks 1, 2, 7 put it between 2 and 7.
						if (previousRank > 0 && scores[scoreIndex].Rank - previousRank > 1) {
							facebookScoreSeparator.SetActive(true);
							facebookScoreSeparator.transform.SetAsLastSibling();
						}
						// && binds tighter than ||, so a row shows when it has a positive rank and
						// score, or when it is the player's own entry.
						if (scores[scoreIndex].Rank > 0 && scores[scoreIndex].Score > 0 || scores[scoreIndex].IsMe) {
							var display = facebookScoreDisplayPool.nextItem();
							display.ShowDisplay(scores[scoreIndex]);
							display.transform.SetAsLastSibling();
						}
						previousRank = scores[scoreIndex].Rank;
					}
				}
			});
		}
	}
	#endregion
}
