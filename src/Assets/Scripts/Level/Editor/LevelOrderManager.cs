/// <summary>
/// Builds the text of a level found in the level controller under sourceID, made through
/// LevelMeta.makeCopy and exported under destinationID, either as plain config or as a baked
/// export. Both public methods go through levelCopy, which logs an error and yields null for an
/// unknown ID; they then return an empty string.
/// </summary>
public static class LevelOrderManager
{
    public static string getUpdatedLevelContents(string sourceID, string destinationID)
    {
        LevelMeta source = levelCopy(sourceID);
        if (source == null)
        {
            return string.Empty;
        }

        // Carriage returns are stripped so the exported config uses bare newlines only.
        return source.exportConfig(destinationID).Replace("\r", string.Empty);
    }

    public static string getUpdateBakedLevelContents(string sourceID, string destinationID)
    {
        LevelMeta source = levelCopy(sourceID);
        if (source == null)
        {
            return string.Empty;
        }

        return LevelEditorLevelExporter.levelExport(source, destinationID, true);
    }

    static LevelMeta levelCopy(string levelID)
    {
        LevelMeta source = SingletonMono<LevelController>.instance.levelWithName(levelID);
        if (source == null)
        {
            MDebug.LogError("[LevelOrderManager] There is no level named " + levelID);
            return null;
        }

        return LevelMeta.makeCopy(source, source.itemID);
    }
}
