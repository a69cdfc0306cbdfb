/*
 * Shows one level editor problem in a label, with an ERROR or WARNING prefix and the matching
 * colour.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class LevelEditorProblemDisplay : MonoBehaviour
{
    public Text problemLabel;
    public Color errorColor = Color.red;
    public Color warningColor = Color.yellow;

    public void reset(LevelEditorProblem theProblem)
    {
        if (theProblem == null)
        {
            // Null clears the text but leaves the label colour as it was.
            problemLabel.text = string.Empty;
            return;
        }

        problemLabel.text = (theProblem.isError ? "ERROR: " : "WARNING: ") + theProblem.description;
        problemLabel.color = theProblem.isError ? errorColor : warningColor;
    }
}
