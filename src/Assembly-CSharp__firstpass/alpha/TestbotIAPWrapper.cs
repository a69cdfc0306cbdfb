/*
 * Simulates a store. Initialization reports failure, purchases and restores succeed after a
 * 3-second delay, and prices come from the economy's editor data.
 */
using UnityEngine;
using System;

public sealed class TestbotIAPWrapper : IAPWrapper
{
    public override void startIAP()
    {
        MDebug.LogGreen("[TestbotIAPWrapper] init testbot fake IAP");
        // Listeners are told initialization did not succeed (false).
        if (iapInitCompleted != null)
        {
            iapInitCompleted(false);
        }
    }

    public override void startPurchase(string itemID)
    {
        MDebug.LogGreen("[TestbotIAPWrapper] fakePurchase " + itemID);
        fakePurchase(itemID);
    }

    void fakePurchase(string itemID)
    {
        // After 3 seconds the item is always reported to the biller as bought, and there is no
        // failure path.
        AnimationHelper.playAfterDelay(SingletonMono<AnimationHelper>.instance, 3f, delegate
        {
            purchaseSuccessInBiller(itemID);
        });
    }

    public override void restorePurchases(Action<bool> completion)
    {
        AnimationHelper.playAfterDelay(SingletonMono<AnimationHelper>.instance, 3f, delegate
        {
            completion(true);
        });
    }

    public override string localizedPrice(string itemID)
    {
        var item = SingletonMono<EconomyController>.instance.economyItemWithID(itemID);
        if (item != null)
        {
            // Prefixes the editor price with [F], so an editorPrice of 0.99 shows as "[F]0.99".
            // Unknown ids get the localized error string.
            return "[F]" + item.editorPrice;
        }

        return LocalizationController.stringForKey("error");
    }

    public override bool canMakePurchase()
    {
        return true;
    }

    public MIAPProduct productWithID(string itemID)
    {
        // The id is lowercased before comparing, so only lowercase storeID values can match, and
        // null is returned when none do.
        itemID = itemID.ToLower();

        for (int i = 0; i < mightyDefinedProducts.Count; i++)
        {
            if (mightyDefinedProducts[i].storeID == itemID)
            {
                return mightyDefinedProducts[i];
            }
        }

        return null;
    }
}
