/*
 * Runs automated UI tests by simulating taps and recording actions, configured from runtime flags
 * or environment values. Work is a queue of Actions, filled by the highest-priority AutotestTask
 * on the current panels. In autoplay mode Update drains one action per interval, and
 * runThroughWorkQueue drains it as a coroutine. Taps move a finger overlay, then send pointer-down
 * and click events through the EventSystem. bootstrapDidComplete must run before Update does
 * anything, and tryStart applies the flags once and picks soak autoplay or scripted mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public sealed class AutotestController : SingletonMono<AutotestController>
{
		public float startupDelay = 1f;
		public AutotestTask defaultTask;
		public string testBotInstance = string.Empty;
		public GameObject tallPhoneNotchOverlayPrefab;
		public AutotestMode mode;
		public bool showFinger = true;
		public GameObject fingerMover;
		public GameObject fingerUp;
		public GameObject fingerDown;
		/// <summary>
		/// FIFO of pending actions; refilled by fillWorkQueue whenever Update finds it empty in
		/// autoplay mode.
		/// </summary>
		private Queue<Action> workQueue = new Queue<Action>(128);
		public int actionListCount = 50;
		public List<string> actionList = new List<string>(50);
		public bool useAssistedAiming;
		public bool tapOnAdOffers;
		public bool screenCapEveryButtonDown;
		public bool screenCapAimDown;
		public bool screenCapLocChanges;
		/// <summary>
		/// Seconds left before Update may run the next action; runThroughWorkQueue also waits this
		/// long before each step, so wait() and waitLong() pace both paths.
		/// </summary>
		private float actionCountdown;
		/// <summary>
		/// With langCheckCounter at 3, Update calls checkLanguage three times after boot, about one
		/// second apart, the first after roughly one second.
		/// </summary>
		private float langCheckCountdown = 1f;
		private int langCheckCounter = 3;
		public Action<string> screenCaptureAction;
		private string cachedFilename;
		private bool didBoot;
		private bool canActivate;
		private bool hasHandledArgs;
		private Text releaseDisplayText;
		public bool shouldProcessTestScripts;
		private long memSize;
		private List<Button> sameNamedButtons = new List<Button>(4);

		public static bool isTestbot()
		{
				return false;
		}

		public static bool isReleaseTestbot()
		{
				return false;
		}

		public static void logAction(string actionString)
		{
		}

		public static void logActionError(string errorString)
		{
		}

		/// <summary>
		/// Builds "&lt;language&gt;_&lt;panel&gt;", then appends context if given, otherwise the
		/// current test id; spaces become underscores. Example: language "fr", panel "Main Menu",
		/// context "aim down" gives "fr_Main_Menu_aim_down".
		/// </summary>
		public static void screenCapture(string context = null)
		{
				string panelName = currentPanelName();
				string languageCode = LocalizationController.languageCodeForSystemLanguage(SingletonMono<LocalizationController>.instance.currentLanguage);
				string captureName = string.Format("{0}_{1}", languageCode, panelName);
				string testId = SingletonMono<AutotestScriptController>.instance.currentTestID();
				if (context != null)
				{
						captureName = string.Format("{0}_{1}", captureName, context);
				}
				else if (testId != null)
				{
						captureName = string.Format("{0}_{1}", captureName, testId);
				}
				// Nothing is captured unless a handler has been assigned to screenCaptureAction.
				if (SingletonMono<AutotestController>.instance.screenCaptureAction != null)SingletonMono<AutotestController>.instance.screenCaptureAction(captureName.Replace(" ", "_"));
		}

		public static void performTestAction(AutotestAction theAction)
		{
				// The signature pairs the action's key with the name of the current
				// highest-priority task.
				AutotestActionSignature autotestActionSignature = SingletonMono<AutotestController>.instance.generateSignature(theAction);
				logAction("try:" + autotestActionSignature.description());
				theAction.performAction();
		}

		/// <summary>
		/// Both Update and runThroughWorkQueue read this value, so it delays whichever path is
		/// active.
		/// </summary>
		public static void resetActionInterval(float time = 0.5f)
		{
				SingletonMono<AutotestController>.instance.actionCountdown = time;
		}

		public static bool checkForExceptions()
		{
				return false;
		}

		public string actionLogFileName()
		{
				// Resolves the document path once and reuses it on later calls.
				if (cachedFilename == null)cachedFilename = SystemHelper.documentFilePath("actions.txt");
				return cachedFilename;
		}

		public void bootstrap()
		{
				MWebDebug.SetGameName("Piffle");
				if (isTestbot())
				{
						// Memory reporting is off unless the reportMemory flag parses as true.
						string reportMemoryArg = findCommandArg("reportMemory", "NO");
						if (MathfExtensions.parseBool(reportMemoryArg, false))
						{
								StartCoroutine(reportMemoryLoop());
						}
						SystemHelper.saveStringToFile("Piffle Auto Test Actions\n", actionLogFileName());
				}
		}

		public void bootstrapDidComplete()
		{
				// Resets to none and sets didBoot, which is the gate that lets Update start
				// working.
				mode = AutotestMode.none;
				didBoot = true;
		}

		public void tryStartTestbot()
		{
				if (isTestbot())
				{
						tryStart();
						if (isReleaseTestbot())
						{
								addReleaseBuildDisplay();
						}
				}
				// Runs whether or not this is a testbot, so the first autoplay action waits
				// startupDelay seconds.
				resetActionInterval(startupDelay);
		}

		public void checkLanguage()
		{
				string languageArg = findCommandArg("language", string.Empty);
				// No language flag means nothing changes; a language already in use is not set
				// again.
				if (languageArg.Length == 0)
				{
						return;
				}
				SystemLanguage systemLanguage = LocalizationController.systemLanguageFromString(languageArg);
				if (LocalizationController.isCurrentLanguage(systemLanguage))
				{
						return;
				}
				SingletonMono<LocalizationController>.instance.setLanguage(systemLanguage, false);
		}

		/// <summary>
		/// Lookup order is a runtime arg for "-&lt;argKey&gt;", then an environment value for
		/// argKey, then defaultArg. Example: findCommandArg("soak", "NO") returns "NO" only when
		/// neither source provides a value.
		/// </summary>
		public static string findCommandArg(string argKey, string defaultArg)
		{
				string runTimeArg = BuildTimeConfig.runTimeArgForFlag(string.Format("-{0}", argKey), null);
				if (runTimeArg != null)
				{
						return runTimeArg;
				}
				string environmentArg = EnvironmentController.stringForKey(argKey, null);
				if (environmentArg != null)
				{
						return environmentArg;
				}
				return defaultArg;
		}

		public void handleAnyCommandLineArgs()
		{
				// hasHandledArgs makes this run once; later calls from tryStart return
				// immediately.
				if (hasHandledArgs)
				{
						return;
				}
				hasHandledArgs = true;
				testBotInstance = findCommandArg("autoTestBot", "unknown");
				screenCapEveryButtonDown = MathfExtensions.parseBool(findCommandArg("screenCaptureMode", "NO"), false);
				screenCapAimDown = MathfExtensions.parseBool(findCommandArg("screenCaptureAim", "NO"), false);
				screenCapLocChanges = MathfExtensions.parseBool(findCommandArg("screenCaptureLoc", "NO"), false);
				// showFinger defaults to "YES", unlike the other boolean flags here, which default
				// to "NO".
				showFinger = MathfExtensions.parseBool(findCommandArg("showFinger", "YES"), false);
				AutotestScreenCapture autotestScreenCapture = UnityEngine.Object.FindObjectOfType<AutotestScreenCapture>();
				if (autotestScreenCapture != null)
				{
						// Only applied when a screen capture component exists in the scene; the
						// flag's default string is "0.5".
						float captureScale = MathfExtensions.parseFloat(findCommandArg("screenCaptureScale", "0.5"), 0f);
						autotestScreenCapture.captureResolutionScale = captureScale;
				}
				useAssistedAiming = MathfExtensions.parseBool(findCommandArg("betterAim", "NO"), false);
				string languageArg = findCommandArg("language", string.Empty);
				if (languageArg.Length > 0)
				{
						SystemLanguage systemLanguage = LocalizationController.systemLanguageFromString(languageArg);
						SingletonMono<LocalizationController>.instance.setLanguage(systemLanguage, false);
				}
				bool unfoundLogsError = MathfExtensions.parseBool(findCommandArg("showLocErrors", "NO"), false);
				SingletonMono<LocalizationController>.instance.unfoundLogsError = unfoundLogsError;
				string visionTypeArg = findCommandArg("visionType", "none");
				// "none" in any letter case skips this block. The chosen vision type is saved so
				// that rotateVisionMode can advance from it; a saved type of 0 is stored but not
				// applied.
				if (!string.Equals(visionTypeArg, "none", StringComparison.OrdinalIgnoreCase))
				{
						VisionType visionType = DebugColorblindButton.visionTypeFromString(visionTypeArg);
						PlayerPrefs.SetInt("AutotestController_lastVision", (int)visionType);
						if ((int)visionType != 0)
						{
								DebugColorblindButton.setColorblindMode(visionType);
						}
				}
				bool rotateVisionMode = MathfExtensions.parseBool(findCommandArg("rotateVisionMode", "NO"), false);
				if (rotateVisionMode)
				{
						// Reads the last stored type, with 4 when none is stored, adds one and
						// wraps anything above 3 to 0. Example: nothing stored gives 4, then 5,
						// then 0; stored 2 gives 3; stored 3 gives 0. If visionType 1 was just
						// saved above, rotation applies 2.
						int nextVision = PlayerPrefs.GetInt("AutotestController_lastVision", 4);
						nextVision++;
						if (nextVision > 3)
						{
								nextVision = 0;
						}
						PlayerPrefs.SetInt("AutotestController_lastVision", nextVision);
						DebugColorblindButton.setColorblindMode((VisionType)nextVision);
				}
				float timeScale = MathfExtensions.parseFloat(findCommandArg("timeScale", "1"), 0f);
				// A scale of about 1 leaves time untouched; any other value sets and applies it as
				// the normal time scale.
				if (!Mathf.Approximately(timeScale, 1f))
				{
						TimeController.setNormalTimeScale(timeScale);
						TimeController.setTimeToNormal();
				}
				tapOnAdOffers = MathfExtensions.parseBool(findCommandArg("tapOnAds", "NO"), false);
				string controlArg = findCommandArg("control", "reverse");
				// Only "forward", in any case, selects the forward style; every other value,
				// including the "reverse" default, clears it.
				if (string.Equals(controlArg, "forward", StringComparison.OrdinalIgnoreCase))
				{
						DragInput.UseForwardControlStyle = true;
				}
				else
				{
						DragInput.UseForwardControlStyle = false;
				}
		}

		private void checkForTallPhoneOverlay()
		{
				// Adds the notch overlay under the menu, forces the safe-area controller into its
				// iPhone X layout, then posts ScreenResolutionChanged.
				if (MathfExtensions.parseBool(findCommandArg("iPhoneX", "NO"), false))
				{
						UnityEngine.Object.Instantiate(tallPhoneNotchOverlayPrefab, SingletonMono<MenuController>.instance.transform, false);
						ScreenSafeController screenSafeController = UnityEngine.Object.FindObjectOfType<ScreenSafeController>();
						screenSafeController.forceiPhoneX();
						NotificationServer.instance.postNotification("ScreenResolutionChanged");
				}
		}

		public void tryStart()
		{
				handleAnyCommandLineArgs();
				checkForTallPhoneOverlay();
				string soakArg = findCommandArg("soak", "NO");
				// Soak runs switch to autoplay, which Update drives; any other run uses scripted
				// mode, which Update ignores, and starts the next script test after 2 seconds.
				if (MathfExtensions.parseBool(soakArg, false))
				{
						mode = AutotestMode.autoplay;
						return;
				}
				mode = AutotestMode.scripted;
				AnimationHelper.playAfterDelay(this, 2f, SingletonMono<AutotestScriptController>.instance.runNextTest);
		}

		private void addReleaseBuildDisplay()
		{
				GameObject releaseDisplayObject = new GameObject("ReleaseDisplay", new Type[]
				{
						typeof(RectTransform),
						typeof(CanvasRenderer),
						typeof(Text),
						typeof(NicerOutline)
				});
				// Layer 5 is Unity's built-in UI layer.
				releaseDisplayObject.layer = 5;
				RectTransform rectTransform = releaseDisplayObject.GetComponent<RectTransform>();
				rectTransform.parent = SingletonMono<MenuController>.instance.screenSafeController.transform;
				rectTransform.localRotation = Quaternion.identity;
				rectTransform.localScale = Vector3.one;
				// Zero anchors and pivot pin the 350 by 70 label to the bottom-left of the safe
				// area, inset 10 units on each axis; SetAsLastSibling draws it above its siblings.
				rectTransform.anchorMin = Vector2.zero;
				rectTransform.anchorMax = Vector2.zero;
				rectTransform.anchoredPosition = new Vector2(10f, 10f);
				rectTransform.sizeDelta = new Vector2(350f, 70f);
				rectTransform.pivot = Vector2.zero;
				rectTransform.SetAsLastSibling();
				releaseDisplayText = releaseDisplayObject.GetComponent<Text>();
				releaseDisplayText.text = "RELEASE " + EnvironmentController.stringForKey("bundleVersion", null);
				releaseDisplayText.font = SingletonMono<LocalizationController>.instance.currentLanguageFont();
				releaseDisplayText.fontSize = 30;
				releaseDisplayText.alignment = TextAnchor.LowerLeft;
				releaseDisplayText.color = Color.red;
				releaseDisplayText.raycastTarget = false;
				NicerOutline outline = releaseDisplayObject.GetComponent<NicerOutline>();
				outline.effectColor = Color.black;
				outline.effectDistance = new Vector2(1.5f, -1.5f);
		}

		private void logActionNotification(string notificationKey)
		{
				// Each observed notification is written to the action log as its key in
				// parentheses.
				NotificationServer.instance.addObserver(gameObject, notificationKey, delegate()
				{
						logAction("(" + notificationKey + ")");
				});
		}

		public void listenForThingsToLog()
		{
				logActionNotification("ContinueWillShow");
				logActionNotification("LevelDidContinue");
				logActionNotification("ProceduralLevelCompleted");
				logActionNotification("DailyChallengeCompleted");
				logActionNotification("CharacterDidDie");
		}

		protected override void Awake()
		{
				base.Awake();
				// The finger overlay starts hidden until a tap or keyboard activation shows it.
				activateFinger(false);
		}

		public void activateFinger(bool isActive)
		{
				fingerMover.SetActive(isActive);
		}

		public void downFinger()
		{
				activateFinger(true);
				// With showFinger off, the mover stays active but both finger images are hidden.
				if (showFinger)
				{
						fingerUp.SetActive(false);
						fingerDown.SetActive(true);
				}
				else
				{
						fingerUp.SetActive(false);
						fingerDown.SetActive(false);
				}
		}

		public void upFinger()
		{
				activateFinger(true);
				if (showFinger)
				{
						fingerUp.SetActive(true);
						fingerDown.SetActive(false);
				}
				else
				{
						fingerUp.SetActive(false);
						fingerDown.SetActive(false);
				}
		}

		public void pressFingerDownOnButton(Button theButton)
		{
				if (theButton == null)
				{
						return;
				}
				// Timeline: at 0 the finger rises and moves over 0.14s; at 0.15 it presses and
				// sends pointer-down; at 0.25 it clicks; at 0.35 it lifts. The delayed steps
				// recheck theButton because the button may have been destroyed in the meantime.
				upFinger();
				moveFingerToButton(theButton, 0.14f);
				AnimationHelper.playAfterDelay(this, 0.15f, delegate
				{
						downFinger();
						if (theButton == null)
						{
								return;
						}
						downButton(theButton);
						AnimationHelper.playAfterDelay(this, 0.1f, delegate
						{
								if (theButton == null)
								{
										return;
								}
								clickButton(theButton);
						});
						AnimationHelper.playAfterDelay(this, 0.2f, delegate
						{
								upFinger();
						});
				});
		}

		public void runOneQueueLoop()
		{
				fillWorkQueue();
				StartCoroutine(runThroughWorkQueue());
		}

		public void runCurrentQueue()
		{
				StartCoroutine(runThroughWorkQueue());
		}

		/// <summary>
		/// Waits actionCountdown, clears it, then runs one action. If the panel changed under 0.75s
		/// ago it first waits another 0.75s. It yields a frame after each action and ends when the
		/// queue is empty.
		/// </summary>
		private IEnumerator runThroughWorkQueue()
		{
				bool doRun = true;
				while (doRun)
				{
						yield return new WaitForSeconds(actionCountdown);
						actionCountdown = 0f;
						if (workQueue.Count > 0)
						{
								Action task = workQueue.Dequeue();
								if (Time.timeSinceLevelLoad - SingletonMono<MenuController>.instance.lastTimePanelChanged < 0.75f)
								{
										yield return new WaitForSeconds(0.75f);
								}
								task();
								yield return null;
								continue;
						}
						doRun = false;
				}
		}

		public void Update()
		{
				if (!didBoot)
				{
						return;
				}
				if (langCheckCounter > 0)
				{
						// Checks and counts down happen in one frame, so the countdown ends just
						// below 1 after a check.
						if (langCheckCountdown < 0f)
						{
								checkLanguage();
								langCheckCountdown = 1f;
								langCheckCounter--;
						}
						langCheckCountdown -= Time.deltaTime;
				}
				// The back-quote key toggles between none and autoplay, but only while canActivate
				// is set; activation resets the finger to local origin.
				if (canActivate && Input.GetKeyUp(KeyCode.BackQuote))
				{
						if (mode != AutotestMode.none)
						{
								MDebug.LogLtBlue("[AUTOTEST] deactivate from keyboard");
								changeMode(AutotestMode.none);
								activateFinger(false);
						}
						else
						{
								MDebug.LogLtBlue("[AUTOTEST] activate from keyboard");
								changeMode(AutotestMode.autoplay);
								upFinger();
								fingerMover.transform.localPosition = Vector3.zero;
						}
				}
				else
				{
						// Scripted and idle modes leave the queue to runThroughWorkQueue and the
						// script controller.
						if (mode == AutotestMode.scripted || mode == AutotestMode.none)
						{
								return;
						}
						actionCountdown -= Time.deltaTime;
						if (actionCountdown >= 0f)
						{
								return;
						}
						if (SingletonMono<MenuController>.instance.panelIsMoving())
						{
								return;
						}
						// An action runs only once the panel has been still for more than 0.75s;
						// otherwise the queue is kept for a later frame.
						if (workQueue.Count > 0 && Time.timeSinceLevelLoad - SingletonMono<MenuController>.instance.lastTimePanelChanged > 0.75f)
						{
								Action action = workQueue.Dequeue();
								action();
						}
						if (workQueue.Count == 0)
						{
								fillWorkQueue();
						}
						// If the action did not set a new interval, the default 0.5s is used;
						// wait() sets 0.25 to 0.4s, so this reset is skipped.
						if (actionCountdown < 0f)
						{
								resetActionInterval(0.5f);
						}
				}
		}

		public void queueTask(Action task)
		{
				workQueue.Enqueue(task);
		}

		public void queueLongWait()
		{
				workQueue.Enqueue(waitLong);
		}

		public void queueWait()
		{
				workQueue.Enqueue(wait);
		}

		public AutotestActionSignature generateSignature(AutotestAction action)
		{
				// The task name identifies the panel that was active when the action was signed.
				AutotestTask autotestTask = highestPriorityTask();
				return new AutotestActionSignature(action.key, autotestTask.name);
		}

		/// <summary>
		/// Returns the first panel, in currentPanels order, whose children hold an AutotestTask on
		/// an active object; otherwise defaultTask, which may be unset.
		/// </summary>
		public AutotestTask highestPriorityTask()
		{
				List<PanelMover> panels = SingletonMono<MenuController>.instance.currentPanels();
				for (int index = 0; index < panels.Count; ++index)
				{
						AutotestTask panelTask = panels[index].GetComponentInChildren<AutotestTask>();
						if (panelTask == null) continue;
						if (!panelTask.gameObject.activeInHierarchy) continue;
						return panelTask;
				}
				return defaultTask;
		}

		public void changeMode(AutotestMode newMode)
		{
				logAction("changeMode: " + newMode);
				mode = newMode;
		}

		public void fillWorkQueue()
		{
				AutotestTask autotestTask = highestPriorityTask();
				AutotestPanelModeChanger autotestPanelModeChanger = null;
				if (autotestTask != null)autotestPanelModeChanger = autotestTask.GetComponent<AutotestPanelModeChanger>();
				// In scriptedAutoplay, a mode changer on the active task switches mode instead of
				// queuing work; switching to scripted also sets shouldProcessTestScripts.
				if (mode == AutotestMode.scriptedAutoplay && autotestPanelModeChanger != null)
				{
						logAction("AutotestPanelModeChanger");
						changeMode(autotestPanelModeChanger.changeTo);
						if (autotestPanelModeChanger.changeTo == AutotestMode.scripted)shouldProcessTestScripts = true;
						return;
				}
				if (autotestTask != null)
				{
						autotestTask.queueTasks();
				}
		}

		public void forceEmptyWorkQueue()
		{
				workQueue.Clear();
		}

		public void wait()
		{
				// A random 0.25 to 0.4 second pause before the next action; waitLong uses 3.25 to
				// 5.4 seconds.
				resetActionInterval(UnityEngine.Random.Range(0.25f, 0.4f));
		}

		public void waitLong()
		{
				resetActionInterval(UnityEngine.Random.Range(3.25f, 5.4f));
		}

		public void moveFingerToPosition(Vector3 end, float time = 0.2f)
		{
				upFinger();
				// Starts from the finger's current world position; the completion callback snaps
				// it exactly to end after the lerp.
				Vector3 start = fingerMover.transform.position;
				AnimationHelper.lerpMe(this, time, delegate(float lerpValue)
				{
						fingerMover.transform.position = Vector3.Lerp(start, end, lerpValue);
				}, delegate
				{
						fingerMover.transform.position = end;
				});
		}

		public void moveFingerToButton(Button theButton, float time)
		{
				moveFingerToPosition(theButton.transform.position, time);
		}

		public Button getButton(string buttonName, bool logError = false)
		{
				// Matches names without regard to case among active Buttons and picks one at
				// random when several share the name. A miss logs the name, records
				// scriptButtonError and returns null.
				string lowerButtonName = buttonName.ToLower();
				Button[] allButtons = UnityEngine.Object.FindObjectsOfType<Button>();
				sameNamedButtons.Clear();
				foreach (Button button in allButtons)
				{
						if (!(button.name.ToLower() == lowerButtonName))
						{
								continue;
						}
						sameNamedButtons.Add(button);
				}
				if (sameNamedButtons.Count > 0)
				{
						return sameNamedButtons.PickRandom();
				}
				if (logError)logActionError("[AUTOTEST] CANNOT FIND BUTTON: " + buttonName);
				MDebug.LogOrange("[AUTOTEST] CANNOT FIND BUTTON: " + buttonName);
				SingletonMono<AutotestScriptController>.instance.scriptButtonError = string.Format("[AUTOTEST] CANNOT FIND BUTTON: {0}", buttonName);
				return null;
		}

		public static List<Button> currentlyAvailableButtons(GameObject source)
		{
				// Collects buttons under source plus the top and bottom bars; the close and pause
				// buttons are added only while active in the hierarchy.
				Button[] sourceButtons = source.GetComponentsInChildren<Button>();
				Button[] topBarButtons = SingletonMono<TopBar>.instance.GetComponentsInChildren<Button>();
				Button[] bottomBarButtons = SingletonMono<BottomBar>.instance.GetComponentsInChildren<Button>();
				List<Button> buttons = new List<Button>(sourceButtons.Length + topBarButtons.Length + bottomBarButtons.Length);
				buttons.AddRange(sourceButtons);
				buttons.AddRange(topBarButtons);
				buttons.AddRange(bottomBarButtons);
				if (SingletonMono<CloseButton>.instance.closeButton.activeInHierarchy)
				{
						buttons.Add(SingletonMono<CloseButton>.instance.closeButton.GetComponent<Button>());
				}
				if (SingletonMono<CloseButton>.instance.pauseButton.activeInHierarchy)
				{
						buttons.Add(SingletonMono<CloseButton>.instance.pauseButton.GetComponent<Button>());
				}
				return buttons;
		}

		public bool buttonIsShowing(string buttonName, bool checkParentCanvasGroup = false)
		{
				Button button = getButton(buttonName);
				if (button == null)
				{
						return false;
				}
				// When asked, a nearest parent CanvasGroup with alpha exactly 0 counts the button
				// as hidden even though it exists.
				if (checkParentCanvasGroup)
				{
						CanvasGroup parentCanvasGroup = button.GetComponentInParent<CanvasGroup>();
						if (parentCanvasGroup != null && parentCanvasGroup.alpha == 0f)
						{
								return false;
						}
				}
				return true;
		}

		public void downButton(Button theButton)
		{
				PointerEventData eventData = new PointerEventData(EventSystem.current);
				// Sends only pointer-down; clickButton sends the click separately, which lets
				// pressFingerDownOnButton space the two 0.1s apart.
				ExecuteEvents.Execute(theButton.gameObject, eventData, ExecuteEvents.pointerDownHandler);
				if (screenCapEveryButtonDown)
				{
						screenCapture();
				}
		}

		public static string currentPanelName()
		{
				AutotestTask autotestTask = SingletonMono<AutotestController>.instance.highestPriorityTask();
				if (autotestTask != null)
				{
						return autotestTask.name;
				}
				// Used in capture names when no task is found.
				return "NOT_FOUND";
		}

		public void clickButton(Button theButton)
		{
				// Special offer buttons are logged by their parent's name rather than their own.
				if (theButton.name.ToLower() == "specialofferbutton")
				{
						logAction(string.Format("[{0}]", theButton.transform.parent.name));
				}
				else
				{
						logAction(string.Format("[{0}]", theButton.name));
				}
				PointerEventData eventData = new PointerEventData(EventSystem.current);
				ExecuteEvents.Execute(theButton.gameObject, eventData, ExecuteEvents.pointerClickHandler);
		}

		private IEnumerator reportMemoryLoop()
		{
				// Reports every 30 seconds for the object's lifetime, reusing a single
				// WaitForSeconds.
				WaitForSeconds repeatTime = new WaitForSeconds(30f);
				while (true)
				{
						reportMemory();
						yield return repeatTime;
				}
		}

		private void reportMemory()
		{
				// Passing false reads the managed heap size without forcing a garbage collection
				// first.
				memSize = GC.GetTotalMemory(false);
				MDebug.LogBlack("[MEMORY] TOTAL SIZE: " + memSize + "");
		}
}
