/*
 * Drives scripted automated play-through tests for the game. On first use it reads command-line
 * arguments, registers a catalogue of ScriptedTest entries (level ranges, event runs, UI
 * navigation routes, boost tutorials and achievement collection flows) and fills a shuffle bag of
 * test IDs. runNextTest decides what runs next and inserts an onboarding or a return-to-map test
 * around regular tests. runTest starts one test and hands it to a coroutine that steps it every
 * waitTimeBetweenCommands seconds until it completes, then chains to the next. Test steps call
 * back into the public and static helpers here to act on the current panel, fail the test or force
 * game state, and OnGUI draws pass, fail and running boxes while active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton controller whose instance the static helpers below reach through SingletonMono. All
/// scheduling state (the current test, counters, the bag and flags) lives on that one instance, so
/// the static helpers and the test lambdas act on the same run.
/// </summary>
public sealed class AutotestScriptController : SingletonMono<AutotestScriptController>
{
	/// <summary>
	/// The test the coroutine is stepping. It is null until runTest finds an ID, becomes null again
	/// if runTest is given an unknown ID, and otherwise keeps pointing at the last test after it
	/// finishes.
	/// </summary>
	ScriptedTest runningTest = null;
	
	/// <summary>
	/// Every registered test, filled by bootstrap in registration order; lookups, the GUI and the
	/// category filter all scan this list linearly.
	/// </summary>
	List<ScriptedTest> availableTests = new List<ScriptedTest> ();

	/// <summary>
	/// Seconds the coroutine waits before each step. tryAction and tryRawAction overwrite it with
	/// the action's timeTillNext, so each action picks the delay before the step that follows it.
	/// </summary>
	public float waitTimeBetweenCommands = 1.2f;

	/// <summary>
	/// Set by bootstrap when no test has ever been recorded in PlayerPrefs; runNextTest then runs
	/// play_onboarding once before anything else.
	/// </summary>
	bool needsOnboarding = false;
	/// <summary>
	/// Starts true so the first regular pick is preceded by get_to_map. runTest sets it to each
	/// started test's backToMapAfter flag, which makes runNextTest alternate between get_to_map and
	/// regular tests.
	/// </summary>
	bool needsToGetBackToMap = true;

	/// <summary>
	/// Optional hook invoked by gifCapture with the failure message; when it is null, gifCapture
	/// only logs.
	/// </summary>
	public Action<string> gifCaptureAction;

	// === Test Bot GUI ==
	private float countDown = 3;

	private GUIStyle passedStyle;
	private GUIStyle failedStyle;
	private GUIStyle idleStyle;
	private GUIStyle runningStyle;
	/// <summary>
	/// IDs still to be drawn by runNextTest, filled once by fillTestBag during bootstrap.
	/// </summary>
	private ShuffleBag<string> testBag = new ShuffleBag<string>();
	/// <summary>
	/// Queue of status messages from addStatus; Update removes one entry from the front every 4.5
	/// seconds.
	/// </summary>
	private List<string> statusList = new List<string>();
	/// <summary>
	/// Start point for the elapsed time in the status box; set when the instance is constructed.
	/// </summary>
	public DateTime bootTime = DateTime.Now;
	/// <summary>
	/// When false, OnGUI hides the status, running and passed boxes but still draws failed tests;
	/// testFail turns it back on.
	/// </summary>
	public bool showGUI = true;

	/// <summary>
	/// Running y position of the right-hand column. OnGUI resets it to 2 on each pass, and every
	/// box drawn there adds its height plus a 2-pixel gap.
	/// </summary>
	private int completeHeight = 2;
	/// <summary>
	/// Level bounds for the range tests; bootstrap overwrites both from the minLevel and maxLevel
	/// arguments before building ranges.
	/// </summary>
	private int startLevel = 2;
	private int endLevel = 200;
	/// <summary>
	/// Times each bag entry may run. bootstrap reads it from the repeatCount argument, which
	/// defaults to 2, and fillTestBag multiplies it by the bag size to get maxTestCount.
	/// </summary>
	private int repeatCount = 1;
	/// <summary>
	/// Number of counted starts after which runTest stops scripted testing; it stays at
	/// Int32.MaxValue unless fillTestBag filters by a specific category.
	/// </summary>
	private int maxTestCount = Int32.MaxValue;
	/// <summary>
	/// Picks of already-failed tests allowed before runTest gives up; reset to 10 whenever a test
	/// starts.
	/// </summary>
	private int tries = 10;

	/// <summary>
	/// Gates OnGUI. Only bootstrap sets it, so nothing is drawn before the first bootstrap.
	/// </summary>
	private bool scriptControllerActive = false;
	/// <summary>
	/// Set at the top of bootstrap so the lazy bootstrap calls in availableTestIDs, runNextTest and
	/// runTest run it only once. This includes the availableTestIDs call made from inside bootstrap
	/// itself.
	/// </summary>
	private bool hasBooted = false;

	/// <summary>
	/// ID set by onlyRunTest; runNextTest runs it after the pending get_to_map and then clears it.
	/// </summary>
	private string singularTest = null;

	/// <summary>
	/// Time.timeSinceLevelLoad when the current test started, used for the elapsed figure in
	/// failure logs.
	/// </summary>
	private float startTime;

	/// <summary>
	/// Returns the IDs of all registered tests in registration order, bootstrapping first if
	/// needed; each call builds a new list.
	/// </summary>
	public List<string> availableTestIDs() {
		if (!hasBooted)
			this.bootstrap();
		
		List<string> theIDs = new List<string> (availableTests.Count);
		for (int i = 0; i < availableTests.Count; i++)
			theIDs.Add (availableTests [i].testID);
		return theIDs;
	}

	/// <summary>
	/// Immediate-mode overlay drawn on every GUI event while the controller is active.
	/// </summary>
	void OnGUI()
	{
		if (!scriptControllerActive)
			return;

		completeHeight = 2;
		// Unity only allows GUI.skin to be read inside OnGUI, so the four coloured styles are
		// built here on the first active pass. Checking passedStyle alone is enough because all
		// four are assigned together.
		if (passedStyle == null) {
			passedStyle = new GUIStyle (GUI.skin.textArea);
			passedStyle.normal.textColor = Color.green;
			failedStyle = new GUIStyle (GUI.skin.textArea);
			failedStyle.normal.textColor = Color.red;
			idleStyle = new GUIStyle (GUI.skin.textArea);
			idleStyle.normal.textColor = Color.grey;
			runningStyle = new GUIStyle (GUI.skin.textArea);
			runningStyle.normal.textColor = Color.magenta;
		}

		if (showGUI)
			this.showTestBotStatus ();

		// First pass draws failed tests in the right column, even with showGUI off, and the
		// running test at the top left, so failures sit above passes. Example: status box at y 2,
		// one failed box at y 24, then a passed box at y 101.
		for (int i = 0; i < availableTests.Count; i++) {
			if (availableTests[i].failed())
				this.showCompletedTest (availableTests [i]);
			if (availableTests[i].isRunning() && showGUI)
				this.showRunningTest (availableTests [i]);
		}

		// Second pass appends passed tests below all failures.
		for (int i = 0; i < availableTests.Count; i++) {
			if (availableTests[i].passed() && showGUI)
				this.showCompletedTest (availableTests[i]);
		}
	}

	/// <summary>
	/// Logs the message and forwards it to gifCaptureAction when one is attached; testFail calls
	/// this for every failure.
	/// </summary>
	public void gifCapture(string logMessage)
	{
		MDebug.LogGreen("TRY GIF CAPTURE: " + logMessage);

		if (gifCaptureAction != null)
			gifCaptureAction(logMessage);
	}

	/// <summary>
	/// Draws one right-column box. Failed tests get a 75-pixel red box with room for the
	/// description, others a 20-pixel green one, and completeHeight advances past the box.
	/// </summary>
	private void showCompletedTest(ScriptedTest theTest)
	{
		int height = 20;
		int width = 250;

		int ourX = Screen.width - 210;
		if (theTest.status == ScriptedTestStatus.failed) {
			height = 75;
			GUI.TextArea (new Rect (ourX, this.completeHeight, width, height), theTest.description (), this.failedStyle);
		} else
			GUI.TextArea (new Rect (ourX, this.completeHeight, width, height), theTest.description (), this.passedStyle);
		this.completeHeight += height + 2;
	}

	/// <summary>
	/// Draws the first right-column box with the elapsed time since bootTime and the buildNumber
	/// environment value.
	/// </summary>
	private void showTestBotStatus()
	{
		int height = 20;
		int width = 250;

		int ourX = Screen.width - 210;
		var diff = DateTime.Now - bootTime;
		// The hh specifier is the hours component of the TimeSpan, so days are dropped: 25 hours
		// elapsed shows 01:00:00.
		var timeString = diff.ToString(@"hh\:mm\:ss");

		string buildNumber = EnvironmentController.stringForKey ("buildNumber", null);
		GUI.TextArea (new Rect (ourX, this.completeHeight, width, height), string.Format("Elap:{0} [r:{1}]", timeString, buildNumber), this.runningStyle);
		this.completeHeight += height + 2;	
	}

	/// <summary>
	/// The running test always goes at a fixed spot in the top-left corner and does not touch
	/// completeHeight.
	/// </summary>
	private void showRunningTest(ScriptedTest theTest)
	{
		int height = 20;
		int width = 250;

		int ourX = 10;
		int ourY = 2;

		GUI.TextArea (new Rect (ourX, ourY, width, height), theTest.description (), runningStyle);
	}

	private void resetCountdown()
	{
		this.countDown = 4.5f;
	}

	/// <summary>
	/// Ages the status queue. While messages are waiting the countdown runs, and each expiry
	/// removes the front message and restarts the 4.5-second timer. Example: three messages added
	/// together leave at about 4.5, 9 and 13.5 seconds.
	/// </summary>
	void Update()
	{
		if (this.statusList.Count > 0) {
			this.countDown -= Time.deltaTime;
			if (this.countDown < 0) {
				this.statusList.RemoveAt (0);
				resetCountdown ();
			}
		}
	}

	/// <summary>
	/// Queues a status line. The countdown restarts only when the queue was empty, so a new message
	/// never extends the wait of one already queued.
	/// </summary>
	public void addStatus(string status)
	{
		if (this.statusList.Count == 0)
			this.resetCountdown ();

		this.statusList.Add (status);
	}

	/// <summary>
	/// Registers one level-range test named levels_&lt;start&gt;_&lt;end&gt; in the levels
	/// category.
	/// </summary>
	private void addLevelRangeTest(int start, int end)
	{
		AutotestPlayHighestLevel theTest = new AutotestPlayHighestLevel (start, end);
		ScriptedTest theScript = new ScriptedTest (string.Format ("levels_{0}_{1}", start.ToString (), end.ToString ()), theTest, ScriptedTestCategory.levels);
		this.availableTests.Add (theScript);
	}

	/// <summary>
	/// Delay in seconds used after the throw and interaction steps of the boost tutorials.
	/// </summary>
	float longWait = 20f;

	/// <summary>
	/// Reads minLevel (default 2) and maxLevel (default the environment's testbot maximum level)
	/// into startLevel and endLevel, both through parseInt with 0 as its argument.
	/// </summary>
	private void checkCommandLineLevels()
	{
		// check the command line for a min and max level to play
		string minLevel = AutotestController.findCommandArg ("minLevel", "2");
		string maxLevel = AutotestController.findCommandArg ("maxLevel", EnvironmentController.stringForKey ("max level number for testbot", null));

		this.startLevel = minLevel.parseInt (0);
		this.endLevel = maxLevel.parseInt (0);
	}

	/// <summary>
	/// Builds the test catalogue. It must run before any lookup, which the public entry points
	/// enforce by calling it when hasBooted is false.
	/// </summary>
	public void bootstrap()
	{
		// AutotestController handles the command line before this controller reads its own
		// arguments.
		SingletonMono<AutotestController>.instance.handleAnyCommandLineArgs ();
		// hasBooted is set before fillTestBag runs, which calls availableTestIDs; setting it later
		// would recurse back into bootstrap.
		this.hasBooted = true;
		this.scriptControllerActive = true;
		// Clearing makes a repeated bootstrap rebuild the list instead of duplicating entries.
		this.availableTests.Clear ();

		string rc = AutotestController.findCommandArg ("repeatCount", "2");
		repeatCount = rc.parseInt (0);

		checkCommandLineLevels ();

		// start with ranges of playing levels
		int i = this.startLevel;
		// Splits startLevel..endLevel into consecutive non-overlapping ranges of random length;
		// Random.Range with ints excludes its maximum, so rangeCount is 5 to 14. Example: 2 to 30
		// with draws 7, 14 and 5 gives 2–9, 10–24 and 25–30 (clamped). If endLevel is not above
		// startLevel, no range tests are added.
		while (i < this.endLevel) {
			int rangeCount = UnityEngine.Random.Range (5, 15);

			int end = i + rangeCount;
			if (end > this.endLevel)
				end = this.endLevel;

			this.addLevelRangeTest (i, end);
			// The next range starts one past this range's unclamped end, so no level is in two
			// ranges.
			i += rangeCount + 1;
		} 

		this.loadMapEvents ();
		this.loadDailyChallenge ();
		this.loadThreeStage ();
		this.loadNavTest ();
		this.loadAchievementUITests ();
		this.loadOptionsTest ();
		this.loadFreeGiftTest ();
		this.loadStarChestTest ();
		this.loadMapCraftingTest ();
		this.loadBoostIntroTests ();

		// runTest writes this key every time a test starts. An empty value therefore means no
		// scripted test has ever started with these PlayerPrefs, and onboarding is queued first.
		string lastTest = PlayerPrefs.GetString ("AutotestScriptController_last_test", string.Empty);
		if (lastTest == string.Empty)
			needsOnboarding = true;
		
		// The bag is filled before the five tests below are registered, so proof_bot, get_to_map,
		// play_highest_level, play_onboarding and all_levels are never put in the bag. They run
		// only by name or through runNextTest's random fallback when the bag is empty.
		this.fillTestBag ("any");

		// singular option
		AutotestProofBot theProof = new AutotestProofBot ();
		ScriptedTest proofTheBot = new ScriptedTest ("proof_bot", theProof, ScriptedTestCategory.ui);
		this.availableTests.Add (proofTheBot);

		AutotestGetBackToMap backToMap = new AutotestGetBackToMap ();
		ScriptedTest getBack = new ScriptedTest ("get_to_map", backToMap, ScriptedTestCategory.ui);
		this.availableTests.Add (getBack);

		// GOTO HIGHEST LEVEL
		AutotestPlayHighestLevel highestLevel = new AutotestPlayHighestLevel (-1, -1);
		ScriptedTest highest = new ScriptedTest ("play_highest_level", highestLevel, ScriptedTestCategory.levels);
		this.availableTests.Add (highest);

		// GOTO ONBOARDING
		AutotestOnboarding onboarding = new AutotestOnboarding ();
		ScriptedTest onboard = new ScriptedTest ("play_onboarding", onboarding, ScriptedTestCategory.levels);
		this.availableTests.Add (onboard);

		// GOTO EACH LEVEL
		AutotestPlayHighestLevel allLevels = new AutotestPlayHighestLevel (2, this.endLevel);
		ScriptedTest bubbleThroughAll = new ScriptedTest ("all_levels", allLevels, ScriptedTestCategory.levels);
		this.availableTests.Add (bubbleThroughAll);
	}

	/// <summary>
	/// Fills testBag from the comma-separated test argument when present. Otherwise it filters by
	/// the testCategory argument, parsed case-insensitively: any takes every test registered so
	/// far, while another category takes only its members and caps the run at bag size times
	/// repeatCount.
	/// </summary>
	private void fillTestBag(string defaultCategory = "any")
	{
		string setTests = AutotestController.findCommandArg ("test", string.Empty);
		if (setTests.Length > 0) {
			// Entries are added as written, without trimming, and are not checked against the
			// catalogue. runTest matches them case-insensitively; an unknown ID starts nothing and
			// so schedules no next test.
			string[] theTests = setTests.Split (',');
			this.testBag.AddRange (new List<string> (theTests));
		} else {
			// Enum.Parse throws for a name that is not a ScriptedTestCategory member.
			ScriptedTestCategory theCategory = (ScriptedTestCategory)Enum.Parse (typeof(ScriptedTestCategory), AutotestController.findCommandArg ("testCategory", defaultCategory), true);
			// The any branch returns before maxTestCount is set, so such a run has no count cap.
			if (theCategory == ScriptedTestCategory.any) {
				testBag.AddRange (this.availableTestIDs ());
				return;
			}

			for (int i = 0; i < availableTests.Count; i++)
				if (availableTests [i].category == theCategory)
					testBag.Add (availableTests [i].testID);

			// Example: 6 tests in the chosen category with repeatCount 2 gives 12 counted starts.
			// Onboarding and get_to_map do not count because runNextTest decrements testCount
			// before them.
			maxTestCount = testBag.Count * repeatCount;

			MDebug.LogGreen("MAX TEST COUNT: " + maxTestCount);
			MDebug.LogGreen("testBag.Count: " + testBag.Count);
			MDebug.LogGreen("repeatCount: " + repeatCount);

			// no infinite loops
			testBag.Remove ("all_levels");
		}
	}

	/// <summary>
	/// Runs get_to_map now, because needsToGetBackToMap is forced true, and the named test on the
	/// next runNextTest call, which the coroutine makes when get_to_map completes.
	/// </summary>
	public void onlyRunTest(string testName)
	{
		this.singularTest = testName;
		this.needsOnboarding = false;
		this.needsToGetBackToMap = true;
		this.runNextTest ();
	}

	/// <summary>
	/// Chooses the next test in fixed priority: pending onboarding, then a pending return to the
	/// map, then a singular test, then the bag, then a random registered ID once the bag is empty.
	/// </summary>
	public void runNextTest()
	{
		if (!hasBooted)
			this.bootstrap ();

		if (needsOnboarding) {
			needsOnboarding = false;
			// Onboarding and get_to_map are housekeeping. The decrement cancels the increment
			// runTest makes when it starts them, so they do not use up maxTestCount.
			testCount--;
			this.runTest ("play_onboarding", true);
		} else if (needsToGetBackToMap == true) {
			testCount--;
			this.runTest ("get_to_map", false);
		} else if (singularTest != null) {
			this.runTest (singularTest, true);
			singularTest = null;
			// Pushing testCount to Int32.MaxValue puts it at or above maxTestCount. At most the
			// follow-up get_to_map still starts, and the next counted pick makes runTest end
			// scripted testing.
			testCount = Int32.MaxValue;
		} else if (testBag.Count == 0)
			this.runTest (this.availableTestIDs ().PickRandom (), true);
		else
			this.runTest (this.testBag.Next (), true);
	}

	/// <summary>
	/// Case-insensitive linear search that returns the first match or null.
	/// </summary>
	private ScriptedTest testWithID(string theID)
	{
		for (int i = 0; i < availableTests.Count; i++)
			if (string.Equals (theID, availableTests[i].testID, StringComparison.OrdinalIgnoreCase)) 
				return availableTests[i];

		return null;
	}

	/// <summary>
	/// Starts counted against maxTestCount. runTest adds one per started test and runNextTest
	/// subtracts one before housekeeping tests.
	/// </summary>
	private int testCount = 0;

	/// <summary>
	/// Starts the named test and its stepping coroutine. needsToGetBackToMap is recorded before any
	/// early return, so even a rejected or unknown ID decides whether runNextTest goes back to the
	/// map next.
	/// </summary>
	public void runTest(string scriptName, bool backToMapAfter = false)
	{
		this.needsToGetBackToMap = backToMapAfter;

		if (!hasBooted)
			this.bootstrap ();

		// Once the count cap is reached the controller is switched to mode none. The mode check
		// below then returns; it also returns whenever the mode is already none, which testFail
		// requests too.
		if (testCount >= maxTestCount)
		{
			MDebug.LogGreen("ENDING SCRIPTED TESTING");
			MDebug.LogGreen("MAX TEST COUNT: " + maxTestCount);
			MDebug.LogGreen("testBag.Count: " + testBag.Count);
			MDebug.LogGreen("repeatCount: " + repeatCount);
			SingletonMono<AutotestController>.instance.changeMode(AutotestMode.none);
			
		}

		if (SingletonMono<AutotestController>.instance.mode == AutotestMode.none)
			return;

		// An unknown ID leaves runningTest null and nothing starts, so no coroutine will call
		// runNextTest afterwards.
		this.runningTest = this.testWithID(scriptName);

		if (this.runningTest != null) {
			// A test whose status is already failed is not rerun: tries drops by one and
			// runNextTest picks again. A successful start resets tries to 10, so scripted testing
			// ends after eleven failed picks with no start in between.
			if (this.runningTest.status == ScriptedTestStatus.failed) {
				tries -= 1;
				if (tries < 0) {
					MDebug.LogError ("[SCRIPTED TESTER] Ran out of tests");
					SingletonMono<AutotestController>.instance.changeMode (AutotestMode.none);
				} else {
					this.runNextTest ();
				}
				return;
			}

			addStatus ("[SCRIPTED TESTER] START\n" + this.runningTest.testID);
			AutotestController.logAction ("[SCRIPTED TESTER] START " + this.runningTest.testID);
			// Recording the ID here is what stops bootstrap from queuing onboarding on later runs.
			PlayerPrefs.SetString ("AutotestScriptController_last_test", this.runningTest.testID);
			this.runningTest.start ();
			// Time.timeSinceLevelLoad restarts at each scene load, so elapsed values in failure
			// logs count from the latest load.
			this.startTime = Time.timeSinceLevelLoad;
			tries = 10;
			testCount += 1;
			// Hands stepping to the coroutine overload of runTest, which chains to runNextTest
			// when this test completes.
			this.StartCoroutine (this.runTest ());
		}
	}

	/// <summary>
	/// ID of the current or most recently run test. It is null before any test has started or after
	/// an unknown ID.
	/// </summary>
	public string currentTestID()
	{
		if (this.runningTest == null)
			return null;
		
		return this.runningTest.testID;
	}

	/// <summary>
	/// Steps the current test until isComplete. Each pass checks for exceptions, waits
	/// waitTimeBetweenCommands, holds while a PleaseWaitPanel exists, and skips while
	/// shouldProcessTestScripts is false. It then runs one step and ends the test as a success when
	/// its script reports completion.
	/// </summary>
	private IEnumerator runTest()
	{
		SingletonMono<AutotestController>.instance.changeMode (AutotestMode.scripted);
		SingletonMono<AutotestController>.instance.shouldProcessTestScripts = true;

		int pleaseWaitCount = 0;

		while (!this.runningTest.isComplete ()) {

			// An exception reported by AutotestController fails the test and ends this coroutine
			// at once, skipping the completion wait and the chain to runNextTest.
			if (AutotestController.checkForExceptions ()) {
				this.testFail ("Test threw an exception: " + this.runningTest.testID);
				yield break;
			}

			yield return new WaitForSeconds (this.waitTimeBetweenCommands);

			PleaseWaitPanel wait = FindObjectOfType<PleaseWaitPanel> ();
			if (wait != null) {
				// pleaseWaitCount is checked before it is incremented, so the failure fires on the
				// twelfth consecutive pass that finds the panel, about 14 seconds at the default
				// 1.2-second wait. The loop continues either way and rechecks completion.
				if (pleaseWaitCount > 10)
					this.testFail ("Please wait panel has been up for too long");
				
				pleaseWaitCount += 1;
				continue;
			}
			// Any pass without the panel restarts the count.
			pleaseWaitCount = 0;

			// Clearing this flag pauses stepping; the loop keeps waiting and polling until it is
			// set again.
			if (SingletonMono<AutotestController>.instance.shouldProcessTestScripts == false)
				continue;

			this.processNextStep ();

			// A step that failed the test through setTestError or testFail is not followed by a
			// success check in the same pass.
			if (this.runningTest.status == ScriptedTestStatus.failed)
				continue;

			if (this.runningTest.theTest.testIsComplete () == true) {
				this.testSuccess ();
			}
		}            

		MDebug.LogYellow ("TEST COMPLETE");
		// A fixed 2-second pause separates a finished test from the next one.
		yield return new WaitForSeconds (2f);
		addStatus ("[SCRIPTED TESTER] COMPLETE\n" + this.runningTest.testID);
		this.runNextTest ();
	}

	/// <summary>
	/// Marks the current test failed with a message but does not end it, log, capture or change
	/// mode; the coroutine then skips the success check. Precondition: runningTest must be set,
	/// because it is read here without a null check.
	/// </summary>
	public void setTestError(string theError)
	{
		this.runningTest.error = theError;
		this.runningTest.status = ScriptedTestStatus.failed;
	}

	/// <summary>
	/// Delegates one step to the test's own script; does nothing without a test or once the test
	/// has completed.
	/// </summary>
	private void processNextStep()
	{
		if (this.runningTest == null)
			return;
		
		if (this.runningTest.isComplete ())
			return;
		
		runningTest.theTest.processNextStep ();
	}

	/// <summary>
	/// Seconds since the current test started, measured on the timeSinceLevelLoad clock.
	/// </summary>
	private float secondsSinceTestStart()
	{
		float now = Time.timeSinceLevelLoad;
		return now - this.startTime;
	}

	/// <summary>
	/// Ends the current test as passed; the coroutine calls this when the script reports
	/// completion.
	/// </summary>
	public void testSuccess()
	{
		this.runningTest.end (true);
	}

	/// <summary>
	/// Stores free text on the current test's statusOverride; ignored when no test has run.
	/// </summary>
	public void overrideTestStatus(string newStatus)
	{
		if (this.runningTest == null)
			return;
		
		this.runningTest.statusOverride = newStatus;
	}

	/// <summary>
	/// Ends the current test as failed and stops scripted testing. After recording the error it
	/// logs with the elapsed seconds, triggers gifCapture, requests mode none, and restores the
	/// on-screen GUI and the developer console. Calls with no test are ignored.
	/// </summary>
	public void testFail(string error)
	{
		if (this.runningTest == null)
			return;
		
		this.runningTest.end (false);
		this.runningTest.error = error;
		// N1 gives one decimal place, so 12.34 seconds reads 12.3.
		string elapsed = this.secondsSinceTestStart ().ToString ("N1");
		AutotestController.logActionError ("TEST FAILED: " + this.runningTest.testID + " error:" + error + " " + elapsed);

		MDebug.LogRed("TEST FAILED: " + this.runningTest.testID + " error:" + error + " " + elapsed);
		this.gifCapture ("TEST FAILED: " + this.runningTest.testID + " error:" + error + " " + elapsed);
		SingletonMono<AutotestController>.instance.changeMode (AutotestMode.none);

		// Goes through the singleton instance, which is this same controller.
		SingletonMono<AutotestScriptController>.instance.showGUI = true;
		ReplacementDeveloperConsole.overrideConsole = false;
	}

	/// <summary>
	/// Name of the highest-priority autotest task, which the helpers treat as the current panel;
	/// NOT_FOUND when there is none.
	/// </summary>
	public static string currentPanelName()
	{
		AutotestTask topPriority = SingletonMono<AutotestController>.instance.highestPriorityTask ();
		if (topPriority != null)
			return topPriority.name;
		else
			return "NOT_FOUND";
	}

	/// <summary>
	/// Case-insensitive comparison against currentPanelName.
	/// </summary>
	public static bool isOnRightPanel(string panelName)
	{
		return string.Equals (AutotestScriptController.currentPanelName (), panelName, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// True when the current panel offers an action whose key matches case-insensitively; false
	/// when there is no current panel.
	/// </summary>
	public static bool isActionAvailable(string actionName)
	{
		AutotestTask currentPanel = SingletonMono<AutotestController>.instance.highestPriorityTask ();
		if (currentPanel == null)
			return false;

		List<AutotestAction> actions = currentPanel.actionsAvailable ();
		for (int i = 0; i < actions.Count; i++)
			if (string.Equals (actions [i].key, actionName, StringComparison.OrdinalIgnoreCase)) 
				return true;
		
		return false;
	}

	/// <summary>
	/// tryAction resets this to null before each performAction. Anything that sets it during the
	/// action makes tryAction retry once and then fail.
	/// </summary>
	public string scriptButtonError = null;

	/// <summary>
	/// Runs the action on whatever panel is current, if that panel offers it; true means the action
	/// was dispatched, not that it succeeded.
	/// </summary>
	public static bool attemptActionOnAnyPanel(string actionName)
	{
		MDebug.LogYellow(string.Format("attemptActionOnAnyPanel {0}", actionName));
		MDebug.LogYellow(string.Format("AutotestScriptController.actionIsAvailable(actionName) {0}", AutotestScriptController.actionIsAvailable(actionName)));

		if (AutotestScriptController.actionIsAvailable(actionName)) {
			SingletonMono<AutotestScriptController>.instance.tryAction (AutotestScriptController.currentPanelName (), actionName);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Checks the panel and the action first and returns false without failing the test when either
	/// is missing. Otherwise it dispatches through tryAction, and the given time becomes the next
	/// waitTimeBetweenCommands.
	/// </summary>
	public static bool tryActionOnPanel(string panel, string action, float time = 1f, bool optional = false)
	{
		if (!AutotestScriptController.isOnRightPanel (panel))
			return false;

		if (!AutotestScriptController.isActionAvailable (action))
			return false;

		SingletonMono<AutotestScriptController>.instance.tryAction (new PanelTestAction (panel, action, time, optional));

		return true;
	}

	/// <summary>
	/// Presses a button on the named panel after shortening AutotestController's action interval to
	/// 0.35 seconds. Only the panel is checked; the result does not depend on the button lookup.
	/// </summary>
	public static bool tryButtonOnPanel(string panel, string action, float time = 1f, bool optional = false)
	{
		if (!AutotestScriptController.isOnRightPanel (panel))
			return false;

		AutotestController.resetActionInterval (.35f);

		UnityEngine.UI.Button button = SingletonMono<AutotestController>.instance.getButton (action, false);
		SingletonMono<AutotestController>.instance.pressFingerDownOnButton (button);

		return true;
	}

	/// <summary>
	/// Runs the action's raw delegate with no panel or action lookup, after setting the next wait
	/// and resetting the retry counter.
	/// </summary>
	public void tryRawAction(PanelTestAction theAction)
	{
		this.actionTryCount = 0;
		this.waitTimeBetweenCommands = theAction.timeTillNext;
		theAction.rawAction ();
	}

	/// <summary>
	/// Public entry for one scripted action. It sets the next wait from timeTillNext and resets
	/// actionTryCount, so each action gets its own single retry.
	/// </summary>
	public void tryAction(PanelTestAction theAction)
	{
		this.waitTimeBetweenCommands = theAction.timeTillNext;
		this.actionTryCount = 0;
		if (theAction.isOptional) {
			this.tryActionOptional (theAction.startPanel, theAction.actionName);
			return;
		}
		this.tryAction (theAction.startPanel, theAction.actionName);
	}

	/// <summary>
	/// Forwards to the same private tryAction used for required actions.
	/// </summary>
	private void tryActionOptional(string startPanel, string action)
	{
		this.tryAction (startPanel, action);
	}

	/// <summary>
	/// Retries already made for the current action: 0 allows one more attempt, and 1 means the next
	/// failure fails the test.
	/// </summary>
	private int actionTryCount = 0;

	/// <summary>
	/// Performs the named action on the current panel. A missing task or the wrong panel fails the
	/// test immediately. A missing action, or one that leaves scriptButtonError set, gets one
	/// immediate retry in the same call chain and fails the test on the second attempt.
	/// </summary>
	private void tryAction(string startPanel, string action)
	{
		AutotestTask currentPanel = SingletonMono<AutotestController>.instance.highestPriorityTask ();
		if (currentPanel == null) {
			this.testFail ("There is no autotest task controller here");
			return;
		}

		// Panel names compare case-insensitively.
		if (!string.Equals (currentPanel.name, startPanel, StringComparison.OrdinalIgnoreCase)) {
			this.testFail ("Expected to be on panel: " + startPanel + " instead on panel: " + currentPanel.name);
			return;
		}

		MDebug.LogGreen(string.Format("TRYING ACTION:{0} on {1} actually on: {2}", action, startPanel, currentPanelName()));

		this.scriptButtonError = null;

		List<AutotestAction> actions = currentPanel.actionsAvailable ();
		for (int i = 0; i < actions.Count; i++)
			if (string.Equals (actions [i].key, action, StringComparison.OrdinalIgnoreCase)) {
				actions[i].performAction ();
				// Example: the first attempt sets scriptButtonError, actionTryCount goes from 0 to
				// 1, and tryAction recurses. If the second attempt also sets it, the error text is
				// added to the failure message.
				if (this.scriptButtonError != null) {

					if (this.actionTryCount > 0)
						this.testFail (string.Format("TRYING ACTION:{0} on {1} actually on: {2} {3}", action, startPanel, currentPanelName(), this.scriptButtonError));
					else {
						this.actionTryCount += 1;
						this.tryAction (startPanel, action);
					}

				}
				return;
			}

		// Builds a log listing every available key, each wrapped in > and < on its own line.
		string actionsString = string.Empty;
		for (int i = 0; i < actions.Count; i++)
			actionsString += ">" + actions[i].key + "<\n";

		Debug.Log ("I FOUND THESE ACTIONS: " + actionsString);

		if (this.actionTryCount > 0)
			this.testFail ("Could not find action: >" + action + "< on panel: " + currentPanel.name);
		else {
			this.actionTryCount += 1;
			this.tryAction (startPanel, action);
		}
	}

	/// <summary>
	/// Same lookup as isActionAvailable; attemptActionOnAnyPanel uses this private copy.
	/// </summary>
	private static bool actionIsAvailable(string actionName)
{
		AutotestTask currentPanel = SingletonMono<AutotestController>.instance.highestPriorityTask ();
		if (currentPanel == null)
			return false;

		List<AutotestAction> actions = currentPanel.actionsAvailable ();
		for (int i = 0; i < actions.Count; i++)
			if (string.Equals (actions [i].key, actionName, StringComparison.OrdinalIgnoreCase)) 
				return true;

		return false;
	}

	// SCRIPT UTILITIES

	public static void giveCoins(int amount)
	{
		// Tops coins up to amount and never removes any. Example: 120 coins and amount 500 award
		// 380. With 500 or more coins, or with amount 0 as the achievement tests pass, nothing is
		// awarded.
		int coinCount = PlaytimeOverseer.instance.coinCount;
		int amountToGive = amount - coinCount;
		if (amountToGive > 0)
			AwardPanelController.awardItemNoFanfare ("coins", amountToGive, "testbot", 0);
	}

	/// <summary>
	/// Precondition: each oneStarNextLevel call must raise highestLevelUnlocked, otherwise this
	/// loop never ends.
	/// </summary>
	public static void oneStarToLevel(int level)
	{
		int start = LevelController.instance.highestLevelUnlocked ();
		while (start < level) {
			AutotestScriptController.oneStarNextLevel ();
			start = LevelController.instance.highestLevelUnlocked ();
		}
	}

	/// <summary>
	/// Resets game progress and rebuilds it up to level. It clears the listed controllers and event
	/// state, unlocks three tutorials, calls notificationPermissionWasGiven, and gives each level
	/// from 1 to level-1 at least one star. It then tops up coins, refreshes the map and posts
	/// AchievementsNeedReboot. Example: level 6 completes levels 1 to 5.
	/// </summary>
	public static void setTheStateToLevel(int level, int coins = 500)
	{
		LevelController.instance.clearState ();
		SingletonMono<AchievementController>.instance.clearState ();
		SingletonMono<SegmentController>.instance.clearState ();
		NarrativeController.instance.clearState ();
		SingletonMono<PlaytimeOverseer>.instance.clearState ();
		SingletonMono<CraftingController>.instance.clearState ();
		SingletonMono<PowerupController>.instance.clearState ();
		SingletonMono<SpecialOfferController>.instance.clearState ();
		GameStateController.clearUnlockerState ();
		SingletonMono<EventsController>.instance.unloadActiveEvent ();
		SingletonMono<EventsController>.instance.clearEventState ();
		
		GameStateController.unlockItem (GameStateLocks.firstLevelTutorialComplete);
		GameStateController.unlockItem (GameStateLocks.fastForwardTutorial);
		GameStateController.unlockItem (GameStateLocks.starChestTutorial);

		SingletonMono<LocalNotificationController>.instance.notificationPermissionWasGiven ();

		// Make sure the pleaseWait panel doesn't get launched for this one
		SpecialOfferController.specialOfferWasViewedThisSession ();
		
		// Levels without metadata are skipped, and levels that already have stars are not
		// completed again. The powerup and boost unlock calls still run for every level that has
		// metadata.
		for (int i = 1; i < level; i++) {

			LevelMeta levelMeta = LevelController.instance.levelWithNumber (i);
			if (levelMeta != null) {

				int stars = LevelController.instance.totalStarsEarnedOnLevel (levelMeta.levelNumber);
				if (stars == 0) {
					int score = levelMeta.scoreNeededForStar (1);
					LevelController.instance.levelWasCompleted (levelMeta, score);	
				}

				PowerupController.instance.unlockPowerupsIfRequired (levelMeta.levelNumber);
				PowerupController.instance.debugTryForceUnlockBoost (levelMeta.levelNumber);
			}
		}

		// Defaults to 500; the achievement tests pass 0, so no coins are added for them.
		AutotestScriptController.giveCoins (coins);

		// The map is refreshed once, after all completions.
		MapController.instance.UpdateActiveLevelButtons ();
		MapController.instance.scrollToLevelIndex (level);

		NotificationServer.instance.postNotification ("AchievementsNeedReboot");
	}

	/// <summary>
	/// Completes the highest unlocked level with the score for three stars. A level number without
	/// metadata makes currentLevel null, and the next line then throws. Unlike oneStarNextLevel it
	/// does not refresh the map.
	/// </summary>
	public static void threeStarNextLevel()
	{
		int newLevelNumber = LevelController.instance.highestLevelUnlocked ();
		LevelMeta currentLevel = LevelController.instance.levelWithNumber (newLevelNumber);

		int score = currentLevel.scoreNeededForStar (3);
		LevelController.instance.levelWasCompleted (currentLevel, score);	
	}
	/// <summary>
	/// Completes the highest unlocked level with a one-star score, then refreshes the map and
	/// scrolls it to that level.
	/// </summary>
	public static void oneStarNextLevel()
	{
		int newLevelNumber = LevelController.instance.highestLevelUnlocked ();
		LevelMeta currentLevel = LevelController.instance.levelWithNumber (newLevelNumber);

		int score = currentLevel.scoreNeededForStar (1);
		LevelController.instance.levelWasCompleted (currentLevel, score);	

		MapController.instance.UpdateActiveLevelButtons ();
		MapController.instance.scrollToLevelIndex (newLevelNumber);
	}

	// SCRIPT LOADERS

	private bool isEventATestableMapEvent(TimedEventMeta theEvent)
	{
		// Only events whose otherRewards satisfy CaseInsensitiveContains for sticker are turned
		// into tests.
		return theEvent.otherRewards.CaseInsensitiveContains ("sticker", StringComparison.CurrentCultureIgnoreCase);
	}

	/// <summary>
	/// Registers the three_stage test in the events category.
	/// </summary>
	private void loadThreeStage()
	{
		AutotestPlayThreeStage highest = new AutotestPlayThreeStage ();
		ScriptedTest bubbleThroughAll = new ScriptedTest ("three_stage", highest, ScriptedTestCategory.events);
		this.availableTests.Add (bubbleThroughAll);
	}	

	/// <summary>
	/// Registers the daily_challenge test in the events category.
	/// </summary>
	private void loadDailyChallenge()
	{
		AutotestPlayDailyChallenge highest = new AutotestPlayDailyChallenge ();
		ScriptedTest bubbleThroughAll = new ScriptedTest ("daily_challenge", highest, ScriptedTestCategory.events);
		this.availableTests.Add (bubbleThroughAll);
	}	

	/// <summary>
	/// Registers one map_event_&lt;eventId&gt; test per map-type event with sticker rewards, in the
	/// order allEventIds returns them. The event list is read at bootstrap, so events added later
	/// get no test.
	/// </summary>
	private void loadMapEvents()
	{
		List<string> eventIDs = EventsController.instance.allEventIds ();
		for (int i = 0; i < eventIDs.Count; i++) {
			TimedEventMeta theEvent = EventsController.instance.timedEventMetaWithId (eventIDs [i]);

			if (theEvent.eventType != TimedEventType.map)
				continue;

			if (!this.isEventATestableMapEvent (theEvent))
				continue;

			AutotestPlayHighestMapEventLevel eventTest = new AutotestPlayHighestMapEventLevel (theEvent.eventId);
			ScriptedTest singleMapEventTest = new ScriptedTest (string.Format("map_event_{0}", theEvent.eventId), eventTest, ScriptedTestCategory.events);
			this.availableTests.Add (singleMapEventTest);
		}
	}	

	/// <summary>
	/// Same filter as loadMapEvents but for threeStage events; these tests use the same map_event_
	/// ID prefix and test class.
	/// </summary>
	private void loadThreeStageEvents()
	{
		List<string> eventIDs = EventsController.instance.allEventIds ();
		for (int i = 0; i < eventIDs.Count; i++) {
			TimedEventMeta theEvent = EventsController.instance.timedEventMetaWithId (eventIDs [i]);

			if (theEvent.eventType != TimedEventType.threeStage)
				continue;

			if (!this.isEventATestableMapEvent (theEvent))
				continue;

			AutotestPlayHighestMapEventLevel eventTest = new AutotestPlayHighestMapEventLevel (theEvent.eventId);
			ScriptedTest singleMapEventTest = new ScriptedTest (string.Format("map_event_{0}", theEvent.eventId), eventTest, ScriptedTestCategory.events);
			this.availableTests.Add (singleMapEventTest);
		}
	}	

	/// <summary>
	/// Route through the main navigation buttons, starting and ending on mapPanel, after resetting
	/// the game to the later of two environment levels.
	/// </summary>
	private void loadNavTest()
	{
		AutotestActionList navTest = new AutotestActionList ();
		navTest.addAction ("mapPanel", 1.5f, () => {
			// Read when the step runs, not at bootstrap. Example: ingredients after 12 and map
			// events at 8 set the state to level 12, while 5 and 8 give 8.
			int unlockMapEventsLevel = EnvironmentController.intForKey ("unlock map events at level", 0);
			int dropIngredientAfterLevel = EnvironmentController.intForKey ("drop ingredients after level", 0);
			if (dropIngredientAfterLevel < unlockMapEventsLevel)
				dropIngredientAfterLevel = unlockMapEventsLevel;
			setTheStateToLevel (dropIngredientAfterLevel, 500);
		});
		navTest.addAction ("mapPanel", "[CraftingButton]", 1.5f);
		navTest.addAction ("craftingPanel", "[IngredientsButton]", 1.5f);
		navTest.addAction ("craftingPanel", "[patternsButton]", 1.5f);
		navTest.addAction ("craftingPanel", "[shopButton]", 1.5f);
		navTest.addAction ("shopPanel", "[mapButton]", 1.5f);
		navTest.addAction ("mapPanel", "[progressButton]", 1.5f);
		navTest.addAction ("progressPanel", "[CollectablesButton]", 1.5f);
		navTest.addAction ("progressPanel", "[achievementsButton]", 1.5f);
		navTest.addAction ("progressPanel", "[eventsButton]", 1.5f);
		navTest.addAction ("eventsListPanel", "[mapButton]", 1.5f);

		ScriptedTest navScript = new ScriptedTest ("nav_buttons", navTest, ScriptedTestCategory.ui);
		this.availableTests.Add (navScript);
	}

	/// <summary>
	/// Presses music, sound and shakey twice each, then opens and closes the credits.
	/// </summary>
	private void loadOptionsTest()
	{
		AutotestActionList optionsTest = new AutotestActionList ();
		optionsTest.addAction ("mapPanel", "[OptionsButton]", 1.5f);
		optionsTest.addAction ("optionsMenu", "[musicButton]", 1.5f);
		optionsTest.addAction ("optionsMenu", "[soundButton]", 1.5f);
		optionsTest.addAction ("optionsMenu", "[shakey]", 1.5f);
		optionsTest.addAction ("optionsMenu", "[musicButton]", 1.5f);
		optionsTest.addAction ("optionsMenu", "[soundButton]", 1.5f);
		optionsTest.addAction ("optionsMenu", "[shakey]", 1.5f);
		optionsTest.addAction ("optionsMenu", "[credits]", 1.5f);
		optionsTest.addAction ("Credits", "[CloseButton]", 1.5f);

		ScriptedTest getTheStarChest = new ScriptedTest ("options_panel", optionsTest, ScriptedTestCategory.ui);
		this.availableTests.Add (getTheStarChest);
	}

	/// <summary>
	/// Reaches the star chest: resets to a random level 3 to 9 and awards 21 to 26 stars (int
	/// Random.Range excludes the maximum). It then visits the progress panel and back, and opens
	/// and claims the chest from the map display.
	/// </summary>
	private void loadStarChestTest()
	{
		AutotestActionList starChestTest = new AutotestActionList ();
		starChestTest.addAction ("mapPanel", 2.0f, () => {
			int level = UnityEngine.Random.Range (3, 10);
			setTheStateToLevel (level, 500);
		});
		starChestTest.addAction ("mapPanel", "[OptionsButton]", 1.5f);
		starChestTest.addAction ("optionsMenu", 2.0f, () => {
			int starCountOffset = UnityEngine.Random.Range (21, 27);
			PlaytimeOverseer.instance.awardStars (starCountOffset, "testbot");
		});
		starChestTest.addAction ("optionsMenu", "[CloseButton]", 1.5f);
		starChestTest.addAction ("mapPanel", "[progressButton]", 3f);
		starChestTest.addAction ("progressPanel", "[mapButton]", 3f);
		starChestTest.addAction ("mapPanel", "[HasEnoughStarsDisplay]", 1.5f);
		starChestTest.addAction ("ChestOpenPanel", "[openButton]", 4f);
		starChestTest.addAction ("ChestOpenPanel", "[claimButton]", 4f);

		ScriptedTest getTheStarChest = new ScriptedTest ("star_chest", starChestTest, ScriptedTestCategory.ui);
		this.availableTests.Add (getTheStarChest);
	}

	private void loadFreeGiftTest()
	{
		AutotestActionList freeGiftTest = new AutotestActionList ();

		// Picks one of crates 0 to 8. A false return from tryActionOnPanel means the free gift
		// panel or that crate action was not current, and the test is marked failed through
		// setTestError.
		Action openCrate = () => {
			int index = UnityEngine.Random.Range (0, 9);
			string crateButton = string.Format ("[CrateButton{0}]", index);

			if (AutotestScriptController.tryActionOnPanel ("freeGiftPanel", crateButton))
				return;

			SingletonMono<AutotestScriptController>.instance.setTestError(string.Format("[free_gift] trying to press {0}, but cant seem to press the button!", crateButton));
		};

		freeGiftTest.addAction ("mapPanel", 2f, () => {
			int level = EnvironmentController.intForKey ("free gift after level", 0);
			setTheStateToLevel (level, 500);
		});
		freeGiftTest.addAction ("mapPanel", "[OptionsButton]", 2);
		freeGiftTest.addAction ("optionsMenu", 2f, () => {
			FreeStuffButton.resetFreeGift();
		});
		freeGiftTest.addAction ("optionsMenu", "[CloseButton]", 2);

		// The environment flag and tapOnAdOffers are read when bootstrap builds the list, so
		// changing them later does not alter this test. With video required, the crate is opened
		// but no claim step follows.
		if (EnvironmentController.boolForKey ("free gift requires video", false)) {
			freeGiftTest.addAction ("mapPanel", "[freeGiftButtonWAd]", 5);
			freeGiftTest.addAction ("freeGiftPanel", 2f, openCrate);
		} else {
			freeGiftTest.addAction ("mapPanel", "[freeGiftButton]", 2);
			freeGiftTest.addAction ("freeGiftPanel", 2f, openCrate);
			freeGiftTest.addAction ("freeGiftPanel", "[claimButton]", 4);

			if (SingletonMono<AutotestController>.instance.tapOnAdOffers) {
				freeGiftTest.addAction ("freeGiftPanel", "[DoubleFreeWithAd]", 5);
				freeGiftTest.addAction ("freeGiftPanel", 2f, openCrate);
				freeGiftTest.addAction ("freeGiftPanel", "[claimButton]", 4);
			}
		}
		// Every variant ends by closing the free gift panel.
		freeGiftTest.addAction ("freeGiftPanel", "[CloseButton]", 2);
		ScriptedTest getFreeGift = new ScriptedTest ("free_gift", freeGiftTest, ScriptedTestCategory.ui);
		this.availableTests.Add (getFreeGift);
	}

	private void loadBoostIntroTests()
	{
		// overview of the boosts
		this.loadBounceVisionIntroTest ();
		this.loadBombIntroTest ();
		this.loadSuperPiffleIntroTest ();
		this.loadFreezeIntroTest ();
		this.loadCanOfPifflesIntroTest ();
		this.loadShuffleIntroTest ();
		this.loadMalletIntroTest ();
	}

	/// <summary>
	/// Tutorial flow for bounce vision. It resets to level 6, opens the map chest before that level
	/// and then the level itself, claims the powerup, plays one throw, checks that bounce vision
	/// was granted, and quits back to the map.
	/// </summary>
	private void loadBounceVisionIntroTest()
	{
		AutotestActionList theTest = new AutotestActionList ();
		float actionTime = 2f;
		int bvUnlock = 6;

		// trigger the bv unlock
		theTest.addAction ("mapPanel", "[OptionsButton]", 1);
		theTest.addAction ("optionsMenu", .5f, () => {
			setTheStateToLevel(bvUnlock, 500);
			LifeController.refillLives();
		});
		theTest.addAction ("optionsMenu", "[CloseButton]", 3);
		// The chest button uses the level before the unlock, so bvUnlock 6 targets
		// MapChestButton-[5].
		theTest.addAction ("mapPanel", string.Format("MapChestButton-[{0}]", (bvUnlock - 1).ToString()), actionTime * 2f);
		theTest.addAction ("ChestOpenPanel", "[openButton]", actionTime * 2f);
		theTest.addAction ("ChestOpenPanel", "[claimButton]", actionTime);
		theTest.addAction ("mapPanel", string.Format("LevelButton-[{0}]", bvUnlock.ToString()), 2);
		theTest.addAction ("ClaimPowerupPanel", "[claimButton]", 2);
		theTest.addAction ("PlayfieldHighlightPanel", "continue", 2);
		theTest.addAction ("LevelDetailPanel", "[playButton]", 8);
		// longWait gives the throw 20 seconds before the next step.
		theTest.addAction ("GameViewDelegate", "AutoThrowSingle", this.longWait);
		theTest.addAction ("GameViewDelegate", .5f, () => {
			if (!SingletonMono<PlaytimeOverseer>.instance.hasBounceVision)
				this.testFail("equipped bounce vision but then did not get it");
		});
		theTest.addAction ("GameViewDelegate", "[pauseButton]", 1);
		theTest.addAction ("PausePanel", "[MenuButton_mainmenu]", 1);
		theTest.addAction ("AreYouSure", "[yes]", 1f);

		ScriptedTest boostIntro = new ScriptedTest ("boost_intro", theTest, ScriptedTestCategory.ui);
		this.availableTests.Add (boostIntro);
	}

	/// <summary>
	/// Bomb tutorial at level 10. It grants 3 bounce vision and marks that callout seen before
	/// playing, then expects exactly 4 bombs after the claim.
	/// </summary>
	private void loadBombIntroTest()
	{
		AutotestActionList theTest = new AutotestActionList ();
		int itemUnlock = 10;

		// trigger the unlock
		theTest.addAction ("mapPanel", "[OptionsButton]", 1);

		theTest.addAction ("optionsMenu", .5f, () => {
			setTheStateToLevel(itemUnlock, 500);
			LifeController.refillLives();
			AwardPanelController.awardItemNoFanfare ("bounceVision", 3, "fake", 0);
			PowerupController.instance.boostCalloutSeen (BoostType.bounceVision);
		});
		theTest.addAction ("optionsMenu", "[CloseButton]", 3);
		theTest.addAction ("mapPanel", string.Format("LevelButton-[{0}]", itemUnlock.ToString()), 2);
		theTest.addAction ("LevelDetailPanel", "[boostVisionButton]", 2);
		theTest.addAction ("LevelDetailPanel", "[playButton]", 8);
		theTest.addAction ("ClaimPowerupPanel", "[claimButton]", 2);
		theTest.addAction ("PlayfieldHighlightPanel", "continue", 2);
		theTest.addAction ("InteractionPanel", "AutoThrowSingle", this.longWait);
		theTest.addAction ("GameViewDelegate", .5f, () => {
			PowerupController powerupController = SingletonMono<PowerupController>.instance;
			PowerupMeta bombPowerup = powerupController.getPowerup ("bomb", false);
			int bombCount = bombPowerup.currentCount;
			if (bombCount != 4)
				this.testFail ("Did not get the expected number of bombs");
		});
		theTest.addAction ("GameViewDelegate", "[pauseButton]", 1);
		theTest.addAction ("PausePanel", "[MenuButton_mainmenu]", 1);
		theTest.addAction ("AreYouSure", "[yes]", 1f);

		ScriptedTest boostIntro = new ScriptedTest ("bomb_intro", theTest, ScriptedTestCategory.ui);
		this.availableTests.Add (boostIntro);
	}

	/// <summary>
	/// Mallet tutorial at level 22. It grants 3 each of bounce vision, bomb and super piffle with
	/// callouts seen, picks an interaction point and expects exactly 4 mallets, then uses a bomb
	/// before quitting.
	/// </summary>
	private void loadMalletIntroTest()
	{
		AutotestActionList theTest = new AutotestActionList ();
		int itemUnlock = 22;

		// trigger the unlock
		theTest.addAction ("mapPanel", "[OptionsButton]", 1);
		theTest.addAction ("optionsMenu", .5f, () => {
			setTheStateToLevel(itemUnlock, 500);
			LifeController.refillLives();
			AwardPanelController.awardItemNoFanfare ("bounceVision", 3, "fake", 0);
			PowerupController.instance.boostCalloutSeen (BoostType.bounceVision);

			AwardPanelController.awardItemNoFanfare ("bomb", 3, "fake", 0);
			PowerupController.instance.powerupCalloutSeen ("bomb");

			AwardPanelController.awardItemNoFanfare ("superPiffle", 3, "fake", 0);
			PowerupController.instance.boostCalloutSeen (BoostType.superPiffle);
		});
		theTest.addAction ("optionsMenu", "[CloseButton]", 3);
		theTest.addAction ("mapPanel", string.Format("LevelButton-[{0}]", itemUnlock.ToString()), 2);
		theTest.addAction ("LevelDetailPanel", "[boostVisionButton]", 2);
		theTest.addAction ("LevelDetailPanel", "[superPiffleButton]", 2);
		theTest.addAction ("LevelDetailPanel", "[playButton]", 8);
		theTest.addAction ("ClaimPowerupPanel", "[claimButton]", 2);
		theTest.addAction ("PlayfieldHighlightPanel", "continue", 2);
		theTest.addAction ("InteractionPanel", "pickInteractionPoint", 6);
		theTest.addAction ("GameViewDelegate", .5f, () => {
				PowerupController powerupController = SingletonMono<PowerupController>.instance;
			PowerupMeta malletPowerup = powerupController.getPowerup ("mallet", false);
			int malletCount = malletPowerup.currentCount;
			if (malletCount != 4)
				this.testFail ("Did not get the expected number of mallets");
		});
		theTest.addAction ("GameViewDelegate", "[bomb]", 2);
		theTest.addAction ("InteractionPanel", "AutoThrowSingle", this.longWait);
		theTest.addAction ("GameViewDelegate", "[pauseButton]", 1);
		theTest.addAction ("PausePanel", "[MenuButton_mainmenu]", 1);
		theTest.addAction ("AreYouSure", "[yes]", 1f);

		ScriptedTest boostIntro = new ScriptedTest ("mallet_intro", theTest, ScriptedTestCategory.ui);
		this.availableTests.Add (boostIntro);
	}

	/// <summary>
	/// Freeze tutorial at level 26. It also grants mallets, throws twice and expects exactly 4
	/// freezes, then uses a bomb and a mallet.
	/// </summary>
	private void loadFreezeIntroTest()
	{
		AutotestActionList theTest = new AutotestActionList ();
		int itemUnlock = 26;

		// trigger the unlock
		theTest.addAction ("mapPanel", "[OptionsButton]", 1);
		theTest.addAction ("optionsMenu", .5f, () => {
			setTheStateToLevel(itemUnlock, 500);
			LifeController.refillLives();
			AwardPanelController.awardItemNoFanfare ("bounceVision", 3, "fake", 0);
			PowerupController.instance.boostCalloutSeen (BoostType.bounceVision);

			AwardPanelController.awardItemNoFanfare ("bomb", 3, "fake", 0);
			PowerupController.instance.powerupCalloutSeen ("bomb");

			AwardPanelController.awardItemNoFanfare ("mallet", 3, "fake", 0);
			PowerupController.instance.powerupCalloutSeen ("mallet");

			AwardPanelController.awardItemNoFanfare ("superPiffle", 3, "fake", 0);
			PowerupController.instance.boostCalloutSeen (BoostType.superPiffle);
		});
		theTest.addAction ("optionsMenu", "[CloseButton]", 3);
		theTest.addAction ("mapPanel", string.Format("LevelButton-[{0}]", itemUnlock.ToString()), 2);
		theTest.addAction ("LevelDetailPanel", "[boostVisionButton]", 2);
		theTest.addAction ("LevelDetailPanel", "[superPiffleButton]", 2);
		theTest.addAction ("LevelDetailPanel", "[playButton]", 8);
		theTest.addAction ("ClaimPowerupPanel", "[claimButton]", 2);
		theTest.addAction ("PlayfieldHighlightPanel", "continue", 2);
		theTest.addAction ("GameViewDelegate", "AutoThrowSingle", this.longWait);
		theTest.addAction ("GameViewDelegate", "AutoThrowSingle", this.longWait);
		theTest.addAction ("GameViewDelegate", .5f, () => {
				PowerupController powerupController = SingletonMono<PowerupController>.instance;
			PowerupMeta freezePowerup = powerupController.getPowerup ("freeze", false);
			int freezeCount = freezePowerup.currentCount;
			if (freezeCount != 4)
				this.testFail ("Did not get the expected number of freezes");
		});
		theTest.addAction ("GameViewDelegate", "[bomb]", 2);
		theTest.addAction ("InteractionPanel", "AutoThrowSingle", this.longWait);
		theTest.addAction ("GameViewDelegate", "[mallet]", 2);
		theTest.addAction ("InteractionPanel", "pickInteractionPoint", this.longWait);
		theTest.addAction ("GameViewDelegate", "[pauseButton]", 1);
		theTest.addAction ("PausePanel", "[MenuButton_mainmenu]", 1);
		theTest.addAction ("AreYouSure", "[yes]", 1f);

		ScriptedTest boostIntro = new ScriptedTest ("freeze_intro", theTest, ScriptedTestCategory.ui);
		this.availableTests.Add (boostIntro);
	}

	/// <summary>
	/// Shuffler tutorial at level 34. It grants 3 of every earlier item, including freeze and can
	/// of piffles, equips three boosts and expects exactly 4 shufflers, then uses bomb, freeze and
	/// mallet.
	/// </summary>
	private void loadShuffleIntroTest()
	{
		AutotestActionList theTest = new AutotestActionList ();
		int itemUnlock = 34;

		// trigger the unlock
		theTest.addAction ("mapPanel", "[OptionsButton]", 1);
		theTest.addAction ("optionsMenu", .5f, () => {
			setTheStateToLevel(itemUnlock, 500);
			LifeController.refillLives();
			AwardPanelController.awardItemNoFanfare ("bounceVision", 3, "fake", 0);
			PowerupController.instance.boostCalloutSeen (BoostType.bounceVision);

			AwardPanelController.awardItemNoFanfare ("bomb", 3, "fake", 0);
			PowerupController.instance.powerupCalloutSeen ("bomb");

			AwardPanelController.awardItemNoFanfare ("mallet", 3, "fake", 0);
			PowerupController.instance.powerupCalloutSeen ("mallet");

			AwardPanelController.awardItemNoFanfare ("freeze", 3, "fake", 0);
			PowerupController.instance.powerupCalloutSeen ("freeze");

			AwardPanelController.awardItemNoFanfare ("superPiffle", 3, "fake", 0);
			PowerupController.instance.boostCalloutSeen (BoostType.superPiffle);

			AwardPanelController.awardItemNoFanfare ("canOfPiffles", 3, "fake", 0);
			PowerupController.instance.boostCalloutSeen (BoostType.canOfPiffles);
		});
		theTest.addAction ("optionsMenu", "[CloseButton]", 3);
		theTest.addAction ("mapPanel", string.Format("LevelButton-[{0}]", itemUnlock.ToString()), 2);
		theTest.addAction ("LevelDetailPanel", "[boostVisionButton]", 2);
		theTest.addAction ("LevelDetailPanel", "[superPiffleButton]", 2);
		theTest.addAction ("LevelDetailPanel", "[piffleCanButton]", 2);
		theTest.addAction ("LevelDetailPanel", "[playButton]", 8);
		theTest.addAction ("ClaimPowerupPanel", "[claimButton]", 2);
		theTest.addAction ("PlayfieldHighlightPanel", "continue", 2);
		theTest.addAction ("GameViewDelegate", "AutoThrowSingle", this.longWait);
		theTest.addAction ("GameViewDelegate", .5f, () => {
				PowerupController powerupController = SingletonMono<PowerupController>.instance;
			PowerupMeta shufflerPowerup = powerupController.getPowerup ("shuffler", false);
			int shufflerCount = shufflerPowerup.currentCount;
			if (shufflerCount != 4)
				this.testFail ("Did not get the expected number of freezes");
		});
		theTest.addAction ("GameViewDelegate", "[bomb]", 2);
		theTest.addAction ("InteractionPanel", "AutoThrowSingle", this.longWait);
		theTest.addAction ("GameViewDelegate", "[freeze]", 2);
		theTest.addAction ("GameViewDelegate", "AutoThrowSingle", this.longWait);
		theTest.addAction ("GameViewDelegate", "AutoThrowSingle", this.longWait);
		theTest.addAction ("GameViewDelegate", "[mallet]", 2);
		theTest.addAction ("InteractionPanel", "pickInteractionPoint", this.longWait);
		theTest.addAction ("GameViewDelegate", "[pauseButton]", 1);
		theTest.addAction ("PausePanel", "[MenuButton_mainmenu]", 1);
		theTest.addAction ("AreYouSure", "[yes]", 1f);

		ScriptedTest boostIntro = new ScriptedTest ("shuffler_intro", theTest, ScriptedTestCategory.ui);
		this.availableTests.Add (boostIntro);
	}

	/// <summary>
	/// Super piffle tutorial at level 15. Here the powerup claim comes before the level detail
	/// panel, and the check expects exactly 4 super piffles and prints the count it found.
	/// </summary>
	private void loadSuperPiffleIntroTest()
	{
		AutotestActionList theTest = new AutotestActionList ();
		int itemUnlock = 15;

		// trigger the unlock
		theTest.addAction ("mapPanel", "[OptionsButton]", 1);
		theTest.addAction ("optionsMenu", .5f, () => {
			setTheStateToLevel(itemUnlock, 500);
			LifeController.refillLives();
			AwardPanelController.awardItemNoFanfare ("bounceVision", 3, "fake", 0);
			PowerupController.instance.boostCalloutSeen (BoostType.bounceVision);

			AwardPanelController.awardItemNoFanfare ("bomb", 3, "fake", 0);
			PowerupController.instance.powerupCalloutSeen ("bomb");

			AwardPanelController.awardItemNoFanfare ("mallet", 3, "fake", 0);
			PowerupController.instance.powerupCalloutSeen ("mallet");
		});
		theTest.addAction ("optionsMenu", "[CloseButton]", 3);
		theTest.addAction ("mapPanel", string.Format("LevelButton-[{0}]", itemUnlock.ToString()), 2);
		theTest.addAction ("ClaimPowerupPanel", "[claimButton]", 2);
		theTest.addAction ("PlayfieldHighlightPanel", "continue", 2);
		theTest.addAction ("LevelDetailPanel", "[boostVisionButton]", 2);
		theTest.addAction ("LevelDetailPanel", "[playButton]", 8);
		theTest.addAction ("PlayfieldHighlightPanel", "continue", 3);

		theTest.addAction ("GameViewDelegate", "AutoThrowSingle", this.longWait);
		theTest.addAction ("PlayfieldHighlightPanel", "continue", 3);
		theTest.addAction ("GameViewDelegate", .5f, () => {
			if (SingletonMono<PowerupController>.instance.boostWithType (BoostType.superPiffle).currentCount != 4)
				this.testFail ("Did not get the expected number of super piffles [4] " + SingletonMono<PowerupController>.instance.boostWithType (BoostType.superPiffle).currentCount);
		});
		theTest.addAction ("GameViewDelegate", "[bomb]", 2);
		theTest.addAction ("InteractionPanel", "AutoThrowSingle", this.longWait);
		theTest.addAction ("GameViewDelegate", "[mallet]", 2);
		theTest.addAction ("InteractionPanel", "pickInteractionPoint", this.longWait);
		theTest.addAction ("GameViewDelegate", "[pauseButton]", 1);
		theTest.addAction ("PausePanel", "[MenuButton_mainmenu]", 1);
		theTest.addAction ("AreYouSure", "[yes]", 1f);

		ScriptedTest boostIntro = new ScriptedTest ("superpiffle_intro", theTest, ScriptedTestCategory.ui);
		this.availableTests.Add (boostIntro);
	}

	/// <summary>
	/// Can of piffles tutorial at level 28. It expects exactly 4 cans after one throw, then uses
	/// freeze, bomb and mallet.
	/// </summary>
	private void loadCanOfPifflesIntroTest()
	{
		AutotestActionList theTest = new AutotestActionList ();
		int itemUnlock = 28;

		// trigger the unlock
		theTest.addAction ("mapPanel", "[OptionsButton]", 1);
		theTest.addAction ("optionsMenu", .5f, () => {
			setTheStateToLevel(itemUnlock, 500);
			LifeController.refillLives();
			AwardPanelController.awardItemNoFanfare ("bounceVision", 3, "fake", 0);
			PowerupController.instance.boostCalloutSeen (BoostType.bounceVision);

			AwardPanelController.awardItemNoFanfare ("bomb", 3, "fake", 0);
			PowerupController.instance.powerupCalloutSeen ("bomb");

			AwardPanelController.awardItemNoFanfare ("superPiffle", 3, "fake", 0);
			PowerupController.instance.boostCalloutSeen (BoostType.superPiffle);

			AwardPanelController.awardItemNoFanfare ("mallet", 3, "fake", 0);
			PowerupController.instance.powerupCalloutSeen ("mallet");

			AwardPanelController.awardItemNoFanfare ("freeze", 3, "fake", 0);
			PowerupController.instance.powerupCalloutSeen ("freeze");
		});
		theTest.addAction ("optionsMenu", "[CloseButton]", 3);
		theTest.addAction ("mapPanel", string.Format("LevelButton-[{0}]", itemUnlock.ToString()), 2);
		theTest.addAction ("ClaimPowerupPanel", "[claimButton]", 2);
		theTest.addAction ("PlayfieldHighlightPanel", "continue", 2);
		theTest.addAction ("LevelDetailPanel", "[boostVisionButton]", 2);
		theTest.addAction ("LevelDetailPanel", "[superPiffleButton]", 2);
		theTest.addAction ("LevelDetailPanel", "[playButton]", 8);
		theTest.addAction ("GameViewDelegate", "AutoThrowSingle", this.longWait);
		theTest.addAction ("GameViewDelegate", .5f, () => {
			if (SingletonMono<PowerupController>.instance.boostWithType (BoostType.canOfPiffles).currentCount != 4)
				this.testFail ("Did not get the expected number of canOfPiffles");
		});
		theTest.addAction ("GameViewDelegate", "[freeze]", 2);
		theTest.addAction ("GameViewDelegate", "AutoThrowSingle", this.longWait);
		theTest.addAction ("GameViewDelegate", "AutoThrowSingle", this.longWait);
		theTest.addAction ("GameViewDelegate", "[bomb]", 2);
		theTest.addAction ("InteractionPanel", "AutoThrowSingle", this.longWait);
		theTest.addAction ("GameViewDelegate", "[mallet]", 2);
		theTest.addAction ("InteractionPanel", "pickInteractionPoint", this.longWait);
		theTest.addAction ("GameViewDelegate", "[pauseButton]", 1);
		theTest.addAction ("PausePanel", "[MenuButton_mainmenu]", 1);
		theTest.addAction ("AreYouSure", "[yes]", 1f);

		ScriptedTest boostIntro = new ScriptedTest ("canofpiffles_intro", theTest, ScriptedTestCategory.ui);
		this.availableTests.Add (boostIntro);
	}

	/// <summary>
	/// Crafting path on the map. It resets to level 11 and views the level 10 narrative, then stars
	/// through to 19 and opens the level 18 chest for the crafting intro. Next it goes to 29 for
	/// the level 28 chest and to 31 for the level 30 narrative and pattern unlock, creates a
	/// pattern and revisits the narrative.
	/// </summary>
	private void loadMapCraftingTest()
	{
		AutotestActionList theTest = new AutotestActionList ();
		float actionTime = 2f;
		int firstChestAtLevel = 18;
		int secondChest = 28;
		int firstNarrative = 10;
		int secondNarrative = 30;

		// trigger the unlock
		theTest.addAction ("mapPanel", "[OptionsButton]", 1);
		theTest.addAction ("optionsMenu", .5f, () => {
			// Setting the state to firstNarrative + 1 completes levels 1 to 10.
			setTheStateToLevel(firstNarrative + 1, 500);
		});

		theTest.addAction ("optionsMenu", "[CloseButton]", 3);

		theTest.addAction ("mapPanel", string.Format("MapNarrativeButton-[{0}]", firstNarrative.ToString()), 25);
		theTest.addAction ("NarrativeChatPanel", "[ContinueButton]", 1);
		theTest.addAction ("SelfieAwardPanel", "[SelfieAwardPanel]", actionTime);

		theTest.addAction ("mapPanel", "[OptionsButton]", 1);
		theTest.addAction ("optionsMenu", .5f, () => {
			// oneStarToLevel(19) stars each next level until 19 is the highest unlocked, so the
			// level 18 chest is reachable.
			oneStarToLevel (firstChestAtLevel + 1);
		});

		theTest.addAction ("optionsMenu", "[CloseButton]", 3);

		theTest.addAction ("mapPanel", string.Format("MapChestButton-[{0}]", firstChestAtLevel.ToString()), actionTime * 2f);
		theTest.addAction ("ChestOpenPanel", "[openButton]", actionTime * 2f);
		theTest.addAction ("ChestOpenPanel", "[claimButton]", actionTime);

		theTest.addAction ("craftingIntroPanel", "[ContinueButton]", actionTime);
		theTest.addAction ("PlayfieldHighlightPanel", "continue", actionTime);
		theTest.addAction ("PlayfieldHighlightPanel", "continue", actionTime);

		theTest.addAction ("craftingPanel", .5f, () => {
			oneStarToLevel (secondChest + 1);
		});
		theTest.addAction ("craftingPanel", "[mapButton]", 3);
		theTest.addAction ("mapPanel", string.Format("MapChestButton-[{0}]", secondChest.ToString()), actionTime * 2f);
		theTest.addAction ("ChestOpenPanel", "[openButton]", actionTime * 2f);
		theTest.addAction ("ChestOpenPanel", "[claimButton]", actionTime);

		theTest.addAction ("mapPanel", "[OptionsButton]", 1);
		theTest.addAction ("optionsMenu", .5f, () => {
			oneStarToLevel (secondNarrative + 1);
		});
		theTest.addAction ("optionsMenu", "[CloseButton]", 3);

		theTest.addAction ("mapPanel", string.Format("MapNarrativeButton-[{0}]", secondNarrative.ToString()), 30);
		theTest.addAction ("NarrativeChatPanel", "[ContinueButton]", 1);
		theTest.addAction ("SelfieAwardPanel", "[SelfieAwardPanel]", actionTime);

		theTest.addAction ("CraftingPatternUnlockPanel", "[ClaimButton]", actionTime);
		theTest.addAction ("PlayfieldHighlightPanel", "continue", actionTime);
		theTest.addAction ("PatternCreatePanel", "[YesButton]", actionTime * 3f);
		theTest.addAction ("craftingPanel", "[mapButton]", actionTime);
		theTest.addAction ("mapPanel", string.Format("MapNarrativeButton-[{0}]", secondNarrative.ToString()), actionTime);
		theTest.addAction ("NarrativeChatPanel", "[ContinueButton]", actionTime);

		ScriptedTest getTheStarChest = new ScriptedTest ("map_crafting", theTest, ScriptedTestCategory.ui);
		this.availableTests.Add (getTheStarChest);
	}

	/// <summary>
	/// Each loader registers achievement tests through loadAchievementTester, and each test ID
	/// drops the piffle_ prefix: piffle_achievement_blocks becomes achievement_blocks.
	/// </summary>
	private void loadAchievementUITests()
	{
		this.loadBlockCountTests ();
		this.loadBlockRowTests ();
		this.loadThreeStarTests ();
		this.loadPowerupTests ();
		this.loadBoostTests ();
		this.loadCollectionTests ();
		this.loadObjectiveTests ();
	}

	private void loadBlockCountTests()
	{
		// Each increment posts one BlockWasDestroyed with no block; the setup resets to level 5
		// with no coin top-up.
		this.loadAchievementTester ("piffle_achievement_blocks", () => {
			NotificationServer.instance.postNotification ("BlockWasDestroyed", null);
		}, () => {
			setTheStateToLevel (5, 0);
		});
	}

	private void loadBlockRowTests()
	{
		this.loadAchievementTester ("piffle_achievement_rows", () => {
			NotificationServer.instance.postNotification ("ClearedSolidRowCountChanged", 1);
		}, () => {
			setTheStateToLevel (5, 0);
		});
	}

	private void loadThreeStarTests()
	{
		this.loadAchievementTester ("piffle_achievement_stars", () => {
			AutotestScriptController.threeStarNextLevel ();
		}, () => {
			setTheStateToLevel (5, 0);
		});
	}

	private void loadPowerupTests()
	{
		// Shared setup for the four powerup achievements: reset to level 15 without a coin top-up.
		Action gotToTheMap = () => {
			setTheStateToLevel (15, 0);
		};
		this.loadAchievementTester ("piffle_achievement_mallets", () => {
			NotificationServer.instance.postNotification ("MalletWasUsed", null);
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_shufflers", () => {
			NotificationServer.instance.postNotification ("ShufflerWasUsed", null);
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_bombs", () => {
			NotificationServer.instance.postNotification ("BombDidLaunch", null);
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_freezes", () => {
			NotificationServer.instance.postNotification ("FreezeWasUsed", null);
		}, gotToTheMap);
	}

	private void loadBoostTests()
	{
		// Boost achievements reset to level 30.
		Action gotToTheMap = () => {
			setTheStateToLevel (30, 0);
		};
		this.loadAchievementTester ("piffle_achievement_superpiffle", () => {
			NotificationServer.instance.postNotification ("BoostWasActivated", BoostType.superPiffle);
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_bouncevision", () => {
			NotificationServer.instance.postNotification ("BoostWasActivated", BoostType.bounceVision);
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_pifflecan", () => {
			NotificationServer.instance.postNotification ("BoostWasActivated", BoostType.canOfPiffles);
		}, gotToTheMap);
	}

	private void loadCollectionTests()
	{
		Action gotToTheMap = () => {
			setTheStateToLevel (30, 0);
		};
		this.loadAchievementTester ("piffle_achievement_starchest", () => {
			NotificationServer.instance.postNotification ("RewardChestOpened", BoxType.star);
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_mapchest", () => {
			NotificationServer.instance.postNotification ("RewardChestOpened", BoxType.map);
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_dailygift", () => {
			NotificationServer.instance.postNotification ("FreeDailyGiftClaimed");
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_ingredients", () => {
			NotificationServer.instance.postNotification ("IngredientAwarded", 1);
		}, gotToTheMap);
		// Awards every pattern still locked at the time of each call.
		this.loadAchievementTester ("piffle_achievement_patterns", () => {
			List<string> patterns = SingletonMono<CraftingController>.instance.allLockedPatternIDs ();
			for (int i = 0; i < patterns.Count; i++)
				SingletonMono<CraftingController>.instance.awardPatternByName (patterns [i]);
		}, gotToTheMap);
		// Unlocks and crafts every pattern once per increment, so a tier with goalCount increments
		// crafts goalCount times the pattern count.
		this.loadAchievementTester ("piffle_achievement_craft", () => {
			List<string> patterns = SingletonMono<CraftingController>.instance.allPatternIDs ();
			for (int i = 0; i < patterns.Count; i++) {
				CraftingPattern pattern = SingletonMono<CraftingController>.instance.patternWithID (patterns [i]);
				pattern.unlock ();
				pattern.craft ();
			}
		}, gotToTheMap);
		// Unlocks any locked stickers, then posts StickerUnlocked once per increment.
		this.loadAchievementTester ("piffle_achievement_stickers", () => {
			var stickers = SingletonMono<EventsController>.instance.allStickers ();
			stickers.ForEach(sticker => {
				if(sticker.isStickerLocked())
				{
					sticker.unlockSticker();
				}
			});
			NotificationServer.instance.postNotification ("StickerUnlocked");
		}, gotToTheMap);
	}

	private void loadObjectiveTests()
	{
		Action gotToTheMap = () => {
			setTheStateToLevel (5, 0);
		};
		this.loadAchievementTester ("piffle_achievement_pineapples", () => {
			// Increments the three tiers directly, skipping any tier that is not started or is
			// already collected.
			AchievementHandler h1 = SingletonMono<AchievementController>.instance.handlerWithID ("piffle_achievement_pineapples_1");
			AchievementHandler h2 = SingletonMono<AchievementController>.instance.handlerWithID ("piffle_achievement_pineapples_2");
			AchievementHandler h3 = SingletonMono<AchievementController>.instance.handlerWithID ("piffle_achievement_pineapples_3");

			if (h1.isStarted && !h1.isCompleteAndCollected ())
				h1.incrementCounter ();
			if (h2.isStarted && !h2.isCompleteAndCollected ())
				h2.incrementCounter ();
			if (h3.isStarted && !h3.isCompleteAndCollected ())
				h3.incrementCounter ();
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_pinatas", () => {
			this.blockTypeAchievementTestAction (BlockType.pinata);
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_ice", () => {
			List<BlockType> iceBlocks = new List<BlockType> ();
			iceBlocks.Add (BlockType.iceRolling);
			iceBlocks.Add (BlockType.iceLeftRight);
			this.blockTypeAchievementTestAction(iceBlocks);
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_boomblock", () => {
			List<BlockType> boomBlocks = new List<BlockType> ();
			boomBlocks.Add (BlockType.bombSquare);
			boomBlocks.Add (BlockType.bombHorizontal);
			boomBlocks.Add (BlockType.bombVertical);
			this.blockTypeAchievementTestAction(boomBlocks);
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_ooze", () => {
			this.blockTypeAchievementTestAction (BlockType.ooze);
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_shatter", () => {
			this.blockTypeAchievementTestAction (BlockType.scatter);
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_changeling", () => {
			this.blockTypeAchievementTestAction (BlockType.polymorph);
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_knock", () => {
			this.blockTypeAchievementTestAction (BlockType.knock);
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_icecube", () => {
			this.blockTypeAchievementTestAction (BlockType.rotating);
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_armor", () => {
			List<BlockType> armorBlocks = new List<BlockType> ();
			armorBlocks.Add (BlockType.armouredAngle);
			armorBlocks.Add (BlockType.armouredSquareOneSide);
			armorBlocks.Add (BlockType.armouredSquareTwoSides);
			this.blockTypeAchievementTestAction (armorBlocks);
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_spinner", () => {
			NotificationServer.instance.postNotification ("randomizerBlockWasHit", 1);
		}, gotToTheMap);
		this.loadAchievementTester ("piffle_achievement_lightning", () => {
			NotificationServer.instance.postNotification ("piffleBallPoweredUp", 1);
		}, gotToTheMap);
	}

	/// <summary>
	/// Picks one type at random; the list must not be empty, or the index throws.
	/// </summary>
	private void blockTypeAchievementTestAction(List<BlockType> blockOptions)
	{	
		BlockType whichBlock = blockOptions [UnityEngine.Random.Range (0, blockOptions.Count)];
		blockTypeAchievementTestAction (whichBlock);
	}	

	/// <summary>
	/// Makes a throwaway block of the type, posts BlockWasDestroyed with it while it still exists,
	/// then returns it to the pool.
	/// </summary>
	private void blockTypeAchievementTestAction(BlockType blockType)
	{	
		BlockController block = PlaytimeOverseer.instance.levelBuilder.makeBlockForTestingPurposes (blockType);
		block.forceBlockType (blockType);		
		NotificationServer.instance.postNotification ("BlockWasDestroyed", block);
		PlaytimeOverseer.instance.levelBuilder.returnToPool (block.gameObject, true);
	}

	/// <summary>
	/// Builds one three-tier achievement test. For each tier (_1, _2, _3) it opens options and
	/// calls incrementCountAction goalCount times for that tier, then opens the progress panel and
	/// scrolls the tier into view. It then collects and opens the tier's chest and returns to the
	/// map. preListAction, when given, runs once first on mapPanel.
	/// </summary>
	private void loadAchievementTester(string idPrefix, Action incrementCountAction, Action preListAction = null)
	{
		string achevementID1 = idPrefix + "_1";
		string achevementID2 = idPrefix + "_2";
		string achevementID3 = idPrefix + "_3";

		float actionTime = 2.5f;
		AutotestActionList incrementAchievementCount = new AutotestActionList ();
		if (preListAction != null)
			incrementAchievementCount.addAction ("mapPanel", 1, preListAction);
		incrementAchievementCount.addAction ("mapPanel", "[OptionsButton]", actionTime);
		incrementAchievementCount.addAction ("optionsMenu", 1, () => {
			AchievementHandler first = SingletonMono<AchievementController>.instance.handlerWithID (achevementID1);
			// goalCount is read when the step runs, after earlier steps have reset the state.
			// Example: a goal of 25 calls incrementCountAction 25 times.
			int achievementLoops = first.info.goalCount;
			for (int i = 0; i < achievementLoops; i++) {
				incrementCountAction();
			}
		});
		incrementAchievementCount.addAction ("optionsMenu", "[CloseButton]", actionTime);
		incrementAchievementCount.addAction ("mapPanel", "[progressButton]", actionTime);
		incrementAchievementCount.addAction ("progressPanel", actionTime, () => {
			ProgressPanel progressPanel = FindObjectOfType<ProgressPanel>();
			// A missing ProgressPanel is logged but does not fail the test; the collect step that
			// follows then runs against whatever panel is current.
			if(progressPanel == null) {
				MDebug.LogError("[AutotestScriptController] Failed to find the ProgressPanel");
				return;
			}
			progressPanel.scrollAchievementToCenter(achevementID1);
		});
		incrementAchievementCount.addAction ("progressPanel", string.Format("[collect_{0}]", achevementID1), actionTime * 2f);
		incrementAchievementCount.addAction ("ChestOpenPanel", "[openButton]", actionTime * 2f);
		incrementAchievementCount.addAction ("ChestOpenPanel", "[claimButton]", actionTime * 2f);
		// Runs only after the first tier's claim; the later tiers do not repeat it.
		incrementAchievementCount.addAction ("ChestOpenPanel", 0.05f, () => {
			//Don't show the ingredient callout
			PlayerPrefs.DeleteKey("ingredientCalloutNeedsToBeShown");
		});
		incrementAchievementCount.addAction ("progressPanel", "[mapButton]", actionTime);
		incrementAchievementCount.addAction ("mapPanel", "[OptionsButton]", actionTime);
		incrementAchievementCount.addAction ("optionsMenu", 1, () => {
			AchievementHandler second = SingletonMono<AchievementController>.instance.handlerWithID (achevementID2);
			int achievementLoops = second.info.goalCount;
			for (int i = 0; i < achievementLoops; i++) {
				incrementCountAction();
			}
		});
		incrementAchievementCount.addAction ("optionsMenu", "[CloseButton]", actionTime);
		incrementAchievementCount.addAction ("mapPanel", "[progressButton]", actionTime);
		incrementAchievementCount.addAction ("progressPanel", actionTime, () => {
			ProgressPanel progressPanel = FindObjectOfType<ProgressPanel>();
			if(progressPanel == null) {
				MDebug.LogError("[AutotestScriptController] Failed to find the ProgressPanel");
				return;
			}
			progressPanel.scrollAchievementToCenter(achevementID2);
		});
		incrementAchievementCount.addAction ("progressPanel", string.Format("[collect_{0}]", achevementID2), actionTime * 2f);
		incrementAchievementCount.addAction ("ChestOpenPanel", "[openButton]", actionTime * 2f);
		incrementAchievementCount.addAction ("ChestOpenPanel", "[claimButton]", actionTime * 2f);
		incrementAchievementCount.addAction ("progressPanel", "[mapButton]", actionTime);
		incrementAchievementCount.addAction ("mapPanel", "[OptionsButton]", actionTime);
		incrementAchievementCount.addAction ("optionsMenu", actionTime, () => {
			AchievementHandler third = SingletonMono<AchievementController>.instance.handlerWithID (achevementID3);
			int achievementLoops = third.info.goalCount;
			for (int i = 0; i < achievementLoops; i++) {
				incrementCountAction();
			}
		});
		incrementAchievementCount.addAction ("optionsMenu", "[CloseButton]", actionTime);
		incrementAchievementCount.addAction ("mapPanel", "[progressButton]", actionTime);
		incrementAchievementCount.addAction ("progressPanel", actionTime, () => {
			ProgressPanel progressPanel = FindObjectOfType<ProgressPanel>();
			if(progressPanel == null) {
				MDebug.LogError("[AutotestScriptController] Failed to find the ProgressPanel");
				return;
			}
			progressPanel.scrollAchievementToCenter(achevementID3);
		});
		incrementAchievementCount.addAction ("progressPanel", string.Format("[collect_{0}]", achevementID3), actionTime);
		incrementAchievementCount.addAction ("ChestOpenPanel", "[openButton]", actionTime * 2f);
		incrementAchievementCount.addAction ("ChestOpenPanel", "[claimButton]", actionTime * 2f);
		incrementAchievementCount.addAction ("progressPanel", "[mapButton]", actionTime);

		// The test ID is the prefix with piffle_ removed.
		ScriptedTest getTheStarChest = new ScriptedTest (idPrefix.Replace ("piffle_", string.Empty), incrementAchievementCount, ScriptedTestCategory.ui);
		this.availableTests.Add (getTheStarChest);
	}

	public static bool screenShotLocThings = false;
}
