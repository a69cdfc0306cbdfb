/*
 * Debug panel of cheat actions. Start fills the optional labels from current progress and toggles.
 * Each button method edits saved player state, level progress, crafting, powerups, events or ad
 * overrides directly through the game's controllers. Many actions finish by pressing the shared
 * close button so the panel shuts after acting. Several methods are static, so they can be called
 * without a panel instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class FreeStuffButton : MonoBehaviour
{
    /// <summary>
    /// Caps how many levels one bulk press will one-star past the highest unlocked level.
    /// </summary>
    private const int BigUnlockCount = 200;
    public Text unlockNextText;
    public Text unlockLotsText;
    public Text lockToCenter;
    public Text interstitialText;

    public void Start()
    {
        // Each label is optional; a null reference just skips its text.
        if (unlockNextText != null)
        {
            unlockNextText.text = "one star lvl: " + SingletonMono<LevelController>.instance.highestLevelUnlocked();
        }

        if (unlockLotsText != null)
        {
            // Shows where a bulk press would stop; with 40 unlocked and 150 available, min(240,
            // 150) gives 150.
            unlockLotsText.text = "one star up to level: " + Mathf.Min(SingletonMono<LevelController>.instance.highestLevelUnlocked() + BigUnlockCount, SingletonMono<LevelController>.instance.highestAvailableLevel());
        }

        if (lockToCenter != null)
        {
            if (GameStateController.playerBoolForKey("lock_to_center", false))
            {
                lockToCenter.text = "locked to center";
            }
            else
            {
                lockToCenter.text = "move around";
            }
        }

        if (interstitialText != null)
        {
            // The override string is stored as YES or NO; when it parses true, the label reports
            // interstitials as off.
            if (PlayerPrefs.GetString("testing_ad_override", "NO").parseBool())
            {
                interstitialText.text = "interstitials: NO";
            }
            else
            {
                interstitialText.text = "interstitials: YES";
            }
        }
    }

    public void toggleCenterLock()
    {
        // Reads the saved flag, stores its inverse, then reads it again to pick the label.
        GameStateController.setPlayerBoolForKey("lock_to_center", !GameStateController.playerBoolForKey("lock_to_center", false));
        if (GameStateController.playerBoolForKey("lock_to_center", false))
        {
            lockToCenter.text = "locked to center";
        }
        else
        {
            lockToCenter.text = "move around";
        }
    }

    public void resetLevels()
    {
        // Clears both level and hero-star progress before closing, so hero stars do not outlive
        // the levels they were earned on.
        SingletonMono<LevelController>.instance.clearState();
        SingletonMono<HeroesJourneyController>.instance.clearState();
        SingletonMono<CloseButton>.instance.closeButtonWasPressed();
    }

    public void unplaySpecials()
    {
        SingletonMono<LevelController>.instance.unplaySpecials();
        SingletonMono<CloseButton>.instance.closeButtonWasPressed();
    }

    public void unlockSpecials()
    {
        EnvironmentController.addEnvironmentValueForKey("YES", "unlock_specials_one_play");
        SingletonMono<CloseButton>.instance.closeButtonWasPressed();
    }
    public void languageMenuButtonWasPressed()
    {
        MenuController.showUI("OptionsLanguageMenu");
    }

    public void oneStarLevelButtonWasPressed()
    {
        // Completes the highest unlocked level with exactly the score for one star, then refreshes
        // the label from the new highest unlocked level. It also awards one star under the cheat
        // tag and unlocks any powerups tied to that level.
        LevelMeta level = SingletonMono<LevelController>.instance.levelWithNumber(SingletonMono<LevelController>.instance.highestLevelUnlocked(), null, SingletonMono<MapController>.instance.mapID());
        int score = level.scoreNeededForStar(1);
        SingletonMono<LevelController>.instance.levelWasCompleted(level, score);
        unlockNextText.text = "one star lvl: " + SingletonMono<LevelController>.instance.highestLevelUnlocked();
        SingletonMono<PlaytimeOverseer>.instance.awardStars(1, "cheat");
        SingletonMono<PowerupController>.instance.unlockPowerupsIfRequired(level.levelNumber, null);
    }

    public void oneStarTwoHundredLevelsButtonPressed()
    {
        // The range is inclusive at both ends; with 40 unlocked and 150 available, the loop covers
        // levels 40 through 150.
        int fromLevel = SingletonMono<LevelController>.instance.highestLevelUnlocked();
        int toLevel = Mathf.Min(fromLevel + BigUnlockCount, SingletonMono<LevelController>.instance.highestAvailableLevel());

        MDebug.LogRed("[CHEATING] One starring levels from [" + fromLevel + " - " + toLevel + "]");
        // Powerup callouts are unlocked and 50 stars awarded up front, before any level is
        // touched.
        SingletonMono<NarrativeController>.instance.unlockCallout(CalloutType.bomb);
        SingletonMono<NarrativeController>.instance.unlockCallout(CalloutType.freeze);
        SingletonMono<NarrativeController>.instance.unlockCallout(CalloutType.mallet);
        SingletonMono<NarrativeController>.instance.unlockCallout(CalloutType.shuffler);
        SingletonMono<PlaytimeOverseer>.instance.awardStars(50, "cheat");
        for (int i = fromLevel; i <= toLevel; i++) {
            LevelMeta level = SingletonMono<LevelController>.instance.levelWithNumber(i, null, SingletonMono<MapController>.instance.mapID());
            // Missing levels are skipped, and levels that already have stars keep their result.
            // Powerups are still unlocked for each level found.
            if (level != null) {
                int levelStars = SingletonMono<LevelController>.instance.totalStarsEarnedOnLevel(level.levelNumber);
                if (levelStars == 0) {
                    int score = level.scoreNeededForStar(1);
                    SingletonMono<LevelController>.instance.levelWasCompleted(level, score);
                }
                SingletonMono<PowerupController>.instance.unlockPowerupsIfRequired(level.levelNumber, null);
            }
        }

        // The label is recomputed from the new highest unlocked level, so it shows where the next
        // bulk press would stop.
        unlockLotsText.text = "one star up to level: "+ Mathf.Min(SingletonMono<LevelController>.instance.highestLevelUnlocked() + BigUnlockCount, SingletonMono<LevelController>.instance.highestAvailableLevel());
    }

    public void stuffButtonWasPressed()
    {
        // Closes the panel first, then opens a chest showing a single 2000-coin reward string.
        SingletonMono<CloseButton>.instance.closeButtonWasPressed();
        List<string> rewards = new List<string> { "coins:" + 2000.ToString()};
        
        ChestOpenPanel.showChestOpen(rewards, "debugcheat", BoxType.standard);
    }

    public void toggleInterstitials()
    {
        // Flips the stored override between YES and NO, then refreshes the label the same way
        // Start does.
        if (PlayerPrefs.GetString("testing_ad_override", "NO").parseBool())
        {
            PlayerPrefs.SetString("testing_ad_override", "NO");
        }
        else
        {
            PlayerPrefs.SetString("testing_ad_override", "YES");
        }

        if (interstitialText != null)
        {
            if (PlayerPrefs.GetString("testing_ad_override", "NO").parseBool())
            {
                interstitialText.text = "interstitials: NO";
            }
            else
            {
                interstitialText.text = "interstitials: YES";
            }
        }
    }

    public void ingredientsButtonWasPressed()
    {
        SingletonMono<CloseButton>.instance.closeButtonWasPressed();
        // Every ingredient ID gets 10 units.
        List<string> ingredientIDs = SingletonMono<CraftingController>.instance.allIngredientIDs();
        for (int i = 0; i < ingredientIDs.Count; i++)
        {
            SingletonMono<CraftingController>.instance.awardIngredient(ingredientIDs[i], 10);
        }
    }

    public void unlockAllPatternsWasPressed()
    {
        SingletonMono<CloseButton>.instance.closeButtonWasPressed();
        // Only patterns reported as locked are awarded, one call per ID.
        List<string> lockedPatternIDs = SingletonMono<CraftingController>.instance.allLockedPatternIDs();
        for (int i = 0; i < lockedPatternIDs.Count; i++)
        {
            SingletonMono<CraftingController>.instance.awardPatternByName(lockedPatternIDs[i]);
        }
    }

    public void resetDailyChallenge()
    {
        resetDaily();
        SingletonMono<CloseButton>.instance.closeButtonWasPressed();
    }

    /// <summary>
    /// Static, so it can run without a panel instance; walks every powerup ID and unlocks each one.
    /// </summary>
    public static void unlockPowerups()
    {
        List<string> powerupIDs = SingletonMono<PowerupController>.instance.getAllPowerupIds();
        for (int i = 0; i < powerupIDs.Count; i++)
        {
            SingletonMono<PowerupController>.instance.unlockPowerup(powerupIDs[i], false);
        }
    }

    /// <summary>
    /// Counterpart of unlockPowerups, locking every powerup ID.
    /// </summary>
    public static void lockPowerups()
    {
        List<string> powerupIDs = SingletonMono<PowerupController>.instance.getAllPowerupIds();
        for (int i = 0; i < powerupIDs.Count; i++)
        {
            SingletonMono<PowerupController>.instance.lockPowerup(powerupIDs[i], false);
        }
    }

    public static void unlockPromos()
    {
        // Unlocks the heart shop promo and reports every world as completed to LevelController.
        GameStateController.unlockItem(GameStateLocks.heartShopPromo);
        List<string> worlds = SingletonMono<LevelController>.instance.allWorldIDs();
        for (int i = 0; i < worlds.Count; i++)
        {
            SingletonMono<LevelController>.instance.worldDidComplete(worlds[i]);
        }
    }

    public void lockFreeGift()
    {
        GameStateController.lockItem(GameStateLocks.freeGifts);
        // Setting the last drop time to DateTime.MinValue makes the stored drop as old as a date
        // can be.
        GameStateController.setPlayerDateTimeForKey("tcgiftlastdrop", DateTime.MinValue);
    }

    public static void resetFreeGift()
    {
        GameStateController.unlockItem(GameStateLocks.freeGifts);
        GameStateController.setPlayerDateTimeForKey("tcgiftlastdrop", DateTime.MinValue);
        // Both the DateTime and int forms of the last drop, plus the ad-offer variants, are set to
        // their minimum values.
        GameStateController.setPlayerIntForKey("tcgiftlastdrop_int", int.MinValue);
        GameStateController.setPlayerDateTimeForKey("tcgiftlastdropad_offer", DateTime.MinValue);
        GameStateController.setPlayerIntForKey("tcgiftlastdrop_intad_offer", int.MinValue);
    }

    public void resetAdOffers () {
        // A last-shown game time of -10000 places both ad offers far in the past.
        GameStateController.setPlayerFloatForKey("tc_refillad_lastshown_gametime", -10000);
        GameStateController.setPlayerFloatForKey("tc_earncoins_lastshown_gametime", -10000);
    }

    public static void resetDaily()
    {
        // Last shown and last played both point to the previous day number after this.
        int yesterday = TimeController.GetTodayInt() - 1;
        GameStateController.setPlayerIntForKey("tcchalllastshown", yesterday);
        GameStateController.setPlayerIntForKey("tcchalllastplayed", yesterday);
    }

    public void resetDailyRune()
    {
        // Resets the free-gift state through resetFreeGift, then closes.
        resetFreeGift();
        SingletonMono<CloseButton>.instance.closeButtonWasPressed();
    }

    public void FBTestButton()
    {
        FacebookWrapper.sendAppInvite();
    }

    public void runAllTestsButton()
    {
        MenuController.clearToMain();
        SingletonMono<AutotestController>.instance.tryStart();
    }

    public void noFriends()
    {
        EnvironmentController.addEnvironmentValueForKey("YES", "YouHaveNoFriends");
        SingletonMono<CloseButton>.instance.closeButtonWasPressed();
    }

    public void clearEventData()
    {
        // Returns to main before unloading the active event and clearing event state.
        MenuController.clearToMain();
        SingletonMono<EventsController>.instance.unloadActiveEvent();
        SingletonMono<EventsController>.instance.clearEventState();
    }

    public void testEvent()
    {
        MenuController.showUI("EventTestGrid");
    }
    public void loadEditTool()
    {
        SingletonMono<LevelController>.instance.loadEditTool();
    }

    public void loadCloudConnect()
    {
        CloudConnectPanel.ShowCloudConnectPanel();
    }

    public void loadCloudDetails()
    {
        CloudDetailsPanel.ShowCloudDetailsPanel();
    }
}
