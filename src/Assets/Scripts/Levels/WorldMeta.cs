/*
 * Holds one world's level range and its presentation settings, built either from a parsed Command
 * or from explicit values. The Command constructor reads arguments in a fixed order and turns
 * placeholder sound names into empty strings. totalLevels counts the level range.
 */
using System;

[Serializable]
public sealed class WorldMeta
{
    public string worldID;
    public int startLevel;
    public int endLevel;
    public string selfieSvgName;
    public string tileset;
    public string theme;
    public string musicSoundEvent;
    public string ambientSoundEvent;

    public WorldMeta(Command theCommand)
    {
        // Arguments start at index 1 and are read in this fixed order, so reordering fields here
        // changes which argument each one gets.
        int index = 1;
        worldID = theCommand[index++];
        startLevel = theCommand.intForArg(index++);
        endLevel = theCommand.intForArg(index++);
        selfieSvgName = theCommand[index++];
        tileset = theCommand[index++];
        theme = theCommand[index++];
        musicSoundEvent = theCommand[index++];
        // A null, "na" or "none" value all end up as the empty string.
        if(musicSoundEvent == null || musicSoundEvent == "na" || musicSoundEvent == "none")
        {
            musicSoundEvent = string.Empty;
        }

        ambientSoundEvent = theCommand[index++];
        if(ambientSoundEvent == null || ambientSoundEvent == "na" || ambientSoundEvent == "none")
        {
            ambientSoundEvent = string.Empty;
        }
    }

    /// <summary>
    /// Stores the sound events as given, with no "na"/"none" normalization.
    /// </summary>
    public WorldMeta(string worldID, int startLevel, int endLevel, string selfieSvgName, string tileset, string theme, string musicSoundEvent, string ambientSoundEvent)
    {
        this.worldID = worldID;
        this.startLevel = startLevel;
        this.endLevel = endLevel;
        this.selfieSvgName = selfieSvgName;
        this.tileset = tileset;
        this.theme = theme;
        this.musicSoundEvent = musicSoundEvent;
        this.ambientSoundEvent = ambientSoundEvent;
    }

    public string localizedTitle()
    {
        return LocalizationController.stringForKey(this.worldID);
    }

    /// <summary>
    /// Returns the total levels in this MapMeta's range
    /// </summary>
    /// <returns>The number of levels in the range.</returns>
    public int totalLevels()
    {
        // The range is inclusive at both ends: startLevel 11 and endLevel 20 give 10 levels.
        int total = endLevel - startLevel + 1;
        return total;
    }
}
