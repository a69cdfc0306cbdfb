/// <summary>
/// Player groupings: buyers, and players who have failed at least one level.
/// </summary>
public enum PlayerSegment
{
    buyer,
    hasFailedAtLeastOneLevel
}
