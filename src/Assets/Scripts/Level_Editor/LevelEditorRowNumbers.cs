/*
 * Numbers the rows of a level in the editor with text labels cloned from firstLabel and pooled for
 * reuse. showRows clears everything and adds count labels, coloring the first rowAdvance of them
 * as start rows; addOutOfRangeRows then continues the same numbering in the out-of-range color.
 * Each new label is moved to be the first among its siblings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class LevelEditorRowNumbers : MonoBehaviour
{
    public Text firstLabel;
    public Color rowColor = Color.white;
    public Color startRowColor = Color.green;
    public Color outOfRangeColor = Color.red;

    private List<Text> activeLabels = new List<Text>();
    private Queue<Text> labelPool = new Queue<Text>();
    private int rowCount;

    public void reset()
    {
        for (int i = 0; i < activeLabels.Count; i++)
        {
            activeLabels[i].gameObject.SetActive(false);
            labelPool.Enqueue(activeLabels[i]);
        }
        activeLabels.Clear();
        rowCount = 0;
        // firstLabel serves as the template for clones made beside it and is hidden itself.
        firstLabel.gameObject.SetActive(false);
    }

    public void showRows(int count, int rowAdvance)
    {
        reset();
        for (int i = 1; i <= count; i++)
        {
            // E.g. count 5 with rowAdvance 2 colors rows 1 and 2 with startRowColor and rows 3 to
            // 5 with rowColor.
            addRow(i <= rowAdvance ? startRowColor : rowColor);
        }
    }

    public void addOutOfRangeRows(int count)
    {
        for (int i = 0; i < count; i++)
        {
            addRow(outOfRangeColor);
        }
    }

    void addRow(Color color)
    {
        rowCount++;
        Text label = nextLabel();
        label.text = rowCount.ToString();
        label.color = color;
        label.transform.SetAsFirstSibling();
        activeLabels.Add(label);
    }

    Text nextLabel()
    {
        Text label;
        if (labelPool.Count > 0)
        {
            label = labelPool.Dequeue();
        }
        else
        {
            label = Instantiate(firstLabel, firstLabel.transform.parent, false);
        }
        label.gameObject.SetActive(true);
        return label;
    }
}
