/*
 * Draws one crafting pattern cell in one of three states, each with a rarity badge and an optional
 * highlight pulse. A locked cell shows "???". An unlocked cell shows a create button or a
 * more-needed note, plus ingredient counts. A crafted cell shows a select button, or glow and a
 * check mark when selected. CraftingPanel fills these cells from a pool through showPattern and
 * refreshes them later with updateDisplay. The select and create buttons change the selection or
 * open the create panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class CraftingPatternDisplay : MonoBehaviour
{
    public SVGImporter.SVGImage desaturatedIcon;
    public SVGImporter.SVGImage icon;
    public Text nameLabel;
    public SVGImporter.SVGImage rarityBadge;

    public GameObject unlocked;
    public GameObject locked;
    public GameObject crafted;
    public GameObject checkMark;
    public GameObject glow;
    public GameObject moreNeeded; //for now this should have either this or the create button & they should toggle between

    public Pulsate patternHighlightIndicator;

    public Button createButton;
    public Button selectButton;
    public SimpleAnimator selectPatternAnimation;

    [Header("Ingredients")]
    public SVGImporter.SVGImage[] ingredientSvgs;
    public Text[] ingredientCounts;
    public Pulsate[] ingredientHighlightIndicators;
    /// <summary>
    /// Scale the select button is reset to before it grows back in after being hidden.
    /// </summary>
    public Vector3 selectButtonScale = new Vector3(0.85f, 0.85f, 0.85f);

    private const float DesaturationValue = 0.95f;

    /// <summary>
    /// Set by showPattern; the highlight pulses only while the pattern is also drawn as unlocked.
    /// </summary>
    private bool isHighlighted;

    /// <summary>
    /// CraftingPanel sets this to false before showPattern, but updateDisplay sets it back to true
    /// at its end, so only that one draw jumps the selection animation to its end and later draws
    /// play it.
    /// </summary>
    public bool animateSelection { get; set; }

    public CraftingPattern myPattern { get; private set; }

    public void showPattern(CraftingPattern thePattern, bool isHighlighted)
    {
        if (thePattern == null)
        {
            gameObject.SetActive(false);
            return;
        }

        myPattern = thePattern;
        this.isHighlighted = isHighlighted;
        updateDisplay();
    }

    public void updateDisplay()
    {
        // When this setting is true, common patterns are drawn as unlocked even if the pattern
        // itself reports locked.
        bool commonUnlocksDisabled = EnvironmentController.boolForKey("crafting commons are unlocked by default");
        bool isUnlocked = myPattern.isUnlocked();

        if (myPattern.rarity == CraftingRarity.common && commonUnlocksDisabled)
        {
            isUnlocked = true;
        }

        updateRarityBadge();

        // Locked is checked before crafted, so a pattern that counts as locked draws as locked
        // whatever its crafted state.
        if (!isUnlocked)
        {
            showLocked();
        }
        else if (myPattern.isCrafted())
        {
            showCrafted();
        }
        else
        {
            showUnlocked();
        }

        if (isUnlocked && isHighlighted)
        {
            patternHighlightIndicator.startAnimation();
        }
        else
        {
            patternHighlightIndicator.stopAnimation();
        }

        animateSelection = true;
    }

    void updateRarityBadge()
    {
        if (rarityBadge != null)
        {
            SVGImporter.SVGAsset asset = CraftingController.instance.getRarityBadge(myPattern.rarity);
            rarityBadge.vectorGraphics = asset;
            rarityBadge.gameObject.SetActive(asset != null);
        }
        else
        {
            MDebug.LogError("[CraftingPatternDisplay] Error! Missing a rarity badge UI element to assign the SVG!");
        }
    }

    void showLocked()
    {
        locked.SetActive(true);
        unlocked.SetActive(false);
        crafted.SetActive(false);

        nameLabel.text = "???";
    }

    void showUnlocked()
    {
        unlocked.SetActive(true);
        locked.SetActive(false);
        crafted.SetActive(false);

        nameLabel.text = myPattern.localizedName();
        desaturatedIcon.vectorGraphics = myPattern.svg();

        if (CraftingController.hasIngredientsFor(myPattern))
        {
            createButton.interactable = true;
            createButton.gameObject.SetActive(true);
            moreNeeded.SetActive(false);
        }
        else
        {
            createButton.gameObject.SetActive(false);
            moreNeeded.SetActive(true);
        }

        List<string> ingredients = myPattern.ingredientList();
        for (int i = 0; i < ingredients.Count; i += 1)
        {
            CraftingIngredient ingredient = CraftingController.instance.ingredientWithID(ingredients[i]);
            if (ingredient == null)
            {
                ingredientSvgs[i].gameObject.SetActive(false);
            }
            else
            {
                ingredientSvgs[i].gameObject.SetActive(true);
                ingredientSvgs[i].vectorGraphics = ingredient.svg();
                int count = ingredient.count();
                int needed = myPattern.amountNeeded(ingredient.itemID);
                ingredientCounts[i].text = string.Format("{0}/{1}", count, needed);

                // With none owned, the indicator is left as it was. Otherwise a pending
                // highlightDisplay flag pulses once and is cleared, so only the first draw after
                // the flag is set pulses.
                if (count > 0)
                {
                    if (ingredient.highlightDisplay)
                    {
                        ingredientHighlightIndicators[i].startAnimation();
                        ingredient.highlightDisplay = false;
                    }
                    else
                    {
                        ingredientHighlightIndicators[i].stopAnimation();

                    }

                }
            }
        }

        // Each cell has three ingredient slots, and any slot beyond the pattern's list is hidden.
        for (int i = ingredients.Count; i < 3; i += 1)
        {
            ingredientSvgs[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reads the active state of the child objects, so it reflects the last draw, including the
    /// common-pattern override, and has meaning only after showPattern.
    /// </summary>
    public bool isUnlocked()
    {
        return unlocked.activeSelf || crafted.activeSelf;
    }

    void showCrafted()
    {
        unlocked.SetActive(false);
        locked.SetActive(false);
        crafted.SetActive(true);

        nameLabel.text = myPattern.localizedName();
        icon.vectorGraphics = myPattern.svg();

        // A selected pattern shrinks its select button away. An unselected one shrinks the check
        // mark and, if the select button is hidden, restores it at selectButtonScale and grows it
        // back in.
        if (CraftingController.instance.isPatternSelected(myPattern))
        {
            glow.SetActive(true);
            checkMark.SetActive(true);
            BoingPopper.boingShrink(selectButton.transform, 1.15f, 0.25f, () =>
            {
                selectButton.gameObject.SetActive(false);
            });

            if (animateSelection)
            {
                selectPatternAnimation.goForward();
            }
            else
            {
                selectPatternAnimation.moveToEnd();
            }
        }
        else
        {
            glow.SetActive(false);
            BoingPopper.boingShrink(checkMark.transform, 1.15f, 0.2f, () =>
            {
                checkMark.SetActive(false);
            });

            if (selectButton.IsActive() == false)
            {
                selectButton.gameObject.SetActive(true);
                selectButton.transform.localScale = selectButtonScale;
                BoingPopper.boingGrow(selectButton.transform, 1.15f, 0.2f, null);
            }
        }
    }

    public void selectButtonWasPressed()
    {
        CraftingController.instance.selectPattern(myPattern);
        // Reaches CraftingPanel.updateAllDisplays on an ancestor so every cell redraws, moving the
        // glow and check mark from the old selection to the new one.
        SendMessageUpwards("updateAllDisplays");
        animateSelection = true;
    }

    public void createButtonWasPressed()
    {
        MenuController.instance.hideButtonMask();
        // The pattern ID is passed as the panel's context string.
        MenuController.showUI("PatternCreatePanel", myPattern.itemID);
        animateSelection = true;
    }
}
