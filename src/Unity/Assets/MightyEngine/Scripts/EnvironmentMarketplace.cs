/// <summary>
/// A fixed set of store values compared by reference. The constructor is private, and alias fields
/// such as Google, Android and googlePlay point at the same GooglePlay object, so == works across
/// spellings. withName trims the name, ignores case and maps synonyms such as 'ios' or 'appstore'
/// to Apple and 'android' to GooglePlay. It returns null for anything unknown, including null or
/// empty input. ToString gives the lowercase name passed to the constructor.
/// </summary>
public sealed class EnvironmentMarketplace
{
    public static readonly EnvironmentMarketplace Apple = new EnvironmentMarketplace("apple");
    public static readonly EnvironmentMarketplace tvOS = new EnvironmentMarketplace("tvos");
    public static readonly EnvironmentMarketplace GooglePlay = new EnvironmentMarketplace("googleplay");
    public static readonly EnvironmentMarketplace googlePlay = GooglePlay;
    public static readonly EnvironmentMarketplace Google = GooglePlay;
    public static readonly EnvironmentMarketplace Android = GooglePlay;
    public static readonly EnvironmentMarketplace Amazon = new EnvironmentMarketplace("amazon");
    public static readonly EnvironmentMarketplace amazon = Amazon;
    public static readonly EnvironmentMarketplace steam = new EnvironmentMarketplace("steam");

    private readonly string marketplaceName;

    private EnvironmentMarketplace(string name)
    {
        marketplaceName = name;
    }

    internal static EnvironmentMarketplace withName(string name)
    {
        switch ((name ?? string.Empty).Trim().ToLowerInvariant())
        {
            case "apple":
            case "ios":
            case "appstore":
                return Apple;
            case "tvos":
                return tvOS;
            case "google":
            case "googleplay":
            case "android":
                return GooglePlay;
            case "amazon":
                return Amazon;
            case "steam":
                return steam;
        }

        return null;
    }

    public override string ToString()
    {
        return marketplaceName;
    }
}
