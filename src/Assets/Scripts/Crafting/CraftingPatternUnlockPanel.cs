/*
 * Shows a newly unlocked crafting pattern with its icon, rarity badge and name, then sends the
 * player to the crafting patterns tab with that pattern named. The pattern ID arrives as the
 * context. An ID with no matching pattern falls back to awardDroppedPattern, and if that also
 * returns null, the panel hides itself as it moves in.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class CraftingPatternUnlockPanel : MonoBehaviour
{
    public SVGImporter.SVGImage icon;
    public SVGImporter.SVGImage rarityBadge;
    public Text nameLabel;

    private CraftingPattern thePattern;

    private string patternName;

    public static void showPatternUnlockPanel(string patternToUnlock = "none")
    {
        MenuController.showUI("CraftingPatternUnlockPanel", patternToUnlock);
    }

    public void setPanelContext(object context)
    {
        patternName = context as string;
    }

    public void panelWillMoveIn()
    {
        // The lookup runs on move-in rather than in setPanelContext, so it happens only when the
        // panel actually appears.
        updatePattern(patternName);
        if (thePattern == null)
        {
            MenuController.hideUI("CraftingPatternUnlockPanel");
        }
    }

    public void updatePattern(string patternToUnlock)
    {
        thePattern = CraftingController.instance.patternWithID(patternToUnlock);
        if (thePattern == null)
        {
            thePattern = CraftingController.instance.awardDroppedPattern();
        }

        if (thePattern == null)
        {
            // Returning early here leaves the icon, badge and name unset; panelWillMoveIn then
            // hides the panel.
            MDebug.LogError(string.Format("[CraftingPatternUnlockPanel] Cannot find pattern to unlock: '{0}'", patternToUnlock));
            return;
        }

        icon.vectorGraphics = thePattern.svg();
        SVGImporter.SVGAsset asset = CraftingController.instance.getRarityBadge(thePattern.rarity);
        rarityBadge.vectorGraphics = asset;
        rarityBadge.gameObject.SetActive(asset != null);
        nameLabel.text = thePattern.localizedName();
    }

    public void claimButtonWasPressed()
    {
        MenuController.clearToMain();

        // wait a frame for the main UI state to settle, and then open
        // the crafting panel.
        AnimationHelper.playOnNextFrame(this, () =>
        {
            BottomBar.instance.openCraftingDisplay("patterns", thePattern.itemID);
        });
    }
}
