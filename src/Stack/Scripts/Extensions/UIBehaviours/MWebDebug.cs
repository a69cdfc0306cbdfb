/// <summary>
/// Stores a game name, turning null into empty, and logs it.
/// </summary>
public static class MWebDebug
{
		private static string gameName = string.Empty;

		public static void SetGameName(string name)
		{
				gameName = name ?? string.Empty;
				MDebug.Log("[MWebDebug] game name: " + gameName);
		}
}
