/*
 * Panel for refilling lives. When it moves in, it shows a free label or the coin cost. On a press
 * it uses the one-time free refill or spends coins, refills through LifeController, then replaces
 * itself with RefillAwardPanel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class RefillPanel : MonoBehaviour
{
    public Text costLabel;

    public void panelWillMoveIn()
    {
        costLabel.text = isFree() ? LocalizationController.stringForKey("menu_refill_free") : coinCost().ToString();
    }

    public void refillButtonWasPressed()
    {
        if (isFree())
        {
            // Unlocking this lock makes isFree false from then on, so only the first refill is
            // free.
            GameStateController.unlockItem(GameStateLocks.lifeRefillFirstTime);
        }
        else if (!SingletonMono<PlaytimeOverseer>.instance.useCoins(coinCost()))
        {
            MDebug.Log("[RefillPanel] Not enough coins for a refill (" + coinCost() + ")");
            MiniShopPanel.showMiniShop();
            return;
        }

        LifeController.refillLives();
        MenuController.popUI();
        Dictionary<string, object> context = new Dictionary<string, object>();
        context["action"] = null;
        MenuController.showUI("RefillAwardPanel", context);
    }

    private bool isFree()
    {
        // Free only while the environment flag is on and the first-refill lock is still locked.
        return EnvironmentController.boolForKey("first heart refill is free") && GameStateController.itemIsLocked(GameStateLocks.lifeRefillFirstTime);
    }

    private int coinCost()
    {
        return EnvironmentController.intForKey("life refill coin cost");
    }
}
