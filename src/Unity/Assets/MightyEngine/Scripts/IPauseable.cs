/// <summary>
/// Hooks an object implements to act before a pause and after resuming.
/// </summary>
public interface IPauseable
{
    void prepareForPause();

    void appDidReturnFromPause();
}
