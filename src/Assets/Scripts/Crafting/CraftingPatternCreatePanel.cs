/*
 * Confirms crafting one pattern. It shows the pattern and up to three ingredients with owned and
 * needed counts, crafts and selects the pattern on yes, then plays a frame animation and a reveal
 * whose completion presses the shared close button. The pattern ID arrives as the panel context.
 * Crafting music plays while the panel is in, and the music playing before is restored as it
 * leaves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class CraftingPatternCreatePanel : MonoBehaviour
{
    public SVGImporter.SVGImage icon;
    public SVGImporter.SVGImage revealedIcon;
    public Text nameLabel;

    private CraftingPattern myPattern;
    public SimpleAnimator frameScalar;
    public SimpleAnimator revealCraftedObject; 

    public SVGImporter.SVGImage[] ingredientSVGs;
    public Text[] ingredientCounts;


    /// <summary>
    /// Music event that was playing when the panel came in; if it is null or empty, an empty key is
    /// crossfaded to on the way out.
    /// </summary>
    private string previousMusicKey;

    public void setPanelContext(object context)
    {
        showPattern(context as string);
        frameScalar.moveToFront(); 
        revealCraftedObject.moveToFront();
        // The reveal stays hidden until triggerRevealCraftingResult activates it.
        revealCraftedObject.gameObject.SetActive(false);
    }

    public void panelWillMoveIn()
    {
        previousMusicKey = SoundController.instance.getCurrentMusicEventKey();
        SoundController.instance.crossfadeToMusic("MUSIC_Crafting_Loop", 0f);
    }

    public void panelDidMoveIn()
    {
        PlayfieldHighlightPanel.clearIfActive();
    }

    public void panelWillMoveOut()
    {
        if (string.IsNullOrEmpty(previousMusicKey))
        {
            SoundController.instance.crossfadeToMusic(string.Empty, 0f);
        }
        else
        {
            SoundController.instance.crossfadeToMusic(previousMusicKey, 0f);
        }

        previousMusicKey = null;
    }

    public void showPattern(string itemID)
    {
        CraftingPattern pattern = CraftingController.instance.patternWithID(itemID);
        if (pattern == null)
        {
            gameObject.SetActive(false);
            return;
        }

        myPattern = pattern;
        updateDisplay();
    }

    public void updateDisplay()
    {
        nameLabel.text = myPattern.localizedName();
        icon.vectorGraphics = myPattern.svg();
        revealedIcon.vectorGraphics = myPattern.svg();

        List<string> ingredinets = myPattern.ingredientList();
        // Slot i follows ingredient i, so ingredientSVGs and ingredientCounts need at least as
        // many entries as the pattern has ingredients; slots after the list, up to three, are
        // hidden below.
        for (int i = 0; i < ingredinets.Count; i += 1)
        {

            CraftingIngredient ingredinet = CraftingController.instance.ingredientWithID(ingredinets[i]);
            if (ingredinet == null)
            {
                ingredientSVGs[i].gameObject.SetActive(false);
            }
            else
            {
                ingredientSVGs[i].gameObject.SetActive(true);
                ingredientSVGs[i].vectorGraphics = ingredinet.svg();
                ingredientCounts[i].text = ingredinet.count().ToString() + "/" + myPattern.amountNeeded(ingredinet.itemID).ToString();
            }
        }
        for (int j = ingredinets.Count; j < 3; j += 1)
        {
            ingredientSVGs[j].gameObject.SetActive(false);
        }
    }

    public void yesButtonWasPressed()
    {
        // The frame animation and music fade run whether or not crafting succeeded; only a
        // successful craft makes this the selected pattern.
        bool crafted = CraftingController.instance.tryCraftPattern(myPattern);
        if (crafted)
        {
            CraftingController.instance.selectPattern(myPattern);
        }

        frameScalar.goForward();
        SoundController.instance.crossfadeToMusic(string.Empty, 0.25f);
    }

    public void triggerRevealCraftingResult()
    {
        revealCraftedObject.gameObject.SetActive(true);
        // When the reveal animation finishes, the panel closes through the shared close button,
        // the same way the no button closes it.
        revealCraftedObject.restartAnimation(true, () => CloseButton.instance.closeButtonWasPressed());
        SoundController.playSoundEvent("UI_Crafting_Reward_Success");


    }

    public void noButtonWasPressed()
    {
        CloseButton.instance.closeButtonWasPressed();
    }
}
