/// <summary>
/// Five difficulty levels, in order from veryEasy up to veryHard.
/// </summary>
public enum PlayerDifficulty
{
    veryEasy,
    easy,
    normal,
    hard,
    veryHard
}
