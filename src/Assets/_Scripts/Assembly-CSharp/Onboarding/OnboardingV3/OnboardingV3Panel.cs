/*
 * Runs the first-level tutorial as a chain of steps, each started by the previous step's
 * highlight-dismiss callback or by a game notification. startOnboarding optionally plays the
 * opening animatic and then shows this panel. panelWillMoveIn starts level 1 as a tutorial, and
 * panelDidMoveIn starts the chain: introducePiffle, introduceBlock, teachAim,
 * tryItButtonWasPressed, teachPiffle, teachAmmoCounter, freePlay (which branches into teachCatch),
 * teachAdvance, teachObjective and allDone. Shared state is the drag-input enable and tutorial
 * override, the two aim animators, and "turnDidComplete" observers registered on this gameObject.
 * Each step adds such an observer only after the earlier one has removed itself. The static teach
 * methods at the end are separate prompts, shown only when the v3 flag is on.
 */
using System;
using UnityEngine;
using SVGImporter;

public sealed class OnboardingV3Panel : MonoBehaviour
{
    #region EditorVars
    /// <summary>
    /// Finger-drag hint that shows the player how to aim. It is shown on every attempt and hidden
    /// once a drag begins.
    /// </summary>
    public SimpleAnimator aimAnimator;
    public GameObject upArrow;
    public GameObject downArrow;
    public Transform ballCounterTarget;
    public Transform objectiveTarget;
    /// <summary>
    /// Overlay faded in while the aim is taught. It is a raycast target until the try-it button is
    /// pressed, so it blocks taps on the playfield.
    /// </summary>
    public SimpleAnimator aimFadeAnimator;
    #endregion

    /// <summary>
    /// Tag passed with every onboarding analytics event from this panel.
    /// </summary>
    public const string ONBOARDING_ID = "v3";
    public const int startTuteIndex = 3;

    /// <summary>
    /// Set by the first setupAimAnimation call. This keeps the start/end swap from being undone by
    /// a second call.
    /// </summary>
    private bool aimAnimHasBeenSetUp;

    /// <summary>
    /// Reads a separate environment flag for release and dev builds. Each returns false unless the
    /// environment sets that key.
    /// </summary>
    public static bool canShowOnboardingV3()
    {
        if (PlaytimeOverseer.isReleaseBuild())
        {
            return EnvironmentController.boolForKey("enable onboarding v3 in release", false);
        }
        else
        {
            return EnvironmentController.boolForKey("enable onboarding v3 in dev", false);
        }
    }

    public static bool canShowOpeningAnimatic()
    {
        if (PlaytimeOverseer.isReleaseBuild())
        {
            return EnvironmentController.boolForKey("show opening animatic in release", false);
        }
        else
        {
            return EnvironmentController.boolForKey("show opening animatic in dev", false);
        }
    }

    /// <summary>
    /// Clears the board for the given level, marks it as a tutorial, then starts it. The flag is
    /// set between clear and start so it is in place when the game begins.
    /// </summary>
    public static void startLevelAsTutorial(int levelNumber, string revision, string map)
    {
        SingletonMono<PlaytimeOverseer>.instance.gameShouldClear(levelNumber, revision, map);
        SingletonMono<PlaytimeOverseer>.instance.isTutorialLevel = true;
        SingletonMono<PlaytimeOverseer>.instance.gameShouldStart();
    }

    /// <summary>
    /// Analytics step 3 and showing the panel happen in both branches. With the animatic, they are
    /// deferred to the completion callback, which OpeningAnimaticPanel runs after it moves out.
    /// </summary>
    public static void startOnboarding()
    {
        MenuController.switchMainGroup("GameViewDelegate");
        MenuController.clearToMain();

        if (canShowOpeningAnimatic()) {
            OpeningAnimaticPanel.ShowOpeningAnimaticPanel(() => {
              PiffleAnalyticsController.instance.logEventOnboardingStep(3, "start_tutorial", ONBOARDING_ID);
              MenuController.showUI("OnboardingV3Panel", null);
            });
        } else {
            PiffleAnalyticsController.instance.logEventOnboardingStep(3, "start_tutorial", ONBOARDING_ID);
            MenuController.showUI("OnboardingV3Panel", null);
        }
    }
#region ShowPanel
    /// <summary>
    /// Sets up level 1 before the panel is visible. Drag input is turned off so the player can't
    /// shoot until told to, and the fade overlay is hidden but made able to catch taps for when
    /// teachAim shows it.
    /// </summary>
    public void panelWillMoveIn()
    {
        PlayerPrefs.SetInt("tutorialPiffleCount", 1);
        startLevelAsTutorial(1, null, null);
        setupAimAnimation();
        MDebug.LogGreen("[OV3] DISABLE DRAG INPUT ");
        turnDragInputOff();
        aimFadeAnimator.moveToFront();
        aimFadeAnimator.gameObject.SetActive(false);
        aimFadeAnimator.GetComponent<SVGImage>().raycastTarget = true;
    }

    public void panelDidMoveIn()
    {
        // Deferring by one frame lets the panel finish moving in before the first highlight
        // appears.
        AnimationHelper.playOnNextFrame(this, introducePiffle);
    }

    public void panelWillMoveOut()
    {
        // Removes any turn observer still pending from the step in progress, so it won't fire
        // after the panel is gone.
        NotificationServer.instance.removeObserver(gameObject, "turnDidComplete");
    }
#endregion

#region STEP2

    /// <summary>
    /// Highlights the character with a tip, then moves on to introduceBlock on the next frame. If
    /// the character's transform can't be found, it logs and skips straight ahead, so the chain
    /// never stalls.
    /// </summary>
    private void introducePiffle()
    {
        MDebug.LogYellow("[ONBOARDINGv3] introducePiffle");
        PiffleAnalyticsController.instance.logEventOnboardingStep(4, "intro_piffle", ONBOARDING_ID);
        Action finish = () =>
        {
            AnimationHelper.playOnNextFrame(this, introduceBlock);
        };
        Transform piffleTransform = SingletonMono<PlaytimeOverseer>.instance?.characterAnimator?.transform;
        if (piffleTransform == null)
        {
            MDebug.LogError("[OnboardingV3Panel] introducePiffle() was unable to get the Piffle's Transform to highlight it");
            finish();
            return;
        }

        string tipText = LocalizationController.stringForKey("tutorialv3_intro_piffle");

        // Tap area of the highlight, relative to the highlighted transform.
        Rect colliderPosition = new Rect(1f, 0f, 7f, 5f);

        PlayfieldHighlightPanel.showHighlight(piffleTransform, colliderPosition, tipText,
                                              HighlightInfoPlacement.above, finish);
    }
#endregion

#region STEP4

    /// <summary>
    /// Highlights the lowest block, then moves on to teachAim. A missing block is logged and
    /// skipped, in the same way as in introducePiffle.
    /// </summary>
    private void introduceBlock()
    {
        MDebug.LogYellow("[ONBOARDINGv3] introduceBlock");
        PiffleAnalyticsController.instance.logEventOnboardingStep(5, "intro_block", ONBOARDING_ID);
        Action finish = () =>
        {
            AnimationHelper.playOnNextFrame(this, teachAim);
        };

        BlockLayout firstBlock = SingletonMono<PlaytimeOverseer>.instance?.lowestBlock();
        if (firstBlock == null)
        {
            MDebug.LogError("[OnboardingV3Panel] introduceBlock() was unable to get the lowest block to highlight it");
            finish();
            return;
        }

        string tipText = LocalizationController.stringForKey("tutorialv3_intro_block");

        Rect colliderPosition = new Rect(0f, 0f, 5f, 5f);

        // Calls forceRowAdvance(0) right before the highlight is shown.
        SingletonMono<PlaytimeOverseer>.instance.forceRowAdvance(0);
        PlayfieldHighlightPanel.showHighlight(firstBlock.transform, colliderPosition, tipText,
                                              HighlightInfoPlacement.right, finish);
    }
#endregion

    /// <summary>
    /// Hides the finger hint and picks the arrow to match the control style. For the forward style,
    /// it swaps the move animation's start and end points so the finger runs the other way. Without
    /// the one-time flag, a second call would swap the points back.
    /// </summary>
    private void setupAimAnimation()
    {
        if (aimAnimHasBeenSetUp)
        {
            return;
        }
        aimAnimHasBeenSetUp= true;
        aimAnimator.moveToFront();
        aimAnimator.gameObject.SetActive(false);
        if (DragInput.UseForwardControlStyle)
        {
            upArrow.SetActive(true);
            downArrow.SetActive(false);
            var moveAnim = aimAnimator.GetComponent<SimpleAnimationMoveToPosition>();
            var startPoint = moveAnim.startPoint;
            moveAnim.startPoint = moveAnim.endPoint;
            moveAnim.endPoint = startPoint;
        }
        else
        {
            upArrow.SetActive(false);
            downArrow.SetActive(true);
        }
    }
#region STEP6

    /// <summary>
    /// Plays the finger hint and fades the overlay in. The chain then waits for the player to press
    /// the try-it button.
    /// </summary>
    public void teachAim()
    {
        MDebug.LogYellow("[ONBOARDINGv3] teachAim");
        PiffleAnalyticsController.instance.logEventOnboardingStep(6, "teach_aim", ONBOARDING_ID);
        showFingerDragAnim();
        DragInput.UseForwardControlStyle = DragInput.UseForwardControlStyle;
        aimFadeAnimator.moveToFront();
        aimFadeAnimator.gameObject.SetActive(true);
        aimFadeAnimator.goForward(null);
    }

    /// <summary>
    /// Shows the finger hint until the next drag begins. The observer hides the hint and then
    /// removes itself, so it is good for one drag only. The teach steps and the miss handlers call
    /// this again for each new attempt.
    /// </summary>
    public void showFingerDragAnim()
    {
        MDebug.LogYellow("[ONBOARDINGv3] showFingerDragAnim");
        aimAnimator.moveToFront();
        aimAnimator.gameObject.SetActive(true);
        aimAnimator.goForward(null);
        NotificationServer.instance.addObserver(gameObject, "PlayerDragDidBegin", () => {
            aimAnimator.moveToFront();
            aimAnimator.gameObject.SetActive(false);
            NotificationServer.instance.removeObserver(gameObject, "PlayerDragDidBegin");
        });
    }

    /// <summary>
    /// Sets the tutorial override and then enables drag input. turnDragInputOff undoes the two in
    /// reverse order.
    /// </summary>
    private void turnDragInputOn()
    {
        DragInput.overrideDragInputForTutorial(true);
        DragInput.tryEnableDragInput(true);
    }

    private void turnDragInputOff()
    {
        DragInput.tryEnableDragInput(false);
        DragInput.overrideDragInputForTutorial(false);
    }

    /// <summary>
    /// Time of the last accepted try-it press. It starts at 0, so presses in the first 0.5 s after
    /// level load are also ignored.
    /// </summary>
    float lastPressTime;
    /// <summary>
    /// Debounced at 0.5 s. If a press is accepted at 10.0, a press at 10.3 is dropped (0.3 &lt;
    /// 0.5), and one at 10.6 is accepted. An accepted press stops the overlay catching taps, fades
    /// it out and enables shooting. It then waits for a turn that clears every block on screen.
    /// </summary>
    public void tryItButtonWasPressed()
    {
        if (Time.timeSinceLevelLoad - lastPressTime < 0.5f)
        {
            return;
        }
        lastPressTime = Time.timeSinceLevelLoad;
        MDebug.LogYellow("[ONBOARDINGv3] tryItButtonWasPressed");
        PiffleAnalyticsController.instance.logEventOnboardingStep(7, "first_shot", ONBOARDING_ID);
        aimFadeAnimator.GetComponent<SVGImage>().raycastTarget = false;

        aimFadeAnimator.goReverse(() => {
            aimFadeAnimator.gameObject.SetActive(false);
        });

        turnDragInputOn();

        NotificationServer.instance.addObserver(gameObject, "turnDidComplete", () => {
            // On a clear, it celebrates, removes this observer, locks input and starts teachPiffle
            // 0.95 s later. On a miss, the observer stays registered and the finger hint is
            // replayed, so the player just shoots again.
            if (SingletonMono<PlaytimeOverseer>.instance.allBlocksOnScreenDestroyed())
            {
                aimAnimator.gameObject.SetActive(false);
                PiffleAnalyticsController.instance.logEventOnboardingStep(8, "first_shot_complete", ONBOARDING_ID);
                SingletonMono<PlaytimeOverseer>.instance.doBonusEffect(
                    LocalizationController.stringForKey("screen_clear_level_complete_2"),
                    "screen_clear_great_shot_bonus", null, false);
                SoundController.playSoundEvent("EVENT_Bonus_Great_Shot", null);

                NotificationServer.instance.removeObserver(gameObject, "turnDidComplete");
                turnDragInputOff();
                AnimationHelper.playAfterDelay(this, 0.95f, teachPiffle);

            }
            else
            {
                PiffleAnalyticsController.instance.logEventOnboardingStep(-1, "first_shot_missed", ONBOARDING_ID);

                showFingerDragAnim();
            }
        });
    }
#endregion

#region STEP8

    /// <summary>
    /// Advances the board in the order forceRowAdvance(1), turnDidComplete(0), forceRowAdvance(0),
    /// and then highlights the new lowest block. Dismissing the tip enables shooting and waits for
    /// a turn that clears the screen.
    /// </summary>
    private void teachPiffle()
    {
        MDebug.LogYellow("[ONBOARDINGv3] teachPiffleball");
        SingletonMono<PlaytimeOverseer>.instance.forceRowAdvance(1);
        SingletonMono<PlaytimeOverseer>.instance.turnDidComplete(0);
        SingletonMono<PlaytimeOverseer>.instance.forceRowAdvance(0);
        var firstBlock = SingletonMono<PlaytimeOverseer>.instance.lowestBlock();
        var colliderPosition = new Rect(0f, 0f, 5f, 5f);
        string tipText = LocalizationController.stringForKey("tutorialv3_piffle_block");
        PiffleAnalyticsController.instance.logEventOnboardingStep(9, "teach_piffleball", ONBOARDING_ID);
        PlayfieldHighlightPanel.showHighlight(firstBlock.transform, colliderPosition, tipText, HighlightInfoPlacement.left, () => {
            showFingerDragAnim();
            turnDragInputOn();
            NotificationServer.instance.addObserver(gameObject, "turnDidComplete", () => {
                if (SingletonMono<PlaytimeOverseer>.instance.allBlocksOnScreenDestroyed())
                {
                    PiffleAnalyticsController.instance.logEventOnboardingStep(10, "teach_piffleball_complete", ONBOARDING_ID);
                    SingletonMono<PlaytimeOverseer>.instance.doBonusEffect(
                        LocalizationController.stringForKey("screen_clear_level_complete_3"),
                        "screen_clear_great_shot_bonus", null, false);
                    SoundController.playSoundEvent("EVENT_Bonus_Great_Shot", null);
                    NotificationServer.instance.removeObserver(gameObject, "turnDidComplete");
                    turnDragInputOff();
                    AnimationHelper.playAfterDelay(this, 0.95f, teachAmmoCounter);
                }
                else
                {
                    PiffleAnalyticsController.instance.logEventOnboardingStep(-2, "teach_piffleball_miss", ONBOARDING_ID);
                }
            });
        });
    }
#endregion

#region STEP9

    /// <summary>
    /// Highlights the on-screen ball counter and then goes to freePlay. If no BallCountDisplay
    /// exists, it logs and goes straight on.
    /// </summary>
    private void teachAmmoCounter()
    {
        MDebug.LogYellow("[ONBOARDINGv3] teachAmmoCounter");
        PiffleAnalyticsController.instance.logEventOnboardingStep(11, "teach_ammo_counter", ONBOARDING_ID);
        Action finish = () =>
        {
            AnimationHelper.playOnNextFrame(this, freePlay);
        };

        RectTransform ballCounterRect = FindObjectOfType<BallCountDisplay>()?.GetComponent<RectTransform>();
        if (ballCounterRect == null)
        {
            MDebug.LogError("[OnboardingV3Panel] teachAmmoCounter() was unable to get the BallCountDisplay RectTransform to highlight it");
            finish();
            return;
        }

        string tipText = LocalizationController.stringForKey("tutorialv3_ball_counter");

        PlayfieldHighlightPanel.highlightElement(ballCounterRect, tipText, HighlightInfoPlacement.above, false, finish);
    }
#endregion

#region STEP12

    /// <summary>
    /// Entered from freePlay with gameplay paused and drag input off. finish turns drag input back
    /// on and unpauses on the next frame, so play resumes only after the tip is dismissed or
    /// skipped.
    /// </summary>
    private void teachCatch()
    {
        MDebug.LogYellow("[ONBOARDINGv3] teachCatch");
        PiffleAnalyticsController.instance.logEventOnboardingStep(12, "teach_catch", ONBOARDING_ID);
        Action finish = () =>
        {
            turnDragInputOn();
            AnimationHelper.playOnNextFrame(this, () => {
              SingletonMono<PlaytimeOverseer>.instance.pauseGamePlay(false);
            });
        };

        Transform xSpotTransform = SingletonMono<PlaytimeOverseer>.instance?.characterBallLauncher?.xSpot;
        if (xSpotTransform == null)
        {
            MDebug.LogError("[OnboardingV3Panel] teachCatch() was unable to get the xSpot Transform to highlight it");
            finish();
            return;
        }
        // The launcher's x spot is shown before it is highlighted.
        SingletonMono<PlaytimeOverseer>.instance?.characterBallLauncher?.showXSpot();

        Rect colliderPosition = new Rect(0f, 0f, 4f, 4f);

        string tipText = LocalizationController.stringForKey("tutorialv3_catch");

        PlayfieldHighlightPanel.showHighlight(xSpotTransform, colliderPosition, tipText,
                                              HighlightInfoPlacement.above, finish);
    }
#endregion

#region STEP14

    /// <summary>
    /// Advances a row and lets the player shoot freely, watching two events. The first time the
    /// character moves to first down, it pauses and runs teachCatch. When a turn ends with exactly
    /// one row still to come, it locks input and runs teachAdvance after 0.05 s.
    /// </summary>
    private void freePlay()
    {
        MDebug.LogYellow("[ONBOARDINGv3] freePlay");
        SingletonMono<PlaytimeOverseer>.instance.forceRowAdvance(1);
        SingletonMono<PlaytimeOverseer>.instance.turnDidComplete(0);
        turnDragInputOn();

        NotificationServer.instance.addObserver(gameObject, "CharacterDidMoveToFirstDown", () => {
            AnimationHelper.playOnNextFrame(this, () => {
                SingletonMono<PlaytimeOverseer>.instance.pauseGamePlay(true);
                turnDragInputOff();
                teachCatch();
            });
            // The observer removes itself at once, and the pause plus teachCatch run on the next
            // frame. This makes the catch lesson run only once.
            NotificationServer.instance.removeObserver(gameObject, "CharacterDidMoveToFirstDown");
        });

        NotificationServer.instance.addObserver(gameObject, "turnDidComplete", () => {
          // Turns with more rows left do nothing, and the observer stays. For example, with 3 rows
          // to come it keeps waiting, and at 1 it fires and removes itself.
          if (SingletonMono<PlaytimeOverseer>.instance.levelBuilder.rowsToCome() == 1)
          {
              turnDragInputOff();
              AnimationHelper.playAfterDelay(this, 0.05f, teachAdvance);
              NotificationServer.instance.removeObserver(gameObject, "turnDidComplete");
          }
        });
    }

#endregion

#region STEP16
    /// <summary>
    /// Clears the tutorial flag and highlights the block at stored position (1, 1). After the
    /// player's next turn, whatever its result, it moves on to teachObjective after 0.05 s. A
    /// missing block skips the highlight but still waits for that turn.
    /// </summary>
    private void teachAdvance()
    {
        MDebug.LogYellow("[ONBOARDINGv3] teachAdvance");
        SingletonMono<PlaytimeOverseer>.instance.isTutorialLevel = false;
        PiffleAnalyticsController.instance.logEventOnboardingStep(13, "teach_advance", ONBOARDING_ID);
        Action finish = () =>
        {
            turnDragInputOn();
            NotificationServer.instance.addObserver(gameObject, "turnDidComplete", () => {
                turnDragInputOff();
                AnimationHelper.playAfterDelay(this, 0.05f, teachObjective);
                NotificationServer.instance.removeObserver(gameObject, "turnDidComplete");
            });
        };

        BlockLayout secondBlock = SingletonMono<PlaytimeOverseer>.instance?.levelBuilder?.blockAtPositionUsingStoredValues(1, 1);
        if (secondBlock == null)
        {
            MDebug.LogError("[OnboardingV3Panel] teachAdvance() was unable to get the block to highlight it");
            finish();
            return;
        }

        Rect colliderPosition = new Rect(0f, 0f, 9f, 4.5f);

        string tipText = LocalizationController.stringForKey("tutorialv3_advance");

        PlayfieldHighlightPanel.showHighlight(secondBlock.transform, colliderPosition, tipText, HighlightInfoPlacement.below, finish);
    }
#endregion

#region STEP18
    /// <summary>
    /// Highlights the objective display. On dismiss or skip, it re-enables shooting and finishes on
    /// the next frame.
    /// </summary>
    private void teachObjective()
    {
        MDebug.LogYellow("[ONBOARDINGv3] teachObjective");
        PiffleAnalyticsController.instance.logEventOnboardingStep(14, "teach_objective", ONBOARDING_ID);
        Action finish = () =>
        {
            turnDragInputOn();
            AnimationHelper.playOnNextFrame(this, allDone);
        };

        RectTransform objectiveRect = FindObjectOfType<ObjectiveDisplay>()?.GetComponent<RectTransform>();
        if (objectiveRect == null)
        {
            MDebug.LogError("[OnboardingV3Panel] teachObjective() was unable to get the ObjectiveDisplay RectTransform to highlight it");
            finish();
            return;
        }

        string tipText = LocalizationController.stringForKey("tutorialv3_objective");

        PlayfieldHighlightPanel.highlightElement(objectiveRect, tipText, HighlightInfoPlacement.below, false, finish);
    }
#endregion

    /// <summary>
    /// Leaves the tutorial drag override set, logs completion of level 1 and hides this panel.
    /// </summary>
    private void allDone()
    {
        DragInput.overrideDragInputForTutorial(true);
        MDebug.LogYellow("[ONBOARDINGv3] allDone");
        PiffleAnalyticsController.instance.logEventOnboardingStep(15, "complete_level_1", ONBOARDING_ID);
        MenuController.hideUI("OnboardingV3Panel");
    }

#region Crafting
    /// <summary>
    /// Highlights the star chest when the v3 flag is on and a StarChestDisplay exists. Otherwise it
    /// returns without doing anything. On dismiss, it refreshes the chest display and unlocks the
    /// starChestTutorial lock.
    /// </summary>
    public static void teachStarChest()
    {
        MDebug.LogYellow("[ONBOARDINGv3] teachStarChest");

        if (!canShowOnboardingV3())
        {
            return;
        }

        PiffleAnalyticsController.instance.logEventOnboardingStep(16, "teach_start_chest", ONBOARDING_ID);
        string tipText = LocalizationController.stringForKey("tutorialv3_starChest");

        var starChest = FindObjectOfType<StarChestDisplay>();
        if (starChest == null)
        {
            return;
        }
        PlayfieldHighlightPanel.highlightElement(starChest.GetComponent<RectTransform>(), tipText,
                                                 HighlightInfoPlacement.below, true,
                                                 () => {
          starChest.updateDisplayToCurrent();
          GameStateController.unlockItem(GameStateLocks.starChestTutorial);
        });
    }

    public static void teachCrafting()
    {
        MDebug.LogYellow("[ONBOARDINGv3] teachCrafting");

        if (!canShowOnboardingV3())
        {
            return;
        }

        // GetComponentsInParent includes the animator's own object and, with true, inactive ones.
        // Index 0 is the nearest Button.
        UnityEngine.UI.Button craftingButton = SingletonMono<BottomBar>.instance.craftingButtonAnimator.GetComponentsInParent<UnityEngine.UI.Button>(true)[0];
        string tipText = LocalizationController.stringForKey("crafting_intro_press_crafting");

        PiffleAnalyticsController.instance.logEventOnboardingStep(17, "teach_crafting", ONBOARDING_ID);
        // Sets this PlayerPrefs key to 1 before the arrow highlight is shown.
        PlayerPrefs.SetInt("craftingPanelTutorialNeedsToBeShown", 1);
        PlayfieldHighlightPanel.highlightElementWithArrow(craftingButton.GetComponent<RectTransform>(),
                                                          tipText, HighlightInfoPlacement.above,
                                                          true, null);
        SoundController.playSoundEvent("UI_PlayfieldHighlightShow", null);
    }

    /// <summary>
    /// Points at the magnet button and waits for "PullBackPiffleButtonWasPressed". The method is
    /// static and has no gameObject of its own, so the observer is keyed on the AnimationHelper
    /// singleton. The handler hides the highlight, unlocks the fastForwardTutorial lock, resumes
    /// gameplay on the next frame and removes itself.
    /// </summary>
    public static void teachFastForward()
    {
        MDebug.LogYellow("[ONBOARDINGv3] teachFastForward");

        if (!canShowOnboardingV3())
        {
            return;
        }

        PlayerMagnetButton magnetButton = SingletonMono<BottomBar>.instance.magnetButton;
        string tipText = LocalizationController.stringForKey("tutorialv3_fastforward");

        PiffleAnalyticsController.instance.logEventOnboardingStep(-3, "teach_fast_forward", ONBOARDING_ID);
        NotificationServer.instance.addObserver(SingletonMono<AnimationHelper>.instance.gameObject, "PullBackPiffleButtonWasPressed", () => {
            PlayfieldHighlightPanel.hidePanel();
            GameStateController.unlockItem(GameStateLocks.fastForwardTutorial);

            AnimationHelper.playOnNextFrame(SingletonMono<AnimationHelper>.instance, () => {
              SingletonMono<PlaytimeOverseer>.instance.pauseGamePlay(false);
            });
            NotificationServer.instance.removeObserver(SingletonMono<AnimationHelper>.instance.gameObject, "PullBackPiffleButtonWasPressed");
        });
        PlayfieldHighlightPanel.highlightElementWithArrow(magnetButton.GetComponent<RectTransform>(),
                                                          tipText, HighlightInfoPlacement.above,
                                                          true, null);
        SoundController.playSoundEvent("UI_PlayfieldHighlightShow", null);
    }
#endregion
}
