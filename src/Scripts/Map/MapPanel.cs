/*
 * Drives the map screen through its panel lifecycle. panelWillMoveIn resets the callouts and
 * avatar to their front state. panelDidMoveIn plays them in, places the avatar, awards stars and
 * queues at most one tutorial or offer popup, and panelWillMoveOut stops coroutines and hides the
 * tabs. The star award callback scrolls the map, either to the newest unlocked level or to a level
 * index passed in through setPanelContext. Static helpers send level button presses through
 * unlock, lives and ad-life checks before clearing menus and starting the game, and
 * updateDailyFree picks the free gift variant from an environment flag and ad availability.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public sealed class MapPanel : MonoBehaviour
{
    public SimpleAnimator dailyChallengeAnimator;
    public SimpleAnimator freeGiftAnimator;
    public GameObject freeGiftNoAd;
    public GameObject freeGiftWithAd;
    public GameObject facebookTab;
    public GameObject leaderboardTab;
    public MapAvatar avatarAnchor;
    public SimpleAnimator starChestAnimator;
    public StarChestDisplay starChestDisplay;
    
    /// <summary>
    /// Level index requested by setPanelContext. The value -1 means no request, and
    /// doPanelMoveInScrolling uses the index once and then resets it to -1.
    /// </summary>
    int scrollTo = -1;
    /// <summary>
    /// Falls back to the highest unlocked level when no level is current, so a new player starts
    /// there. For example, with nothing played yet and level 1 the highest unlocked, this returns
    /// level 1's meta.
    /// </summary>
    LevelMeta lastLevelPlayed
    {
        get
        {
            //if this player hasn't played a level yet, warp to beginning
            if (PlaytimeOverseer.instance.currentLevel() == null)
            {
                int levelControllerHighestLevelUnlocked = LevelController.instance.highestLevelUnlocked();
                return LevelController.instance.levelWithNumber(levelControllerHighestLevelUnlocked);
            }
            
            return PlaytimeOverseer.instance.currentLevel();
        }
    }

    /// <summary>
    /// Only the first panelDidMoveIn places the avatar directly at the last played level before
    /// awarding stars.
    /// </summary>
    bool firstTime = true;
    /// <summary>
    /// Records whether the daily challenge callout was shown, so hideTabs and showTabs animate it
    /// only in that case.
    /// </summary>
    bool challengeIsShowing = false;
    bool needEditorCheck = true;

    const float DelayBeforeMovingToLevelButton = 0.5f;

    /// <summary>
    /// The context must be a boxed int, because any other type throws at the cast.
    /// </summary>
    public void setPanelContext(object contex)
    {
        scrollTo = (int) contex;
    }

    public static void switchToMapMain()
    {
        MenuController.switchMainGroup("MapPanel");
    }

    /// <summary>
    /// Puts the callout animators back at their front state and hides the challenge callout, so
    /// panelDidMoveIn can animate them in again.
    /// </summary>
    public void panelWillMoveIn()
    {
        avatarAnchor.popper.moveToFront();
        DragInput.tryEnableDragInput(false);
        BlockNumberParent.showBlockNumbers(false);
        switchToMapMain();
        dailyChallengeAnimator.moveToFront();
        dailyChallengeAnimator.gameObject.SetActive(false);
        freeGiftAnimator.moveToFront();
        starChestAnimator.moveToFront();
       

        // Highlights the events button instead of the map button while a map event is active.
        if (EventsController.instance.mapEventIsActive())
        {
            BottomBar.instance.animateEventsButton();
        }
        else
        {
            BottomBar.instance.animateMapButton();
        }
        
    }

    public void panelDidMoveIn()
    {
        MapController.instance.UpdateActiveLevelButtons();
        NotificationServer.instance.postNotification("MapPanelDidShowNotification");
        updateDailyFree();
        // Cleared before the check, so a true value from an earlier showing can't make hideTabs or
        // showTabs animate a hidden callout.
        challengeIsShowing = false;
        if (TimeController.shouldShowDailyChallengeCallOut())
        {
            dailyChallengeAnimator.gameObject.SetActive(true);
            dailyChallengeAnimator.goForward();
            challengeIsShowing = true;
        }
        else
        {
            dailyChallengeAnimator.gameObject.SetActive(false);
        }
        
        freeGiftAnimator.goForward();

        // Only pieces still at their front state are played forward, so a reshow doesn't replay
        // them.
        if (avatarAnchor.popper.isAtFront())
            avatarAnchor.popper.goForward();

        if (starChestAnimator.isAtFront())
            starChestAnimator.goForward();

        facebookTab.SetActive(false);
        leaderboardTab.SetActive(false);

        SoundController.instance.setAudioMixToStandard();

        // On first entry the avatar jumps to the last played level (level 1 if there is none), but
        // only if a button exists for that level. Stars are tried either way.
        if (firstTime)
        {
            firstTime = false;
            int levelNumber = 1;

            if (lastLevelPlayed != null)
                levelNumber = lastLevelPlayed.levelNumber;

            LevelButton lb = MapController.instance.buttonForLevel(levelNumber);
            if (lb != null)
            {
                avatarAnchor.moveToLevel(levelNumber);
            }
            
            tryAwardStars();
        }
        else if (!MapController.instance.scrollInput.IsCenteringObject)
        {
            // On later entries stars are tried only when the scroll input is neither centering nor
            // in its cooldown, so a new scroll doesn't start on top of a running one.
            tryAwardStars();
        }

        // Only the first matching popup in this chain is queued per showing, and it opens one
        // frame later. Each tutorial clears its PlayerPrefs flag once shown, so it appears only
        // once.
        if (needsToShowIngredientTutorial())
        {
            AnimationHelper.playOnNextFrame(this, () =>
            {
                MenuController.showUI("CraftingIntroPanel");
                PlayerPrefs.DeleteKey("ingredientCalloutNeedsToBeShown");
            });
        }
        else if (needsToShowCraftingTutorial())
        {
            AnimationHelper.playOnNextFrame(this, () =>
            {
                OnboardingV3Panel.teachCrafting();
                PlayerPrefs.DeleteKey("craftingButtonTutorialNeedsToBeShown");
            });
        }
        else if(CraftingController.instance.hasPatternToUnlock())
        {
            AnimationHelper.playOnNextFrame(this, () =>
            {
                CraftingController.showPatternUnlock();
            });
        }
        else if (SpecialOfferController.shouldShowOfferPanel())
        {
            AnimationHelper.playOnNextFrame(this, () =>
            {
                SpecialOfferPanel.showOffer();
            });
        }
        
    }

    /// <summary>
    /// A stored value of 1 means the callout is pending. A missing key reads as 0.
    /// </summary>
    static bool needsToShowIngredientTutorial()
    {
        return PlayerPrefs.GetInt("ingredientCalloutNeedsToBeShown", 0) == 1;
    }

    static bool needsToShowCraftingTutorial()
    {
        return PlayerPrefs.GetInt("craftingButtonTutorialNeedsToBeShown", 0) == 1;
    }

    /// <summary>
    /// Leaves out the special offer check that panelDidMoveIn also makes.
    /// </summary>
    public static bool hasMapCalloutsToShow()
    {
        return needsToShowIngredientTutorial() || needsToShowCraftingTutorial() || CraftingController.instance.hasPatternToUnlock();
    }

    /// <summary>
    /// The callback scrolls the map only when stars were awarded or no level is current. It sends
    /// the avatar toward the highest level in every case, and refreshes the chest display only when
    /// nothing was awarded.
    /// </summary>
    void tryAwardStars()
    {
        starChestDisplay.AwardStarsIfAppropriate(lastLevelPlayed, didAwardStars =>
        {
            if (didAwardStars || PlaytimeOverseer.instance.currentLevel() == null)
            {
                doPanelMoveInScrolling();
            }
            
            // scroll avatar to next level regardless of whether he gets new stars
            getAvatarToLevelButton();
            

            if (!didAwardStars)
            {
                starChestDisplay.updateDisplayToCurrent();
            }
        });
    }


    /// <summary>
    /// With no requested index, the map scrolls only for level number 0 or a fresh unlock. It
    /// centers the avatar's high level button, or lets MapController pick that button when the
    /// avatar returns null. A requested index is scrolled to once and then cleared.
    /// </summary>
    void doPanelMoveInScrolling()
    {
        if (scrollTo < 0)
        {
            if (lastLevelPlayed.levelNumber == 0 || didUnlockNewLevel())
            {
                var highLevelButtonTransform = avatarAnchor.highLevelButton();
                if (highLevelButtonTransform == null)
                {
                    MapController.instance.scrollHighLevelButtonToCenter();
                }
                else
                {
                    MapController.instance.scrollToCenter(highLevelButtonTransform, false, false);
                }
            }
        }
        else
        {
            MapController.instance.scrollToLevelIndex(scrollTo, false, false);
            scrollTo = -1;
        }
    }

    /// <summary>
    /// True when the last played level sits just below the highest unlocked one. For example,
    /// playing level 7 with 8 unlocked gives true, but with 9 unlocked it gives false.
    /// </summary>
    bool didUnlockNewLevel()
    {
        int levelControllerHighestLevelUnlocked = LevelController.instance.highestLevelUnlocked();
        if (lastLevelPlayed.levelNumber == levelControllerHighestLevelUnlocked - 1)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Stores the id in PlayerPrefs under the level editor test key.
    /// </summary>
    public static void setTestLevel(string fakeLevelId)
    {
        PlayerPrefs.SetString("LevelEditorTestToLoad", fakeLevelId);
    }
    
    public static void setTestLevel(int levelNumber, String rev = "" ,String map = "")
    {
        PlayerPrefs.SetInt("LevelEditorNumberedTestToLoad", levelNumber);
        PlayerPrefs.SetString("LevelEditorMapTestToLoad", map);
        PlayerPrefs.SetString("LevelEditorRevisionTestToLoad", rev);
    }

    void getAvatarToLevelButton()
    {
        // Waits DelayBeforeMovingToLevelButton (0.5 seconds) before moving the avatar and playing
        // the move sound.
        AnimationHelper.playAfterDelay(this, DelayBeforeMovingToLevelButton, () =>
        {
            avatarAnchor.moveToHighestLevel();
            SoundController.playSoundEvent("EVENT_Map_PiffleMove");
        });
    }

    /// <summary>
    /// A reshow runs the full move-in path, including star awarding and the popup checks.
    /// </summary>
    public void panelWillReShow()
    {
        panelDidMoveIn();
    }
    
    public void hideTabs()
    {
        if (challengeIsShowing)
        {
            dailyChallengeAnimator.goReverse();
        }
        
        starChestAnimator.goReverse();
        freeGiftAnimator.goReverse();
        facebookTab.SetActive(false);
        leaderboardTab.SetActive(false);
    }

    /// <summary>
    /// Unlike hideTabs, this leaves the free gift animator as it is.
    /// </summary>
    public void showTabs()
    {
        if (challengeIsShowing)
        {
            dailyChallengeAnimator.goForward();
        }
        starChestAnimator.goForward();
        facebookTab.SetActive(true);
        leaderboardTab.SetActive(true);
    }
    
    public void panelWillMoveOut()
    {
        StopAllCoroutines();
        hideTabs();
    }

    /// <summary>
    /// Presses on locked levels are ignored. Unlocked ones open the detail panel with an empty
    /// revision and the current map id.
    /// </summary>
    public static void levelButtonWasPressed(int levelNumber)
    {
        if (LevelController.instance.levelIsUnlocked(levelNumber, MapController.instance.mapID()))
        {
            LevelDetailPanel.showLevelDetail(levelNumber, string.Empty, MapController.instance.mapID());
        }
    }

    static void clearToGameAndStart()
    {
        MenuController.switchMainGroup("GameViewDelegate");
        MenuController.clearToMain();
        PlaytimeOverseer.instance.gameShouldStart();
    }

    /// <summary>
    /// With lives left, an ad-backed next life pops the current UI and shows the last-life ad panel
    /// instead of starting the level. With no lives left, the refill panel is shown.
    /// </summary>
    public static void tryStartLevel(int levelNumber, string revision, string map)
    {
        if (LifeController.hasLivesLeft())
        {
            if (LifeController.isNextLifeAnAdLife())
            {
                MenuController.popUI();
                LastLifeAdPanel.showLastLifeAdPanel(levelNumber, revision, map);
            }
            else
            {
                forceStartLevel(levelNumber, revision, map);
            }
        }
        else
        {
            MenuController.showUI("RefillPanel");
        }
    }

    /// <summary>
    /// Starts the level in both branches. When a powerup callout exists for this level and map, its
    /// callouts are set up first.
    /// </summary>
    public static void forceStartLevel(int levelNumber, string revision, string map)
    {
        MDebug.LogGreen("levelNumber "+levelNumber);
        MDebug.LogGreen("map "+map);
        
        var powerup = PowerupController.instance.getPowerupForCallout(levelNumber, map);
        
        if(powerup != null)
        {
            PowerupController.instance.setupCallouts(powerup.powerupId, false);
            StartLevel(levelNumber, revision, map);
        }
        else
        {
            StartLevel(levelNumber,revision, map);
        }

    }

    /// <summary>
    /// Clears the game for the given level before switching the menus and starting play.
    /// </summary>
    static void StartLevel(int levelNumber,string revision, string map)
    {
        PlaytimeOverseer.instance.gameShouldClear(levelNumber,revision, map);
        clearToGameAndStart();
    }

    public void challengeButtonWasPressed()
    {
        BottomBar.instance.eventsButtonWasPressed();
    }

    public void facebookButtonWasPressed()
    {
        if (FacebookWrapper.isLoggedIn())
        {
            MenuController.showUI("FacebookPanel");
        }
        else
        {
            MenuController.showUI("FacebookNotLoggedInPanel");
        }
    }

    public GameObject collectFreeGiftObject;
    
    /// <summary>
    /// The "free gift requires video" flag picks exactly one of the no-ad and with-ad variants. The
    /// collect object is hidden when video is required but the rewarded placement isn't available,
    /// or when free gifts are locked or disabled. Otherwise canShowFreeGiftInUI decides.
    /// </summary>
    void updateDailyFree()
    {
        freeGiftNoAd.SetActive(EnvironmentController.boolForKey("free gift requires video", false) == false);
        freeGiftWithAd.SetActive(EnvironmentController.boolForKey("free gift requires video", false));

        if(EnvironmentController.boolForKey("free gift requires video", false) && AdNetworkController.adPlacementIsAvailable("adPlacement_rewardedVideo_firstDaily") == false)
        {
            collectFreeGiftObject.SetActive(false);
            
            return;
        }

        if (GameStateController.itemIsLocked(GameStateLocks.freeGifts) || FreeGiftPanel.freeGiftEnabled() == false)
        {
            collectFreeGiftObject.SetActive(false);
            
            return;
        }


        if(FreeGiftPanel.canShowFreeGiftInUI())
        {
            collectFreeGiftObject.SetActive(true);
        }
        else
        {
            collectFreeGiftObject.SetActive(false);
        }
    }

    public void freeGiftWasPressed()
    {
        FreeGiftPanel.showFreeGift();
    }

    public void freeGiftWithAdWasPressed()
    {
        FreeGiftPanel.showFreeGiftAfterAd();
    }
}
