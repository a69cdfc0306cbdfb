/// <summary>
/// Holds a pair of word indices and builds a display name from them. LocalisedName looks up an
/// adjective key and a noun key and joins them with a space, or returns an empty string if either
/// lookup is empty. ToShortString gives the compact form, e.g. indices 4 and 17 give "4_17".
/// </summary>
public sealed class LeaderboardNameDetails
{
    private const string adjectiveKeyFormat = "leaderboard_name_adjective_{0}";
    private const string nounKeyFormat = "leaderboard_name_noun_{0}";

    private readonly int adjectiveIndex;
    private readonly int nounIndex;

    public LeaderboardNameDetails(int adjectiveIndex, int nounIndex)
    {
        this.adjectiveIndex = adjectiveIndex;
        this.nounIndex = nounIndex;
    }

    public string LocalisedName
    {
        get
        {
            string adjective = LocalizationController.stringForKey(string.Format(adjectiveKeyFormat, adjectiveIndex));
            string noun = LocalizationController.stringForKey(string.Format(nounKeyFormat, nounIndex));
            if (string.IsNullOrEmpty(adjective) || string.IsNullOrEmpty(noun))
            {
                return string.Empty;
            }

            return adjective + " " + noun;
        }
    }

    public string ToShortString()
    {
        return adjectiveIndex + "_" + nounIndex;
    }
}
