/*
 * Builds and runs a scripted pass that walks the game's menus and panels and saves screenshots of
 * each, once with SystemLanguage.Unknown and then once per supported language. Setup queues a flat
 * list of PanelTestAction steps in testActions, and each processNextStep call hands the next one
 * to AutotestScriptController. Some steps name a panel and a button tag; others carry a raw
 * delegate that changes game state or takes a capture. Lists such as events, patterns and worlds
 * are read while the steps are built, so they fix how many steps exist, while the delegates read
 * live state when they run. Three steps start coroutines, and those coroutines clear
 * AutotestController.shouldProcessTestScripts until their captures are done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script driver that the autotest system calls through IScriptableAutotest. Call resetTest before
/// the first processNextStep: the constructor leaves testActions empty, so an early processNextStep
/// would mark the test complete at once.
/// </summary>
public sealed class AutotestProofBot : IScriptableAutotest
{
    /// <summary>
    /// Set only by processNextStep once the index has passed the last step, and cleared again by
    /// resetTest.
    /// </summary>
    bool testComplete;
    /// <summary>
    /// Index of the next step to dispatch. processNextStep advances it before dispatching, so a
    /// step is never handed out twice.
    /// </summary>
    int testActionIndex;
    string statusString = String.Empty;
    /// <summary>
    /// The initializer value is replaced with 2 at the top of setupTest, before any step reads it.
    /// Every "standardDelay * k" below therefore resolves to 2k, for example 0.25 becomes 0.5 and
    /// 0.1 becomes 0.2.
    /// </summary>
    float standardDelay = 1;
    /// <summary>
    /// Ordered list of all steps for one run, built once per resetTest and consumed front to back
    /// by testActionIndex.
    /// </summary>
    List<PanelTestAction> testActions = new List<PanelTestAction>();

    public AutotestProofBot()
    {
    }

    /// <summary>
    /// Rebuilds the whole script from scratch. Clearing the list before setupTest keeps a second
    /// reset from appending a duplicate copy of every step. Because setup reads the language list
    /// and the game's data lists now, a reset also picks up any change in their sizes.
    /// </summary>
    public void resetTest()
    {
        this.testComplete = false;
        this.testActionIndex = 0;
        this.testActions.Clear();

        this.setupTest();
    }

    /// <summary>
    /// Queues a step that names the panel in start and an action string such as "[OptionsButton]".
    /// The optional flag is stored on the step, and AutotestScriptController.tryAction decides how
    /// it is used.
    /// </summary>
    public void addAction(string start, string action, float time, bool optional = false)
    {
        this.testActions.Add(new PanelTestAction(start, action, time, optional));
    }

    /// <summary>
    /// Queues a step whose work is a delegate instead of an action string. The action string is
    /// left empty, and processNextStep picks the dispatch path from whether rawAction is set. The
    /// optional flag is always false for these steps.
    /// </summary>
    public void addAction(string start, float time, System.Action action)
    {
        PanelTestAction pat = new PanelTestAction(start, String.Empty, time, false);
        pat.rawAction = action;
        this.testActions.Add(pat);
    }

    public string testStatus()
    {
        return this.statusString;
    }
    /// <summary>
    /// Dispatches one step per call. With N queued steps, calls 1..N dispatch steps 0..N-1, and
    /// call N+1 finds the index equal to the count and sets testComplete without dispatching
    /// anything.
    /// </summary>
    public void processNextStep()
    {
        if (this.testActionIndex >= this.testActions.Count)
        {
            this.testComplete = true;
            return ;
        }

        PanelTestAction pta = this.testActions[this.testActionIndex];
        // The status reported by testStatus is the actionName of the step most recently handed
        // out, not of a step known to have finished.
        this.statusString = pta.actionName;
        this.testActionIndex ++;
        // Delegate steps go to tryRawAction and tagged button steps go to tryAction. Both receive
        // the whole PanelTestAction, including its panel name and time value.
        if (pta.rawAction != null)
        {
            SingletonMono<AutotestScriptController>.instance.tryRawAction(pta);
        }
        else
        {
            SingletonMono<AutotestScriptController>.instance.tryAction(pta);
        }
    }

    public bool testIsComplete()
    {
        return this.testComplete;
    }

    /// <summary>
    /// Builds the full script. One setup step hides the test GUI and clears the capture directory,
    /// then one language pass per language follows, then a closing step writes scripts and switches
    /// the autotest mode off. With three supported languages the script holds four passes, the
    /// first using SystemLanguage.Unknown.
    /// </summary>
    void setupTest()
    {
        // Must come before the first addAction that reads standardDelay, because each step stores
        // its scaled time value when it is queued, not when it runs.
        this.standardDelay = 2f;

        this.addAction("mapPanel", standardDelay * 0.25f, ()=>
        {
            SingletonMono<AutotestScriptController>.instance.showGUI = false;
            ReplacementDeveloperConsole.overrideConsole = true;

            // FindObjectOfType returns null when no AutotestScreenCapture exists in the scene, so
            // this step and the closing step depend on one being present.
            GameObject.FindObjectOfType<AutotestScreenCapture>().clearCaptureDirectory();
        }
        );

        // The first pass passes keyOnly true and a capture index of 0.5; every later language pass
        // uses false and 1. setupState writes indexStart into
        // AutotestScreenCapture.screenCaptureIndex when its first step runs.
        this.loadPanelLocScreenshotTestForLanguage(SystemLanguage.Unknown, true, 0.5f);
        for (int i = 0; i < SingletonMono<LocalizationController>.instance.supportedLanguages.Count; i ++)
        {
            SystemLanguage thisLang = SingletonMono<LocalizationController>.instance.supportedLanguages[i];
            this.loadPanelLocScreenshotTestForLanguage(thisLang, false, 1);
        }


        // Runs only after every language pass has been queued, so the script generation and the
        // mode change happen after the last capture of the last language.
        this.addAction("mapPanel", 0.25f, () =>
        {
            GameObject.FindObjectOfType<AutotestScreenCapture>().generateBashScripts(6);

            SingletonMono<AutotestController>.instance.changeMode(AutotestMode.none);

        }
        );
    }


    /// <summary>
    /// Queues the opening steps of one language pass: switch language, reset the capture index,
    /// then open and close the options menu. On the options menu the state is set to level 3 with
    /// loc capturing enabled and a capture is taken, and a final capture is taken back on the map
    /// panel. Everything queued later in the pass runs in that level-3 state until a loader sets
    /// another level.
    /// </summary>
    void setupState(SystemLanguage lang, bool keyOnly = false, float indexStart = 1)
    {
        this.addAction("mapPanel", standardDelay * 0.25f, () =>
        {
            MDebug.LogGreen("START TEST");

            // The language change is requested when the step runs, not when it is queued, so each
            // pass sees only its own language even though all passes are built up front.
            SingletonMono<LocalizationController>.instance.userRequestLanguageChange(lang);
            AutotestScreenCapture.screenCaptureIndex = indexStart;
            // Unlocking firstIngredient here, before the options menu, makes the unlock part of
            // the state seen by the captures that follow in this pass.
            GameStateController.unlockItem(GameStateLocks.firstIngredient);

        }
        );

        this.addAction("mapPanel", "[OptionsButton]", standardDelay, false);

        this.addAction("optionsMenu", standardDelay * 0.25f, () =>
        {
            AutotestScriptController.setTheStateToLevel(3);
            AutotestScriptController.screenShotLocThings = true;

            AutotestController.screenCapture();
        }
        );

        this.addAction("optionsMenu", "[CloseButton]", standardDelay, false);

        this.addAction("mapPanel", standardDelay * 0.25f, () =>
        {
            AutotestController.screenCapture();
        }
        );
    }


    /// <summary>
    /// Coroutine that pages across the map and captures each screen. It clears
    /// shouldProcessTestScripts so queued steps wait, and sets it back after two spare frames at
    /// the end.
    /// </summary>
    IEnumerator captureMap()
    {
        SingletonMono<AutotestController>.instance.shouldProcessTestScripts = false;

        // Upper bound on the capture loop if the spawn notification never arrives; each pass
        // through the loop spends one. The observer below lowers it, so normally the loop ends
        // well before this bound.
        int count = 1000;
        // Two scrolls of +1 come before the capture loop, and each later capture is followed by a
        // scroll of -1, so the loop moves back through the screens in the opposite direction.
        SingletonMono<MapController>.instance.scrollInput.scrollOneScreen(1);
        SingletonMono<MapController>.instance.scrollInput.scrollOneScreen(1);
        // The handler removes itself on first call, so it fires at most once per captureMap.
        // Setting count to 2 leaves a few more passes: if it fires before a capture, the loop
        // captures at counts 2, 1 and 0 and then stops at -1.
        NotificationServer.instance.addObserver(SingletonMono<AutotestScriptController>.instance.gameObject, "ComingSoonMapSectionDidSpawn", ()=>
        {
            NotificationServer.instance.removeObserver(SingletonMono<AutotestScriptController>.instance.gameObject, "ComingSoonMapSectionDidSpawn");
            count = 2;
        }
        );

        // Each pass yields one frame before capturing, giving the last scroll a frame to render,
        // then scrolls one more screen so the next pass captures new content.
        while (count >= 0)
        {
            yield return null;

            AutotestController.screenCapture("MAP");

            SingletonMono<MapController>.instance.scrollInput.scrollOneScreen(-1);
            count--;
        }

        // Two extra frames pass before step processing is turned back on, so the last scroll
        // settles before the next queued step runs.
        yield return null;
        yield return null;

        SingletonMono<AutotestController>.instance.shouldProcessTestScripts = true;
    }

    /// <summary>
    /// Queues one complete language pass. Loaders that call setTheStateToLevel change the state for
    /// every loader queued after them. For example, loadLowLevelNotices comes before loadCrafting
    /// and loadSpecialOffers, which set level 48, so its captures still use the level-3 state from
    /// setupState.
    /// </summary>
    void loadPanelLocScreenshotTestForLanguage(SystemLanguage lang, bool keyOnly = false, float indexStart = 1)
    {
        this.setupState(lang, keyOnly, indexStart);

        this.loadMap();
        this.loadEventMaps();
        this.loadBootUI();
        this.loadLowLevelNotices();
        this.loadMisc();
        this.loadInterstitials();
        this.loadChest();
        this.loadPatterns();

        this.loadGameOver();
        this.loadFreeGift();
        this.loadDailies();
        this.loadErrorPanels();
        this.loadBoosts();
        this.loadNarrativePanels();
        this.loadLevelStart();
        this.loadShop();
        this.loadSpecialOffers();
        this.loadV3Tutes();
        this.loadCompass();
        this.loadSelfies();
        this.loadAchievements();
        this.loadEvents();
        this.loadCrafting();

        this.addAction("mapPanel", standardDelay * 0.2f, () =>
        {
            MDebug.LogGreen("END TEST");
        }
        );
    }

    /// <summary>
    /// Captures each event map section in turn. The first step forces every event active so each
    /// section can be loaded. For every section the steps then load it, hide UI chrome, snap to the
    /// left edge and capture three or four screens, then unload the event.
    /// </summary>
    void loadEventMaps()
    {
        this.addAction("mapPanel", standardDelay * 0.1f, () =>
        {
            MDebug.LogSeaFoam("start loadEventMaps");

            // The event ID list is read when this step runs, not while the script is built, unlike
            // the section list read below.
            List<string> allIDs = SingletonMono<EventsController>.instance.allEventIds();
            for (int i = 0; i < allIDs.Count; i ++)
            {
                EventsController.forceEventActive(allIDs[i]);
            }
        }
        );

        // The section list is copied and sorted by name in descending order, because y is compared
        // to x. Names "a", "b", "c" are captured in the order c, b, a. The copy keeps the sort
        // from reordering the controller's own list.
        List<AssetProxy> allMaps = new List<AssetProxy>(SingletonMono<EventsController>.instance.eventMapSections);
        allMaps.Sort((x, y)=>{
            return y.GetName().CompareTo(x.GetName());
        }
        );


        for (int i = 0; i < allMaps.Count; i ++)
        {
            // Copied into a per-iteration local because every closure below needs this iteration's
            // name. A lambda that read allMaps[i] would see the shared loop variable i at run
            // time, after the loop had finished.
            string mapPrefabID = allMaps[i].GetName();

            this.addAction("mapPanel", standardDelay * 0.5f, () =>
            {
                SingletonMono<EventsController>.instance.setEventActiveWithMapSection(mapPrefabID);
                SingletonMono<MapController>.instance.loadEventMap(SingletonMono<EventsController>.instance.mapSectionWithName(mapPrefabID));


                // Hides the same tabs, bars, buttons and backdrops as loadMap and disables the
                // game camera, so the capture holds only the map art and its localized labels.
                MapPanel mp = GameObject.FindObjectOfType<MapPanel>();
                if (mp != null) mp.hideTabs();

                CloseButton.show(false);
                TopBar.showNavButtons(false);
                TopBar.showPause(false);
                TopBar.showBarBackdropMenu(false);
                TopBar.showScore(false);
                SingletonMono<BottomBar>.instance.barBackdropMenu.SetActive(false);
                SingletonMono<BottomBar>.instance.barBackdropMap.SetActive(false);
                BottomBar.showGameButtons(false);
                BottomBar.showNavButtons(false);
                BottomBar.showDepthMeter(false);
                GameCamera.camera().enabled = false;
            }
            );


            // This step carries the full standardDelay, 2, while the capture steps next to it get
            // 0.2, giving the section time to settle at its left edge before the first capture.
            this.addAction("mapPanel", standardDelay, () =>
            {
                SingletonMono<MapController>.instance.scrollInput.snapToLeftEdge();
            }
            );

            this.addAction("mapPanel", standardDelay * 0.1f, () =>
            {
                AutotestController.screenCapture(string.Format("EVENTMAP_{0}", mapPrefabID));
            }
            );

            this.addAction("mapPanel", standardDelay * 0.1f, () =>
            {
                SingletonMono<MapController>.instance.scrollInput.scrollOneScreen(-1);

                AutotestController.screenCapture(string.Format("EVENTMAP_{0}", mapPrefabID));
            }
            );

            this.addAction("mapPanel", standardDelay * 0.1f, () =>
            {
                SingletonMono<MapController>.instance.scrollInput.scrollOneScreen(-1);

                AutotestController.screenCapture(string.Format("EVENTMAP_{0}", mapPrefabID));
            }
            );


            // A fourth screen is captured only when the right edge is not yet visible after two
            // scrolls. Short sections get three captures and longer ones four, and anything past
            // the fourth screen is not captured.
            this.addAction("mapPanel", standardDelay * 0.1f, () =>
            {
                if (!SingletonMono<MapController>.instance.scrollInput.rightEdgeIsOnScreen())
                {
                    SingletonMono<MapController>.instance.scrollInput.scrollOneScreen(-1);
                    AutotestController.screenCapture(string.Format("EVENTMAP_{0}", mapPrefabID));
                }
            }
            );

            this.addAction("mapPanel", standardDelay * 0.1f, ()=>
            {
                SingletonMono<EventsController>.instance.unloadActiveEvent();
            }
            );
        }


        // After the last section, the active event is unloaded and the menus cleared back to main,
        // then the map returns to level index 3 for the loaders that follow.
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            SingletonMono<EventsController>.instance.unloadActiveEvent();
            MenuController.clearToMain();
            SingletonMono<MapController>.instance.scrollToLevelIndex(3);
        }
        );
    }


    /// <summary>
    /// Hides all map chrome and snaps to the left edge, then starts captureMap, then unloads any
    /// event map and returns to level index 3. The middle step only starts the coroutine, so the
    /// third step waits until captureMap turns step processing back on.
    /// </summary>
    void loadMap()
    {
        this.addAction("mapPanel", standardDelay, () =>
        {
            MDebug.LogSeaFoam("start loadMap");
            MapPanel mp = GameObject.FindObjectOfType<MapPanel>();
            if (mp != null) mp.hideTabs();


            CloseButton.show(false);
            TopBar.showNavButtons(false);
            TopBar.showPause(false);
            TopBar.showBarBackdropMenu(false);
            TopBar.showScore(false);
            SingletonMono<BottomBar>.instance.barBackdropMenu.SetActive(false);
            SingletonMono<BottomBar>.instance.barBackdropMap.SetActive(false);
            BottomBar.showGameButtons(false);
            BottomBar.showNavButtons(false);
            BottomBar.showDepthMeter(false);
            GameCamera.camera().enabled = false;

            SingletonMono<MapController>.instance.scrollInput.snapToLeftEdge();
        }
        );

        this.addAction("mapPanel", standardDelay * 0.2f, () =>
        {
            // AutotestProofBot is not a MonoBehaviour and cannot run coroutines itself, so it
            // borrows AnimationHelper.instance, a Unity MonoBehaviour, to host captureMap.
            AnimationHelper.instance.StartCoroutine(this.captureMap());
        }
        );

        this.addAction("mapPanel", standardDelay, () =>
        {
            SingletonMono<MapController>.instance.unloadEventMap();
            MenuController.clearToMain();
            SingletonMono<MapController>.instance.scrollToLevelIndex(3);
        }
        );
    }

    /// <summary>
    /// Forces the boot loading screen on top, captures it, then turns it off again. All three steps
    /// run while the map panel is the current panel.
    /// </summary>
    void loadBootUI()
    {
        this.addAction("mapPanel", standardDelay * 0.1f, () =>
        {
            MDebug.LogSeaFoam("start loadBootUI");
            // bootUI is a GameObject, and the BootLoadingPanel component is looked up on it before
            // activation. The later hide step deactivates bootUI directly.
            BootLoadingPanel bootPanel = BootLoadingPanel.bootUI.GetComponent<BootLoadingPanel>();
            bootPanel.gameObject.SetActive(true);
            bootPanel.fadeAnimation.moveToFront();
        }
        );

        this.addAction("mapPanel", standardDelay * 0.1f, () =>
        {
            AutotestController.screenCapture();
        }
        );

        this.addAction("mapPanel", standardDelay * 0.1f, () =>
        {
            BootLoadingPanel.bootUI.SetActive(false);
        }
        );
    }

    /// <summary>
    /// Prepares a level-48 state with all patterns and ingredients awarded and the crafting
    /// tutorials suppressed. It then pages through the patterns and ingredients tabs four entries
    /// at a time, capturing before each page is hidden, and returns to the map.
    /// </summary>
    void loadCrafting()
    {
        this.addAction("mapPanel", standardDelay, () =>
        {
            MDebug.LogSeaFoam("start loadCrafting");

            AutotestScriptController.setTheStateToLevel(48);
            GameStateController.unlockItem(GameStateLocks.firstIngredient);
            GameStateController.unlockItem(GameStateLocks.firstPattern);

            List<string> patternIDs = SingletonMono<CraftingController>.instance.allPatternIDs();
            List<string> ingredientIDs = SingletonMono<CraftingController>.instance.allIngredientIDs();
            for (int i = 0; i < patternIDs.Count; i ++)
            {
                SingletonMono<CraftingController>.instance.awardPatternByName(patternIDs[i]);
            }

            for (int i = 0; i < ingredientIDs.Count; i ++)
            {
                // The loop index i is passed as the second argument, so the first ingredient gets
                // 0, the second 1, and so on.
                SingletonMono<CraftingController>.instance.awardIngredient(ingredientIDs[i], i);
            }

            // The override flag and the two PlayerPrefs deletions are made before the crafting
            // button is pressed, so the panel opens without the tutorial prompts tied to those
            // keys.
            CraftingPanel.overrideTutorials = true;
            PlayerPrefs.DeleteKey("ingredientCalloutNeedsToBeShown");
            PlayerPrefs.DeleteKey("craftingButtonTutorialNeedsToBeShown");
        }
        );

        this.addAction("mapPanel", "[CraftingButton]", standardDelay * 0.5f, false);


        this.addAction("craftingPanel", "[patternsButton]", standardDelay * 0.5f, false);

        // The pattern count is read while the script is built, so the number of page steps is
        // fixed then. With 10 patterns, i takes the values 0, 4 and 8, which gives three
        // capture-and-hide pairs.
        List<string> allPatterns = SingletonMono<CraftingController>.instance.allPatternIDs();
        int preCount = allPatterns.Count;
        for (int i = 0; i < preCount; i += 4)
        {
            this.addAction("craftingPanel", standardDelay * 0.25f, () =>
            {
                AutotestController.screenCapture();
            }
            );

            this.addAction("craftingPanel", standardDelay * 0.5f, () =>
            {
                // Paging works by deactivating the first four still-active entries in the scroll
                // content, so the next capture shows the next four at the top. Inertia and
                // elasticity are zeroed so the list does not drift or bounce between capture and
                // hide.
                CraftingPanel cp = GameObject.FindObjectOfType<CraftingPanel>();

                Transform context = cp.patternsScrollRect.content.transform;
                cp.patternsScrollRect.inertia = false;
                cp.patternsScrollRect.elasticity = 0;

                int removalcount = 0;
                foreach (Transform child in context)
                {
                    if (child.gameObject.activeSelf)
                    {
                        MDebug.Log(string.Format("found: {0}", child.gameObject.name));
                        child.gameObject.SetActive(false);
                        removalcount ++;
                    }

                    // The limit is checked after every child, active or not. The loop stops as
                    // soon as four entries have been hidden and leaves entries further down the
                    // list alone.
                    if (removalcount >= 4) break;
                }
            }
            );
        }


        this.addAction("craftingPanel", "[ingredientsButton]", standardDelay * 0.5f, false);

        List<string> allIngredients = SingletonMono<CraftingController>.instance.allIngredientIDs();
        preCount = allIngredients.Count;
        // Same paging scheme as the patterns tab, over the ingredient count read while the script
        // is built.
        for (int i = 0; i < preCount; i += 4)
        {
            this.addAction("craftingPanel", standardDelay * 0.25f, () =>
            {
                AutotestController.screenCapture();
            }
            );

            this.addAction("craftingPanel", standardDelay * 0.5f, () =>
            {
                CraftingPanel cp = GameObject.FindObjectOfType<CraftingPanel>();

                Transform context = cp.ingredientsScrollRect.content.transform;
                cp.ingredientsScrollRect.inertia = false;
                cp.ingredientsScrollRect.elasticity = 0;

                int removalcount = 0;
                foreach (Transform child in context)
                {
                    if (child.gameObject.activeSelf)
                    {
                        MDebug.Log(string.Format("found: {0}", child.gameObject.name));
                        child.gameObject.SetActive(false);
                        removalcount ++;
                    }

                    if (removalcount >= 4) break;
                }
            }
            );
        }

        this.addAction("craftingPanel", "[mapButton]", standardDelay * 0.5f, false);

    }

    /// <summary>
    /// Clears event state, forces every event active, then opens the events list and pages through
    /// it three rows at a time. It returns to the map afterwards.
    /// </summary>
    void loadEvents()
    {
        // Read once while the script is built. The same list drives both the activation step and
        // the page count, so the two stay matched.
        List<string> eventIDs = SingletonMono<EventsController>.instance.allEventIds();

        this.addAction("mapPanel", standardDelay, () =>
        {
            MDebug.LogSeaFoam("start loadEvents");
            AutotestScriptController.setTheStateToLevel(48);

            SingletonMono<EventsController>.instance.unloadActiveEvent();
            SingletonMono<EventsController>.instance.clearEventState();
            for (int i = 0; i < eventIDs.Count; i ++)
            {
                EventsController.forceEventActive(eventIDs[i]);
            }
        }
        );


        this.addAction("mapPanel", "[eventsButton]", standardDelay, false);

        int preCount = eventIDs.Count;
        // Starts at 3, so it makes one capture-and-hide pair fewer than starting at 0 would. With
        // 10 events, i takes the values 3, 6 and 9, giving three pairs; with 3 or fewer events
        // this loop adds no steps.
        for (int i = 3; i < preCount; i += 3)
        {
            this.addAction("eventsListPanel", standardDelay * 0.25f, () =>
            {
                AutotestController.screenCapture();
            }
            );

            this.addAction("eventsListPanel", standardDelay * 0.5f, () =>
            {

                EventsListPanel elp = GameObject.FindObjectOfType<EventsListPanel>();

                Transform context = elp.scrollRect.content.transform;
                elp.scrollRect.inertia = false;
                elp.scrollRect.elasticity = 0;

                int removalcount = 0;
                foreach (Transform child in context)
                {
                    if (child.gameObject.activeSelf)
                    {
                        MDebug.Log(string.Format("found: {0}", child.gameObject.name));
                        child.gameObject.SetActive(false);
                        removalcount ++;
                    }

                    // Stops after three active rows are hidden, matching the step of 3 in the page
                    // loop.
                    if (removalcount >= 3) break;
                }
            }
            );
        }

        this.addAction("eventsListPanel", "[mapButton]", standardDelay, false);
    }


    /// <summary>
    /// Captures the achievements tab first with its first two content children shown, then once per
    /// group of three achievements loaded into the frames. It then completes the first three worlds
    /// and pages the collectables tab four worlds at a time.
    /// </summary>
    void loadAchievements()
    {
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            MDebug.LogSeaFoam("start loadAchievements");
        }
        );

        this.addAction("mapPanel", "[progressButton]", standardDelay, false);

        this.addAction("ProgressPanel", "[AchievementsButton]", standardDelay, false);

        this.addAction("ProgressPanel", standardDelay, ()=>
        {
            ProgressPanel pp = GameObject.FindObjectOfType<ProgressPanel>();
            Transform context = pp.achievementScrollRect.content.transform;
            // Children 1 and 0 of the achievement content are switched on for one capture and
            // switched off again two steps later, so the grouped captures that follow start with
            // them hidden.
            context.GetChild(1).gameObject.SetActive(true);
            context.GetChild(0).gameObject.SetActive(true);
        }
        );

        this.addAction("ProgressPanel", standardDelay * 0.25f, () =>
        {
            AutotestController.screenCapture();
        }
        );

        this.addAction("ProgressPanel", standardDelay, () =>
        {
            ProgressPanel pp = GameObject.FindObjectOfType<ProgressPanel>();
            Transform context = pp.achievementScrollRect.content.transform;
            context.GetChild(1).gameObject.SetActive(false);
            context.GetChild(0).gameObject.SetActive(false);
        }
        );

        List<AchievementHandler> achievements = SingletonMono<AchievementController>.instance.orderedAchievements();
        // Splits the ordered achievements into groups of up to three. With 7 achievements, i takes
        // the values 0, 3 and 6, which gives the groups [0,1,2], [3,4,5] and [6]. The last group
        // is short when the count is not a multiple of three.
        for (int i = 0; i < achievements.Count; i += 3)
        {
            List<AchievementHandler> cheevos = new List<AchievementHandler>(3);
            cheevos.Add(achievements[i]);
            if (i + 1 < achievements.Count) cheevos.Add(achievements[i + 1]);
            if (i + 2 < achievements.Count) cheevos.Add(achievements[i + 2]);

            this.addAction("ProgressPanel", standardDelay * 0.2f, () =>
            {
                // Counts how many achievements of this group have been placed so far. Once it
                // reaches the group size, every later child is hidden, so a short last group shows
                // only its own entries.
                int remaining = 0;


                ProgressPanel pp = GameObject.FindObjectOfType<ProgressPanel>();
                Transform context = pp.achievementScrollRect.content.transform;
                AchievementFrame af = null;
                for (int p = 0; p < context.childCount; p ++)
                {
                    if (remaining >= cheevos.Count)
                    {
                        context.GetChild(p).gameObject.SetActive(false);
                    }
                    else
                    {
                        // Children without an AchievementFrame are left as they are while the
                        // group is still being placed, and do not use up an achievement from the
                        // group.
                        af = context.GetChild(p).gameObject.GetComponent<AchievementFrame>();
                        if (af != null)
                        {
                            af.gameObject.SetActive(true);
                            af.setAchievement(cheevos[remaining]);
                            remaining ++;
                        }
                    }
                }

                AutotestController.screenCapture();
            }
            );
        }

        // Indexes the first three world IDs directly, so at least three worlds must exist.
        // Completing them before the collectables tab opens affects how those entries show in the
        // first capture.
        this.addAction("ProgressPanel", standardDelay * 0.2f, ()=>
        {
            List<string> worlds = SingletonMono<LevelController>.instance.allWorldIDs();
            SingletonMono<LevelController>.instance.worldDidComplete(worlds[0]);
            SingletonMono<LevelController>.instance.worldDidComplete(worlds[1]);
            SingletonMono<LevelController>.instance.worldDidComplete(worlds[2]);
        }
        );

        this.addAction("ProgressPanel", "[CollectablesButton]", standardDelay, false);

        List<string> allWorlds = SingletonMono<LevelController>.instance.allWorldIDs();
        // Pages the worlds four at a time. With 9 worlds, i takes the values 0, 4 and 8, and the
        // pages hold worlds 0-3, 4-7 and 8.
        for (int i = 0; i < allWorlds.Count; i += 4)
        {
            // Declared inside the loop body, so each iteration's closure writes its own copy. The
            // value is only used within the closure.
            string worldID;
            // A per-iteration copy of i, because the closure runs after the loop has moved i on to
            // its final value.
            int worldIndex = i;

            this.addAction("ProgressPanel", standardDelay * 0.2f, () =>
            {
                int remaining = 0;


                ProgressPanel pp = GameObject.FindObjectOfType<ProgressPanel>();
                Transform context = pp.collectablesScrollRect.content.transform;
                // Passing true includes inactive children, so selfies hidden by a previous page
                // can be reused. The array is fixed before the loop, so SetAsLastSibling below
                // reorders the scene without changing what the loop visits.
                ProgressPanelSelfie[] selfies = context.GetComponentsInChildren<ProgressPanelSelfie>(true);

                List<string> worldIDs = SingletonMono<LevelController>.instance.allWorldIDs();
                for (int p = 0; p < selfies.Length; p ++)
                {
                    // A selfie is hidden once four are filled, or once the page runs past the last
                    // world. On the 9-world example, the third page (worldIndex 8) fills one
                    // selfie and hides the rest.
                    if (remaining >= 4 || remaining + worldIndex >= worldIDs.Count)
                    {
                        selfies[p].gameObject.SetActive(false);
                    }
                    else
                    {
                        worldID = worldIDs[remaining + worldIndex];
                        WorldMeta wm = SingletonMono<LevelController>.instance.worldWithID(worldID);

                        // Each world shown is marked complete before its display is refreshed, so
                        // updateDisplay reads it as completed.
                        SingletonMono<LevelController>.instance.worldDidComplete(worldID);

                        selfies[p].gameObject.SetActive(true);
                        selfies[p].theWorld = wm;
                        selfies[p].name = wm.worldID;
                        selfies[p].updateDisplay();
                        // Moving each filled selfie to the end of its parent leaves the filled
                        // ones in world order after any hidden ones.
                        selfies[p].transform.SetAsLastSibling();
                        remaining ++;
                    }
                }

                AutotestController.screenCapture();
            }
            );
        }

        this.addAction("ProgressPanel", "[mapButton]", standardDelay, false);
    }

    /// <summary>
    /// Sets up the level-48 state, opens the special offer panel, and then switches it through each
    /// offer-eligible economy item with one capture per item before closing.
    /// </summary>
    void loadSpecialOffers()
    {
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            MDebug.LogSeaFoam("start loadSpecialOffers");

            AutotestScriptController.setTheStateToLevel(48);
            GameStateController.unlockItem(GameStateLocks.firstIngredient);
            GameStateController.unlockItem(GameStateLocks.firstPattern);
        }
        );

        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            SpecialOfferPanel.showOffer();
        }
        );


        // Filtered while the script is built: null entries and items not marked
        // availableInSpecials get no step at all, so the number of captures equals the number of
        // eligible items at setup time.
        List<EconomyItem> allIAP = SingletonMono<EconomyController>.instance.allEconomyItems();
        for (int i = 0; i < allIAP.Count; i ++)
        {
            // A per-iteration local so that each closure forces its own item, not the last item
            // the loop visited.
            EconomyItem thisIAP = allIAP[i];

            if (thisIAP == null)
            {
                continue;
            }

            if (!thisIAP.availableInSpecials)
            {
                continue;
            }

            this.addAction("SpecialOfferPanel", standardDelay * 0.3f, () =>
            {
                SpecialOfferPanel sop = GameObject.FindObjectOfType<SpecialOfferPanel>();
                sop.forceItemChange(thisIAP.itemID);
                AutotestController.screenCapture();
            }
            );
        }

        this.addAction("SpecialOfferPanel", "[closeButton]", standardDelay * 0.5f, false);
    }


    /// <summary>
    /// Awards the selfie for the first world to open the panel and captures it. It then switches
    /// the same panel to each later world with one capture each, and pops the panel.
    /// </summary>
    void loadSelfies()
    {
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            MDebug.LogSeaFoam("start loadSelfies");
        }
        );

        // Read while the script is built. At least one world ID is needed, because the first award
        // indexes element 0.
        List<string> worldIDs = SingletonMono<LevelController>.instance.allWorldIDs();
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            SelfieAwardPanel.awardSelfie(worldIDs[0]);
        }
        );

        this.addAction("SelfiePanel", standardDelay * 0.2f, () =>
        {
            AutotestController.screenCapture();
        }
        );

        // Starts at 1 because world 0 is already on screen from the award step and was captured
        // just before this loop.
        for (int i = 1; i < worldIDs.Count; i ++)
        {
            string thisID = worldIDs[i];
            this.addAction("SelfiePanel", standardDelay * 0.1f, () =>
            {
                SelfieAwardPanel sap = GameObject.FindObjectOfType<SelfieAwardPanel>();
                sap.forceWorldChange(thisID);
                AutotestController.screenCapture();
            }
            );
        }

        this.addAction("SelfiePanel", standardDelay * 0.2f, () =>
        {
            MenuController.popUI();
        }
        );
    }


    /// <summary>
    /// Captures a fixed set of standalone panels, each through loadBasicPanel's open, capture and
    /// pop steps. The panel key passed in must match the panel the open delegate shows.
    /// </summary>
    void loadMisc()
    {
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            MDebug.LogSeaFoam("start loadMisc");
        }
        );

        this.loadBasicPanel("LocalNotificationPermission", () =>
        {
            MenuController.showUI("LocalNotificationPermission");
        }
        );


        this.loadBasicPanel("miniShopPanel", () =>
        {
            MiniShopPanel.showMiniShop();
        }
        );

        this.loadBasicPanel("OtherGamesPanel", () =>
        {
            MenuController.showUI("OtherGamesPanel");
        }
        );

        this.loadBasicPanel("pausePanel", () =>
        {
            MenuController.showUI("pausePanel");
        }
        );

        this.loadBasicPanel("RateOurGamePanel", () =>
        {
            MenuController.showUI("RateOurGamePanel");
        }
        );

        this.loadBasicPanel("RefillAwardPanel", () =>
        {
            MenuController.showUI("RefillAwardPanel");
        }
        );

        // RefillPanel is captured twice with opposite states of lifeRefillFirstTime: first locked,
        // together with the environment value, then unlocked.
        this.loadBasicPanel("RefillPanel", () =>
        {
            EnvironmentController.addEnvironmentValueForKey("YES", "first heart refill is free");
            GameStateController.lockItem(GameStateLocks.lifeRefillFirstTime);
            MenuController.showUI("RefillPanel");
        }
        );

        this.loadBasicPanel("RefillPanel", () =>
        {
            GameStateController.unlockItem(GameStateLocks.lifeRefillFirstTime);
            MenuController.showUI("RefillPanel");
        }
        );


        this.loadBasicPanel("PurchaseError", () =>
        {
            PurchaseErrorPanel.showErrorPanel(()=>{});
        }
        );

        this.loadBasicPanel("RestoreCompletePanel", () =>
        {
            RestoreCompletePanel.showRestoreCompletePanel(()=>{});
        }
        );


        this.loadBasicPanel("UpdateNeededPanel", () =>
        {
            MenuController.showUI("UpdateNeededPanel");
        }
        );

        this.loadBasicPanel("SaveGamePanel", () =>
        {
            MenuController.showUI("SaveGamePanel");
        }
        );
    }


    /// <summary>
    /// Presents an interstitial and captures the presentation panel both before and after the close
    /// button on FakeEditorInterstitial is pressed. It then closes the presentation panel and
    /// captures the last-life ad panel.
    /// </summary>
    void loadInterstitials()
    {
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            MDebug.LogSeaFoam("start loadInterstitials");
        }
        );

        this.addAction("mapPanel", standardDelay * 0.25f, () =>
        {
            // The completion callback is empty, so the outcome of the presentation is ignored and
            // the script moves on by panel name alone.
            InterstitialPresentationPanel.presentInterstitial("test", (bool success)=>{
            });
        }
        );

        this.addAction("InterstitialPresentationPanel", standardDelay, () =>
        {
            AutotestController.screenCapture();
        }
        );

        this.addAction("FakeEditorInterstitial", "[closeButton]", standardDelay, false);


        this.addAction("InterstitialPresentationPanel", standardDelay * 0.25f, () =>
        {
            AutotestController.screenCapture();
        }
        );

        this.addAction("InterstitialPresentationPanel", "[closeButton]", standardDelay, false);


        this.loadBasicPanel("lastLifeAdPanel", () =>
        {
            LastLifeAdPanel.showLastLifeAdPanel(50);
        }
        );
    }

    /// <summary>
    /// Sets level 104 with all powerup callouts unlocked and captures the level detail panel for
    /// level 50 once per listed objective mode. It then opens the three-stage event buy-in panel,
    /// captures it and closes it.
    /// </summary>
    void loadLevelStart()
    {
        this.addAction("mapPanel", standardDelay * 0.25f, () =>
        {
            MDebug.LogSeaFoam("start loadLevelStart");
            AutotestScriptController.setTheStateToLevel(104);
            SingletonMono<PowerupController>.instance.debugUnlockAllCallouts();
        }
        );

        LevelObjectiveMode[] allModes = new LevelObjectiveMode[]{
            LevelObjectiveMode.clearAll,
            LevelObjectiveMode.pinatas,
            LevelObjectiveMode.painting,
            LevelObjectiveMode.pineapples,
            LevelObjectiveMode.oozes
        };

        for (int i = 0; i < allModes.Length; i ++)
        {
            // A per-iteration copy of the mode, so each closure sets its own mode on the level
            // meta.
            LevelObjectiveMode theMode = allModes[i];

            this.loadBasicPanel("leveldetailpanel", () =>
            {
                LevelMeta lm = SingletonMono<LevelController>.instance.levelWithNumber(50);
                // Changes the shared LevelMeta for level 50 in place, and nothing here undoes it.
                // After the loop the level keeps the last mode in the array, oozes.
                lm.objectiveMode = theMode;
                LevelDetailPanel.showLevelDetail(50);
            }
            );
        }

        // Clears any active event and its state first, so the three-stage event named by the
        // environment key opens fresh.
        this.addAction("mapPanel", standardDelay * 0.25f, () =>
        {
            SingletonMono<EventsController>.instance.unloadActiveEvent();
            SingletonMono<EventsController>.instance.clearEventState();

            string threeStage = EnvironmentController.stringForKey("three stage event map");
            SingletonMono<EventsController>.instance.showThreeStageEvent(threeStage);
        }
        );


        this.addAction("ThreeStageEventBuyIn", standardDelay * 0.25f, () =>
        {
            AutotestController.screenCapture();
        }
        );

        this.addAction("ThreeStageEventBuyIn", "[closeButton]", standardDelay, false);
    }

    /// <summary>
    /// Opens a chest with a fixed prize list, captures it closed, presses open, captures the opened
    /// view, and claims.
    /// </summary>
    void loadChest()
    {
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            MDebug.LogSeaFoam("start loadChest");
        }
        );

        this.addAction("mapPanel", standardDelay, () =>
        {
            List<string> prizes = new List<string>();
            // Each prize is a name and a number joined by a colon. The list is rebuilt each time
            // the step runs, so running it again does not add prizes twice.
            prizes.Add("coins:10");
            prizes.Add("mallet:3");
            prizes.Add("bouncevision:7");
            prizes.Add("superPiffle:3");
            prizes.Add("bomb:3");
            prizes.Add("shuffler:3");

            ChestOpenPanel.showChestOpen(prizes, "fake", BoxType.star, null);
        }
        );

        this.addAction("ChestOpenPanel", standardDelay * 0.25f, () =>
        {
            AutotestController.screenCapture();
        }
        );

        // Uses a fixed 7 instead of a multiple of standardDelay, so it does not change if
        // standardDelay is changed.
        this.addAction("ChestOpenPanel", "[openButton]", 7f, false);

        this.addAction("ChestOpenPanel", standardDelay * 0.25f, () =>
        {
            AutotestController.screenCapture();
        }
        );

        this.addAction("ChestOpenPanel", "[claimButton]", standardDelay, false);
    }

    /// <summary>
    /// Opens the pattern unlock panel on the first pattern and captures every pattern in it,
    /// including the first. It then opens the pattern create panel and captures it set to each
    /// pattern from the second on, closes it, and captures the crafting intro panel.
    /// </summary>
    void loadPatterns()
    {
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            MDebug.LogSeaFoam("start loadPatterns");
        }
        );


        // Read while the script is built. The list must be non-empty, because the first element
        // opens the unlock panel.
        List<string> allPatterns = SingletonMono<CraftingController>.instance.allPatternIDs();
        string firstPattern = allPatterns[0];

        this.addAction("mapPanel", standardDelay, () =>
        {
            CraftingPatternUnlockPanel.showPatternUnlockPanel(firstPattern);
        }
        );

        for (int i = 0; i < allPatterns.Count; i ++)
        {
            string patternName = allPatterns[i];

            // 0.01 × 2 = 0.02, which gives the panel only a short wait after updatePattern before
            // the capture step that follows.
            this.addAction("CraftingPatternUnlockPanel", standardDelay * 0.01f, () =>
            {
                CraftingPatternUnlockPanel cpup = GameObject.FindObjectOfType<CraftingPatternUnlockPanel>();
                cpup.updatePattern(patternName);
            }
            );

            this.addAction("CraftingPatternUnlockPanel", standardDelay * 0.1f, () =>
            {
                AutotestController.screenCapture();
            }
            );
        }

        this.addAction("CraftingPatternUnlockPanel", standardDelay, () =>
        {
            MenuController.popUI();
        }
        );

        this.addAction("mapPanel", standardDelay * 0.25f, () =>
        {
            MenuController.showUI("PatternCreatePanel");
        }
        );

        for (int i = 1; i < allPatterns.Count; i ++)
        {
            string pattern = allPatterns[i];

            this.addAction("PatternCreatePanel", standardDelay * 0.01f, () =>
            {
                CraftingPatternCreatePanel cpup = GameObject.FindObjectOfType<CraftingPatternCreatePanel>();
                cpup.setPanelContext(pattern);
            }
            );

            this.addAction("PatternCreatePanel", standardDelay * 0.1f, () =>
            {
                AutotestController.screenCapture();
            }
            );
        }

        this.addAction("PatternCreatePanel", "[closebutton]", standardDelay * 0.25f, false);

        this.loadBasicPanel("CraftingIntroPanel", () =>
        {
            MenuController.showUI("CraftingIntroPanel");
        }
        );
    }

    /// <summary>
    /// Shows the fail panel with a starter pack offer and captures it, then each boost or powerup
    /// offer, then the refill offer, then one capture per game hint. After that it captures the
    /// continue, success, high-score and lost-progress panels through loadBasicPanel.
    /// </summary>
    void loadGameOver()
    {
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            MDebug.LogSeaFoam("start loadGameOver");
        }
        );

        this.addAction("mapPanel", standardDelay, () =>
        {
            SingletonMono<PlaytimeOverseer>.instance.gameShouldClear(50);
            MenuController.showUI("GameFailPanel");
        }
        );

        this.addAction("GameFailPanel", standardDelay, () =>
        {

            // The fail panel is looked up by name through MenuController rather than
            // FindObjectOfType, and its GameOverPanel component is read from that PanelMover.
            PanelMover panel = SingletonMono<MenuController>.instance.panelWithName("GameFailPanel");
            GameOverPanel thePanel = panel.GetComponent<GameOverPanel>();
            // Every offer variant begins with hideAllOffers, so exactly the offer set up in the
            // same step is visible in the capture after it.
            thePanel.hideAllOffers();
            EconomyItem shopItem = SingletonMono<EconomyController>.instance.economyItemWithID(EnvironmentController.stringForKey("current starter pack"));
            thePanel.starterPack.theItem = shopItem;
            thePanel.starterPack.resetDisplay();
            thePanel.starterPack.gameObject.SetActive(true);
        }
        );


        this.addAction("GameFailPanel", standardDelay * 0.5f, () =>
        {
            AutotestController.screenCapture();
        }
        );

        this.loadGameOverBoostOffer(BoostType.bounceVision.ToString());
        this.loadGameOverBoostOffer(BoostType.canOfPiffles.ToString());
        this.loadGameOverBoostOffer(BoostType.superPiffle.ToString());
        this.loadGameOverBoostOffer("shuffler");
        this.loadGameOverBoostOffer("mallet");
        this.loadGameOverBoostOffer("freeze");
        this.loadGameOverBoostOffer("bomb");


        this.addAction("GameFailPanel", standardDelay * 0.1f, () =>
        {
            PanelMover panel = SingletonMono<MenuController>.instance.panelWithName("GameFailPanel");
            GameOverPanel thePanel = panel.GetComponent<GameOverPanel>();
            thePanel.hideAllOffers();
            thePanel.refillOffer.showOffer();
        }
        );

        this.addAction("GameFailPanel", standardDelay * 0.1f, () =>
        {
            AutotestController.screenCapture();
        }
        );

        // The hint count is read while the script is built, and theHint is taken per iteration so
        // each closure writes its own hint text.
        int preCount = SingletonMono<HintsController>.instance.gameHints.Count;
        for (int i = 0; i < preCount; i ++)
        {
            GameHint theHint = SingletonMono<HintsController>.instance.gameHints[i];

            this.addAction("GameFailPanel", standardDelay * 0.01f, () =>
            {
                PanelMover panel = SingletonMono<MenuController>.instance.panelWithName("GameFailPanel");
                GameOverPanel thePanel = panel.GetComponent<GameOverPanel>();
                
                thePanel.hideAllOffers();
                thePanel.hintLabelParent.SetActive(true);
                thePanel.hintLabel.text = theHint.Content();
            }
            );
            
            // Fixed at 0.1, not scaled by standardDelay, like the boost offer steps.
            this.addAction("GameFailPanel", 0.1f, () =>
            {
                AutotestController.screenCapture();
            }
            );
        }

        this.addAction("GameFailPanel", standardDelay, () =>
        {
            MenuController.popUI();
        }
        );

        this.loadBasicPanel("ContinuePanel", () =>
        {
            ContinuePanel.showContinuePanel(100);
        }
        );

        // The three variants that follow differ only in the star index passed to
        // scoreNeededForStar: 1, 2, then 3. Each clears the game at 50 and awards the score the
        // current level needs for that star, before the success panel is shown.
        this.loadBasicPanel("GameSuccessPanel", () =>
        {
            SingletonMono<PlaytimeOverseer>.instance.gameShouldClear(50);
            LevelMeta theLevel = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
            int lowestStarScore = theLevel.scoreNeededForStar(1);
            SingletonMono<PlaytimeOverseer>.instance.awardScore(lowestStarScore);
            GameSuccessPanel.showGameSuccess(true);
        }
        );
        this.loadBasicPanel("GameSuccessPanel", () =>
        {
            SingletonMono<PlaytimeOverseer>.instance.gameShouldClear(50);
            LevelMeta theLevel = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
            int lowestStarScore = theLevel.scoreNeededForStar(2);
            SingletonMono<PlaytimeOverseer>.instance.awardScore(lowestStarScore);
            GameSuccessPanel.showGameSuccess(true);
        }
        );
        this.loadBasicPanel("GameSuccessPanel", () =>
        {
            SingletonMono<PlaytimeOverseer>.instance.gameShouldClear(50);
            LevelMeta theLevel = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
            int lowestStarScore = theLevel.scoreNeededForStar(3);
            SingletonMono<PlaytimeOverseer>.instance.awardScore(lowestStarScore);
            GameSuccessPanel.showGameSuccess(true);
        }
        );

        // Daily challenge variant: the map ID comes from the environment key, and the level is
        // read back from the overseer after the clear call.
        this.loadBasicPanel("GameSuccessPanel", () =>
        {
            string dailyChallengeID = EnvironmentController.stringForKey("daily challenge map");
            SingletonMono<PlaytimeOverseer>.instance.gameShouldClear(1, string.Empty, dailyChallengeID);
            LevelMeta theLevel = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
            int lowestStarScore = theLevel.scoreNeededForStar(3);
            SingletonMono<PlaytimeOverseer>.instance.awardScore(lowestStarScore);
            GameSuccessPanel.showGameSuccess(true);
        }
        );


        // The three-stage variants reset the event's level progress first. They then set progress
        // 1, 2 and 3 with clear calls of 2, 2 and 3, so each success capture shows a different
        // stage state.
        this.loadBasicPanel("GameSuccessPanel", () =>
        {
            SingletonMono<EventsController>.instance.resetThreeStageEventLevelProgress("DiscoParty");
            string eve = EnvironmentController.stringForKey("three stage event map");
            SingletonMono<PlaytimeOverseer>.instance.gameShouldClear(1, string.Empty, eve);
            LevelMeta theLevel = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
            int lowestStarScore = theLevel.scoreNeededForStar(3);
            SingletonMono<PlaytimeOverseer>.instance.awardScore(lowestStarScore);
            GameSuccessPanel.showGameSuccess(true);
        }
        );
        this.loadBasicPanel("GameSuccessPanel", () =>
        {
            string eve = EnvironmentController.stringForKey("three stage event map");
            SingletonMono<EventsController>.instance.setThreeStageProgress(1);
            SingletonMono<PlaytimeOverseer>.instance.gameShouldClear(2, string.Empty, eve);
            LevelMeta theLevel = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
            int lowestStarScore = theLevel.scoreNeededForStar(3);
            SingletonMono<PlaytimeOverseer>.instance.awardScore(lowestStarScore);
            GameSuccessPanel.showGameSuccess(true);
        }
        );
        this.loadBasicPanel("GameSuccessPanel", () =>
        {
            string eve = EnvironmentController.stringForKey("three stage event map");
            SingletonMono<EventsController>.instance.setThreeStageProgress(2);
            SingletonMono<PlaytimeOverseer>.instance.gameShouldClear(2, string.Empty, eve);
            LevelMeta theLevel = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
            int lowestStarScore = theLevel.scoreNeededForStar(3);
            SingletonMono<PlaytimeOverseer>.instance.awardScore(lowestStarScore);
            GameSuccessPanel.showGameSuccess(true);
        }
        );
        this.loadBasicPanel("GameSuccessPanel", () =>
        {
            string eve = EnvironmentController.stringForKey("three stage event map");
            SingletonMono<EventsController>.instance.setThreeStageProgress(3);
            SingletonMono<PlaytimeOverseer>.instance.gameShouldClear(3, string.Empty, eve);
            LevelMeta theLevel = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
            int lowestStarScore = theLevel.scoreNeededForStar(3);
            SingletonMono<PlaytimeOverseer>.instance.awardScore(lowestStarScore);
            GameSuccessPanel.showGameSuccess(true);
        }
        );

        this.loadBasicPanel("HighScorePanel", () =>
        {
            HighScorePanel.showHighScoreShare(1000000, 99);
        }
        );

        this.loadBasicPanel("ThreeStageEventLostProgress", () =>
        {
            MenuController.showUI("ThreeStageEventLostProgress");
        }
        );
    }

    /// <summary>
    /// Sets level 79 by going through the options menu, as setupState does. It then captures the
    /// daily challenge info, a daily challenge fail panel, and the daily seeded info and success
    /// panels.
    /// </summary>
    void loadDailies()
    {
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            MDebug.LogSeaFoam("start loadDailies");
        }
        );

        this.addAction("mapPanel", "[OptionsButton]", standardDelay, false);
        
        this.addAction("optionsMenu", standardDelay * 0.5f, () =>
        {
            AutotestScriptController.setTheStateToLevel(79);
        }
        );
        
        this.addAction("optionsMenu", "[CloseButton]", standardDelay, false);

        this.loadBasicPanel("DailyChallengeInfoPanel", () =>
        {
            string dailyChallengeID = EnvironmentController.stringForKey("daily challenge map");
            SingletonMono<PlaytimeOverseer>.instance.gameShouldClear(1, string.Empty, dailyChallengeID);
            SingletonMono<EventsController>.instance.showDailyChallengeEvent();
        }
        );


        this.loadBasicPanel("GameFailPanel", () =>
        {
            string dailyChallengeID = EnvironmentController.stringForKey("daily challenge map");
            SingletonMono<PlaytimeOverseer>.instance.gameShouldClear(1, string.Empty, dailyChallengeID);
            MenuController.showUI("GameFailPanel");
        }
        );

        this.loadBasicPanel("DailySeededInfoPanel", () =>
        {
            SingletonMono<EventsController>.instance.showDailySeededEvent();
        }
        );

        this.loadBasicPanel("DailySeededSuccessPanel", () =>
        {
            MenuController.showUI("DailySeededSuccessPanel", true);
        }
        );
    }

    /// <summary>
    /// Unlocks free gifts and sets both pairs of stored last-drop values to DateTime.MinValue and
    /// int.MinValue before showing the gift panel. It then captures the panel at three points:
    /// before picking a crate, after picking crate 3, and after claiming.
    /// </summary>
    void loadFreeGift()
    {
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            MDebug.LogSeaFoam("start loadFreeGift");
        }
        );

        this.addAction("mapPanel", standardDelay, () =>
        {
            GameStateController.unlockItem(GameStateLocks.freeGifts);
            GameStateController.setPlayerDateTimeForKey("tcgiftlastdrop", DateTime.MinValue);
            GameStateController.setPlayerIntForKey("tcgiftlastdrop_int", int.MinValue);

            GameStateController.setPlayerDateTimeForKey("tcgiftlastdropad_offer", DateTime.MinValue);
            GameStateController.setPlayerIntForKey("tcgiftlastdrop_intad_offer", int.MinValue);

            FreeGiftPanel.showFreeGift();
        }
        );

        this.addAction("FreeGiftPanel", standardDelay * 0.25f, () =>
        {
            AutotestController.screenCapture();
        }
        );
        this.addAction("FreeGiftPanel", "[CrateButton3]", standardDelay, false);

        this.addAction("FreeGiftPanel", standardDelay * 0.25f, () =>
        {
            AutotestController.screenCapture();
        }
        );
        // The claim and close presses use 2 × standardDelay, that is 4, the longest time values in
        // this loader.
        this.addAction("FreeGiftPanel", "[claimButton]", standardDelay * 2f, false);

        this.addAction("FreeGiftPanel", standardDelay * 0.25f, () =>
        {
            AutotestController.screenCapture();
        }
        );
        this.addAction("FreeGiftPanel", "[closeButton]", standardDelay * 2f, false);
    }

    /// <summary>
    /// Captures the two ad error panels, four confirm popups by localization key, the cloud connect
    /// panel, and the support redeem panel with each of four result keys.
    /// </summary>
    void loadErrorPanels()
    {
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            MDebug.LogSeaFoam("start loadErrorPanels");
        }
        );
        
        this.addAction("mapPanel", standardDelay, () =>
        {
            AdSkippedErrorPanel.showAdSkippedError(()=>{});
            
        }
        );

        this.addAction("AdSkippedError", standardDelay * 0.25f, () =>
        {
            AutotestController.screenCapture();
        }
        );

        this.addAction("AdSkippedError", "[AdSkippedError]", standardDelay, false);

        this.addAction("mapPanel", standardDelay, () =>
        {
            AdUnavailableErrorPanel.showAdUnavailableError(()=>{});
            
        }
        );

        this.addAction("AdUnavailableError", standardDelay * 0.25f, () =>
        {
            AutotestController.screenCapture();
        }
        );

        this.addAction("AdUnavailableError", "[AdUnavailableError]", standardDelay, false);

        this.loadAreYouSure("exit_session_three_stage_event_are_you_sure");
        this.loadAreYouSure("exit_session_infinite_are_you_sure");
        this.loadAreYouSure("exit_session_are_you_sure");
        this.loadAreYouSure("MENU_LABEL_QUIT_CONFIRM");

        this.loadBasicPanel("CloudConnectPanel", () =>
        {
            CloudConnectPanel.ShowCloudConnectPanel();
        });

        List<string> supportKeys = new List<string>();
        supportKeys.Add("support_success");
        supportKeys.Add("support_fail_not_found");
        supportKeys.Add("support_fail_claimed");
        supportKeys.Add("support_fail_generic");
        for (int i = 0; i < supportKeys.Count; i ++)
        {
            // A per-iteration copy of i, because the closure reads supportKeys at run time, after
            // the loop has finished with i.
            int index = i;
            this.loadBasicPanel("FullScreenTutorial", () =>
            {
                SupportRedeemPanel.showRedeemPanel(supportKeys[index]);
            });
        }
    }

    /// <summary>
    /// Cycles one panel through every boost and powerup twice, once opened as a free claim and once
    /// as a purchase, with a capture per item. It then captures the interaction panel for mallet
    /// and for bomb.
    /// </summary>
    void loadBoosts()
    {
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            MDebug.LogSeaFoam("start loadBoosts");
        }
        );


        List<string> boosty = new List<string>();
        boosty.Add(BoostType.superPiffle.ToString());
        boosty.Add(BoostType.canOfPiffles.ToString());
        boosty.Add(BoostType.bounceVision.ToString());
        boosty.Add("mallet");
        boosty.Add("shuffler");
        boosty.Add("bomb");
        boosty.Add("freeze");

        
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            // The first item opens the panel, so both item loops below start at index 1 and switch
            // the already-open panel rather than opening a new one.
            BuyPowerupPanel.showFreeItemPanel(boosty[0], "tutorial", 5, ()=>{});
            
        }
        );

        this.addAction("ClaimPowerupPanel", standardDelay * 0.1f, () =>
        {
            AutotestController.screenCapture();
        }
        );

        for (int i = 1; i < boosty.Count; i ++)
        {
            string theBoost = boosty[i];
            this.addAction("ClaimPowerupPanel", standardDelay * 0.1f, () =>
            {
                // The claim panel is also driven through the BuyPowerupPanel component, so the
                // same forceItemChange call serves both the claim and buy loops.
                BuyPowerupPanel bpp = GameObject.FindObjectOfType<BuyPowerupPanel>();
                bpp.forceItemChange(theBoost);
                AutotestController.screenCapture();
            }
            );
        }

        this.addAction("ClaimPowerupPanel", standardDelay * 0.5f, () =>
        {
            MenuController.popUI();
        }
        );


        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            BuyPowerupPanel.showBuyItemPanel(boosty[0]);
            
        }
        );

        this.addAction("BuyPowerupPanel", standardDelay * 0.1f, () =>
        {
            AutotestController.screenCapture();
        }
        );

        for (int i = 1; i < boosty.Count; i ++)
        {
            string theBoost = boosty[i];
            this.addAction("BuyPowerupPanel", standardDelay * 0.1f, () =>
            {
                BuyPowerupPanel bpp = GameObject.FindObjectOfType<BuyPowerupPanel>();
                bpp.forceItemChange(theBoost);
                AutotestController.screenCapture();
            }
            );
        }

        this.addAction("BuyPowerupPanel", standardDelay * 0.5f, () =>
        {
            MenuController.popUI();
        }
        );


        this.loadBasicPanel("InteractionPanel", () =>
        {
            // The layout predicate always returns false and the completion callback is empty, so
            // the panel is shown only for the capture and popped by loadBasicPanel.
            InteractionPanel.showInteractionPanel(
                "mallet",
                false,
                (BlockLayout layout)=>
                {
                    return false;
                },
                ()=>{}
                );
        }
        );

        this.loadBasicPanel("InteractionPanel", () =>
        {
            InteractionPanel.showInteractionPanel(
                "bomb",
                false,
                (BlockLayout layout)=>
                {
                    return false;
                },
                ()=>{}
                );
        }
        );
    }


    /// <summary>
    /// Opens the crafting panel and then the events list from the map and captures each. Both
    /// captures are taken in the level-3 state from setupState, because no earlier loader in the
    /// pass sets a level.
    /// </summary>
    void loadLowLevelNotices()
    {
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            MDebug.LogSeaFoam("start loadLowLevelNotices");
        }
        );
        
        this.addAction("mapPanel", "[CraftingButton]", standardDelay, false);
        this.addAction("craftingPanel", standardDelay * 0.5f, () =>
        {
            AutotestController.screenCapture();
        }
        );
        this.addAction("craftingPanel", "[eventsButton]", standardDelay, false);
        this.addAction("eventsListPanel", standardDelay * 0.5f, () =>
        {
            AutotestController.screenCapture();
        }
        );
        this.addAction("eventsListPanel", "[mapButton]", standardDelay, false);
    }


    /// <summary>
    /// Opens the shop and hands paging to shopCapture. Processing is cleared here, before the
    /// coroutine starts, because shopCapture itself only sets it back at the end.
    /// </summary>
    void loadShop()
    {
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            MDebug.LogSeaFoam("start loadShop");
        }
        );

        this.addAction("mapPanel", "[shopButton]", standardDelay, false);

        this.addAction("shopPanel", standardDelay * 1, () =>
        {
            SingletonMono<AutotestController>.instance.shouldProcessTestScripts = false;
            AnimationHelper.instance.StartCoroutine(this.shopCapture());
        }
        );
        
        this.addAction("shopPanel", "[mapButton]", standardDelay * 0.5f, false);
    }

    /// <summary>
    /// For every narrative chat, shows it with typing delays zeroed and captures it every third
    /// message and once more at the end. It then shows each animated tutorial highlight, captures
    /// it named by its target block, and presses continue.
    /// </summary>
    void loadNarrativePanels()
    {
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            MDebug.LogSeaFoam("start loadNarrativePanels");
        }
        );

        int narrativeCount = SingletonMono<NarrativeController>.instance.narrativeChatCount();
        for (int i = 0; i < narrativeCount; i ++)
        {
            NarrativeChatHolder holder = SingletonMono<NarrativeController>.instance.narrativeChatAtIndex(i);

            // Zeroes typing delays while the script is built, not when the step runs. This changes
            // the shared chat data for the rest of the session.
            for (int chatCount = 0; chatCount < holder.chatMessages.Count; chatCount ++)
            {
                holder.chatMessages[chatCount].typingDelaySecs = 0;
            }


            this.addAction("mapPanel", standardDelay, () =>
            {
                MDebug.LogGreen("SHOW NARRATIVE: " + holder.levelNumber);
                // Counts down finished messages. With 7 messages, captures happen after messages 3
                // and 6, and the panel-finish handler takes a final capture because the count is
                // at 2. With 6 messages the count is back at 3 and no extra capture is taken.
                int shotCount = 3;

                NotificationServer.instance.addObserver(SingletonMono<AutotestController>.instance.gameObject, "NarrativeChatMessageDidFinishAnimating", ()=>
                {
                    shotCount --;
                    if (shotCount <= 0)
                    {
                        AutotestController.screenCapture();
                        shotCount = 3;
                    }
                }
                );

                NotificationServer.instance.addObserver(SingletonMono<AutotestController>.instance.gameObject, "NarrativeChatPanelDidFinishAnimating", ()=>
                {
                    if (shotCount < 3)
                    {
                        AutotestController.screenCapture();
                    }

                    // Step processing resumes 0.25 seconds after the panel finishes animating, so
                    // the following continue-button step finds the final state.
                    AnimationHelper.playAfterDelay(
                        SingletonMono<AnimationHelper>.instance,
                        0.25f,
                        ()=>{
                            SingletonMono<AutotestController>.instance.shouldProcessTestScripts = true;
                        }
                    );

                    // Both observers are removed here, so the next chat's step can register fresh
                    // ones on the same game object without doubling the callbacks.
                    NotificationServer.instance.removeObserver(SingletonMono<AutotestController>.instance.gameObject, "NarrativeChatPanelDidFinishAnimating");
                    NotificationServer.instance.removeObserver(SingletonMono<AutotestController>.instance.gameObject, "NarrativeChatMessageDidFinishAnimating");
                }
                );

                // Cleared before the chat is shown so that no queued step, including the continue
                // press, runs while messages are still animating.
                SingletonMono<AutotestController>.instance.shouldProcessTestScripts = false;
                NarrativeController.showNarrativeChat(holder.levelNumber, ()=>{});
            }
            );

            this.addAction("NarrativeChatPanel", "[ContinueButton]", standardDelay, false);
        }


        List<AnimatedTutorialEvent> tuts = SingletonMono<TutorialController>.instance.allTutorials();
        for (int i = 0; i < tuts.Count; i ++)
        {
            AnimatedTutorialEvent holder = tuts[i];
            this.addAction("mapPanel", standardDelay, () =>
            {
                PlayfieldHighlightPanel.ShowHighlight(holder, ()=>{});
            }
            );


            this.addAction("PlayfieldHighlightPanel", standardDelay * 0.25f, () =>
            {
                AutotestController.screenCapture(holder.targetBlock.ToString());
            }
            );

            this.addAction("PlayfieldHighlightPanel", "continue", standardDelay, false);
        }
    }


    /// <summary>
    /// Shows a fixed highlight rectangle with the first tutorial key's text, then swaps the label
    /// to each later key with a capture per key, and pops the panel.
    /// </summary>
    void loadV3Tutes()
    {
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            MDebug.LogSeaFoam("start loadV3Tutes");
        }
        );

        // Each key is looked up with LocalizationController.stringForKey at run time, so every
        // language pass captures the text in that pass's language.
        List<string> tuteKeys = new List<string>();
        tuteKeys.Add("tutorialv3_press_bouncevision");
        tuteKeys.Add("tutorialv3_press_canofballs");
        tuteKeys.Add("tutorialv3_intro_block");
        tuteKeys.Add("tutorialv3_intro_piffle");
        tuteKeys.Add("tutorialv3_press_superPiffle");
        tuteKeys.Add("tutorialv3_piffle_block");
        tuteKeys.Add("tutorialv3_ball_counter");
        tuteKeys.Add("tutorialv3_catch");
        tuteKeys.Add("tutorialv3_starchest");
        tuteKeys.Add("tutorialv3_drag_aim");
        tuteKeys.Add("tutorialv3_fastforward");
        tuteKeys.Add("tutorialv3_press_bomb");
        tuteKeys.Add("tutorialv3_press_mallet");
        tuteKeys.Add("tutorialv3_press_shuffler");
        tuteKeys.Add("tutorialv3_press_freeze");
        tuteKeys.Add("tutorialv3_bomb");
        tuteKeys.Add("tutorialv3_freeze");

        this.addAction("mapPanel", standardDelay * 1.5f, () =>
        {
            string newTutorialHighlight = LocalizationController.stringForKey(tuteKeys[0]);
            // Fixed rectangle placed on the AutotestController's transform, so the highlight frame
            // stays at the same spot for every label.
            Rect startPosition = new Rect(0, 0, 7, 5);

            PlayfieldHighlightPanel.showHighlight(
                SingletonMono<AutotestController>.instance.gameObject.transform, 
                startPosition, 
                newTutorialHighlight, 
                HighlightInfoPlacement.above, 
                ()=>{});
        }
        );

        for (int i = 1; i < tuteKeys.Count; i ++)
        {
            string key = tuteKeys[i];

            this.addAction("PlayfieldHighlightPanel", standardDelay * 0.1f, () =>
            {
                PlayfieldHighlightPanel php = GameObject.FindObjectOfType<PlayfieldHighlightPanel>();
                php.forceLabelChange(LocalizationController.stringForKey(key));
                AutotestController.screenCapture();
            }
            );
        }

        this.addAction("PlayfieldHighlightPanel", standardDelay * 0.5f, () =>
        {
            MenuController.popUI();
        }
        );
    }

    /// <summary>
    /// Opens the compass panel, resets its buttons, and disables scroll inertia and elasticity. It
    /// then runs compassCapture and pops the panel.
    /// </summary>
    void loadCompass()
    {
        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            MDebug.LogSeaFoam("start loadCompass");
        }
        );

        this.addAction("mapPanel", standardDelay * 0.5f, () =>
        {
            MenuController.showUI("CompassPanel");
        }
        );

        this.addAction("CompassPanel", standardDelay * 0.01f, () =>
        {
            CompassPanel cp = GameObject.FindObjectOfType<CompassPanel>();
            cp.resetButtons();

            ScrollRect scroll = cp.GetComponentInChildren<ScrollRect>();
            scroll.inertia = false;
            scroll.elasticity = 0;
        }
        );

        this.addAction("CompassPanel", standardDelay * 0.1f, () =>
        {
            AnimationHelper.instance.StartCoroutine(this.compassCapture());
        }
        );

        this.addAction("CompassPanel", standardDelay * 0.5f, () =>
        {
            MenuController.popUI();
        }
        );
    }

    /// <summary>
    /// Captures the compass panel, then repeatedly deactivates its top buttons and captures again,
    /// for as long as deactivateTopButtons returns true. Step processing is cleared at the start
    /// and restored after the last capture.
    /// </summary>
    IEnumerator compassCapture()
    {
        SingletonMono<AutotestController>.instance.shouldProcessTestScripts = false;

        CompassPanel panel = GameObject.FindObjectOfType<CompassPanel>();

        AutotestController.screenCapture();
        yield return null;

        while (panel.deactivateTopButtons())
        {
            // Waits 0.2 seconds after each deactivation so the scroll content settles before the
            // capture.
            yield return new WaitForSeconds(0.2f);
            AutotestController.screenCapture();
            yield return null;
        }

        SingletonMono<AutotestController>.instance.shouldProcessTestScripts = true;
    }


    /// <summary>
    /// Shared three-step pattern: run loadAction on the map panel with time 1.5, capture on
    /// panelKey with 0.2, then pop with 0.5. panelKey must be the name of the panel that loadAction
    /// brings up, because the second and third steps target it.
    /// </summary>
    void loadBasicPanel(string panelKey, System.Action loadAction)
    {
        addAction("mapPanel", standardDelay * 0.75f, loadAction);

        this.addAction(panelKey, standardDelay * 0.1f, () =>
        {
            AutotestController.screenCapture();
        }
        );

        this.addAction(panelKey, standardDelay * 0.25f, () =>
        {
            MenuController.popUI();
        }
        );
    }

    /// <summary>
    /// Shows the confirm popup with the given localization key, captures it, and presses "[no]" to
    /// dismiss it.
    /// </summary>
    void loadAreYouSure(string key)
    {
        this.addAction("mapPanel", standardDelay, ()=>
        {
            AreYouSurePopup.showAreYouSure(key);
        }
        );

        this.addAction("AreYouSure", standardDelay * 0.25f, () =>
        {
            AutotestController.screenCapture();
        }
        );

        this.addAction("AreYouSure", "[no]", standardDelay, false);
    }

    /// <summary>
    /// Pages the shop by deactivating its top button until deactivateTopShopButton returns false,
    /// with a capture after each. Elasticity and inertia are zeroed first so the list does not move
    /// between captures. Processing was cleared by the calling step and is restored here after the
    /// last capture.
    /// </summary>
    IEnumerator shopCapture()
    {
        ShopPanel shop = GameObject.FindObjectOfType<ShopPanel>();
        shop.scrollRect.elasticity = 0;
        shop.scrollRect.inertia = false;

        AutotestController.screenCapture();
        yield return new WaitForSeconds(0.1f);

        while (shop.deactivateTopShopButton())
        {
            yield return new WaitForSeconds(0.1f);
            AutotestController.screenCapture();
            yield return null;
        }

        SingletonMono<AutotestController>.instance.shouldProcessTestScripts = true;
    }

    void loadGameOverBoostOffer(string itemID)
    {
        this.addAction("GameFailPanel", 0.1f, () =>
        {
            PanelMover panel = SingletonMono<MenuController>.instance.panelWithName("GameFailPanel");
            GameOverPanel thePanel = panel.GetComponent<GameOverPanel>();
                
            thePanel.hideAllOffers();
            if (SingletonMono<PowerupController>.instance.isBoost(itemID))
            {
                thePanel.powerBoostOffer.showBoost(SingletonMono<PowerupController>.instance.boostWithID(itemID));
            }
            else
            {
                thePanel.powerBoostOffer.showPowerup(SingletonMono<PowerupController>.instance.getPowerup(itemID, false));
            }
        }
        );

        this.addAction("GameFailPanel", 0.1f, () =>
        {
            AutotestController.screenCapture();
        }
        );
    }

    /// <summary>
    /// Steps the pattern unlock panel through every pattern ID, waiting 0.2 seconds before each
    /// capture. It leaves shouldProcessTestScripts unchanged.
    /// </summary>
    IEnumerator patternUnlockCapture()
    {
        CraftingPatternUnlockPanel panel = GameObject.FindObjectOfType<CraftingPatternUnlockPanel>();
        List<string> patterns = SingletonMono<CraftingController>.instance.allPatternIDs();

        yield return null;

        for (int i = 0; i < patterns.Count; i ++)
        {
            panel.updatePattern(patterns[i]);
            yield return new WaitForSeconds(0.2f);
            AutotestController.screenCapture();
            yield return null;
        }
    }
}
