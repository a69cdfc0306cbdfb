/// <summary>
/// Categories a scripted test can belong to; any is the first value and the default.
/// </summary>
public enum ScriptedTestCategory
{
	any,
	levels,
	events,
	ui
}
