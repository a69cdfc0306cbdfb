/*
 * Shows one reward from an opened chest. setItem parses an 'id' or 'id:count' string, fills the
 * count label and picks one icon. appear plays the reveal animation with an optional completion,
 * and reset hides everything and clears the item. itemID also serves as the has-item flag, so
 * appear does nothing after reset until setItem is called again.
 */
using System;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

public sealed class ChestOpenItem : MonoBehaviour
{
    public SVGImage itemIcon;
    public SVGImage crateIcon;
    public SVGImage coinIcon;
    public Text countLabel;
    public GameObject displayHolder;
    public GameObject crateHolder;
    public SimpleAnimator openChestAnimator;
    public SimpleAnimationAction openChestAction;
    public SimpleRotator theRotator;
    public Pulsate thePulser;
    public int count;
    public string itemID;

    public void appear (Action completion = null)
    {
        if (itemID == null)
        {
            return;
        }

        if (completion != null)
        {
            // A null completion leaves whatever forwardAction was already assigned in place.
            openChestAction.forwardAction = completion;
        }
        openChestAnimator.goForward();
        SoundController.playSoundEvent("UI_Whoosh_Reward");
    }

    public bool hasItem()
    {
        return (itemID != null);
    }

    public void reset()
    {
        gameObject.SetActive(false);
        crateIcon.gameObject.SetActive(false);
        coinIcon.gameObject.SetActive(false);
        itemIcon.gameObject.SetActive(false);
        countLabel.gameObject.SetActive(false);
        displayHolder.SetActive(false);
        crateHolder.SetActive(false);
        if (theRotator != null)
        {
            theRotator.enabled = false;
        }

        if (thePulser != null)
        {
            thePulser.enabled = false;
        }

        // Clearing itemID makes hasItem return false and turns appear into a no-op.
        itemID = null;
        count = 0;
    }

    public void setItem(string itemWithCount)
    {
        gameObject.SetActive(true);
        MDebug.LogGreen(string.Format("[ChestOpenItem] setItem itemWithCount: '{0}'", itemWithCount));
        // Only the first two parts are read: 'coins:250' gives itemID 'coins' and count 250, and a
        // string with no colon counts as 1.
        var components = itemWithCount.Split(':');
        itemID = components[0];
        count = 1;
        if (components.Length > 1)
        {
            count = MathfExtensions.parseInt(components[1]);
        }

        countLabel.gameObject.SetActive(true);
        // Infinite-lives rewards get a label that LifeController builds from count; every other
        // item shows 'x' followed by count, for example 'x3'.
        if (LifeController.isInfiniteLivesReward(itemID))
        {
            countLabel.text = LifeController.getInfiniteLivesRewardCountString(count);
        }
        else
        {
            countLabel.text = string.Format("x{0}", count);
        }
        
        openChestAnimator.moveToFront();
        crateIcon.gameObject.SetActive(false);
        coinIcon.gameObject.SetActive(false);
        itemIcon.gameObject.SetActive(true);
        if (theRotator != null)
        {
            theRotator.enabled = false;
        }

        if (thePulser != null)
        {
            thePulser.enabled = false;
        }

        MDebug.LogGreen(string.Format("[ChestOpenItem] setItem itemID: '{0}'", itemID));
        // The checks run in a fixed order and the first match picks the icon. Any id starting with
        // 'coins' shows the coin icon instead of itemIcon; after that, powerups, boosts, patterns,
        // ingredients and infinite lives each set itemIcon's graphic.
        if (itemID.StartsWithFast("coins"))
        {
            coinIcon.gameObject.SetActive(true); 
            itemIcon.gameObject.SetActive(false);
        }
        else if (PowerupController.instance.isPowerup(itemID))
        {
            MDebug.LogSeaFoam("isPowerup: " + itemID);
            PowerupMeta powerup = PowerupController.instance.getPowerup(itemID);
            itemIcon.vectorGraphics = powerup.buttonSvg;
        }
        else if (PowerupController.instance.isBoost(itemID))
        {
            MDebug.LogSeaFoam("isBoost: " + itemID);
            BoostMeta boost = PowerupController.instance.boostWithID(itemID);
            itemIcon.vectorGraphics = boost.buttonSvg;
        }
        else if (CraftingController.instance.isPattern(itemID))
        {
            MDebug.LogSeaFoam("isPattern: " + itemID);
            itemIcon.vectorGraphics = CraftingController.instance.patternUnlockSVG;
        }
        else if (CraftingController.instance.isIngredient(itemID))
        {
            MDebug.LogSeaFoam("isIngredient: " + itemID);
            CraftingIngredient ingredient = CraftingController.instance.ingredientWithID(itemID);
            itemIcon.vectorGraphics = ingredient.svg();
        }
        else if (LifeController.isInfiniteLivesReward(itemID))
        {
            itemIcon.vectorGraphics = LifeController.instance.infiniteLivesIcon;
        }
        else
        {
            // Ids not matched above are tried directly as stickers.
            var sticker = EventsController.instance.getSticker(itemID);
            if (sticker != null)
            {
                itemIcon.vectorGraphics = sticker.getStickerSVG();
            }
            else if (itemID.StartsWithFast("sticker"))
            {
                // For an unknown id starting with 'sticker', the second part of the input becomes
                // the id, so 'sticker:abc' looks up 'abc'; count was already parsed from that same
                // part above.
                itemID = components[1];
                sticker = EventsController.instance.getSticker(itemID);
                itemIcon.vectorGraphics = sticker.getStickerSVG();
            }
            else
            {
                // An unrecognised id is only logged, and itemIcon stays active with whatever
                // graphic it already had.
                MDebug.LogError(string.Format("[ChestOpenItem] setItem can't parse itemID: '{0}'", itemID));
            }
        }
    }
    
}
