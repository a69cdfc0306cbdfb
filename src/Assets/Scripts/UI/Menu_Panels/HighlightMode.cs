/// <summary>
/// Lists the highlight modes, with tutorial as the first and default value.
/// </summary>
public enum HighlightMode
{
    tutorial,
    continueFrame,
    continueRaise,
    arrowRaise
}
