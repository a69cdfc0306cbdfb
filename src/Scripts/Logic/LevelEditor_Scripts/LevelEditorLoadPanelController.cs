/*
 * Lists the editor's level sets twenty per page, optionally filtered by name, and reports the
 * chosen ID to whoever opened the panel. The opener passes an Action<string> as the panel context.
 * Picking a button stores the ID and pops the panel, and on moving out the callback receives that
 * ID, or null if nothing was picked. Page start and filter are kept in PlayerPrefs, so the panel
 * reopens where it was left. Buttons are cloned from a hidden first button and recycled through a
 * queue, while buttons holds the ones on screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class LevelEditorLoadPanelController : SingletonMono<LevelEditorLoadPanelController>
{
    /// <summary>
    /// Buttons handed out for the current page; resetDisplay moves them all back to buttonPool
    /// before refilling.
    /// </summary>
    public List<LevelEditorLoadButton> buttons = new List<LevelEditorLoadButton>();
    public Queue<LevelEditorLoadButton> buttonPool = new Queue<LevelEditorLoadButton>();
    public LevelEditorLoadButton firstButton;

    private int levelRangeStart;
    private int levelRangeEnd;
    public Text rangeLabel;

    public InputField nameFilterInput;
    private string nameFilter;

    /// <summary>
    /// Set from the panel context. levelSetToLoad is reset to null at the same time, so a panel
    /// closed without a pick reports null.
    /// </summary>
    private Action<string> loadComplete;
    private string levelSetToLoad;

    public GameObject spinny;

    #region Showui Stuff
    public void setPanelContext(object context)
    {
        loadComplete = context as Action<string>;
        levelSetToLoad = null;
    }

    public void panelDidMoveOut()
    {
        if(loadComplete != null)
        {
            loadComplete(levelSetToLoad);
        }
    }
    #endregion
    #region Notification Handling
    public void levelSetWasSelected(string levelSetID)
    {
        levelSetToLoad = levelSetID;
        MenuController.popUI();
    }
    #endregion
    #region Panel Lifecycle
    public void panelDidMoveIn()
    {
        levelRangeStart = PlayerPrefs.GetInt("LevelEditorLoadRangeStart", 0);
        // Negative stored values are clamped to the first page.
        if(levelRangeStart < 0)
        {
            levelRangeStart = 0;
        }

        nameFilter = PlayerPrefs.GetString("LevelEditorLoadNameFilter", string.Empty);
        if (nameFilter.Length > 0)
        {
            nameFilterInput.text = nameFilter;
        }

        resetDisplay();
    }
    #endregion
    #region UI Control
    public void inputDidEnter()
    {
        // do new search
        nameFilter = nameFilterInput.text;
        PlayerPrefs.SetString("LevelEditorLoadNameFilter", nameFilter);

        // A new filter always restarts from the first page, since the old offset may exceed the
        // filtered list.
        setLevelRangeStart(0);
        resetDisplay();
    }
    #endregion
    #region Level Range Control
    private void setLevelRangeStart(int newStart)
    {
        if (newStart < 0)
        {
            newStart = 0;
        }
        PlayerPrefs.SetInt("LevelEditorLoadRangeStart", newStart);
        levelRangeStart = newStart;
    }
    public void nextButtonWasPressed()
    {
        // There is no upper limit; paging past the end shows blank buttons.
        setLevelRangeStart(levelRangeStart + 20);
        resetDisplay();
    }
    public void prevButtonWasPressed()
    {
        setLevelRangeStart(levelRangeStart - 20);
        resetDisplay();
    }
    #endregion
    #region Level Set Button Control
    /// <summary>
    /// Sorts IDs ignoring case, then keeps only those containing the filter text, ignoring case
    /// under the current culture. An empty filter returns the whole sorted list.
    /// </summary>
    private List<string> levelList()
    {
        // sorting them alphabetically first
        List<string> returnArray = SingletonMono<LevelEditorController>.instance.factory.allLevelSetIDs();
        returnArray.Sort(delegate (string x, string y)
        {
            return string.Compare(x, y, true);
        });

        if (nameFilter.Length == 0)
        {
            return returnArray;
        }

        List<string> filteredList = new List<string>();
        for (int i = 0; i < returnArray.Count; i++)
        {
            if (returnArray[i].CaseInsensitiveContains(nameFilter, StringComparison.CurrentCultureIgnoreCase) == false)
            {
                continue;
            }
            filteredList.Add(returnArray[i]);
        }

        return filteredList;
    }

    private void resetDisplay()
    {
        // Stops a fill still in progress, so two coroutines do not hand out buttons at once.
        StopAllCoroutines();
        List<string> myLevelList = levelList();
        returnEverythingToThePool();
        
        firstButton.gameObject.SetActive(false);
        // For example, a start of 40 shows list entries 40 to 59, and the label reads "40 - 60".
        levelRangeEnd = levelRangeStart + 20;
        rangeLabel.text = levelRangeStart.ToString() + " - " + levelRangeEnd.ToString();
        StartCoroutine(resetSlower(myLevelList));
    }
    
    private IEnumerator resetSlower(List<string> theLevels)
    {
        spinny.SetActive(true);
        // Each of the 20 slots takes a button, filled or cleared, so the pool settles at 20
        // buttons. All slots are filled in one frame, and the spinner is hidden after a single
        // yield.
        for (int i = levelRangeStart; i < levelRangeEnd; i++)
        {
            if (theLevels.Count > i)
            {
                // fill in the button
                LevelEditorLoadButton loadButton = nextButton();
                loadButton.setLevel(theLevels[i]);
            }
            else
            { // clear the button
                LevelEditorLoadButton loadButton = nextButton();
                loadButton.setLevel(null);
            }
        }
        yield return null;
        spinny.SetActive(false);
    }

    private void returnEverythingToThePool()
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            buttonPool.Enqueue(buttons[i]);
        }
        buttons.Clear();
    }

    /// <summary>
    /// Clones firstButton under the same parent only when the pool is empty. Pooled buttons stay
    /// active and are reused as they are.
    /// </summary>
    public LevelEditorLoadButton nextButton()
    {
        if (buttonPool.Count == 0)
        {
            GameObject nextButton = Instantiate(firstButton.gameObject, firstButton.transform.parent, false);
            nextButton.gameObject.SetActive(true);

            LevelEditorLoadButton newLevelButton = nextButton.GetComponent<LevelEditorLoadButton>();
            buttonPool.Enqueue(newLevelButton);
        }

        LevelEditorLoadButton nextButtonThing = buttonPool.Dequeue();
        buttons.Add(nextButtonThing);
        return nextButtonThing;
    }
    #endregion
}
