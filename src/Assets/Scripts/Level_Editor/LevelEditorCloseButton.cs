/// <summary>
/// Logs, then pops the top menu UI, closing the current editor panel.
/// </summary>
public static class LevelEditorCloseButton
{
    public static void close()
    {
        MDebug.Log("[LevelEditorCloseButton] close");
        MenuController.popUI();
    }
}
