/*
 * Runs the crafting screen, which switches between a patterns grid, an ingredients grid and a
 * locked note, each driven by its own animator. The menu calls it in order: setPanelContext may
 * pick the starting tab and a highlighted pattern, panelWillMoveIn chooses the panel and fills the
 * pooled displays, and panelDidMoveIn plays that panel in and may queue a tutorial for the next
 * frame. When crafting items are unavailable, the locked note is forced and tab switching is
 * refused. Child displays call updateAllDisplays to redraw every pooled display after the
 * selection changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class CraftingPanel : MonoBehaviour
{
    [Header("Patterns")]
    public SimpleAnimator patternsPanelMover;
    public ScrollRect patternsScrollRect;
    public CraftingPatternDisplay patternDisplayTemplate;

    [Header("Ingredients")]
    public SimpleAnimator ingredientsPanelMover;
    public RectTransform noIngredientsNote;
    public ScrollRect ingredientsScrollRect;
    public CraftingIngredientDisplay ingredientDisplayTemplate;

    [Header("Locked Note")]
    public SimpleAnimator lockedPanelMover;
    public LocalizedUIDynamicText lockNote;

    [Header("Tab Buttons")]
    public GameObject patternTabButton;
    public GameObject ingredientsTabButton;

    /// <summary>
    /// Null before the first showing. It is kept between showings, so the last tab reopens unless
    /// the context overrides it.
    /// </summary>
    private SimpleAnimator currentShowingPanel;

    private TypedObjectPool<CraftingIngredientDisplay> ingredientDisplayPool;
    private TypedObjectPool<CraftingPatternDisplay> patternDisplayPool;

    /// <summary>
    /// Both context values stay on the component: highlightedPatternId is cleared in
    /// panelWillMoveOut, while startingPanel keeps its last value for later showings.
    /// </summary>
    private string highlightedPatternId;
    private string startingPanel;
    /// <summary>
    /// Being static, setting this turns off the pattern tutorial for every crafting panel instance;
    /// the ingredient tutorial does not check it.
    /// </summary>
    public static bool overrideTutorials = false;

    [Header("Spacing")]
    public int ingredientNoteSpace = 620;
    public int ingreditenNoNoteSpace = 320;

    private GridLayoutGroup ingredientGroup;
    private GridLayoutGroup patternsGroup;

    public void setPanelContext(object context)
    {
        // Both keys are optional, and a missing key leaves the previous value in place.
        Dictionary<string, string> contextDictionary = context as Dictionary<string, string>;
        if (contextDictionary.ContainsKey("startingPanel"))
        {
            startingPanel = contextDictionary["startingPanel"];
        }

        if (contextDictionary.ContainsKey("highlightedPatternId"))
        {
            highlightedPatternId = contextDictionary["highlightedPatternId"];
        }
    }

    public void panelWillReShow()
    {
        // Both grids are refilled and scrolled on re-show so counts and crafted states are
        // current; here the pattern displays play their selection animation.
        fillPatternDisplays(true);
        scrollToActivePattern();

        fillIngredientDisplays();
        scrollToTopOfIngredients();
    }

    public void panelWillMoveIn()
    {
        // All three animators are reset to their start and both content panels are hidden;
        // panelDidMoveIn later activates and plays forward only the chosen panel.
        patternsPanelMover.moveToFront();
        ingredientsPanelMover.moveToFront();
        lockedPanelMover.moveToFront();

        ingredientsPanelMover.gameObject.SetActive(false);
        patternsPanelMover.gameObject.SetActive(false);

        // The grid groups are looked up once, including inactive children, because the padding
        // below and the scroll calculation both need them.
        if (ingredientGroup == null)
            ingredientGroup = ingredientsScrollRect.GetComponentInChildren<GridLayoutGroup>(true);

        if (patternsGroup == null)
            patternsGroup = patternsScrollRect.GetComponentInChildren<GridLayoutGroup>(true);

        if (GameStateController.itemIsLocked(GameStateLocks.firstIngredient))
        {
            noIngredientsNote.gameObject.SetActive(true);
            ingredientGroup.padding.top = ingredientNoteSpace;
        }
        else
        {
            noIngredientsNote.gameObject.SetActive(false);
            ingredientGroup.padding.top = ingreditenNoNoteSpace;
        }

        // The locked note is not remembered as a tab, so once items become available the patterns
        // tab is the default again.
        if (currentShowingPanel == null || currentShowingPanel == lockedPanelMover)
        {
            currentShowingPanel = patternsPanelMover;
        }

        if (CraftingController.areCraftingItemsAvailable() == true)
        {
            ingredientsTabButton.SetActive(true);
            patternTabButton.SetActive(true);

            // startingPanel overrides the remembered tab only when it is exactly "patterns" or
            // "ingredients"; any other value keeps the current choice.
            if (startingPanel == "patterns")
            {
                currentShowingPanel = patternsPanelMover;
            }
            if (startingPanel == "ingredients")
            {
                currentShowingPanel = ingredientsPanelMover;
            }

            // Passing false means the first draw after opening jumps the selection animation to
            // its end instead of playing it.
            fillPatternDisplays(false);
            fillIngredientDisplays();
        }
        else
        {
            currentShowingPanel = lockedPanelMover;

            int minLevel = EnvironmentController.intForKey("drop ingredients after level");

            // The note shows the level after which ingredients start dropping; the other two
            // replacements are left empty.
            lockNote.updateReplacements(minLevel.ToString(), string.Empty, string.Empty);

            ingredientsTabButton.SetActive(false);
            patternTabButton.SetActive(false);
        }
    }

    private List<CraftingPattern> sortedPatterns()
    {
        List<CraftingPattern> patterns = CraftingController.instance.allCraftingPatternsSorted();

        // If the crafting pattern tutorial needs to show, move the first pattern to
        // the top row (2nd position).
        if (shouldShowCraftingPatternTutorial() == true)
        {
            // Move it to the top
            CraftingPattern firstPattern = CraftingController.instance.patternWithID(CraftingController.instance.firstPattern());
            // Removing the pattern and inserting it at index 1 makes it second in the list. The
            // tutorials read display 1 from the pool because the displays are filled in this same
            // order.
            patterns.Remove(firstPattern);
            patterns.Insert(1, firstPattern);
        }

        return patterns;
    }

    public void fillPatternDisplays(bool animateSelectedDisplay = true)
    {
        //Initialize the pool if needed
        if (patternDisplayPool == null)
        {
            patternDisplayPool = new TypedObjectPool<CraftingPatternDisplay>(patternDisplayTemplate, 10);
        }

        //Reset the pool for new display
        patternDisplayPool.reset();

        List<CraftingPattern> patterns = sortedPatterns();

        // firstSet stays true only while each shown display is unlocked, so the grid shows every
        // pattern up to and including the first locked one and hides the rest. For example,
        // unlocked, unlocked, locked, unlocked shows the first three and hides the fourth.
        bool firstSet = true;
        for (int i = 0; i < patterns.Count; i += 1)
        {
            CraftingPatternDisplay nextDisplay = patternDisplayPool.nextItem();

            bool isHighlighted = patterns[i].itemID == highlightedPatternId;
            nextDisplay.animateSelection = animateSelectedDisplay;
            nextDisplay.showPattern(patterns[i], isHighlighted);
            // Moving each display to the end keeps sibling order equal to list order, which
            // calculatePatternVerticalNormalizedPosition relies on.
            nextDisplay.transform.SetAsLastSibling();

            if (firstSet)
            {
                nextDisplay.gameObject.SetActive(true); //make first pattern always be displayed even if it's locked
                firstSet = nextDisplay.isUnlocked(); // If we couldn't unlock the next pattern skip displaying the rest
            }
            else
            {
                nextDisplay.gameObject.SetActive(false);
            }
        }
    }

    public void fillIngredientDisplays()
    {
        //Initialize the pool if needed
        if (ingredientDisplayPool == null)
        {
            ingredientDisplayPool = new TypedObjectPool<CraftingIngredientDisplay>(ingredientDisplayTemplate, 10);
        }

        //Reset the pool for new display
        ingredientDisplayPool.reset();

        List<string> ingredientIDs = CraftingController.instance.allIngredientIDs();
        for (int i = 0; i < ingredientIDs.Count; i += 1)
        {
            CraftingIngredientDisplay nextDisplay = ingredientDisplayPool.nextItem();
            // An ID the controller cannot resolve leaves its display deactivated rather than
            // removed.
            nextDisplay.showIngredient(ingredientIDs[i]);
            nextDisplay.transform.SetAsLastSibling();
        }
    }

    public void panelDidMoveIn()
    {
        currentShowingPanel.gameObject.SetActive(true);
        currentShowingPanel.goForward();
        // The ingredient tutorial runs a frame later, and the key is deleted only after it runs,
        // so later openings skip it unless the key is set to 1 again.
        if (PlayerPrefs.GetInt("craftingPanelTutorialNeedsToBeShown", 0) == 1)
        {
            showPatternsWasPressed();
            scrollToTopOfPatterns();
            AnimationHelper.playOnNextFrame(this, () =>
            {
                showIngredientTutorial();
                PlayerPrefs.DeleteKey("craftingPanelTutorialNeedsToBeShown");
            });
        }

        // This check also runs after the ingredient tutorial branch above, so both may switch to
        // the patterns tab and scroll it to the top.
        if (shouldShowCraftingPatternTutorial() == true)
        {
            showPatternsWasPressed();
            scrollToTopOfPatterns();

            // Delay a frame before showing the tutorial so panel is in place.
            AnimationHelper.playOnNextFrame(this, () => showPatternTutorial());
        }
        else
        {
            scrollToActivePattern();
        }

        scrollToTopOfIngredients();
    }

    public void showIngredientTutorial()
    {
        if (CraftingController.areCraftingItemsAvailable() == false)
        {
            return;
        }

        string messageText = LocalizationController.stringForKey("crafting_intro_pattern_description");

        // The pool is built on demand in case this runs before the panel has been filled.
        if (patternDisplayPool == null)
        {
            fillPatternDisplays();
        }

        // Index 1 is where sortedPatterns places the tutorial pattern when the pattern tutorial
        // applies.
        var tutorialDisplay = patternDisplayPool[1];

        if (tutorialDisplay == null)
        {
            return;
        }

        PlayfieldHighlightPanel.highlightElement(tutorialDisplay.GetComponent<RectTransform>(),
            messageText,
            HighlightInfoPlacement.below,
            true);
        SoundController.playSoundEvent("UI_PlayfieldHighlightShow");
    }

    /// <summary>
    /// Returns true only when tutorials are not overridden and the first pattern exists, is
    /// unlocked, is not yet crafted and has all its ingredients on hand; both sortedPatterns and
    /// panelDidMoveIn depend on this answer.
    /// </summary>
    public bool shouldShowCraftingPatternTutorial()
    {
        if (overrideTutorials == true)
        {
            return false;
        }

        CraftingPattern tutorialPattern = CraftingController.instance.patternWithID(CraftingController.instance.firstPattern());
        if (tutorialPattern == null)
        {
            return false;
        }

        if (tutorialPattern.isCrafted() == true)
        {
            return false;
        }

        if (tutorialPattern.isUnlocked() == false)
        {
            return false;
        }

        if (CraftingController.hasIngredientsFor(tutorialPattern) == false)
        {
            return false;
        }

        return true;
    }

    public void showPatternTutorial()
    {
        if (overrideTutorials == true)
        {
            return;
        }

        if (CraftingController.areCraftingItemsAvailable() == false)
        {
            return;
        }

        if (shouldShowCraftingPatternTutorial() == false)
        {
            return;
        }

        string messageText = LocalizationController.stringForKey("crafting_intro_create_pattern");

        if (patternDisplayPool == null)
        {
            fillPatternDisplays();
        }

        var tutorialDisplay = patternDisplayPool[1];

        if (tutorialDisplay == null)
        {
            return;
        }

        // The arrow points at that display's create button, which showUnlocked activates only when
        // the ingredients are on hand, matching the check above.
        PlayfieldHighlightPanel.highlightElementWithArrow(tutorialDisplay.createButton.GetComponent<RectTransform>(),
            messageText,
            HighlightInfoPlacement.left,
            true);
        SoundController.playSoundEvent("UI_PlayfieldHighlightShow");

        scrollToTopOfPatterns();
    }

    public void panelWillMoveOut()
    {
        currentShowingPanel.goReverse();
        // Clearing this means a later showing highlights a pattern only if its context names one
        // again.
        highlightedPatternId = string.Empty;
    }

    public void showPatternsWasPressed()
    {
        showPanel(patternsPanelMover);
    }

    private void scrollToActivePattern()
    {
        CraftingPattern currentActivePattern = CraftingController.instance.getCurrentActivePattern();
        // Falls back to the top when no pattern is active or the pool has not been filled; if no
        // display holds the active pattern, the scroll position is left as it was.
        if (currentActivePattern != null && patternDisplayPool != null)
        {
            for (int i = 0; i < patternDisplayPool.Count; i++)
            {
                if (patternDisplayPool[i].myPattern == currentActivePattern)
                {
                    patternsScrollRect.verticalNormalizedPosition = calculatePatternVerticalNormalizedPosition(patternDisplayPool[i]);
                    break;
                }
            }
        }
        else
        {
            scrollToTopOfPatterns();
        }
    }

    private void scrollToTopOfPatterns()
    {
        patternsScrollRect.verticalNormalizedPosition = 1f;
    }

    public void showIngredientsWasPressed()
    {
        showPanel(ingredientsPanelMover);
        scrollToTopOfIngredients();
    }

    private void scrollToTopOfIngredients()
    {
        ingredientsScrollRect.verticalNormalizedPosition = 1f;
    }

    public void backgroundWasPressed()
    {
        // Tapping the background leaves crafting through the bottom bar's map button.
        BottomBar.instance.mapButtonWasPressed();
    }

    /// <summary>
    /// Redraws every pooled display in place without sorting or refilling.
    /// CraftingPatternDisplay.selectButtonWasPressed reaches this through SendMessageUpwards, so
    /// both the old and the new selection redraw.
    /// </summary>
    public void updateAllDisplays()
    {
        int displayCount = 0;

        if (ingredientDisplayPool != null)
        {
            displayCount = ingredientDisplayPool.Count;
            for (int i = 0; i < displayCount; i++)
            {
                ingredientDisplayPool[i].updateDisplay();
            }
        }

        if (patternDisplayPool != null)
        {
            displayCount = patternDisplayPool.Count;
            for (int i = 0; i < displayCount; i++)
            {
                patternDisplayPool[i].updateDisplay();
            }
        }
    }

    public void showPanel(SimpleAnimator panelMover)
    {
        // Choosing the tab that is already visible does nothing.
        if (panelMover == currentShowingPanel)
        {
            return;
        }

        // Probably not a good idea to allow switching to ingredients if the ingredients are still locked
        if (CraftingController.areCraftingItemsAvailable() == false)
        {
            return;
        }

        // The outgoing animator is kept in a local because currentShowingPanel is reassigned
        // before the reverse animation finishes, and its callback must deactivate the old panel.
        SimpleAnimator previousShowingPanel = currentShowingPanel;
        currentShowingPanel.goReverse(() => previousShowingPanel.gameObject.SetActive(false));
        currentShowingPanel = panelMover;
        currentShowingPanel.gameObject.SetActive(true);
        currentShowingPanel.goForward();
    }

    /// <summary>
    /// Returns the normalized scroll position that brings the row above the given display to the
    /// top of the viewport, clamped to the scrollable range. Dividing the sibling index by 2 treats
    /// the grid as two displays per row.
    /// </summary>
    private float calculatePatternVerticalNormalizedPosition(CraftingPatternDisplay pattern)
    {
        // For example, a viewport of 1000, content of 3000, row height 400 and sibling index 5
        // give row floor(2.5) - 1 = 1 and a scroll of 400. Clamping keeps 400 within 0..2000, so
        // the result is 1 - 400/2000 = 0.8. Index 0 or 1 gives row -1, which clamps to 0 and
        // returns 1, the top.
        RectTransform viewPort = patternsScrollRect.GetComponent<RectTransform>();

        // The viewport height
        float viewPortHeight = viewPort.rect.height;

        // The range of the scroll rect in which we can move
        float contentHeight = patternsScrollRect.content.rect.height;

        // The total height of the pattern grid elemet (cell height + vertical spacing)
        float rowHeight = patternsGroup.cellSize.y + patternsGroup.spacing.y;

        // How many rows we have to go from the start of the list to reach our pattern
        float rowCountFromTop = Mathf.FloorToInt(pattern.transform.GetSiblingIndex() / 2f) - 1;

        // Calculate the position of the scroll rect (from top)
        float scrollPosition = rowHeight * rowCountFromTop;

        // Normalized position counts from the bottom, so the fraction is inverted
        return 1.0f - ((Mathf.Clamp(scrollPosition + viewPortHeight / 2f, viewPortHeight / 2, contentHeight - viewPortHeight / 2) - viewPortHeight / 2) / (contentHeight - viewPortHeight));
    }
}
