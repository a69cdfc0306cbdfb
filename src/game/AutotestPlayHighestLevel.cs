/*
 * Plays levels from the map, one UI action per processNextStep call, until progress passes an end
 * level. An optional start level is applied on the first step. After that each step either picks
 * the highest unlocked level on the map, picks boosts and presses play on the level detail panel,
 * or presses the expected control on whichever gameplay, result, reward, ad or popup panel is
 * showing. Branches are checked in a fixed priority order. The test fails with an error after five
 * back-to-map steps in a row without reaching the map, or when no map button for the target level
 * can be pressed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public sealed class AutotestPlayHighestLevel : IScriptableAutotest
{
    /// <summary>
    /// A start level of 0 or less skips state setup. An end level below 0 is replaced in resetTest
    /// by the current highest unlocked level, and an end level of 0 turns off the end check in
    /// chooseLevel.
    /// </summary>
    private int levelToStart;
    private int levelToEnd;
    private bool stateHasBeenSet;
    private int mapTries = 5;
    /// <summary>
    /// Highest unlocked level as last read by chooseLevel; it also gates boost picking (above 10)
    /// and names the level in error messages.
    /// </summary>
    private int highLevel = 1;
    /// <summary>
    /// Map visits to wait, once the level button exists, before it is pressed; see chooseLevel.
    /// </summary>
    private int waitTurns = 2;
    private int chestWait = 2;
    private int adWait = 2;
    private int boostsToPick;
    /// <summary>
    /// Level last entered from the map and its try counter, both shown by testStatus; the counter
    /// restarts at 0 when a different level is entered.
    /// </summary>
    private int triesThisLevel;
    private int thisLevel;
    private ShuffleBag<string> boostBag = new ShuffleBag<string>();
    private bool testComplete;

    public AutotestPlayHighestLevel(int startLevel = -1, int endLevel = -1)
    {
        this.levelToStart = startLevel;
        this.levelToEnd = endLevel;
    }

    public void resetTest()
    {
        this.testComplete = false;
        // Only a positive start level schedules setTheStateToLevel for the first step; otherwise
        // the run starts from the current save.
        if (this.levelToStart > 0)
        {
            this.stateHasBeenSet = false;
        }
        else
        {
            this.stateHasBeenSet = true;
        }
        // If level 12 is the highest unlocked at reset, levelToEnd becomes 12 and chooseLevel ends
        // the test once 13 is reported. The replaced value stays, so a later resetTest keeps 12.
        if (this.levelToEnd < 0)
        {
            this.levelToEnd = SingletonMono<LevelController>.instance.highestLevelUnlocked();
        }
        this.boostBag.Clear();
    }

    public string testStatus()
    {
        // Gives status text such as "L12 Try:0".
        return string.Format("L{0} Try:{1}", this.thisLevel, this.triesThisLevel);
    }

    public bool testIsComplete()
    {
        return this.testComplete;
    }

    public void processNextStep()
    {
        if (!this.stateHasBeenSet)
        {
            // 3000 is passed through as given.
            AutotestScriptController.setTheStateToLevel(this.levelToStart, 3000);
            this.stateHasBeenSet = true;
        }
        else if (AutotestScriptController.isOnRightPanel("mapPanel"))
        {
            // Every map visit refills the back-to-map budget and hands the step to chooseLevel.
            this.mapTries = 5;
            this.chooseLevel();
        }
        else if (this.highLevel > 10 && AutotestScriptController.isOnRightPanel("LevelDetailPanel") && this.boostsToPick > 0)
        {
            // Above level 10, one boost is picked per call while picks remain; play is pressed
            // only after that.
            this.chooseBoost();
        }
        else if (AutotestScriptController.tryActionOnPanel("LevelDetailPanel", "[playButton]", 1f, false))
        {
        }
        else if (AutotestScriptController.isOnRightPanel("RefillPanel"))
        {
            // Adds 125 coins each time the refill panel shows, right before pressing refill.
            AutotestScriptController.giveCoins(125);
            if (AutotestScriptController.tryActionOnPanel("RefillPanel", "[RefillButton]", 1f, false))
            {
            }
        }
        else if (AutotestScriptController.tryActionOnPanel("RefillAwardPanel", "[RefillAwardPanel]", 1f, false))
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("LocalNotificationPermission", "[LaterButton]", 1f, false))
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("craftingIntroPanel", "[ContinueButton]", 1f, false))
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("PlayfieldHighlightPanel", "continue", 1f, false))
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("GameViewDelegate", "Autoplay til panel Change", 1f, false))
        {
        }
        else if (AutotestScriptController.isOnRightPanel("continuePanel") && (double) UnityEngine.Random.value > 0.5)
        {
            // Half the visits press continue. The rest skip this branch and close the panel in the
            // next one.
            if (AutotestScriptController.tryActionOnPanel("continuePanel", "[ContinueButton]", 1f, false))
            {
            }
        }
        else if (AutotestScriptController.tryActionOnPanel("continuePanel", "[closeButton]", 1f, false))
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("selfieAwardPanel", "[SelfieAwardPanel]", 1f, false))
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("gameFailPanel", "[closeButton]", 1f, false))
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("RateOurGamePanel", "[noButton]", 1f, false))
        {
        }
        else if (AutotestScriptController.isOnRightPanel("gameSuccessPanel") && this.tryLeaveSuccessPanel())
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("EventsListPanel", "[mapButton]", 1f, false))
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("GameOverSkipSequence", "wait...", 1f, false))
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("NarrativeChatPanel", "[ContinueButton]", 1f, false))
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("CraftingPatternUnlockPanel", "[ClaimButton]", 1f, false))
        {
        }
        else if (AutotestScriptController.isOnRightPanel("InterstitialPresentationPanel"))
        {
            this.handleInterstitial();
        }
        else if (AutotestScriptController.tryActionOnPanel("FakeEditorInterstitial", "[closeButton]", 1f, false))
        {
        }
        else if (AutotestScriptController.isOnRightPanel("ChestOpenPanel"))
        {
            this.handleChest();
        }
        else if (AutotestScriptController.tryActionOnPanel("ClaimPowerupPanel", "[claimButton]", 1f, false))
        {
        }
        else if (AutotestScriptController.isOnRightPanel("BuyPowerupPanel") && this.tryBuyPowerup())
        {
        }
        else if (AutotestScriptController.tryButtonOnPanel("MiniShopPanel", "closeButton", 1f, false))
        {
        }
        else if (AutotestScriptController.attemptActionOnAnyPanel("wait..."))
        {
        }
        else if (!AutotestGetBackToMap.getBackToMap("AutotestPlayHighestLevel"))
        {
            // A false result means getBackToMap acted but the map is not reached yet. Five such
            // steps without a map visit in between fail the test.
            this.mapTries--;
            if (this.mapTries <= 0)
            {
                SingletonMono<AutotestScriptController>.instance.setTestError(string.Format("[AutotestPlayHighestLevel] trying to play level {0}, got lost in the UI panel:{1}", this.highLevel, AutotestScriptController.currentPanelName()));
                MDebug.LogYellow("DUNNO WHAT TO DO!", null);
                this.testComplete = true;
            }
        }
    }

    private bool tryLeaveSuccessPanel()
    {
        // The ad offer is pressed first when enabled and present, otherwise the map button. A
        // false return lets the caller's chain go on to later branches.
        if (SingletonMono<AutotestController>.instance.tapOnAdOffers)
        {
            Button ofType = SingletonMono<AutotestController>.instance.getButton("earnCoinsOffer", false);
            if (ofType != null && AutotestScriptController.tryActionOnPanel("gameSuccessPanel", "[earnCoinsOffer]", 1f, false))
            {
                return true;
            }
        }
        return AutotestScriptController.tryActionOnPanel("gameSuccessPanel", "[mapButton]", 1f, false);
    }

    private bool tryBuyPowerup()
    {
        // Coins are added on every attempt, so each repeat adds another 125.
        AutotestScriptController.giveCoins(125);
        return AutotestScriptController.tryActionOnPanel("BuyPowerupPanel", "[buyButton]", 1f, false);
    }

    private void chooseBoost()
    {
        // The count drops before the press, so a press that is not accepted still uses up a pick.
        this.boostsToPick--;
        if (AutotestScriptController.tryActionOnPanel("LevelDetailPanel", this.boostBag.Next(), 1f, false))
        {
        }
    }

    private void chooseLevel()
    {
        // The level is read again on every map visit, so the target follows progress.
        this.highLevel = SingletonMono<LevelController>.instance.highestLevelUnlocked();
        // Stops once progress passes the end level; an end level of 0 never stops here.
        if (this.levelToEnd > 0 && this.highLevel > this.levelToEnd)
        {
            this.testComplete = true;
        }
        else if (SingletonMono<MapController>.instance.buttonForHighestUnlockedLevel() == null)
        {
            // With no button for the level yet, this call only scrolls the map toward it.
            SingletonMono<MapController>.instance.scrollToLevelIndex(this.highLevel, false, false);
        }
        else if (this.waitTurns > 0)
        {
            // From 2, the first two visits with the button present only count down; the third
            // presses it.
            this.waitTurns--;
        }
        else
        {
            // The boost bag is rebuilt from the boosts unlocked right now, so boosts unlocked
            // during the run are included.
            this.waitTurns = 2;
            this.boostBag.Clear();
            if (SingletonMono<PowerupController>.instance.isBoostUnlocked(BoostType.bounceVision))
            {
                this.boostBag.Add("[BoostVisionButton]");
            }
            if (SingletonMono<PowerupController>.instance.isBoostUnlocked(BoostType.canOfPiffles))
            {
                this.boostBag.Add("[PiffleCanButton]");
            }
            if (SingletonMono<PowerupController>.instance.isBoostUnlocked(BoostType.superPiffle))
            {
                this.boostBag.Add("[SuperPiffleButton]");
            }
            // The upper bound is excluded: three unlocked boosts give 0 to 2 picks, and one or
            // none give 0.
            this.boostsToPick = UnityEngine.Random.Range(0, this.boostBag.Count);

            string action = string.Format("LevelButton-[{0}]", this.highLevel.ToString());
            if (AutotestScriptController.tryActionOnPanel("MapPanel", action, 1f, false))
            {
                // The counter is reset only when the level differs, so repeated attempts at the
                // same level keep their count.
                if (this.thisLevel != this.highLevel)
                {
                    this.triesThisLevel = 0;
                    this.thisLevel = this.highLevel;
                }
            }
            else
            {
                // If the level button is not accepted, chest and then narrative buttons indexed
                // one below are tried, e.g. level 12 tries MapChestButton-[11], then
                // MapNarrativeButton-[11].
                int index = this.highLevel - 1;
                string str2 = string.Format("MapChestButton-[{0}]", index.ToString());
                if (AutotestScriptController.tryActionOnPanel("MapPanel", str2, 1f, false))
                {
                }
                else
                {
                    str2 = string.Format("MapNarrativeButton-[{0}]", index.ToString());
                    if (AutotestScriptController.tryActionOnPanel("MapPanel", str2, 1f, false))
                    {
                    }
                    else
                    {
                        // None of the three buttons could be pressed, so the test ends with an
                        // error.
                        SingletonMono<AutotestScriptController>.instance.setTestError(string.Format("[AutotestPlayHighestLevel] trying to play level {0}, but cant seem to press the button!", this.highLevel));
                        MDebug.LogYellow("DUNNO WHAT TO DO!", null);
                        this.testComplete = true;
                    }
                }
            }
        }
    }

    private void handleChest()
    {
        // Open is tried before claim on the third visit. Unlike the daily challenge test, claiming
        // does not end this test.
        if (this.chestWait > 0)
        {
            this.chestWait--;
        }
        else
        {
            this.chestWait = 2;
            if (AutotestScriptController.tryActionOnPanel("ChestOpenPanel", "[openButton]", 1f, false))
            {
            }
            else if (AutotestScriptController.tryActionOnPanel("ChestOpenPanel", "[claimButton]", 1f, false))
            {
            }
        }
    }

    private void handleInterstitial()
    {
        // Same two-visit delay as handleChest before the interstitial's close button is pressed.
        if (this.adWait > 0)
        {
            this.adWait--;
        }
        else
        {
            this.adWait = 2;
            if (AutotestScriptController.tryActionOnPanel("InterstitialPresentationPanel", "[closeButton]", 1f, false))
            {
            }
        }
    }
}
