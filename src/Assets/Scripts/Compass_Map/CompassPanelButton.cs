/*
 * Fills a map panel button with one world's title, its stars earned against a star capacity and
 * its localized first-level label; pressing it scrolls the map to that world's first level and
 * clears the menus back to main. theWorld must be assigned before either public method is called,
 * and both log an error and return when it is null.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class CompassPanelButton : MonoBehaviour
{
    public WorldMeta theWorld { get; set; }

    public Text worldName;
    public Text starCount;
    public Text firstLevelNumber;

    public void updateDisplay()
    {
        if (theWorld == null)
        {
            MDebug.LogError($"[CompassPanelButton] theWorld property is null on GameObject named: {gameObject.name}");
            return;
        }

        worldName.text = theWorld.localizedTitle();

        int starCapacity = theWorld.totalLevels();

        // A completed world takes its stars per level from the environment setting, and any other
        // world uses 3, so a 10-level world reads like "17/30".
        if (LevelController.instance.worldIsCompleted(theWorld.worldID))
        {
            starCapacity *= EnvironmentController.intForKey("max stars per level");
            starCount.text = LevelController.instance.starsEarnedInWorld(theWorld).ToString() + "/" + starCapacity.ToString();
        }
        else
        {
            starCapacity *= 3;
            starCount.text = LevelController.instance.starsEarnedInWorld(theWorld).ToString() + "/" + starCapacity.ToString();
        }

        var shortFormat = LocalizationController.stringForKey("menu_level_short");
        // The localized format carries a "<1>" placeholder that is replaced by the world's first
        // level number.
        shortFormat = shortFormat.Replace("<1>", theWorld.startLevel.ToString());

        firstLevelNumber.text = shortFormat;
    }

    public void mapButtonWasPressed()
    {
        if (theWorld == null)
        {
            MDebug.LogError($"[CompassPanelButton] theWorld property is null on GameObject named: {gameObject.name}");
            return;
        }

        MapController.instance.scrollToLevelIndex(theWorld.startLevel, false);

        MenuController.clearToMain();
    }
}
