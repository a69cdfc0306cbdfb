/// <summary>
/// Lifecycle of a ScriptedTest: idle until start, running, then passed or failed as set by end.
/// </summary>
public enum ScriptedTestStatus
{
	idle,
	running,
	passed,
	failed
}
