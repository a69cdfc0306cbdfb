/*
 * Links the game's product list to Unity IAP. startIAP checks config and platform, then either
 * reports readiness or builds the catalog and starts asynchronous initialization. The store later
 * calls OnInitialized or OnInitializeFailed, which fire the one-shot init callback, and then
 * ProcessPurchase or OnPurchaseFailed. Those strip any Amazon prefix before telling the biller,
 * analytics and Tenjin. The store handles and prefix are static, so they outlive any one wrapper
 * instance. An Apple restore sets a flag that sends incoming products to the economy as restores.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public sealed class UnityIAPWrapper : IAPWrapper, IStoreListener
{
	/// <summary>
	/// Null until OnInitialized runs. Together with the extension provider it decides
	/// isInitialized.
	/// </summary>
	static IStoreController m_StoreController;
    static IExtensionProvider m_StoreExtensionProvider;
    /// <summary>
    /// Empty except on Amazon, where it is the app identifier plus a dot. It is added to ids sent
    /// to the store and stripped from ids coming back.
    /// </summary>
    static string storeIdPrefix = string.Empty;

    System.Action<bool> restoreCompletion;
    /// <summary>
    /// True from the call to RestoreTransactions until its callback. While it is set,
    /// ProcessPurchase treats products as restores.
    /// </summary>
    bool transactionsAreRestoring;
    /// <summary>
    /// Overwritten from the Apple configuration during initialization. When false, prices show the
    /// error string and canMakePurchase returns false.
    /// </summary>
    bool canMakePayments = true; // check later for IOS

    public override void startIAP()
    {
        // When IAP is disabled or the platform is unsupported, iapInitCompleted is not invoked at
        // all.
        if (EnvironmentController.boolForKey("disableIAP") == true)
        {
            return;
        }

        if (isSupportedPlatform() == false)
        {
            return;
        }

        if (isInitialized() == true)
        {
            callIapInitCompleted(true);
        }
        else
        {
            initializeUnityIAP();
        }
    }

    private bool isSupportedPlatform()
    {
        return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.tvOS || Application.isEditor;
    }
    
    void initializeUnityIAP()
    {
        if (isInitialized() == true)
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        canMakePayments = builder.Configure<IAppleConfiguration>().canMakePayments;

        if (EnvironmentController.marketplace() == EnvironmentMarketplace.amazon)
        {
            // For example, storeID "gems" with identifier "com.x.y" is registered as
            // "com.x.y.gems".
            storeIdPrefix = Application.identifier + ".";
        }

        for (int i = 0; i < mightyDefinedProducts.Count; ++i)
        {
            builder.AddProduct(storeIdPrefix + mightyDefinedProducts[i].storeID, mightyDefinedProducts[i].consumable ? ProductType.Consumable : ProductType.NonConsumable);
        }
        // Initialization is asynchronous, and its result arrives through OnInitialized or
        // OnInitializeFailed on this object.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool isInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// The callback is cleared after firing, so each registration runs at most once.
    /// </summary>
    void callIapInitCompleted(bool success)
    {
        if (iapInitCompleted != null)
        {
            iapInitCompleted(success);
            iapInitCompleted = null;
        }
    }

    public override void startPurchase(string itemID)
    {
        try
        {
            if (isInitialized() == true)
            {
                // The prefixed id is lowercased before lookup, so "Gems" is looked up as "gems",
                // with the prefix in front on Amazon.
                var product = m_StoreController.products.WithID((storeIdPrefix + itemID).ToLower());
                if (product != null && product.availableToPurchase == true)
                {
                    Debug.LogFormat("[UnityIAPWrapper] Purchasing product asynchronously: '{0}'", product.definition.id);
                    m_StoreController.InitiatePurchase(product);
                }
                else
                {
                    Debug.LogError("[UnityIAPWrapper] BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                    purchaseFailureInBiller(itemID);
                }
            }
            else
            {
                Debug.LogError("[UnityIAPWrapper] BuyProductID FAIL. Not initialized.");
                purchaseFailureInBiller(itemID);
            }
        }
        catch (Exception e)
        {
            // Any exception from lookup or initiation is logged and reported as a failure for the
            // same item.
            Debug.LogErrorFormat("[UnityIAPWrapper] BuyProductID: FAIL. Exception during purchase: {0}", e != null ? e.ToString() : "null");
            purchaseFailureInBiller(itemID);
        }
    }

    public override void restorePurchases(Action<bool> completion)
    {
        // Stored before the init check so that iOSTransactionsDidRestore can call it later.
        restoreCompletion = completion;

        if (isInitialized() == false)
        {
            Debug.LogError("[UnityIAPWrapper] RestorePurchases FAIL. Not initialized.");
            completion(false);
            return;
        }

        // Only Apple platforms restore through the store. Elsewhere the completion gets false
        // after one second.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.tvOS ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("[UnityIAPWrapper] RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Set before RestoreTransactions so that ProcessPurchase calls made during the restore
            // go to EconomyController.restoreItem.
            transactionsAreRestoring = true;
            apple.RestoreTransactions(iOSTransactionsDidRestore);
        }
        else
        {
            AnimationHelper.playAfterDelay(SingletonMono<AnimationHelper>.instance, 1f, delegate
            {
                Debug.LogWarning("[UnityIAPWrapper] RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
                completion(false);
            });
        }
    }

    void iOSTransactionsDidRestore(bool result)
    {
        // Cleared first, so purchases processed after this point count as new purchases.
        transactionsAreRestoring = false;
        Debug.LogFormat("[UnityIAPWrapper] RestorePurchases continuing: {0}. If no further messages, no purchases available to restore.", result);

        if (restoreCompletion != null)
        {
            restoreCompletion(result);
        }
    }

    public override string localizedPrice(string itemID)
    {
        if (m_StoreController == null)
        {
            return LocalizationController.stringForKey("error");
        }

        if (!canMakePayments)
        {
            return LocalizationController.stringForKey("error");
        }

        var product = m_StoreController.products.WithID((storeIdPrefix + itemID).ToLower());
        if (product == null || product.metadata == null)
        {
            return LocalizationController.stringForKey("error");
        }

        return product.metadata.localizedPriceString;
    }

    public override bool canMakePurchase()
    {
        return isInitialized() && canMakePayments;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("[UnityIAPWrapper] OnInitialized: PASS");

        // Stored statically, which makes isInitialized true for this wrapper and any later one.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        callIapInitCompleted(true);
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogErrorFormat("[UnityIAPWrapper] OnInitializeFailed InitializationFailureReason: {0}", error);

        callIapInitCompleted(false);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Product product = args.purchasedProduct;

        string itemID = product.definition.id;
        // Removes the Amazon prefix so the biller sees the game's id, turning "com.x.y.gems" into
        // "gems".
        if (!string.IsNullOrEmpty(storeIdPrefix) && itemID.StartsWithFast(storeIdPrefix))
        {
            itemID = itemID.Substring(storeIdPrefix.Length);
        }
        Debug.LogFormat("[UnityIAPWrapper] PURCHASE SUCCESS: itemPurchased: {0}", itemID);

        if (product.hasReceipt == true)
        {
            Debug.LogFormat("[UnityIAPWrapper] Receipt: {0}", product.receipt);
        }

        ProductMetadata meta = product.metadata;
        Debug.LogFormat("[UnityIAPWrapper] isoCurrencyCode: {0}", meta.isoCurrencyCode);
        Debug.LogFormat("[UnityIAPWrapper] localizedDescription: {0}", meta.localizedDescription);
        Debug.LogFormat("[UnityIAPWrapper] localizedPrice: {0}", meta.localizedPrice);
        Debug.LogFormat("[UnityIAPWrapper] localizedPriceString: {0}", meta.localizedPriceString);
        Debug.LogFormat("[UnityIAPWrapper] localizedTitle: {0}", meta.localizedTitle);

        if (transactionsAreRestoring == true)
        {
            SingletonMono<EconomyController>.instance.restoreItem(itemID);
        }
        else
        {
            purchaseSuccessInBiller(itemID);
        }

        // Analytics and Tenjin run for restores and new purchases alike.
        PiffleAnalyticsController.instance.logIAPSuccess(product, itemID);

        TenjinController.trackSuccessIAP(args);

        // Complete tells Unity IAP the purchase is finished, so it is not delivered again as
        // pending.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        string itemID = product.definition.id;

        if (!string.IsNullOrEmpty(storeIdPrefix) && itemID.StartsWithFast(storeIdPrefix))
        {
            itemID = itemID.Substring(storeIdPrefix.Length);
        }

        Debug.LogErrorFormat("[UnityIAPWrapper] Purchase failed: {0} {1}", itemID, failureReason);

        // The failure handler is called only if one is registered, while analytics logs the
        // failure regardless.
        if (purchaseFail != null)
        {
            purchaseFail(itemID);
        }

        PiffleAnalyticsController.instance.logIAPFail(product, failureReason.ToString(), itemID);
    }
}
