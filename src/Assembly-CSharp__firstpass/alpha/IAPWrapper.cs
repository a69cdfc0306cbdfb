/*
 * Base store wrapper for platforms without a store: it records the product IDs the game defines
 * and reports every init, purchase and restore as failed through the callbacks. Subclasses
 * override the virtual members to reach a real store and report results through
 * purchaseSuccessInBiller or purchaseFailureInBiller. A success reaches purchaseSuccess only when
 * the wrapper also implements Unity's IStoreListener and the item was defined, with IDs matched in
 * lower case; anything else becomes a failure.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

public class IAPWrapper
{
    public Action<bool> iapInitCompleted;
    public Action<string> purchaseSuccess;
    public Action<string> purchaseFail;

    /// <summary>
    /// Products are keyed by lower-cased store ID, and defineIAP keeps at most one entry per ID.
    /// </summary>
    protected List<MIAPProduct> mightyDefinedProducts = new List<MIAPProduct>(16);

    public void defineIAP(string iapType, string iapID)
    {
        if (string.IsNullOrEmpty(iapID))
        {
            MDebug.LogError("[IAPWrapper] defineIAP() was called without an item ID");
            return;
        }

        string storeID = iapID.ToLower();
        // Any type other than exactly "non-consumable" counts as consumable, including null or a
        // misspelt type.
        bool consumable = iapType != "non-consumable";
        for (int i = 0; i < mightyDefinedProducts.Count; i++)
        {
            if (mightyDefinedProducts[i].storeID == storeID)
            {
                // Defining an ID twice keeps the first entry and only updates its consumable flag,
                // so defining "Coins" and then "coins" leaves one product.
                mightyDefinedProducts[i].consumable = consumable;
                return;
            }
        }

        mightyDefinedProducts.Add(new MIAPProduct(storeID, consumable));
    }

    public virtual void startIAP()
    {
        MDebug.LogWarning("[IAPWrapper] No store on this platform");
        if (iapInitCompleted != null)
        {
            // The callback is cleared before it runs, so it fires at most once and a second
            // startIAP finds nothing to call.
            Action<bool> completion = iapInitCompleted;
            iapInitCompleted = null;
            completion(false);
        }
    }

    public virtual void startPurchase(string itemID)
    {
        MDebug.LogWarning("[IAPWrapper] No store on this platform: cannot purchase " + itemID);
        purchaseFailureInBiller(itemID);
    }

    public virtual void restorePurchases(Action<bool> completion)
    {
        MDebug.LogWarning("[IAPWrapper] No store on this platform: nothing to restore");
        if (completion != null)
        {
            completion(false);
        }
    }

    public virtual string localizedPrice(string itemID)
    {
        return LocalizationController.stringForKey("error");
    }

    public virtual bool canMakePurchase()
    {
        return false;
    }

    protected bool isDefinedProduct(string itemID)
    {
        if (string.IsNullOrEmpty(itemID))
        {
            return false;
        }

        string storeID = itemID.ToLower();
        for (int i = 0; i < mightyDefinedProducts.Count; i++)
        {
            if (mightyDefinedProducts[i].storeID == storeID)
            {
                return true;
            }
        }

        return false;
    }

    protected void purchaseSuccessInBiller(string itemID)
    {
        if (!(this is IStoreListener))
        {
            MDebug.LogError("[IAPWrapper] " + GetType().Name + " reported a purchase of '" + itemID + "' that no store paid for: nothing is granted");
            purchaseFailureInBiller(itemID);
            return;
        }

        if (!isDefinedProduct(itemID))
        {
            MDebug.LogError("[IAPWrapper] The store reported a purchase of '" + itemID + "', which is not a defined product: nothing is granted");
            purchaseFailureInBiller(itemID);
            return;
        }

        MDebug.Log("[IAPWrapper] Purchase paid: " + itemID);
        if (purchaseSuccess != null)
        {
            purchaseSuccess(itemID);
        }
    }

    protected void purchaseFailureInBiller(string itemID)
    {
        MDebug.Log("[IAPWrapper] Purchase failed: " + itemID);
        if (purchaseFail != null)
        {
            purchaseFail(itemID);
        }
    }
}
