/*
 * Shows the current level's ID and forwards level-stepping presses to the build panel. The label
 * changes only when a "LevelEditorLevelDidChange" notification arrives with a LevelMeta, not when
 * a button is pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class LevelEditorLevelNavigator : MonoBehaviour
{
    public Text levelLabel;

    private LevelEditorBuildPanel buildPanel;

    private LevelMeta currentLevel;

    #region Monobehaviour
    private void Awake()
    {
        // listen for the level meta to change
        NotificationServer.instance.addObserver(gameObject, "LevelEditorLevelDidChange", changeToLevelNotification);
    }
    #endregion
    #region Notification Handling
    public void changeToLevelNotification(object note)
    {
        currentLevel = note as LevelMeta;
        levelLabel.text = currentLevel.levelID;
    }
    #endregion
    #region UI Control
    /// <summary>
    /// amount goes straight to the build panel, which does the navigation.
    /// </summary>
    public void changeLevelWasPressed(int amount)
    {
        if (buildPanel == null)
        {
            buildPanel = FindObjectOfType(typeof(LevelEditorBuildPanel)) as LevelEditorBuildPanel;
        }
        buildPanel.navigateToNextLevel(amount);
    }

    /// <summary>
    /// Tints the SVG image on the label's parent object, not the text itself.
    /// </summary>
    public void setLevelLabelColor(Color theColor)
    {
        levelLabel.transform.parent.GetComponent<SVGImporter.SVGImage>().color = theColor;
    }
    #endregion
}
