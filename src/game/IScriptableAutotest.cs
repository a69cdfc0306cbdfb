/// <summary>
/// Contract for a test stepped from outside that reports completion and status text.
/// </summary>
public interface IScriptableAutotest
{
    void resetTest();

    void processNextStep();

    bool testIsComplete();

    string testStatus();
}
