/// <summary>
/// Pairs a level ID with a row index within its level set.
/// </summary>
public sealed class LevelSetIndicator
{
    public readonly string levelID;
    public readonly int setRow;

    public LevelSetIndicator(string levelID, int setRow)
    {
        this.levelID = levelID;
        this.setRow = setRow;
    }
}
