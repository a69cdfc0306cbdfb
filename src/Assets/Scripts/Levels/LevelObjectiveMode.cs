/// <summary>
/// Lists the level objective kinds, with none as the first and default value.
/// </summary>
public enum LevelObjectiveMode
{
    none,
    clearAll,
    gems,
    pinatas,
    pineapples,
    oozes,
    painting
}
