/// <summary>
/// Enumerates the autotest modes; none is the default zero value.
/// </summary>
public enum AutotestMode
{
    none,
    autoplay,
    scripted,
    scriptedAutoplay
}
