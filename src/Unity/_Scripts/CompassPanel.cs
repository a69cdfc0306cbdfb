/*
 * Lists one button per reachable world in a scrolling panel. On the first move-in it reuses the
 * template button for world 0, clones it for the other worlds, and adds each button's name to the
 * autotest loot table. Later, resetButtons shows every button and refreshes them by broadcast,
 * while deactivateTopButtons hides them in groups of five.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public sealed class CompassPanel : MonoBehaviour
{
    public RectTransform ScrollContentRect;
    public CompassPanelButton FirstMapArea;

    private bool hasBootstrapped;
    private List<GameObject> allButtons = new List<GameObject>();

    public CompassPanel()
    {
        // Empty
    }

    private void bootstrap()
    {
        var autotest = GetComponent<AutotestLootButton>();
        List<string> worldIDs = LevelController.instance.allWorldIDs();
        int highestLevel = LevelController.instance.highestAvailableLevel();
        for (int iter = 0; iter < worldIDs.Count; iter++)
        {
            WorldMeta aWorld = LevelController.instance.worldWithID(worldIDs[iter]);
            // Skips any world whose start or end level is above the highest available level, so
            // only fully reachable worlds get a button.
            if (aWorld.startLevel > highestLevel || aWorld.endLevel > highestLevel)
            {
                continue;
            }

            GameObject newGO = null;
            CompassPanelButton newButton = null;
            if (iter == 0)
            {
                newGO = FirstMapArea.gameObject;
                newButton = FirstMapArea;
                allButtons.Add(newGO);
            }
            else
            {
                newGO = Instantiate(FirstMapArea.gameObject, FirstMapArea.transform.parent);
                newButton = newGO.GetComponent<CompassPanelButton>();
                allButtons.Add(newGO);
            }

            newButton.theWorld = aWorld;
            // Replaces "(Clone)" in clone names with the world index, giving distinct names that
            // the autotest entries below use.
            newGO.name = newGO.name.Replace("(Clone)", iter.ToString());

            var realButton = newButton.GetComponentInChildren<Button>();
            if (realButton != null)
            {
                realButton.gameObject.name = realButton.gameObject.name + iter.ToString();
                // Adds each button to the autotest loot table under its renamed name, with the
                // value 50.
                autotest.lootTableEntries.Add(new LootEntry(realButton.gameObject.name, 50));
            }
        }
        hasBootstrapped = true;
    }

    public void resetButtons()
    {
        for (int iter = 0; iter < allButtons.Count; iter++)
        {
            allButtons[iter].SetActive(true);
        }

        gameObject.BroadcastMessage("updateDisplay", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Hides up to five active buttons in list order and returns true if any active button remains
    /// after them, or false otherwise.
    /// </summary>
    public bool deactivateTopButtons()
    {
        int startedButtons = 0;
        for (int iter = 0; iter < allButtons.Count; iter++)
        {
            if ((startedButtons < 5) && allButtons[iter].activeSelf)
            {
                allButtons[iter].SetActive(false);
                startedButtons++;
            }
            else if (allButtons[iter].activeSelf)
            {
                return true;
            }
        }

        return false;
    }

    public void panelWillMoveIn()
    {
        if (!hasBootstrapped)
        {
            bootstrap();
        }

        // Deferred by one frame, then sets the content's vertical position to minus half its
        // height.
        AnimationHelper.playOnNextFrame(this, delegate ()
        {
            ScrollContentRect.anchoredPosition = new Vector2(ScrollContentRect.anchoredPosition.x, ScrollContentRect.sizeDelta.y / -2);
        });

        // The broadcast reaches every child with an updateDisplay method; children without one are
        // allowed.
        gameObject.BroadcastMessage("updateDisplay", SendMessageOptions.DontRequireReceiver);
    }
}
