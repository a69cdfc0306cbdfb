/// <summary>
/// Lazily created shared instance whose bootstrap does its work only on the first call. That call
/// marks it booted, then starts GameSparks only if GameSparksController reports it enabled, logging
/// either way. Later calls return at once, even when GameSparks was off the first time.
/// </summary>
public sealed class LeaderboardController
{
    private static LeaderboardController sharedInstance;

    private bool hasBooted;

    public static LeaderboardController instance
    {
        get
        {
            if (sharedInstance == null)
            {
                sharedInstance = new LeaderboardController();
            }
            return sharedInstance;
        }
    }

    public void bootstrap()
    {
        if (hasBooted)
        {
            return;
        }
        hasBooted = true;

        if (!GameSparksController.IsGameSparksEnabled())
        {
            MDebug.Log("[LeaderboardController] Leaderboards are not enabled");
            return;
        }

        MDebug.Log("[LeaderboardController] Starting leaderboards");
        GameSparksController.Bootstrap();
    }
}
