// Stand-in for the game's CloudTime, which asks a time server for the true time (no time server is reachable here): answers from this machine's clock, which it always trusts.
using System;

public static class CloudTime
{
    public static bool IsReady()
    {
        return true;
    }

    public static DateTime UtcTime()
    {
        return DateTime.UtcNow;
    }
}
