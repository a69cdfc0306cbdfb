/*
 * Represents one entry in the level-set load list, showing a set ID with its snapshot texture. On
 * press it passes the shown ID up the hierarchy to whichever parent handles levelSetWasSelected,
 * such as LevelEditorLoadPanelController.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class LevelEditorLoadButton : MonoBehaviour
{
    public Text levelName;
    public RawImage snapshot;

    public float maxSnapHeight;
    public float maxSnapWidth;
    private RectTransform snapRect;

    #region Level Setting
    /// <summary>
    /// Called each time the pooled button is reused, so the previous snapshot texture is destroyed
    /// first. A null ID leaves the button blank with its image hidden.
    /// </summary>
    public void setLevel(string levelSetID)
    {
        if(snapshot.texture != null)
        {
            Destroy(snapshot.texture);
        }
        snapshot.enabled = false;

        if (levelSetID == null)
        {
            levelName.text = string.Empty;
            return;
        }

        levelName.text = levelSetID;
        snapshot.texture = LevelEditorSnapTextureLibrary.textureForLevelSet(levelSetID);

        // set the snapshot image size
        if (snapRect == null)
        {
            snapRect = snapshot.GetComponent<RectTransform>();
        }

        float width = LevelEditorSnapTextureLibrary.setTextureOnImage(snapshot, levelSetID, (int)maxSnapWidth);
        float height = maxSnapWidth;

        // For example, width 300, maxSnapWidth 200 and maxSnapHeight 250 give a ratio of 1.5, then
        // a width of 250 and a height of about 166.7.
        float ratio = width / height;
        if (width > maxSnapHeight)
        {
            width = maxSnapHeight;
            height = width / ratio;
        }

        snapRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, height);
        snapRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, width);
    }
    #endregion
    #region Button Actions
    /// <summary>
    /// A blank button sends an empty string, since its label was cleared.
    /// </summary>
    public void buttonWasPressed()
    {
        // tell the root of this showUI the hierarchy level set ID
        SendMessageUpwards("levelSetWasSelected", levelName.text);
    }
    #endregion
}
