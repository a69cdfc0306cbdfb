/*
 * Shows one randomly chosen boost or powerup as an offer on the game-over panel, and only once the
 * boost cooldown has elapsed. Tapping the offer opens the buy panel for that item. tryShowOffer
 * checks the cooldown and what is available, picks an item, and passes it to showBoost or
 * showPowerup. Those record which item is offered and fill the shared labels through showItem.
 * offerWasPressed reads that recorded item, so it relies on an earlier successful show, and every
 * path that fails hides the panel.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

public sealed class PowerBoostFailOffer : MonoBehaviour
{
    public Text titleLabel;
    public Text descriptionLabel;
    public SVGImage itemIcon;

    /// <summary>
    /// After a show only one of these two is non-null, and the other is cleared so offerWasPressed
    /// opens the matching buy panel.
    /// </summary>
    private BoostMeta offeredBoost;
    private PowerupMeta offeredPowerup;

    public bool tryShowOffer()
    {
        if (!TimeController.boostStartCooldownHasElapsed())
        {
            hide();
            return false;
        }

        PowerupController powerupController = SingletonMono<PowerupController>.instance;
        List<BoostMeta> boosts = powerupController.currentlyAvailableBoosts();
        List<PowerupMeta> powerups = powerupController.currentlyAvailablePowerups();
        int candidates = boosts.Count + powerups.Count;
        if (candidates == 0)
        {
            hide();
            return false;
        }

        // pick indexes the boosts and then the powerups as one list: with 2 boosts and 3 powerups,
        // a pick of 3 gives powerups[1].
        int pick = MightyRandom.Range(0, candidates);
        if (pick < boosts.Count)
        {
            showBoost(boosts[pick]);
        }
        else
        {
            showPowerup(powerups[pick - boosts.Count]);
        }

        // The cooldown restarts only when an offer is actually shown.
        TimeController.resetShowBoostCooldown();
        return true;
    }

    public void showBoost(BoostMeta boost)
    {
        if (boost == null)
        {
            hide();
            return;
        }

        offeredBoost = boost;
        offeredPowerup = null;
        showItem(boost.nameLocId, boost.descriptionLocId, boost.buttonSvg);
    }

    public void showPowerup(PowerupMeta powerup)
    {
        if (powerup == null)
        {
            hide();
            return;
        }

        offeredBoost = null;
        offeredPowerup = powerup;
        showItem(powerup.nameLocId, powerup.descriptionLocId, powerup.buttonSvg);
    }

    public void hide()
    {
        gameObject.SetActive(false);
    }

    public void offerWasPressed()
    {
        if (offeredBoost != null)
        {
            BuyPowerupPanel.showBuyBoostPanel(offeredBoost.boostType);
        }
        else if (offeredPowerup != null)
        {
            BuyPowerupPanel.showBuyPowerupPanel(offeredPowerup);
        }
    }

    private void showItem(string nameKey, string descriptionKey, SVGAsset icon)
    {
        if (titleLabel != null)
        {
            titleLabel.text = LocalizationController.stringForKey(nameKey);
        }

        if (descriptionLabel != null)
        {
            descriptionLabel.text = LocalizationController.stringForKey(descriptionKey);
        }

        if (itemIcon != null)
        {
            itemIcon.vectorGraphics = icon;
        }

        gameObject.SetActive(true);
    }
}
