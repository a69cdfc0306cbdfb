/// <summary>
/// Lists four placement sides: above, below, left and right.
/// </summary>
public enum HighlightInfoPlacement
{
    above,
    below,
    left,
    right
}
