/*
 * Panel that sells a boost or powerup for coins, or hands one out for free. The static openers
 * pack the item ID and mode into a context dictionary and open the "BuyPowerupPanel" or
 * "ClaimPowerupPanel" UI. setPanelContext unpacks that context and draws the panel. Whether the
 * item is a boost or a powerup is worked out on demand from itemID, boosts first. That lookup
 * drives the display, the cost, the count per purchase and the award. A free claim grants
 * freeCount once and runs the caller's completion when the panel moves out.
 */
using System;
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

public sealed class BuyPowerupPanel : MonoBehaviour
{
    public Text titleLabel;
    public Text descriptionLabel;
    public Text countLabel;
    public Text priceLabel;
    public SVGImage itemIcon;

    private string itemID;
    private bool isFreeItem;
    private string source;
    private int freeCount;
    /// <summary>
    /// The caller's callback for a free claim, held until the panel moves out and then run once.
    /// </summary>
    private Action completion;
    /// <summary>
    /// Guards the claim button so repeated taps grant the free items only once per context.
    /// </summary>
    private bool hasAwarded;

    public static void showBuyBoostPanel(BoostType boostType)
    {
        BoostMeta boost = SingletonMono<PowerupController>.instance.boostWithType(boostType);
        if (boost == null)
        {
            MDebug.LogError("[BuyPowerupPanel] No boost of type " + boostType);
            return;
        }

        showBuyItemPanel(boost.boostID);
    }

    public static void showBuyPowerupPanel(PowerupMeta powerup)
    {
        if (powerup == null)
        {
            MDebug.LogError("[BuyPowerupPanel] showBuyPowerupPanel() without a powerup");
            return;
        }

        showBuyItemPanel(powerup.powerupId);
    }

    public static void showBuyItemPanel(string itemID)
    {
        Dictionary<string, object> context = new Dictionary<string, object>();
        context["itemID"] = itemID;
        // The buy mode needs only the ID; setPanelContext fills in source "shop", count 0 and no
        // completion by itself.
        context["free"] = false;
        MenuController.showUI("BuyPowerupPanel", context);
    }

    public static void showFreeItemPanel(string itemID, string source, int count, Action completion)
    {
        Dictionary<string, object> context = new Dictionary<string, object>();
        context["itemID"] = itemID;
        context["free"] = true;
        context["source"] = source;
        context["count"] = count;
        // All five keys are needed here, since setPanelContext reads source, count and completion
        // whenever free is true.
        context["completion"] = completion;
        MenuController.showUI("ClaimPowerupPanel", context);
    }

    public void setPanelContext(object context)
    {
        Dictionary<string, object> contextSetup = context as Dictionary<string, object>;
        if (contextSetup == null)
        {
            return;
        }

        itemID = contextSetup["itemID"] as string;
        isFreeItem = (bool)contextSetup["free"];
        // Purchases are always awarded with source "shop"; only free grants carry the caller's
        // source.
        source = isFreeItem ? contextSetup["source"] as string : "shop";
        freeCount = isFreeItem ? (int)contextSetup["count"] : 0;
        completion = isFreeItem ? contextSetup["completion"] as Action : null;
        hasAwarded = false;
        updateDisplay();
    }

    public void panelWillMoveIn()
    {
        // The close button is shown only for purchases, not for free claims.
        CloseButton.show(!isFreeItem);
    }

    public void panelDidMoveOut()
    {
        // The callback is cleared before it runs, so it cannot fire twice even if the panel moves
        // out again.
        Action done = completion;
        completion = null;
        if (done != null)
        {
            done();
        }
    }

    /// <summary>
    /// Keeps the current mode, so a free panel switched to a new item still grants freeCount of
    /// that item.
    /// </summary>
    public void forceItemChange(string newItemID)
    {
        itemID = newItemID;
        updateDisplay();
    }

    public void buyButtonWasPressed()
    {
        int cost = coinCost();
        // -1 means itemID is neither a boost nor a powerup, so there is nothing to buy.
        if (cost < 0)
        {
            return;
        }

        // useCoins decides whether the coins are enough; if not, the mini shop opens instead of a
        // grant.
        if (!SingletonMono<PlaytimeOverseer>.instance.useCoins(cost))
        {
            MDebug.Log("[BuyPowerupPanel] Not enough coins for " + itemID + " (" + cost + ")");
            MiniShopPanel.showMiniShop();
            return;
        }

        // The coins spent are passed along as the cost, with countPerPurchase as the amount.
        award(countPerPurchase(), "shop", cost);
        MenuController.popUI();
    }

    public void claimButtonWasPressed()
    {
        if (hasAwarded)
        {
            return;
        }

        hasAwarded = true;
        award(freeCount, source, 0);
        MenuController.popUI();
    }

    private void award(int amount, string awardSource, int cost)
    {
        PowerupController powerupController = SingletonMono<PowerupController>.instance;
        // Boosts are checked first, and an ID that is neither a boost nor a powerup is ignored.
        BoostMeta boost = boostMeta();
        if (boost != null)
        {
            powerupController.awardBoost(boost.boostType, amount, awardSource, cost);
            return;
        }

        PowerupMeta powerup = powerupMeta();
        if (powerup != null)
        {
            powerupController.awardPowerup(powerup, amount, awardSource, cost);
        }
    }

    private void updateDisplay()
    {
        BoostMeta boost = boostMeta();
        PowerupMeta powerup = boost == null ? powerupMeta() : null;
        if (boost == null && powerup == null)
        {
            MDebug.LogError("[BuyPowerupPanel] '" + itemID + "' is neither a boost nor a powerup");
            return;
        }

        string nameKey = boost != null ? boost.nameLocId : powerup.nameLocId;
        string descriptionKey = boost != null ? boost.descriptionLocId : powerup.descriptionLocId;
        // The count label shows the amount that would be granted: the free count, or the count per
        // purchase.
        int count = isFreeItem ? freeCount : countPerPurchase();

        if (titleLabel != null)
        {
            titleLabel.text = LocalizationController.stringForKey(nameKey);
        }

        if (descriptionLabel != null)
        {
            descriptionLabel.text = LocalizationController.stringForKey(descriptionKey);
        }

        if (countLabel != null)
        {
            countLabel.text = string.Format("x{0}", count);
        }

        if (priceLabel != null)
        {
            priceLabel.text = isFreeItem ? string.Empty : coinCost().ToString();
        }

        if (itemIcon != null)
        {
            itemIcon.vectorGraphics = boost != null ? boost.buttonSvg : powerup.buttonSvg;
        }
    }

    private BoostMeta boostMeta()
    {
        if (string.IsNullOrEmpty(itemID) || !SingletonMono<PowerupController>.instance.isBoost(itemID))
        {
            return null;
        }

        return SingletonMono<PowerupController>.instance.boostWithID(itemID);
    }

    private PowerupMeta powerupMeta()
    {
        if (string.IsNullOrEmpty(itemID) || !SingletonMono<PowerupController>.instance.isPowerup(itemID.ToLower()))
        {
            return null;
        }

        return SingletonMono<PowerupController>.instance.getPowerup(itemID);
    }

    private int coinCost()
    {
        BoostMeta boost = boostMeta();
        if (boost != null)
        {
            return boost.coinCost;
        }

        PowerupMeta powerup = powerupMeta();
        return powerup != null ? powerup.coinCost : -1;
    }

    private int countPerPurchase()
    {
        BoostMeta boost = boostMeta();
        if (boost != null)
        {
            return boost.powerupCountPerPurchase;
        }

        PowerupMeta powerup = powerupMeta();
        return powerup != null ? powerup.powerupCountPerPurchase : 0;
    }
}
