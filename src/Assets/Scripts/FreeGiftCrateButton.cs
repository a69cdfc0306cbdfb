/*
 * One crate in the free gift grid: it starts closed, reports taps to its parents by message, and
 * can then show the won item, coins or a count.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class FreeGiftCrateButton : MonoBehaviour
{
    /// <summary>
    /// Slot number set by resetButton; the panel compares it to skip the pressed crate, and the
    /// enlarged claim copy uses -1.
    /// </summary>
    public int index;

    public SVGImporter.SVGImage itemIcon;
    public SVGImporter.SVGImage crateIcon;
    public SVGImporter.SVGImage coinIcon;

    public Text countLabel;

    public Animator animator;

    /// <summary>
    /// Cleared by the panel once a crate is chosen, so further taps are ignored.
    /// </summary>
    public bool canTap;

    public void resetButton(int _index)
    {
        index = _index;
        canTap = true;

        crateIcon.gameObject.SetActive(true);
        coinIcon.gameObject.SetActive(false);
        itemIcon.gameObject.SetActive(false);
        countLabel.gameObject.SetActive(false);
    }

    public void buttonWasPressed()
    {
        if (!canTap) return;

        // SendMessageUpwards calls crateButtonDidPress on this object and its ancestors, which is
        // how FreeGiftPanel learns which crate was tapped.
        SendMessageUpwards("crateButtonDidPress", this);
    }

    public void showCount(int amount)
    {
        countLabel.gameObject.SetActive(true);
        countLabel.text = "x" + amount;
    }

    public void setItem(string itemID, bool alwaysShowCount = false)
    {
        crateIcon.gameObject.SetActive(false);
        coinIcon.gameObject.SetActive(false);
        itemIcon.gameObject.SetActive(true);

        // An item can carry a count after a colon: "coins:50" gives the id "coins" and amount
        // "50", while an id with no colon keeps the amount "1".
        string amount = "1";
        if (itemID.Contains(":"))
        {
            string[] components = itemID.Split(':');

            itemID = components[0];
            amount = components[1];
        }

        // The label is only turned on here; a label left from an earlier call stays visible until
        // resetButton hides it.
        if (alwaysShowCount)
        {
            countLabel.gameObject.SetActive(true);
            countLabel.text = "x" + amount;
        }

        // Lookups run in the order powerup, boost, pattern, ingredient, then a "coins" prefix, and
        // the first match sets the icon.
        if (PowerupController.instance.isPowerup(itemID))
        {
            PowerupMeta meta = PowerupController.instance.getPowerup(itemID);

            itemIcon.vectorGraphics = meta.buttonSvg;
        }
        else if (PowerupController.instance.isBoost(itemID))
        {
            BoostMeta meta = PowerupController.instance.boostWithID(itemID);

            itemIcon.vectorGraphics = meta.buttonSvg;
        }
        else if (CraftingController.instance.isPattern(itemID))
        {
            CraftingPattern meta = CraftingController.instance.patternWithID(itemID);

            itemIcon.vectorGraphics = meta.svg();
        }
        else if (CraftingController.instance.isIngredient(itemID))
        {
            CraftingIngredient meta = CraftingController.instance.ingredientWithID(itemID);

            itemIcon.vectorGraphics = meta.svg();
        }
        else if (itemID.StartsWithFast("coins"))
        {
            // Coins swap to the coin icon and show the count whether or not alwaysShowCount is
            // set.
            coinIcon.gameObject.SetActive(true);
            itemIcon.gameObject.SetActive(false);

            countLabel.gameObject.SetActive(true);
            countLabel.text = "x" + amount;
        }
        else
        {
            // An unknown id leaves the item icon visible with whatever graphic it had before.
            MDebug.LogError(string.Format("[FreeGiftCrateButton] setItem called with invalid item ID [{0}]", itemID));
        }
    }
}
