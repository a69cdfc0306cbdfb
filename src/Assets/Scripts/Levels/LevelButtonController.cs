using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class LevelButtonController : MonoBehaviour
{
    public bool isEventMap = false;

    public int startLevelNumber = 1;

    public List<LevelButton> buttons = new List<LevelButton>();

    /// <summary>
    /// This is used for narrative button layers. If the player clears the level for this narrative, show it.
    /// </summary>
    public List<NarrativeMapButton> narrativeButtons = new List<NarrativeMapButton>();
    public List<NarrativeMapButton> mapChestButtons = new List<NarrativeMapButton>();

    public void updateButtonDisplay()
    {
        // Level buttons refresh first, then narrative buttons, then chest buttons.
        for (int index = 0; index < buttons.Count; index++)
        {
            buttons[index].updateDisplay();
        }

        for (int index = 0; index < narrativeButtons.Count; index++)
        {
            narrativeButtons[index].updateDisplay();
        }

        for (int index = 0; index < mapChestButtons.Count; index++)
        {
            mapChestButtons[index].updateDisplay();
        }
    }

    /// <summary>
    /// Gets the button for level, if the level number &lt; startLevel or &gt; buttons.Length
    /// this method will return null.
    /// </summary>
    /// <returns>The button for level.</returns>
    /// <param name="level">Level.</param>
    public LevelButton buttonForLevel(int level)
    {
        // Buttons are assumed contiguous from startLevelNumber: with startLevelNumber 21, level 23
        // maps to index 2.
        int index = level - startLevelNumber;
        if (index < 0)
        {
            return null;
        }

        if (index >= buttons.Count)
        {
            return null;
        }

        return buttons[index];
    }

    public NarrativeMapButton buttonForNarrative(int level)
    {
        // Narrative buttons are searched before chest buttons and the first match wins, so a chest
        // button sharing an unlockAfterLevel with a narrative one is never returned here.
        for (int index = 0; index < narrativeButtons.Count; index++)
        {
            if (narrativeButtons[index].unlockAfterLevel == level)
            {
                return narrativeButtons[index];
            }
        }

        for (int index = 0; index < mapChestButtons.Count; index++)
        {
            if (mapChestButtons[index].unlockAfterLevel == level)
            {
                return mapChestButtons[index];
            }
        }

        return null;
    }
}
