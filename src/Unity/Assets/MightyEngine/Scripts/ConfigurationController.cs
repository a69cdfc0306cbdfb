/*
 * Builds the level editor's folder paths under the documents directory and lets cached environment
 * settings be dropped.
 */
using System.IO;

public sealed class ConfigurationController : SingletonMono<ConfigurationController>
{
    private static string levelEditorDirectory(string name)
    {
        // For example, levelDefineDirectory gives <documents>/LevelEditor/LevelDefines, joined
        // with the platform's path separator.
        return Path.Combine(SystemHelper.documentsDirectory(), "LevelEditor", name);
    }

    public static string levelDefineDirectory()
    {
        return levelEditorDirectory("LevelDefines");
    }

    public static string levelSnapshotDirectory()
    {
        return levelEditorDirectory("LevelSnapshots");
    }

    public static string levelSetSnapshotDirectory()
    {
        return levelEditorDirectory("LevelSetSnapshots");
    }

    public static string levelTagsDirectory()
    {
        return levelEditorDirectory("LevelTags");
    }

    public static void sandblastCachedConfig()
    {
        MDebug.Log("[ConfigurationController] Dropping cached configuration; settings are read again from Resources");
        // Values added at run time with addEnvironmentValueForKey are lost as well.
        EnvironmentController.reload();
    }
}
