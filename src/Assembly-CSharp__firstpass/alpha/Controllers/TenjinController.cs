/*
 * Decides at boot whether the Tenjin plugin is on, using the marketplace, the build type and
 * environment keys, then hands over opt-in parameters and connects. Later, each purchase passed to
 * trackSuccessIAP becomes a Tenjin transaction built from the product id, currency and parsed
 * price. When validation is on, that transaction also carries the receipt and signature taken from
 * the store payload. The static flags set in bootstrapDidComplete gate all tracking, so tracking
 * does nothing until boot has run.
 */
using System.Collections.Generic;
using TenjinSDK;
using UnityEngine;
using UnityEngine.Purchasing;


public sealed class TenjinController : BootableMonoBehaviour
{
    /// <summary>
    /// Reads the key and asks the SDK for an instance on every access, and callers null-check the
    /// result before using it.
    /// </summary>
    static BaseTenjin tenjinInstance
    {
        get
        {
            string key = EnvironmentController.stringForKey("TenjinKey");
            return Tenjin.getInstance(key);
        }
    }

    /// <summary>
    /// Set only in bootstrapDidComplete. It is false on Amazon and before boot, which makes
    /// trackSuccessIAP return at once.
    /// </summary>
    static bool isTenjinEnabled = false;
    static bool trackIAPs;
    static bool validateIAPs;


    public override void bootstrapDidComplete(System.Action complete)
    {
        MDebug.LogOrange("[TenjinController] Booting Tenjin Plugin...");

        if (EnvironmentController.marketplace() == EnvironmentMarketplace.amazon)
        {
            isTenjinEnabled = false;
        }
        else if (PlaytimeOverseer.isReleaseBuild() == true)
        {
            isTenjinEnabled = EnvironmentController.boolForKey("enable Tenjin Plugin in release", false);
        }
        else
        {
            isTenjinEnabled = EnvironmentController.boolForKey("enable Tenjin Plugin in dev", false);
        }

        if (isTenjinEnabled)
        {
            // These flags are read only when the plugin is enabled, so otherwise they stay at
            // their default of false.
            trackIAPs = EnvironmentController.boolForKey("enable Tenjin IAP tracking", false);
            validateIAPs = EnvironmentController.boolForKey("enable Tenjin IAP validation", false);

            var tenjin = tenjinInstance;
            if (tenjin != null)
            {
                string optInParams = EnvironmentController.stringForKey("Tenjin Opt-In Params");
                // The setting is a pipe-separated list, so "a|b" gives two parameters and an empty
                // setting gives one empty entry.
                List<string> paramArray = new List<string>(optInParams.Split('|'));
                for (int i = 0; i < paramArray.Count; ++i)
                {
                    MDebug.LogOrange(string.Format("[TenjinController] found opt-in parameter: [{0}]", paramArray[i]));
                }

                tenjin.OptInParams(paramArray);
                tenjin.Connect();
            }
        }

        // Called on every path, including when Tenjin is off or no instance comes back, so boot
        // carries on either way.
        complete();
    }
    

    public static void trackSuccessIAP(PurchaseEventArgs purchaseEventArgs)
    {
        if (!isTenjinEnabled)
        {
            return;
        }

        if (!trackIAPs)
        {
            return;
        }

        var jsonRoot = (Dictionary<string, object>)MiniJson.JsonDecode(purchaseEventArgs.purchasedProduct.receipt);
        if (jsonRoot == null)
        {
            return;
        }

        string productId = purchaseEventArgs.purchasedProduct.definition.id;
        string localizedPriceString = purchaseEventArgs.purchasedProduct.metadata.localizedPriceString;
        // If the localized string does not parse, for example "$0.99" with its symbol, TryParse
        // leaves unitPrice at 0 and the transaction is still sent.
        double unitPrice = 0.0f;
        double.TryParse(localizedPriceString, out unitPrice);
        string currencyCode = purchaseEventArgs.purchasedProduct.metadata.isoCurrencyCode;

        if (validateIAPs)
        {
            // With validation on, the receipt's Payload field is itself JSON, and its json and
            // signature fields become the receipt and signature sent to Tenjin.
            string payload = (string)jsonRoot["Payload"];

            var payloadData = (Dictionary<string, object>)MiniJson.JsonDecode(payload);
            string receipt = (string)payloadData["json"];
            string signature = (string)payloadData["signature"];

            // Quantity is fixed at 1 for each purchase event.
            completedAndroidPurchase(productId, currencyCode, 1, unitPrice, receipt, signature);
        }
        else
        {
            completedPurchase(productId, currencyCode, 1, unitPrice);
        }
    }

    /// <summary>
    /// Sends receipt and signature with no transaction id.
    /// </summary>
    static void completedAndroidPurchase(string ProductId, string CurrencyCode, int Quantity, double UnitPrice, string Receipt, string Signature)
    {
		var tenjin = tenjinInstance;
		if ( tenjin != null)
		{
		    tenjin.Transaction(ProductId, CurrencyCode, Quantity, UnitPrice, null, Receipt, Signature);
		}
    }

	/// <summary>
	/// Sends transaction id and receipt with no signature.
	/// </summary>
	static void completedIosPurchase(string ProductId, string CurrencyCode, int Quantity, double UnitPrice, string TransactionId, string Receipt)
    {
		var tenjin = tenjinInstance;
		if ( tenjin != null)
		{
		    tenjin.Transaction(ProductId, CurrencyCode, Quantity, UnitPrice, TransactionId, Receipt, null);
		}
    }

    /// <summary>
    /// Sends product, currency, quantity and price only.
    /// </summary>
    static void completedPurchase(string ProductId, string CurrencyCode, int Quantity, double UnitPrice)
    {
		var tenjin = tenjinInstance;
		if ( tenjin != null)
		{
			tenjin.Transaction(ProductId, CurrencyCode, Quantity, UnitPrice, null, null, null);
		}
    }
}
