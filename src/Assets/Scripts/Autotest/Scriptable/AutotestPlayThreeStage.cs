/*
 * Plays a three-stage timed event end to end by mixing a scripted list of panel actions with a
 * reactive level-playing loop. resetTest builds the script and sets listMode; while listMode is
 * set, each processNextStep call runs the next PanelTestAction, and the test completes once the
 * list runs out. Script entries on the event start panel clear listMode, which hands control to
 * the reactive branch. That branch plays the stage and sets listMode again when a progress or
 * success panel appears, so the script resumes at the entry after the one that handed over. Losing
 * a stage replaces the script through failedLevel, and any panel the reactive branch does not know
 * fails the test at once.
 */
using System;
using System.Collections.Generic;

public sealed class AutotestPlayThreeStage : IScriptableAutotest
{
    /// <summary>
    /// Read only by handleChest, where a successful claim ends the test only if this is set.
    /// </summary>
    private bool levelHasBeenWon;
    /// <summary>
    /// Set by the start-panel script entries and counted down by chooseBoost while the reactive
    /// branch is on the event start panel.
    /// </summary>
    private int boostsToPick;

    /// <summary>
    /// True while scripted actions run; false while the reactive branch of processNextStep plays a
    /// stage.
    /// </summary>
    private bool listMode;
    /// <summary>
    /// Index of the next scripted entry; resetTest and failedLevel set it to 0 when they rebuild
    /// the list.
    /// </summary>
    private int testActionIndex;
    /// <summary>
    /// Null until the scripted setState entry runs; the lambdas read it when they are called, not
    /// when they are added, so they work only because they come after that entry.
    /// </summary>
    private TimedEventMeta theEvent;

    private bool testComplete;

    private ShuffleBag<string> boostBag = new ShuffleBag<string>();
    /// <summary>
    /// The script, consumed in order one entry per step; rebuilt by resetTest and failedLevel.
    /// </summary>
    private List<PanelTestAction> testActions = new List<PanelTestAction>();

    /// <summary>
    /// Step counter for handleChest, which skips two calls before acting.
    /// </summary>
    private int chestWait = 2;
    /// <summary>
    /// Step counter for handleInterstitial, which skips two calls before acting.
    /// </summary>
    private int adWait = 2;

    public void resetTest()
    {
        this.testComplete = false;

        this.boostBag.Clear();
        this.boostBag.Add("[PiffleCanButton]");
        this.boostBag.Add("[BoostVisionButton]");
        this.boostBag.Add("[SuperPiffleButton]");

        // Scripted mode first, so the setup entries run before any stage is played.
        this.listMode = true;

        this.testActionIndex = 0;

        this.testActions.Clear();
        //init the state
        this.addAction("mapPanel", 1.5f, ()=>
            {
                this.setState();

            });

        //got to our events panel
        this.addAction("mapPanel", "[EventsButton]", 1.5f);

        //kill our popup about event rules
        this.addAction("eventsListPanel", 1.5f, () =>
            {
                // The first press on the event leads to the buy-in panel, which the next entry
                // closes; the event is then pressed again before buying in.
                string eventButtonName = string.Format("[PlayEventButton_{0}]", this.theEvent.eventId);
                if (AutotestScriptController.tryActionOnPanel("eventsListPanel", eventButtonName, 2f))
                    return;

                // A failed press ends the test instead of moving on to the next entry.
                this.failTest();
            });

        this.addAction("ThreeStageEventBuyIn", "[closeButton]", 1.5f);

        //revisit our events panel
        this.addAction("eventsListPanel", 1.5f, () =>
            {
                string eventButtonName = string.Format("[PlayEventButton_{0}]", this.theEvent.eventId);
                if (AutotestScriptController.tryActionOnPanel("eventsListPanel", eventButtonName, 2f))
                    return;

                this.failTest();
            });

        //buy in to the event
        this.addAction("ThreeStageEventBuyIn", "[BuyIntoEventButton]", 1.5f);

        this.addAction("ThreeStageEventStart", "[closeButton]", 1.5f);

        this.addAction("eventsListPanel", "[MapButton]", 1.5f);

        // Every stage entry is appended after the setup, so one list covers setup through the
        // final chest.
        this.loadPlayEventActions();
    }

    private void failedLevel()
    {
        //revert back to list mode - so we can exit the level - practice fail-safes
        this.listMode = true;
        this.testActions.Clear();
        this.testActionIndex = 0;

        this.addAction("ThreeStageEventLostProgress", "[closeButton]", 1.5f);

        this.addAction("ThreeStageEventStart", "[closeButton]", 1.5f);

        this.addAction("eventsListPanel", "[MapButton]", 1.5f);

        this.loadPlayEventActions();
    }

    private void loadPlayEventActions()
    {
        //got to our events panel
        this.addAction("mapPanel", "[EventsButton]", 1.5f);

        //play our event the next level - just choose the first one
        this.addAction("eventsListPanel", 1.5f, () =>
            {
                string eventButtonName = string.Format("[PlayEventButton_{0}]", this.theEvent.eventId);
                if (AutotestScriptController.tryActionOnPanel("eventsListPanel", eventButtonName, 2f))
                    return;

                this.failTest();
            });

        // Rebuilds the boost bag from the unlocked boosts and clears listMode; the next step runs
        // the reactive branch, which plays the stage.
        this.addAction("ThreeStageEventStart", 0.5f, () =>
            {
                this.boostBag.Clear();
                if (SingletonMono<PowerupController>.instance.isBoostUnlocked(BoostType.bounceVision))
                    this.boostBag.Add("[BoostVisionButton]");
                if (SingletonMono<PowerupController>.instance.isBoostUnlocked(BoostType.canOfPiffles))
                    this.boostBag.Add("[PiffleCanButton]");
                if (SingletonMono<PowerupController>.instance.isBoostUnlocked(BoostType.superPiffle))
                    this.boostBag.Add("[SuperPiffleButton]");

                // Integer Random.Range excludes its max, so with three boosts unlocked this picks
                // 0 to 2 boosts.
                this.boostsToPick = UnityEngine.Random.Range(0, this.boostBag.Count);
                this.listMode = false;
            });
        // An empty entry; it is the first entry run when a progress panel turns listMode back on,
        // so it uses one step before the claim presses.
        this.addAction("ThreeStageEventStart", 3f, () =>
            {
            });

        this.addAction("ThreeStageEventProgress", "[ClaimStage1]", 3.5f);
        this.addAction("ThreeStageEventProgress", "[ContinueStage1]", 3.5f);

        // Leaves and re-enters the event between stages, so the progress panel is closed and
        // reopened before the next stage.
        this.excerciseProgressPanel();

        this.addAction("ThreeStageEventProgress", "[Continue]", 2.5f);

        this.addAction("ThreeStageEventStart", 0.5f, () =>
            {
                this.boostBag.Clear();
                if (SingletonMono<PowerupController>.instance.isBoostUnlocked(BoostType.bounceVision))
                    this.boostBag.Add("[BoostVisionButton]");
                if (SingletonMono<PowerupController>.instance.isBoostUnlocked(BoostType.canOfPiffles))
                    this.boostBag.Add("[PiffleCanButton]");
                if (SingletonMono<PowerupController>.instance.isBoostUnlocked(BoostType.superPiffle))
                    this.boostBag.Add("[SuperPiffleButton]");

                this.boostsToPick = UnityEngine.Random.Range(0, this.boostBag.Count);
                this.listMode = false;
            });
        this.addAction("ThreeStageEventStart", 3f, () =>
            {
            });

        this.addAction("ThreeStageEventProgress", "[ClaimStage2]", 3.5f);
        this.addAction("ThreeStageEventProgress", "[ContinueStage2]", 3.5f);

        this.excerciseProgressPanel();

        this.addAction("ThreeStageEventProgress", "[Continue]", 2.5f);

        this.addAction("ThreeStageEventStart", 0.5f, () =>
            {
                this.boostBag.Clear();
                if (SingletonMono<PowerupController>.instance.isBoostUnlocked(BoostType.bounceVision))
                    this.boostBag.Add("[BoostVisionButton]");
                if (SingletonMono<PowerupController>.instance.isBoostUnlocked(BoostType.canOfPiffles))
                    this.boostBag.Add("[PiffleCanButton]");
                if (SingletonMono<PowerupController>.instance.isBoostUnlocked(BoostType.superPiffle))
                    this.boostBag.Add("[SuperPiffleButton]");

                this.boostsToPick = UnityEngine.Random.Range(0, this.boostBag.Count);
                this.listMode = false;
            });
        this.addAction("ThreeStageEventStart", 1f, () =>
            {
            });

        // After the third stage hands back on the success panel, the reward is claimed and the
        // chest is opened and claimed, which ends the script.
        this.addAction("ThreeStageEventSuccess", "[ClaimButton]", 2.5f);

        this.addAction("ChestOpenPanel", "[openButton]", 4f);

        //no daily mission since that popup can be closed out an cause trouble
        this.addAction("ChestOpenPanel", "[claimButton]", 4f);
    }

    private void excerciseProgressPanel()
    {
        // Closes the progress panel, reopens the event, closes the panel again, goes to the map,
        // and comes back through the events list to the event.
        this.addAction("ThreeStageEventProgress", "[closeButton]", 1.5f);

        //revisit our events panel
        this.addAction("eventsListPanel", 1.5f, () =>
            {
                string eventButtonName = string.Format("[PlayEventButton_{0}]", this.theEvent.eventId);
                if (AutotestScriptController.tryActionOnPanel("eventsListPanel", eventButtonName, 2f))
                    return;

                this.failTest();
            });

        this.addAction("ThreeStageEventProgress", "[closeButton]", 1.5f);

        this.addAction("eventsListPanel", "[MapButton]", 1.5f);

        //got to our events panel
        this.addAction("mapPanel", "[EventsButton]", 1.5f);

        //revisit our events panel
        this.addAction("eventsListPanel", 1.5f, () =>
            {
                string eventButtonName = string.Format("[PlayEventButton_{0}]", this.theEvent.eventId);
                if (AutotestScriptController.tryActionOnPanel("eventsListPanel", eventButtonName, 2f))
                    return;

                this.failTest();
            });
    }

    public string testStatus()
    {
        // This test reports no status text.
        return string.Empty;
    }

    public bool testIsComplete()
    {
        return this.testComplete;
    }

    private void failTest()
    {
        // Records the current panel name in the error, then ends the test.
        SingletonMono<AutotestScriptController>.instance.setTestError(string.Format("[AutotestPlayThreeStage] trying to play daily challenge, got lost in the UI panel:{0}", AutotestScriptController.currentPanelName()));
        MDebug.LogYellow("DUNNO WHAT TO DO!");
        this.testComplete = true;
    }

    public void setState()
    {
        SingletonMono<EventsController>.instance.unloadActiveEvent();
        SingletonMono<EventsController>.instance.clearEventState();

        int levelUnlockEvents = EnvironmentController.intForKey("unlock map events at level", 0);

        //now call our functions
        AutotestScriptController.setTheStateToLevel(levelUnlockEvents, 10000);

        // The event is chosen here rather than in the constructor, so the script entries must not
        // read theEvent before this runs.
        this.theEvent = SingletonMono<EventsController>.instance.getNextThreeStageTimedEventMeta();
        MDebug.LogPurple("EVENT: " + theEvent.eventId);

        EventsController.forceEventActive(this.theEvent.eventId);
    }

    public void addAction(string start, string action, float time, bool optional = false)
    {
        // Entries of this form are handed to AutotestScriptController.tryAction, which uses the
        // panel, action name, time and optional flag.
        this.testActions.Add(new PanelTestAction(start, action, time, optional));
    }

    public void addAction(string start, float time, Action action)
    {
        // Raw entries keep an empty action name; processNextListStep calls rawAction directly, so
        // the panel and time stored here are not checked by this class.
        PanelTestAction panelTestAction = new PanelTestAction(start, string.Empty, time, false);
        panelTestAction.rawAction = action;

        this.testActions.Add(panelTestAction);
    }

    private void processNextListStep()
    {
        // Running past the end of the script completes the test; this is the normal end after the
        // chest claim.
        if (this.testActionIndex >= this.testActions.Count)
        {
            this.testComplete = true;
            return;
        }

        PanelTestAction action = this.testActions[this.testActionIndex];
        // The index moves before the action runs, so each entry runs once whether or not it
        // succeeds.
        this.testActionIndex++;

        if (action.rawAction != null)
        {
            action.rawAction();
        }
        else
        {
            SingletonMono<AutotestScriptController>.instance.tryAction(action);
        }
    }

    public void processNextStep()
    {
        // Scripted mode takes the whole step; the reactive checks below run only after a
        // start-panel entry has cleared listMode.
        if (this.listMode)
        {
            this.processNextListStep();
            return;
        }

        // The map is not an expected stop in the reactive branch; the daily challenge button is
        // pressed there, and if that fails the test fails.
        if (AutotestScriptController.isOnRightPanel("mapPanel"))
        {
            if (AutotestScriptController.tryActionOnPanel("mapPanel", "[DailyChallengeButton]"))
                return;

            this.failTest();
            return;
        }

        // Boosts are picked one per step on the event start panel, before the play button check
        // below can fire.
        if (AutotestScriptController.isOnRightPanel("ThreeStageEventStart"))
        {
            //choose a boost
            if (this.boostsToPick > 0)
            {
                this.chooseBoost();
                return;
            }
        }

        //another way to start the level
        if (AutotestScriptController.tryActionOnPanel("ThreeStageEventStart", "[playButton]"))
            return;

        //start the level
        if (AutotestScriptController.tryActionOnPanel("GameViewDelegate", "Autoplay til panel Change"))
            return;
            
        if (AutotestScriptController.isOnRightPanel("RefillPanel"))
        {
            // Coins are granted before pressing refill, and the step returns even if the press
            // fails, so the refill panel is tried again on the next step.
            AutotestScriptController.giveCoins(125);
            if (AutotestScriptController.tryActionOnPanel("RefillPanel", "[RefillButton]"))
                return;

            return;
        }

        if (AutotestScriptController.tryActionOnPanel("RefillAwardPanel", "[RefillAwardPanel]"))
            return;

        if (AutotestScriptController.isOnRightPanel("continuePanel"))
        {
            // On about half of the steps the continue button is pressed; on the rest control falls
            // to the close button check below.
            if (UnityEngine.Random.value > 0.5)
            {
                if (AutotestScriptController.tryActionOnPanel("continuePanel", "[ContinueButton]"))
                    return;

                return;
            }
        }

        if (AutotestScriptController.tryActionOnPanel("continuePanel", "[closeButton]"))
            return;

        if (AutotestScriptController.tryActionOnPanel("GameOverSkipSequence", "wait..."))
            return;

        // Progress and success panels hand control back to the script, whose next entries handle
        // them.
        if (AutotestScriptController.isOnRightPanel("ThreeStageEventProgress"))
        {
            this.listMode = true;
            return;
        }

        if (AutotestScriptController.isOnRightPanel("ThreeStageEventSuccess"))
        {
            this.listMode = true;
            return;
        }

        // A lost stage rebuilds the script instead of failing, so the event is replayed from the
        // first stage.
        if (AutotestScriptController.isOnRightPanel("ThreeStageEventLostProgress"))
        {
            this.failedLevel();
            return;
        }

        // Any other panel fails the test at once; this branch has no retry count.
        this.failTest();
    }

    private void chooseBoost()
    {
        // The count drops even when the press fails, so the play button check is reached after at
        // most the picked number of steps.
        this.boostsToPick--;
        if (AutotestScriptController.tryActionOnPanel("LevelDetailPanel", this.boostBag.Next()))
            return;
    }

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
        {
            if (this.levelHasBeenWon)
                this.testComplete = true;
            
            return;
        }
    }

    private void handleInterstitial()
    {
        // Skips two calls, then on the third tries the close button on the interstitial panel,
        // refilling the counter before it acts.
        if (this.adWait > 0)
        {
            this.adWait--;
            return;
        }
        else
        {
            this.adWait = 2;
        }

        if (AutotestScriptController.tryActionOnPanel("InterstitialPresentationPanel", "[closeButton]"))
            return;
    }
}
