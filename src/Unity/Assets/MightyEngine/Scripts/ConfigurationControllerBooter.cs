/*
 * Re-runs every .txt file in the level editor's LevelDefines folder through the shared command
 * dispatcher.
 */
using System;
using System.IO;

public static class ConfigurationControllerBooter
{
    public static void reloadRobotConfigs()
    {
        string directory = ConfigurationController.levelDefineDirectory();
        if (!Directory.Exists(directory))
        {
            MDebug.LogWarning("[ConfigurationControllerBooter] No level defines to reload at " + directory);
            return;
        }

        string[] files = Directory.GetFiles(directory, "*.txt");
        // Ordinal sorting fixes the run order by raw character codes, so 'B.txt' runs before
        // 'a.txt'.
        Array.Sort(files, StringComparer.Ordinal);
        int loaded = 0;
        for (int i = 0; i < files.Length; i++)
        {
            try
            {
                CommandDispatch.dispatcher.splitAndExecute(File.ReadAllText(files[i]));
                // An exception stops the rest of that file but not the other files, and only files
                // that finish without one are counted.
                loaded++;
            }
            catch (Exception ex)
            {
                MDebug.LogError("[ConfigurationControllerBooter] Failed to reload " + files[i] + ": " + ex);
            }
        }

        MDebug.Log("[ConfigurationControllerBooter] Reloaded " + loaded + " level defines from " + directory);
    }
}
