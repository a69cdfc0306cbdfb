/*
 * Builds one rich-text label from tags, each shown as "#tag" inside a color tag and separated by
 * spaces, and refreshes the label after every addition; reset empties both the buffer and the
 * label.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;


public sealed class LevelEditorTagDisplay : MonoBehaviour
{
    public Text tagLabel;
    public Color mechanicsColor = Color.green;
    public Color powerupColor = Color.white;
    public Color customColor = Color.red;
    public Color introduceColor = Color.yellow;

    private StringBuilder tagString = new StringBuilder(50);

    public void addTags(List<string> tags)
    {
        for(int i = 0; i < tags.Count; i++)
        {
            addTag(tags[i]);
        }
    }

    public void reset()
    {
        tagString.Clear();
        tagLabel.text = tagString.ToString();
    }

    public void addTag(string tag)
    {
        if(tagString.Length > 0)
        {
            tagString.Append(" ");
        }
        tagString.AppendFormat("<color={0}>#{1}</color>", colorStringForTag(tag), tag);

        tagLabel.text = tagString.ToString();

    }

    string colorStringForTag(string tag)
    {
        // Returns "yellow" for every tag, whatever its text.
        return "yellow";
    }

}
