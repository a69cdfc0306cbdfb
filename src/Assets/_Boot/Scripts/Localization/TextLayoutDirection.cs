/// <summary>
/// Lists the two text directions: left to right and right to left.
/// </summary>
public enum TextLayoutDirection
{
	leftToRight,
	rightToLeft
}
