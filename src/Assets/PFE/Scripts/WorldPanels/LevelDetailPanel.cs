/*
 * Shows the detail popup for a level before play. showLevelDetail sends daily-challenge levels to
 * EventsController and passes everything else to MenuController as a dictionary, which
 * setPanelContext reads back. panelWillMoveIn resolves the level, popping the panel if none is
 * found, and fills in title, objective, icons, high score, leaderboard and start-with-boost
 * buttons. panelDidMoveIn may refill lives, plays the character wave and may offer a free boost,
 * followed by a highlighted tutorial on that boost's button. Play collects the toggled boosts into
 * PlaytimeOverseer before trying to start the level, and close either presses the close button or
 * clears to the main menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class LevelDetailPanel : MonoBehaviour
{
	public LocalizedUIDynamicText levelTitle = null;
    public LocalizedUIDynamicText levelObjective = null;
	public Animator animatorController = null;
    /// <summary>
    /// Debug buttons for revisions a, b and c; showLevelRevisionButtons touches them only when
    /// exactly three are assigned.
    /// </summary>
    public List<GameObject> revisionButtons = new List<GameObject>();
    public SimpleAnimationSound moveInSound = null;

    [Header("Objectives")]
    public GameObject objectiveClear = null;
    public GameObject objectiveGems = null;
    public GameObject objectivePinatas = null;
    public GameObject objectivePineapples = null;
    public GameObject objectiveOozes = null;
    public GameObject objectivePainting = null;
    [Header("Level Icon Holders")]
    public GameObject normalLevelIcon = null;
    public GameObject docBlockLevelIcon = null;
    [Header("High Score")]
    public LevelHighScoreDisplay highScoreDisplay = null;

    [Header("Start With Boost")]
    public GameObject startWithBoostParent = null;
    public List<StartWithBoostButton> boostButtons = null;
    [Header("Layout Control")]
    public LayoutElement layoutControl = null;
    /// <summary>
    /// Panel height when the boost row is visible; when no boost button is enabled, the row's rect
    /// height is subtracted from it.
    /// </summary>
    public float preferredHeight = 0;

    [Header("Facebook")]
    public GameObject facebookParent = null;
    public GameObject facebookLogInParent = null;
    public GameObject facebookScoresParent = null;
    public GameObject facebookLoadingDisplay = null;
    public GameObject facebookNoScores = null;
    public GameSparksScoreDisplay firstFacebookScoreDisplay = null;
    public GameObject facebookScoreSeparator = null;
    /// <summary>
    /// Built on the first updateFacebookDisplay call from firstFacebookScoreDisplay with 10 items,
    /// then reset on every call.
    /// </summary>
    private TypedObjectPool<GameSparksScoreDisplay> facebookScoreDisplayPool = null;

    /// <summary>
    /// Collected once, including inactive children, and refreshed with the event flag on every
    /// move-in.
    /// </summary>
    private EventPaletteSwapUI[] paletteSwaps = null;

    private int level = 0;
    private string revision = null;
    private string map = null;
    private MapPanel mapPanel = null;   // we use this to tell the map panel to hide buttons when we are a popup panel
    /// <summary>
    /// Set in panelWillMoveIn and read in panelDidMoveIn to decide whether the character wave
    /// plays.
    /// </summary>
    private bool isDocBlockLevel = false;

    public static void showLevelDetail(int levelNumber, string rev = "", string map = "")
    {
        // A daily challenge level never opens this panel; the events controller shows its own
        // event instead.
        if (EventsController.isDailyChallengeLevel(levelNumber, rev, map))
        {
            EventsController.instance.showDailyChallengeEvent();
        }
        else
        {
            var contextSetup = new Dictionary<string, object>();
            contextSetup["levelNumber"] = levelNumber;
            contextSetup["levelRevision"] = rev;
            contextSetup["map"] = map;

            MenuController.showUI("LevelDetailPanel", contextSetup);
        }
    }

    public void setPanelContext(object context)
    {
        Dictionary<string, object> contextSetup = context as Dictionary<string, object>;
        level = (int)contextSetup["levelNumber"];
        revision = contextSetup["levelRevision"] as string;
        map = contextSetup["map"] as string;
    }


    public void panelWillMoveIn()
    {
        // Routes the shared close button to closeButton while this panel is up; panelWillReShow
        // sets it again after another panel closes over it.
        CloseButton.instance.closeButtonHandler = closeButton;

        if (mapPanel == null)
        {
            mapPanel = FindObjectOfType<MapPanel>();
        }

        if (mapPanel != null)
        {
            mapPanel.hideTabs();
        }

        // The remote key is "set revision for level " followed by compoundLevelID(level, null,
        // map).
        string noRevisionLevelName = LevelMeta.compoundLevelID(level, null, map);
        string remoteRevision = EnvironmentController.stringForKey(string.Concat("set revision for level ", noRevisionLevelName), null);
        string revLevelName = LevelMeta.compoundLevelID(level, remoteRevision, map);
        // A remote revision replaces the requested one only if it is non-empty and a level with
        // that revision exists, so an unknown value leaves the requested revision in use.
        if (!string.IsNullOrEmpty(remoteRevision) && SingletonMono<LevelController>.instance.levelWithNameExists(revLevelName))
        {
            revision = remoteRevision;
        }

        LevelMeta theLevel = SingletonMono<LevelController>.instance.levelWithNumber(level, revision, map);
        if (theLevel == null)
        {
            MDebug.LogError("[LevelDetailPanel] Failed to get the level with values - level: '" + level + "' - revision: '" + revision + "' - map: '" + map + "'. Trying to fall back to a non-revision level.");
            // Second try with no revision before giving up.
            theLevel = SingletonMono<LevelController>.instance.levelWithNumber(level, null, map);
            if (theLevel == null)
            {
                MDebug.LogError("[LevelDetailPanel] Failed to get the level with values - level: '" + level + "' - revision: 'null' - map: '" + map + "'. How did this happen? Going to have to back out of showing the LevelDetailPanel.");
                // Returns right after popping, so none of the displays below are filled for this
                // showing.
                MenuController.popUI();
                return;
            }
        }

        // Swap event UI
        if (paletteSwaps == null)
        {
            paletteSwaps = GetComponentsInChildren<EventPaletteSwapUI>(true);
        }
        // Each palette swap element gets the same flag for whether this level is inside a special
        // event.
        bool isOnEvent = EventsController.instance.isInsideSpecialEvent(theLevel);
        for (int i = 0; i < paletteSwaps.Length; i++)
        {
            paletteSwaps[i].updateUIElement(isOnEvent);
        }

        showLevelObjectiveIcons(theLevel);
        showLevelRevisionButtons();

        levelTitle.updateReplacements(level.ToString(), string.Empty, string.Empty);

        // The check uses the level number with no revision and the map ID from MapController, not
        // the stored map field.
        isDocBlockLevel = SingletonMono<LevelController>.instance.isDocBlockInLevel(theLevel.levelNumber, null, MapController.instance.mapID());
        normalLevelIcon.SetActive(!isDocBlockLevel);
        docBlockLevelIcon.SetActive(isDocBlockLevel);

        // Only non-doc-block levels get the static wave pose; panelDidMoveIn plays the wave under
        // the same condition.
        if (!isDocBlockLevel)
        {
            animatorController.CrossFade("Character_UI_WaveHelloStatic", 0.1f);
            moveInSound.soundKey = "UI_Character_Appear_Piffle";
        }
        else
        {
            moveInSound.soundKey = "UI_Character_Appear_DocBlock";
        }

        highScoreDisplay.UpdateDisplayForLevel(theLevel);

        updateFacebookDisplay();

        // Powerup Buttons
        bool anyEnabled = false;
        // boostrap is called on every button with no early exit, so each one is set up even after
        // another reports enabled.
        for (int i = 0; i < boostButtons.Count; i++)
        {
            if (boostButtons[i].boostrap(theLevel)) { anyEnabled = true; }
        }
        if (anyEnabled == true)
        {
            startWithBoostParent.SetActive(true);
            layoutControl.preferredHeight = preferredHeight;
        }
        else
        {
            startWithBoostParent.SetActive(false);
            // For example, preferredHeight 600 and a 120-high boost row give 480.
            layoutControl.preferredHeight = preferredHeight - (startWithBoostParent.GetComponent<RectTransform>().rect.height);
        }
    }

    /// <summary>
    /// Returns the first button whose boostType matches, or null when none does.
    /// </summary>
    public StartWithBoostButton boostButtonForBoost(BoostType theBoost)
    {
        for (int i = 0; i < boostButtons.Count; i++)
        {
            if (boostButtons[i].boostType == theBoost)
            {
                return boostButtons[i];
            }
        }
        return null;
    }

    public void panelWillReShow()
    {
        // Reclaims the close button handler and lets each boost button refresh after another panel
        // closes over this one.
        CloseButton.instance.closeButtonHandler = closeButton;
        for (int i = 0; i < boostButtons.Count; i++)
        {
            boostButtons[i].updateOnPanelReshow();
        }
    }

    private void panelWillMoveOut()
    {
        MenuController.instance.hideButtonMask();
    }

    private void showLevelRevisionButtons()
    {
        // Only with the showDebugButtons setting; otherwise the buttons keep whatever state they
        // already have.
        if (EnvironmentController.boolForKey("showDebugButtons", false) == true)
        {
            if (revisionButtons.Count == 3)
            {
                // Names are the level number followed by the letter, so level 7 checks "7a", "7b"
                // and "7c"; the map is not part of the name.
                revisionButtons[0].gameObject.SetActive(SingletonMono<LevelController>.instance.levelWithNameExists(level + "a"));
                revisionButtons[1].gameObject.SetActive(SingletonMono<LevelController>.instance.levelWithNameExists(level + "b"));
                revisionButtons[2].gameObject.SetActive(SingletonMono<LevelController>.instance.levelWithNameExists(level + "c"));
            }
        }
    }

    /// <summary>
    /// Unlike playWasPressed, this neither clears nor fills the starting boosts.
    /// </summary>
    public void playRevisionWasPressed(string rev)
    {
        MapPanel.tryStartLevel(level, rev, map);
    }

    public void panelDidMoveIn()
    {
        // The only test is whether level 2 is still locked, so lives are refilled on every showing
        // of level 1 until level 2 unlocks.
        if (level == 1 && !SingletonMono<LevelController>.instance.levelIsUnlocked(2, null)) {
            // Restore lives if the player is coming back to level1 for the first time after failing it
            LifeController.refillLives();
        }

        if (!isDocBlockLevel)
        {
            AnimationHelper.playAfterDelay(this, 0.75f, () =>
            {
                animatorController.CrossFade("Character_UI_WaveHello", 0.05f);
            });
        }

        // The callout boost comes from PowerupController for this level and map; BoostType.none
        // means nothing is offered.
        BoostType boostToCallout = PowerupController.instance.getBoostTypeForCallout(level, map);
        tryShowFreeBoostPanel(boostToCallout);
    }

    private void showLevelObjectiveIcons(LevelMeta theLevel)
    {
        if (theLevel == null) { return; }

        // Each call toggles one icon, and the shared objective text takes the key and count of the
        // icon whose mode matches. Clear-all shows rowsToStar(3) as its count, while the other
        // modes show objectiveCount.
        showLevelObjectiveIcon(objectiveClear, theLevel.objectiveMode, LevelObjectiveMode.clearAll, theLevel.rowsToStar(3), "menu_level_objective_clearall");
        showLevelObjectiveIcon(objectiveGems, theLevel.objectiveMode, LevelObjectiveMode.gems, theLevel.objectiveCount, "menu_level_objective_gems");
        showLevelObjectiveIcon(objectivePinatas, theLevel.objectiveMode, LevelObjectiveMode.pinatas, theLevel.objectiveCount, "menu_level_objective_pinatas");
        showLevelObjectiveIcon(objectivePineapples, theLevel.objectiveMode, LevelObjectiveMode.pineapples, theLevel.objectiveCount, "menu_level_objective_pineapples");
        showLevelObjectiveIcon(objectiveOozes, theLevel.objectiveMode, LevelObjectiveMode.oozes, theLevel.objectiveCount, "menu_level_objective_oozes");
        showLevelObjectiveIcon(objectivePainting, theLevel.objectiveMode, LevelObjectiveMode.painting, theLevel.objectiveCount, "menu_level_objective_painting");
    }

    private void showLevelObjectiveIcon(GameObject target, LevelObjectiveMode levelObjective, LevelObjectiveMode objectiveForIcon, int objectiveCount, string key)
    {
        // When an icon is not assigned, the text for its mode is not set either.
        if (target != null)
        {
            if (levelObjective == objectiveForIcon)
            {
                target.SetActive(true);
                this.levelObjective.key = key;
                this.levelObjective.updateReplacements(objectiveCount.ToString(), string.Empty, string.Empty);
            }
            else
            {
                target.SetActive(false);
            }
        }
    }

    public void playWasPressed()
    {
        // Clear out the close button handler, otherwise, if the transition from levelDetailMenu to play triggers a 
        // window delay due to a low spot in frame rate and a user hits the close button right after tapping play, 
        // the level will start and pop back closing everything
        CloseButton.instance.closeButtonHandler = null;

        // Cleared first so boosts from an earlier start do not carry over, then each toggled-on
        // button adds its boost type.
        SingletonMono<PlaytimeOverseer>.instance.clearStartingBoosts();
        for (int i = 0; i < boostButtons.Count; i++)
        {
            if (boostButtons[i].isToggledOn == true)
            {
                SingletonMono<PlaytimeOverseer>.instance.addStartBoost(boostButtons[i].boostType);
            }
        }
        MapPanel.tryStartLevel(level, revision, map);
    }

	private void closeButton()
	{
        // Clear out the close button handler, otherwise, if the transition from levelDetailMenu to play triggers a 
        // window delay due to a low spot in frame rate and a user hits the close button right after tapping play, 
        // the level will start and pop back closing everything
        CloseButton.instance.closeButtonHandler = null;

        // From the heroes journey flow, closeButtonWasPressed runs with the handler already
        // cleared; otherwise the whole menu stack is cleared to main.
        if (HeroesJourneyController.instance.isPlayingFromHeroesJourney())
        {
            CloseButton.instance.closeButtonWasPressed();
        }
        else
        {
            MenuController.clearToMain();
        }
    }

    public void facebookLogInButtonWasPressed()
    {
        GameSparksController.ConnectToGameSparksWithFacebook(true, (bool success) =>
        {
            updateFacebookDisplay();
        });
    }

    private void updateFacebookDisplay()
    {
        // The leaderboard section appears only when GameSparks is enabled and the "enable per
        // level leaderboards" setting is true.
        if (!GameSparksController.IsGameSparksEnabled() || !EnvironmentController.boolForKey("enable per level leaderboards", false))
        {
            facebookParent.SetActive(false);
            return;
        }

        facebookParent.SetActive(true);
        bool isLoggedIn = GameSparksController.IsLoggedIn();
        // Logged out shows the log-in prompt, while logged in shows the scores area with its
        // loading display until the callback arrives.
        facebookLogInParent.SetActive(!isLoggedIn);
        facebookScoresParent.SetActive(isLoggedIn);
        facebookLoadingDisplay.SetActive(isLoggedIn);
        facebookNoScores.SetActive(false);
        facebookScoreSeparator.SetActive(false);
        
        if (facebookScoreDisplayPool == null)
        {
            facebookScoreDisplayPool = new TypedObjectPool<GameSparksScoreDisplay>(firstFacebookScoreDisplay, 10);
        }
        facebookScoreDisplayPool.reset();

        if (isLoggedIn)
        {
            // An empty or null map is sent as "main".
            string mapToUse = string.IsNullOrEmpty(map) ? "main" : map;
            GameSparksController.TryGetHighScores(mapToUse, level, 4, false, (List<GameSparksScoreEntry> scores) =>
            {
                // Looks like we are hitting the callback after leaving the level select panel.
                // Make sure we are still alive.
                if (!gameObject.activeInHierarchy)
                {
                    return;
                }

                facebookLoadingDisplay.SetActive(false);

                // Null and empty results both show the no-scores message.
                if (scores == null || scores.Count == 0)
                {
                    facebookNoScores.SetActive(true);
                    return;
                }

                int lastRank = 0;
                for (int i = 0; i < scores.Count; i++)
                {
                    // The separator marks a gap in ranks: ranks 1, 2, 7 put it just before the row
                    // for rank 7. It is a single object moved to the end each time, so with
                    // several gaps it ends up before the last one.
                    if (lastRank > 0 && scores[i].Rank - lastRank > 1)
                    {
                        facebookScoreSeparator.SetActive(true);
                        facebookScoreSeparator.transform.SetAsLastSibling();
                    }

                    // Rows with both rank and score above zero are listed, and so is the player's
                    // own row whatever its values. lastRank is still updated for skipped rows.
                    if ((scores[i].Rank > 0 && scores[i].Score > 0) || scores[i].IsMe == true)
                    {
                        GameSparksScoreDisplay scoreDisplay = facebookScoreDisplayPool.nextItem();
                        scoreDisplay.ShowDisplay(scores[i]);
                        scoreDisplay.transform.SetAsLastSibling();
                    }

                    lastRank = scores[i].Rank;
                }
            });
        }
    }

    private void tryShowFreeBoostPanel(BoostType boostToCallout)
    {
        // Free boosts are offered only on the main map.
        if (!LevelController.isMainMap(map))
        {
            return;
        }

        if (boostToCallout == BoostType.none)
        {
            // Nothing to show!
            return;
        }

        BoostMeta theBoost = PowerupController.instance.boostWithType(boostToCallout);
        // The boost tutorial runs from the free item panel's completion callback.
        BuyPowerupPanel.showFreeItemPanel(theBoost.boostID, "tutorial", theBoost.initialCount, () =>
        {
            showBoostTutorial(boostToCallout);
        });
    }

    private void showBoostTutorial(BoostType boostToCallout)
    {
        // Marks the callout as seen first, so the same boost is not offered again by
        // getBoostTypeForCallout.
        PowerupController.instance.boostCalloutSeen(boostToCallout);

        StartWithBoostButton boostButton = boostButtonForBoost(boostToCallout);
        // The button is forced active and set up again with no level.
        boostButton.gameObject.SetActive(true);
        boostButton.boostrap(null);       // boostrap(Level) used to ask if the player had seen the tutorial for this powerup before. They will never have due to the player not owning the boost until after this call when they've seen the callout.

        // Special tutorials
        BoostMeta boostMeta = PowerupController.instance.boostWithType(boostToCallout);
        string pressInstructions = LocalizationController.stringForKey("tutorialv3_press_" + boostMeta.boostID);
        string stringPostNotificationObserverName = "PowerupButtonWasPressedNotification";
        // One-shot observer: the first PowerupButtonWasPressedNotification removes it, then
        // presses the boost button.
        NotificationServer.instance.addObserver(gameObject, stringPostNotificationObserverName, delegate()
        {
            NotificationServer.instance.removeObserver(gameObject, stringPostNotificationObserverName);
            boostButton.powerupButtonWasPressed();
        });

        // Points an arrow above the boost button with the localized press instructions for this
        // boost ID.
        PlayfieldHighlightPanel.highlightElementWithArrow((boostButton).GetComponent<RectTransform>(), pressInstructions, HighlightInfoPlacement.above);
        SoundController.playSoundEvent("UI_PlayfieldHighlightShow");
    }
}
