/// <summary>
/// Turns an "adjective_noun" string back into LeaderboardNameDetails, returning null for empty
/// input. "4_17" passes, while "4_17_2", "a_17" or "-1_3" is logged and rejected. A pair whose
/// localised name comes out empty when it is parsed is also rejected, so a returned object has both
/// words resolving at that moment.
/// </summary>
public static class LeaderboardNameGenerator
{
    public static LeaderboardNameDetails ParseShortString(string shortString)
    {
        if (string.IsNullOrEmpty(shortString))
        {
            return null;
        }

        string[] parts = shortString.Split('_');
        int adjectiveIndex;
        int nounIndex;
        if (parts.Length != 2 || !int.TryParse(parts[0], out adjectiveIndex) || !int.TryParse(parts[1], out nounIndex) || adjectiveIndex < 0 || nounIndex < 0)
        {
            MDebug.LogWarning("[LeaderboardNameGenerator] Not a leaderboard name: '" + shortString + "'");
            return null;
        }

        LeaderboardNameDetails details = new LeaderboardNameDetails(adjectiveIndex, nounIndex);
        if (string.IsNullOrEmpty(details.LocalisedName))
        {
            MDebug.LogWarning("[LeaderboardNameGenerator] No localised name for '" + shortString + "'");
            return null;
        }

        return details;
    }
}
