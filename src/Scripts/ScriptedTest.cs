/*
 * Wraps one scripted autotest with its ID, category and run status, and times it in seconds since
 * level load. start resets the status, error, override and the test itself; end records pass or
 * fail; description builds a status line for each state.
 */
using UnityEngine;

public sealed class ScriptedTest
{
	public string testID;
	public IScriptableAutotest theTest;
	public ScriptedTestCategory category;
	public ScriptedTestStatus status = ScriptedTestStatus.idle;
	public string error;
	public string statusOverride;

	/// <summary>
	/// Both times come from Time.timeSinceLevelLoad.
	/// </summary>
	private float startTime;
	private float endTime;

	public ScriptedTest(string testID, IScriptableAutotest theTest, ScriptedTestCategory category)
	{
		this.testID = testID;
		this.theTest = theTest;
		this.category = category;
	}

	public void start()
	{
		status = ScriptedTestStatus.running;
		error = null;
		statusOverride = null;
		startTime = Time.timeSinceLevelLoad;
		// Setting endTime to startTime makes the recorded duration zero until end runs.
		endTime = startTime;
		theTest.resetTest();
		MDebug.LogGreen("[ScriptedTest] start " + testID);
	}

	public void end(bool success)
	{
		status = success ? ScriptedTestStatus.passed : ScriptedTestStatus.failed;
		endTime = Time.timeSinceLevelLoad;
		if (success)
		{
			MDebug.LogGreen(string.Format("[ScriptedTest] {0} passed in {1:N1}s", testID, endTime - startTime));
		}
		else
		{
			MDebug.LogRed(string.Format("[ScriptedTest] {0} failed after {1:N1}s", testID, endTime - startTime));
		}
	}

	public bool isRunning()
	{
		return status == ScriptedTestStatus.running;
	}

	public bool isComplete()
	{
		return status == ScriptedTestStatus.passed || status == ScriptedTestStatus.failed;
	}

	public bool passed()
	{
		return status == ScriptedTestStatus.passed;
	}

	public bool failed()
	{
		return status == ScriptedTestStatus.failed;
	}

	public string description()
	{
		switch (status)
		{
			case ScriptedTestStatus.running:
				// statusOverride takes precedence over the test's own status. When both are empty,
				// only the elapsed seconds are shown, as in "levelTest (12s)".
				string progress = statusOverride ?? theTest.testStatus();
				if (string.IsNullOrEmpty(progress))
				{
					return string.Format("{0} ({1:N0}s)", testID, Time.timeSinceLevelLoad - startTime);
				}
				return string.Format("{0}: {1} ({2:N0}s)", testID, progress, Time.timeSinceLevelLoad - startTime);
			case ScriptedTestStatus.passed:
				return string.Format("{0} PASSED ({1:N0}s)", testID, endTime - startTime);
			case ScriptedTestStatus.failed:
				// With no error text, the line reads "no error given".
				return string.Format("{0} FAILED: {1}", testID, string.IsNullOrEmpty(error) ? "no error given" : error);
			default:
				return testID;
		}
	}
}
