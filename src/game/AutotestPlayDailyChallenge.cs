/*
 * Drives one daily challenge attempt as a state machine that advances one step per processNextStep
 * call. It first sets the game to a random level, then opens the map's options menu to reset the
 * daily. After that it walks the challenge's entry, boost, refill, gameplay, continue, result, ad,
 * chest and powerup panels, pressing one control per call in fixed priority order. The run
 * succeeds when a chest is claimed after the success panel's map button was pressed. Getting lost
 * is counted through mapTries and ends the test with an error.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public sealed class AutotestPlayDailyChallenge : IScriptableAutotest
{
    /// <summary>
    /// stateHasBeenSet and then dailyHasBeenReset are the two setup phases; the panel branches
    /// further down are reached only once both are true.
    /// </summary>
    private bool stateHasBeenSet;
    /// <summary>
    /// Budget of back-to-map steps that do not reach the map. Each such step spends one, reaching
    /// the map during play refills it to 5, and at 0 the test fails.
    /// </summary>
    private int mapTries = 5;
    private bool dailyHasBeenReset;
    /// <summary>
    /// chestWait and adWait delay acting on a chest or interstitial: from 2, the first two visits
    /// only count down, the third acts and resets the count to 2.
    /// </summary>
    private int chestWait = 2;
    private int adWait = 2;
    /// <summary>
    /// Set only when the success panel's map button is pressed; handleChest needs it, so claiming a
    /// chest before a win does not end the test.
    /// </summary>
    private bool levelHasBeenWon;
    /// <summary>
    /// Boost buttons still to press on the info panel before play is pressed.
    /// </summary>
    private int boostsToPick;
    private ShuffleBag<string> boostBag = new ShuffleBag<string>();
    private bool testComplete;

    public AutotestPlayDailyChallenge()
    {
    }

    public void resetTest()
    {
        this.testComplete = false;
        this.stateHasBeenSet = false;
        this.dailyHasBeenReset = false;
        this.levelHasBeenWon = false;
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
        // Unity's integer Random.Range excludes its upper bound: with all three boosts unlocked
        // this gives 0 to 2, and with one or none it gives 0, which skips boost picking.
        this.boostsToPick = UnityEngine.Random.Range(0, this.boostBag.Count);
    }

    public string testStatus()
    {
        return string.Empty;
    }

    public bool testIsComplete()
    {
        return this.testComplete;
    }

    private void failTest()
    {
        SingletonMono<AutotestScriptController>.instance.setTestError(string.Format("[AutotestPlayHighestLevel] trying to play daily challenge, got lost in the UI panel:{0}", AutotestScriptController.currentPanelName()));
        MDebug.LogYellow("DUNNO WHAT TO DO!", null);
        this.testComplete = true;
    }

    public void processNextStep()
    {
        if (!this.stateHasBeenSet)
        {
            // Picks a level from 50 to 149; 3000 is passed through as given.
            AutotestScriptController.setTheStateToLevel(UnityEngine.Random.Range(50, 150), 3000);
            this.stateHasBeenSet = true;
        }
        else if (!this.dailyHasBeenReset)
        {
            // The options menu is reached from the map; pressing its button is the whole step.
            if (AutotestScriptController.isOnRightPanel("mapPanel") && AutotestScriptController.tryActionOnPanel("mapPanel", "[OptionsButton]", 1f, false))
            {
            }
            else if (AutotestScriptController.isOnRightPanel("optionsMenu"))
            {
                // The flag is set before the close attempt, so later calls move on to the panel
                // branches even if the menu is still open.
                FreeStuffButton.resetDaily();
                this.dailyHasBeenReset = true;
                if (AutotestScriptController.tryActionOnPanel("optionsMenu", "[CloseButton]", 1f, false))
                {
                }
            }
            else if (!AutotestGetBackToMap.getBackToMap("AutotestPlayHighestLevel"))
            {
                // Off the map during setup, each back-to-map action spends one try; the budget is
                // refilled only in the map branch below.
                this.mapTries--;
                if (this.mapTries <= 0)
                {
                    this.failTest();
                }
            }
        }
        else if (AutotestScriptController.isOnRightPanel("mapPanel"))
        {
            // On the map the budget is refilled; if the daily challenge button cannot be pressed,
            // the test fails at once.
            this.mapTries = 5;
            if (AutotestScriptController.tryActionOnPanel("mapPanel", "[DailyChallengeButton]", 1f, false))
            {
            }
            else
            {
                this.failTest();
            }
        }
        else if (AutotestScriptController.isOnRightPanel("DailyChallengeInfoPanel") && this.boostsToPick > 0)
        {
            // Boost picks come before play: each call picks one, so play is pressed only after
            // boostsToPick calls on this panel.
            this.chooseBoost();
        }
        else if (AutotestScriptController.tryActionOnPanel("DailyChallengeInfoPanel", "[playButton]", 1f, false))
        {
        }
        else if (AutotestScriptController.isOnRightPanel("RefillPanel"))
        {
            // Adds 125 coins every time the refill panel shows, right before pressing refill.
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
        else if (AutotestScriptController.tryActionOnPanel("eventsListPanel", "[PlayDailyButton]", 1f, false))
        {
        }
        else if (AutotestScriptController.isOnRightPanel("gameSuccessPanel") && this.tryLeaveSuccessPanel())
        {
        }
        else if (AutotestScriptController.isOnRightPanel("gameFailPanel") && this.tryLeaveFailPanel())
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("GameOverSkipSequence", "wait...", 1f, false))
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
        else if (!AutotestGetBackToMap.getBackToMap("AutotestPlayDailyChallenge"))
        {
            // A false result means getBackToMap acted without reaching the map, so one try is
            // spent. A true result means the map was reached or an error was already recorded, and
            // spends nothing.
            this.mapTries--;
            if (this.mapTries <= 0)
            {
                this.failTest();
            }
        }
    }

    private bool tryLeaveSuccessPanel()
    {
        // With tapOnAdOffers on and an earnCoinsOffer button found, the offer is pressed and the
        // step ends without marking a win. The map button is tried only when the offer press does
        // not happen.
        if (SingletonMono<AutotestController>.instance.tapOnAdOffers)
        {
            Button ofType = SingletonMono<AutotestController>.instance.getButton("earnCoinsOffer", false);
            if (ofType != null && AutotestScriptController.tryActionOnPanel("gameSuccessPanel", "[earnCoinsOffer]", 1f, false))
            {
                return true;
            }
        }
        if (AutotestScriptController.tryActionOnPanel("gameSuccessPanel", "[mapButton]", 1f, false))
        {
            // This is the only place the win is recorded, which later lets a chest claim end the
            // test.
            this.levelHasBeenWon = true;
            return true;
        }
        return false;
    }

    private bool tryLeaveFailPanel()
    {
        // Even odds of closing the fail panel or retrying the level.
        if ((double) UnityEngine.Random.value > 0.5)
        {
            return AutotestScriptController.tryActionOnPanel("gameFailPanel", "[closeButton]", 1f, false);
        }
        return AutotestScriptController.tryActionOnPanel("gameFailPanel", "[RetryButton]", 1f, false);
    }

    private bool tryBuyPowerup()
    {
        // Coins are added on every attempt, so each repeat adds another 125.
        AutotestScriptController.giveCoins(125);
        return AutotestScriptController.tryActionOnPanel("BuyPowerupPanel", "[buyButton]", 1f, false);
    }

    private void chooseBoost()
    {
        // The count drops before the press, so a press that is not accepted still uses up a pick
        // and the boost branch cannot repeat forever.
        this.boostsToPick--;
        if (AutotestScriptController.tryActionOnPanel("LevelDetailPanel", this.boostBag.Next(), 1f, false))
        {
        }
    }

    private void handleChest()
    {
        // Open is tried before claim. Both happen only on the third visit after each reset of the
        // countdown.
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
            else if (AutotestScriptController.tryActionOnPanel("ChestOpenPanel", "[claimButton]", 1f, false) && this.levelHasBeenWon)
            {
                // The claim press is evaluated before levelHasBeenWon, so the chest is claimed
                // either way; only a claim after a win ends the test.
                this.testComplete = true;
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
