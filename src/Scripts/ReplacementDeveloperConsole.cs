/// <summary>
/// Static holder for one public flag, overrideConsole, which is false until set.
/// </summary>
public static class ReplacementDeveloperConsole
{
	public static bool overrideConsole;
}
