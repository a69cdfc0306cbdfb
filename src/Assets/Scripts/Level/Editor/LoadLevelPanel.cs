/*
 * Shows a dialog listing the level IDs the level controller holds and hands the chosen ID to a
 * caller's callback. showLoadDialog packs the button labels and callbacks into a dictionary and
 * passes it to the menu controller under the panel name. setPanelContext, given that dictionary,
 * unpacks it, first looks up the levels of the map last viewed, then sorts the IDs and preselects
 * the one last loaded. The yes and cancel handlers run the matching callback and then close the
 * panel through LevelEditorCloseButton.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class LoadLevelPanel : MonoBehaviour
{
    public Text content;
    public Text yesButtonLabel;
    public Text noButtonLabel;
    public Dropdown levelDropdown;

    private List<string> levelIDs = new List<string>();
    private Action<string> completionAction;
    private Action failAction;

    public static void showLoadDialog(string yesButton, string noButton, Action<string> successAction, Action cancelAction)
    {
        Dictionary<string, object> context = new Dictionary<string, object>();
        context["yesButton"] = yesButton;
        context["noButton"] = noButton;
        context["successAction"] = successAction;
        context["cancelAction"] = cancelAction;
        MenuController.showUI("LoadLevelPanel", context);
    }

    public void setPanelContext(object context)
    {
        Dictionary<string, object> data = context as Dictionary<string, object>;
        yesButtonLabel.text = data["yesButton"] as string;
        noButtonLabel.text = data["noButton"] as string;
        completionAction = data["successAction"] as Action<string>;
        failAction = data["cancelAction"] as Action;

        levelIDs.Clear();
        // loadLevelsOfMap only looks the map's levels up by name and discards the results, and it
        // runs before allLevels is read.
        loadLevelsOfMap(PlayerPrefs.GetString("LevelEditorLastMapViewed", string.Empty));
        List<LevelMeta> levels = SingletonMono<LevelController>.instance.allLevels();
        for (int i = 0; i < levels.Count; i++)
        {
            levelIDs.Add(levels[i].itemID);
        }
        // Sorted by map part, then by level number, then by the whole ID, so on the same map level
        // 2 comes before level 10.
        levelIDs.Sort(compareLevelIDs);

        levelDropdown.ClearOptions();
        levelDropdown.AddOptions(levelIDs);
        content.text = levelIDs.Count > 0 ? "Load Level:" : "There are no levels to load";

        string lastLoaded = PlayerPrefs.GetString("LevelEditorLastLevelLoaded", string.Empty);
        // If the last loaded ID is not in the list, IndexOf gives -1 and the dropdown keeps its
        // current selection.
        int lastIndex = levelIDs.IndexOf(lastLoaded);
        if (lastIndex >= 0)
        {
            levelDropdown.value = lastIndex;
        }
    }

    static void loadLevelsOfMap(string mapID)
    {
        LevelController levelController = SingletonMono<LevelController>.instance;
        // A null revision and a, b and c are tried for every level number from 1 to the highest
        // available, so at most four IDs are tried per number.
        string[] revisions = { null, "a", "b", "c" };
        int highest = levelController.highestAvailableLevel(mapID);
        for (int i = 1; i <= highest; i++)
        {
            foreach (string revision in revisions)
            {
                string levelID = LevelMeta.compoundLevelID(i, revision, mapID);
                if (levelController.levelWithNameExists(levelID))
                {
                    levelController.levelWithName(levelID);
                }
            }
        }
    }

    public void yesWasPressed()
    {
        // With no levels, yes behaves as cancel, so the fail callback runs instead of the success
        // one.
        if (levelIDs.Count == 0)
        {
            cancelWasPressed();
            return;
        }

        // Clamped so a dropdown value outside the list cannot index past either end.
        string levelID = levelIDs[Mathf.Clamp(levelDropdown.value, 0, levelIDs.Count - 1)];
        if (completionAction != null)
        {
            completionAction(levelID);
        }
        LevelEditorCloseButton.close();
    }

    public void cancelWasPressed()
    {
        if (failAction != null)
        {
            failAction();
        }
        LevelEditorCloseButton.close();
    }

    static int compareLevelIDs(string x, string y)
    {
        string mapX = LevelController.mapComponentOfID(x);
        string mapY = LevelController.mapComponentOfID(y);
        int byMap = string.Compare(mapX, mapY, StringComparison.OrdinalIgnoreCase);
        if (byMap != 0)
        {
            return byMap;
        }

        int byNumber = LevelController.numberComponentOfID(x).CompareTo(LevelController.numberComponentOfID(y));
        if (byNumber != 0)
        {
            return byNumber;
        }

        return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
    }
}
