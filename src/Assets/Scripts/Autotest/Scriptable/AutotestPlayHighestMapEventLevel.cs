/*
 * Plays one timed map event from a forced start to its final chest, as a scripted player acting on
 * the UI one step at a time. The runner calls resetTest, then calls processNextStep repeatedly
 * until testIsComplete returns true. The first step only prepares game state through setState.
 * Each later step checks the current panel against an ordered chain and performs at most one
 * action, so the chain's order sets priority. On the map, chooseLevel reads the highest unlocked
 * event level and presses either its level button or, at the event's last level, the map chest;
 * collecting the chest ends the test, and the boost bag and boost count it sets are spent by
 * chooseBoost.
 */
using System;

public sealed class AutotestPlayHighestMapEventLevel : IScriptableAutotest
{
    /// <summary>
    /// Last level of the event, taken from the event's maxLevel; chooseLevel uses it as the chest
    /// level and, when positive, as the upper bound that ends the test.
    /// </summary>
    private int levelToEnd;
    private bool stateHasBeenSet;
    /// <summary>
    /// Set in chooseLevel and counted down by chooseBoost; while it is above zero the level detail
    /// panel picks a boost instead of pressing play.
    /// </summary>
    private int boostsToPick;

    /// <summary>
    /// Reset to 0 whenever a different level button is pressed; here it is only read by testStatus.
    /// </summary>
    private int triesThisLevel;
    private int thisLevel;

    private bool testComplete;
    private TimedEventMeta theEvent;
    /// <summary>
    /// Set once the final chest is pressed or its narrative is already seen; the next chooseLevel
    /// call then ends the test.
    /// </summary>
    private bool chestDidCollect;

    private ShuffleBag<string> boostBag = new ShuffleBag<string>();

    /// <summary>
    /// Steps in which no panel matched that are allowed before the test fails; it counts down
    /// across the run and nothing in this class restores it, so the fifth unmatched step is fatal.
    /// </summary>
    private int mapTries = 5;

    /// <summary>
    /// Highest unlocked level from the last chooseLevel call; it starts at 1 and also goes into
    /// both error messages.
    /// </summary>
    private int highLevel = 1;

    /// <summary>
    /// Map steps to idle before pressing a level button so its buttons can load; refilled to 2
    /// after each wait.
    /// </summary>
    private int waitTurns = 2;

    /// <summary>
    /// Chest panel steps to skip before acting; refilled to 2 when it acts.
    /// </summary>
    private int chestWait = 2;

    public AutotestPlayHighestMapEventLevel(string mapID)
    {
        // The event is looked up once here, so every later step uses this meta and its maxLevel.
        this.theEvent = SingletonMono<EventsController>.instance.timedEventMetaWithId(mapID);
        this.levelToEnd = this.theEvent.maxLevel;
    }

    public void resetTest()
    {
        this.testComplete = false;
        this.stateHasBeenSet = false;
        this.chestDidCollect = false;

        // Default bag with all three boost buttons; chooseLevel rebuilds it from the unlocked
        // boosts before each level.
        this.boostBag.Clear();
        this.boostBag.Add("[PiffleCanButton]");
        this.boostBag.Add("[BoostVisionButton]");
        this.boostBag.Add("[SuperPiffleButton]");
    }

    public string testStatus()
    {
        return string.Format("L{0} Try:{1}", this.thisLevel, this.triesThisLevel);
    }

    public bool testIsComplete()
    {
        return this.testComplete;
    }

    public void setState()
    {
        // Unloading and clearing first means forcing the event below starts with no active event
        // and no saved event state.
        SingletonMono<EventsController>.instance.unloadActiveEvent();
        SingletonMono<EventsController>.instance.clearEventState();

        // The level stored under this environment key, or 0 when it is absent, is passed to
        // setTheStateToLevel along with 500.
        int levelUnlockEvents = EnvironmentController.intForKey("unlock map events at level", 0);

        //now call our functions
        AutotestScriptController.setTheStateToLevel(levelUnlockEvents, 500);

        EventsController.forceEventActive(this.theEvent.eventId);
    }

    public void processNextStep()
    {
        // The first call only sets state and returns, so panel handling starts on the next call.
        if (!this.stateHasBeenSet)
        {
            this.setState();
            this.stateHasBeenSet = true;
            return;
        }
            
        //if we are in events list panel play our map
        if (AutotestScriptController.isOnRightPanel("eventsListPanel"))
        {
            // Button names embed the event id; for example, event 7 gives [PlayEventButton_7]. A
            // failed press falls through to the later checks.
            string eventButtonName = string.Format("[PlayEventButton_{0}]", this.theEvent.eventId);
            if (AutotestScriptController.tryActionOnPanel("eventsListPanel", eventButtonName, 2f))
                return;
        }

        if (AutotestScriptController.isOnRightPanel("mapPanel"))
        {
            // With the map event active, chooseLevel drives the map; otherwise the events button
            // is pressed to reach the events list.
            if (SingletonMono<EventsController>.instance.mapEventIsActive())
            {
                this.chooseLevel();
                return;
            }
            else
            {
                if (AutotestScriptController.tryActionOnPanel("mapPanel", "[eventsButton]", 2f))
                    return;
            }
        }

        // Boosts are picked one per step before play; when boostsToPick reaches 0, the playButton
        // check below fires instead.
        if (AutotestScriptController.isOnRightPanel("LevelDetailPanel"))
        {
            //choose a boost
            if (this.boostsToPick > 0)
            {
                this.chooseBoost();
                return;
            }
        }

        //another way to start the level
        if (AutotestScriptController.tryActionOnPanel("LevelDetailPanel", "[playButton]"))
            return;

        // Coins are granted before pressing refill, and the step returns even if the press fails,
        // so the refill panel is tried again on the next step.
        if (AutotestScriptController.isOnRightPanel("RefillPanel"))
        {
            AutotestScriptController.giveCoins(125);
            if (AutotestScriptController.tryActionOnPanel("RefillPanel", "[RefillButton]"))
                return;

            return;
        }

        // Each remaining check advances or dismisses one known panel; the first panel that accepts
        // its action consumes the step.
        if (AutotestScriptController.tryActionOnPanel("RefillAwardPanel", "[RefillAwardPanel]"))
            return;

        if (AutotestScriptController.tryActionOnPanel("LocalNotificationPermission", "[LaterButton]"))
            return;

        if (AutotestScriptController.tryActionOnPanel("craftingIntroPanel", "[ContinueButton]"))
            return;

        if (AutotestScriptController.tryActionOnPanel("PlayfieldHighlightPanel", "continue"))
            return;

        if (AutotestScriptController.tryActionOnPanel("GameViewDelegate", "Autoplay til panel Change"))
            return;

        // On about half of the steps the continue button is pressed; on the rest control falls to
        // the close button check below.
        if (AutotestScriptController.isOnRightPanel("continuePanel"))
        {
            if (UnityEngine.Random.value > 0.5)
            {
                if (AutotestScriptController.tryActionOnPanel("continuePanel", "[ContinueButton]"))
                    return;

                return;
            }
        }

        if (AutotestScriptController.tryActionOnPanel("continuePanel", "[closeButton]"))
            return;

        if (AutotestScriptController.tryActionOnPanel("selfieAwardPanel", "[SelfieAwardPanel]"))
            return;

        if (AutotestScriptController.tryActionOnPanel("gameFailPanel", "[closeButton]"))
            return;

        if (AutotestScriptController.tryActionOnPanel("RateOurGamePanel", "[noButton]"))
            return;

        if (AutotestScriptController.tryActionOnPanel("gameSuccessPanel", "[mapButton]"))
            return;

        if (AutotestScriptController.tryActionOnPanel("GameOverSkipSequence", "wait..."))
            return;

        if (AutotestScriptController.tryActionOnPanel("NarrativeChatPanel", "[ContinueButton]"))
            return;

        if (AutotestScriptController.tryActionOnPanel("CraftingPatternUnlockPanel", "[ClaimButton]"))
            return;

        // The chest panel is handled through handleChest, which paces its presses; the step always
        // ends here.
        if (AutotestScriptController.isOnRightPanel("ChestOpenPanel"))
        {
            this.handleChest();
            return;

        }

        if (AutotestScriptController.tryActionOnPanel("ClaimPowerupPanel", "[claimButton]"))
            return;

        if (AutotestScriptController.isOnRightPanel("BuyPowerupPanel"))
        {
            AutotestScriptController.giveCoins(125);
            if (AutotestScriptController.tryActionOnPanel("BuyPowerupPanel", "[buyButton]"))
                return;
        }

        if (AutotestScriptController.tryButtonOnPanel("MiniShopPanel", "closeButton"))
            return;

        //Get us back to the map
        if (AutotestGetBackToMap.getBackToMap("AutotestPlayHighestLevel"))
            return;

        // Reached only when no panel matched and getBackToMap returned false.
        this.mapTries--;
        if (this.mapTries > 0)
            return;

        SingletonMono<AutotestScriptController>.instance.setTestError(string.Format("[AutotestPlayHighestLevel] trying to play level {0}, got lost in the UI panel:{1}", this.highLevel, AutotestScriptController.currentPanelName()));
        MDebug.LogYellow("DUNNO WHAT TO DO!");
        this.testComplete = true;
    }

    private void chooseBoost()
    {
        // The count drops even when the press fails, so a missing boost button cannot hold the
        // detail panel forever.
        this.boostsToPick--;
        if (AutotestScriptController.tryActionOnPanel("LevelDetailPanel", this.boostBag.Next()))
            return;
    }

    public void chooseLevel()
    {
        // Collection was recorded on an earlier step, so this visit to the map ends the test.
        if (this.chestDidCollect)
        {
            this.testComplete = true;
            return;
        }
        this.highLevel = SingletonMono<LevelController>.instance.highestLevelUnlocked(this.theEvent.eventId);
        // The chest path below needs this star check, with argument 1, to pass for the highest
        // level.
        bool canOpenChest = SingletonMono<LevelController>.instance.starForLevel(this.highLevel, this.theEvent.eventId, 1);

        MDebug.LogWhite(string.Format("level:{0} end:{1}", this.highLevel, this.levelToEnd));

        // The chest is tried only at the last level, for example with levelToEnd 20 and highest
        // unlocked 20, and only once the star check passes.
        if (this.highLevel == this.levelToEnd && canOpenChest)
        {
            string chestButtonName = string.Format("MapChestButton-[{0}]", this.highLevel.ToString());
            if (AutotestScriptController.tryActionOnPanel("MapPanel", chestButtonName, 2))
            {
                MDebug.LogWhite("did press chest button");
                this.chestDidCollect = true;
                return;
            }
            else
            {
                //the chest may already have been collected
                NarrativeHolder chestNarrative = SingletonMono<NarrativeController>.instance.mapChestForLevel(this.highLevel, this.theEvent.eventId);

                // A chest whose narrative was already seen counts as collected, so an event that
                // was already finished still ends.
                if (chestNarrative != null && chestNarrative.narrativeHasBeenSeen())
                {
                    this.chestDidCollect = true;
                    return;
                }
            }
        }

        //Did we reach the end of the map?
        if (this.levelToEnd > 0)
        {
            // With levelToEnd 20, a highest unlocked level of 21 ends the test; a levelToEnd of 0
            // or less skips this bound.
            if (this.highLevel > this.levelToEnd)
            {
                this.testComplete = true;
                return;
            }
        }
            
        //make sure our buttons exist - if not, scroll to the highest unlocked so they will be made
        if (SingletonMono<MapController>.instance.buttonForHighestUnlockedLevel() == null)
        {
            // Scrolling makes the buttons; the step returns, and the check repeats on the next
            // call.
            SingletonMono<MapController>.instance.scrollToLevelIndex(this.highLevel, false, false);
            return;
        }

        //give everything a chance to load
        if (this.waitTurns > 0)
        {
            // Starting from 2, two calls return here and the third call goes on and refills the
            // counter.
            this.waitTurns--;
            return;
        }
        else
        {
            this.waitTurns = 2;
        }

        this.boostBag.Clear();
        if (SingletonMono<PowerupController>.instance.isBoostUnlocked(BoostType.bounceVision))
            this.boostBag.Add("[BoostVisionButton]");
        if (SingletonMono<PowerupController>.instance.isBoostUnlocked(BoostType.canOfPiffles))
            this.boostBag.Add("[PiffleCanButton]");
        if (SingletonMono<PowerupController>.instance.isBoostUnlocked(BoostType.superPiffle))
            this.boostBag.Add("[SuperPiffleButton]");

        // Integer Random.Range excludes its max, so with three boosts unlocked it picks 0 to 2,
        // and with none unlocked it gives 0.
        this.boostsToPick = UnityEngine.Random.Range(0, this.boostBag.Count);

        string buttonName = string.Format("LevelButton-[{0}]", this.highLevel.ToString());
            
        if (AutotestScriptController.tryActionOnPanel("MapPanel", buttonName, 2))
        {
            // Tries are tracked per level, so they restart only when the pressed level differs
            // from the last one.
            if (this.thisLevel != this.highLevel)
            {
                this.triesThisLevel = 0;
                this.thisLevel = this.highLevel;
            }
                
            return;
        }
        else
        {
            // A level button that exists but cannot be pressed ends the test with an error naming
            // the level.
            SingletonMono<AutotestScriptController>.instance.setTestError(string.Format("[AutotestPlayHighestLevel] trying to play level {0}, but cant seem to press the button!", this.highLevel));
            MDebug.LogYellow("DUNNO WHAT TO DO!");
            this.testComplete = true;
        }
    }

    /// <summary>
    /// Skips two calls, then on the third tries open and, if that fails, claim; the counter is
    /// refilled before acting, so this cycle repeats while the panel stays up.
    /// </summary>
    private void handleChest()
    {
        //no loops
        if (this.chestWait > 0)
        {
            this.chestWait--;
            return;
        }
        else
        {
            this.chestWait = 2;
        }

        if (AutotestScriptController.tryActionOnPanel("ChestOpenPanel", "[openButton]"))
            return;

        if (AutotestScriptController.tryActionOnPanel("ChestOpenPanel", "[claimButton]"))
            return;
    }
}
