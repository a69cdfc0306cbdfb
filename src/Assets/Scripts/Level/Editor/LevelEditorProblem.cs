/// <summary>
/// Immutable pairing of a problem description and whether it is an error.
/// </summary>
public sealed class LevelEditorProblem
{
    public readonly string description;
    public readonly bool isError;

    public LevelEditorProblem(string description, bool isError)
    {
        this.description = description;
        this.isError = isError;
    }
}
