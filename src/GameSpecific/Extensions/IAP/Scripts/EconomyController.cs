/*
 * Manages in-app purchase items, durable unlocks and per-item purchase counts on top of a shared
 * static biller. bootstrap has to run first: it picks the biller, registers the item-definition
 * commands (each calls biller.defineIAP), loads saved state and starts loading the SVG icons.
 * Purchases go from inAppPurchase to the biller, which calls back purchaseWasGood or
 * purchaseWasBad, and from there to the callbacks the caller passed. Durable unlocks and purchase
 * counts are saved to one GameStateList, in the same fixed order that loadState reads them back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SVGImporter;

public sealed class EconomyController : SingletonMono<EconomyController>
{
	[AssetProxyList(typeof(AssetProxyListSvgs))]
	public AssetProxy bundleImageLibrary = null;

	/// <summary>
	/// Static, so a non-test biller made once is reused by later calls to setBiller.
	/// </summary>
	static IAPWrapper biller;
	public bool billerIsReady;
	public bool failPurchaseInEditor = false;
	private GameStateList stateList;
	int consumableItemsDefined;
	int durableItemsDefined;
	private List<SVGAsset> bundleImages = new List<SVGAsset>();
	const string ShopIconPrefix = "shop_icon_";
	const string BannerIconPrefix = "shopbanner_icon_";

	/// <summary>
	/// Wraps both callbacks so the wait panel is always hidden first. A failure also shows the
	/// purchase error panel. Either callback may be null.
	/// </summary>
	public static void startPurchaseWithWaitUI(string itemID, Action<string> success, Action<string> fail)
	{
		PleaseWaitPanel.show();

		Action<string> bundleSuccess = delegate(string context)
		{
			PleaseWaitPanel.hide();

			if (success != null)
				success(context);
		};
		
		Action<string> bundleFail = delegate(string context)
		{
			PleaseWaitPanel.hide();
			PurchaseErrorPanel.showErrorPanel();

			if (fail != null)
				fail(context);
		};

		instance.inAppPurchase(itemID, bundleSuccess, bundleFail);
	}

	/// <summary>
	/// setBiller must come before the command registrations, because item definitions call addIAP
	/// on the biller. loadState creates the stateList that saveState needs.
	/// </summary>
	public void bootstrap()
	{
		setBiller();

		CommandDispatch.dispatcher.registerFunction("defineConsumableItem", defineConsumableItem);
		CommandDispatch.dispatcher.registerFunction("defineDurableItem", defineDurableItem);

		loadState();

		bundleImageLibrary.LoadAssetAsync<AssetProxyListSvgs>(true, onBundleSVGsLoaded);
	}

	/// <summary>
	/// The fakeIAP setting or a test bot replaces the biller with a test wrapper on every call.
	/// Otherwise a real wrapper is made only when none exists yet.
	/// </summary>
	void setBiller()
	{
		if (EnvironmentController.boolForKey("fakeIAP", false))
		{
			biller = new TestbotIAPWrapper();
			return;
		}

		if (AutotestController.isTestbot())
		{
			biller = new TestbotIAPWrapper();
			return;
		}

		if (biller == null)
			biller = new UnityIAPWrapper();
	}

	public int durableItemDefinitionCount()
	{
		return durableItemsDefined;
	}

	/// <summary>
	/// Stores item IDs in lower case, so unlock checks ignore case. An ID that is unlocked again is
	/// added a second time, which does not change lookups.
	/// </summary>
	List<string> durableItems = new List<string>(16);
	public bool durableItemIsUnlocked(string itemID)
	{
		string idName = itemID.ToLower();
		for (int i = 0; i < durableItems.Count; i++)
		{
			if (idName == durableItems[i])
				return true;
		}
		return false;
	}

	public void unlockDurableItem(string itemID)
	{
		durableItems.Add(itemID.ToLower());
		saveState();
		NotificationServer.instance.postNotification("DurableItemsDidUpdate");
	}

	/// <summary>
	/// Reads a count followed by that many durable IDs, skipping empty ones. It then reads a count
	/// of "id|count" rows. For example, "gems_small|3" sets purchaseCounts["gems_small"] to 3. Rows
	/// that do not split into exactly two parts are skipped.
	/// </summary>
	void loadState()
	{
		stateList = new GameStateList("eccnt");
		int count = stateList.nextInt(0);
		string itemID;
		for (int i = 0; i < count; i++)
		{
			itemID = stateList.nextString();
			if (!String.IsNullOrEmpty(itemID))
				durableItems.Add(itemID.ToLower());
		}

		int purchaseCountEntries = stateList.nextInt(0);
		string[] purchaseRaw;
		for (int i = 0; i < purchaseCountEntries; i++)
		{
			string purchaseRow = stateList.nextString();
			if (string.IsNullOrEmpty(purchaseRow))
				continue;

			purchaseRaw = purchaseRow.Split(new char[] { '|' });
			if (purchaseRaw.Length != 2)
				continue;

			purchaseCounts[purchaseRaw[0].ToLower()] = MathfExtensions.parseInt(purchaseRaw[1]);
		}

		// need to raise an event here in case an unlocked item has been loaded from memory
		NotificationServer.instance.postNotification("DurableItemsDidUpdate");
	}

	/// <summary>
	/// Clears the list and writes it in the exact order loadState reads it: the durable count, the
	/// IDs, the purchase-entry count, then the "id|count" rows.
	/// </summary>
	void saveState()
	{
		stateList.reset();
		int count = durableItems.Count;
		stateList.pushState(count);
		for (int i = 0; i < count; i++)
		{
			stateList.pushState(durableItems[i]);
		}

		var purchaseIDs = new List<string>(purchaseCounts.Keys);
		int purchaseCountEntries = purchaseIDs.Count;
		stateList.pushState(purchaseCountEntries);
		for (int i = 0; i < purchaseCountEntries; i++)
		{
			stateList.pushState($"{purchaseIDs[i]}|{purchaseCounts[purchaseIDs[i]]}");
		}

		stateList.save();
	}

	/// <summary>
	/// Maps item IDs to definitions. A later command with the same ID replaces the existing entry.
	/// </summary>
	Dictionary<string, EconomyItem> economyItemDefinitions = new Dictionary<string, EconomyItem>(8);
	/// <summary>
	/// A repeated ID only replaces the definition and posts "EconomyItemMetaUpdated". Only a new ID
	/// is registered with the biller and counted.
	/// </summary>
	void defineConsumableItem(Command theCommand)
	{
		EconomyItem newItem = new EconomyItem(theCommand);
		newItem.purchaseType = "consumable";

		if (economyItemDefinitions.ContainsKey(newItem.itemID))
		{
			economyItemDefinitions[newItem.itemID] = newItem;
			NotificationServer.instance.postNotification("EconomyItemMetaUpdated", newItem);
		}
		else
		{
			economyItemDefinitions[newItem.itemID] = newItem;
			addIAP("consumable", newItem.itemID);
			consumableItemsDefined++;
		}
	}

	void defineDurableItem(Command theCommand)
	{
		EconomyItem newItem = new EconomyItem(theCommand);
		newItem.purchaseType = "non-consumable";

		if (economyItemDefinitions.ContainsKey(newItem.itemID))
		{
			economyItemDefinitions[newItem.itemID] = newItem;
			NotificationServer.instance.postNotification("EconomyItemMetaUpdated", newItem);
		}
		else
		{
			economyItemDefinitions[newItem.itemID] = newItem;
			addIAP("non-consumable", newItem.itemID);
			durableItemsDefined++;
		}
	}

	public EconomyItem economyItemWithID(string itemID)
	{
		if (String.IsNullOrEmpty(itemID))
		{
			MDebug.LogError("[EconomyController] economyItemWithID() was called with an empty itemID");
			return null;
		}

		EconomyItem returnItem;
		if (economyItemDefinitions.TryGetValue(itemID.ToLower(), out returnItem))
			return returnItem;

		return null;
	}

	public List<EconomyItem> allEconomyItems()
	{
		return new List<EconomyItem>(economyItemDefinitions.Values);
	}

	/// <summary>
	/// Holds purchases per lower-cased item ID and is saved with the durable unlocks.
	/// </summary>
	Dictionary<string, int> purchaseCounts = new Dictionary<string, int>(16);
	// idAlreadyToLowered is a bit of optimization for use in places with a loop
	public int economyItemPurchaseCount(string itemID, bool idAlreadyToLowered = false)
	{
		int returnPurchaseCount;
		if (purchaseCounts.TryGetValue(idAlreadyToLowered ? itemID : itemID.ToLower(), out returnPurchaseCount))
			return returnPurchaseCount;
		return 0;
	}
	/// <summary>
	/// Requires setBiller to have run, because biller is used without a null check.
	/// </summary>
	public void addIAP(string iapType, string iapID)
	{
		biller.defineIAP(iapType, iapID);
	}

	Action billerStarted;
	/// <summary>
	/// The completion handler is attached before startIAP, so even a result that arrives right away
	/// reaches iapStartupComplete.
	/// </summary>
	public void startBiller(Action billerFinishedLoadingAction)
	{
		billerStarted = billerFinishedLoadingAction;
		
		biller.iapInitCompleted = iapStartupComplete;

		biller.startIAP();
	}
	/// <summary>
	/// billerIsReady is only ever set to true here. The stored action runs whether startup
	/// succeeded or failed.
	/// </summary>
	void iapStartupComplete(bool success)
	{
		MDebug.LogBlue("[EconomyController] biller loaded with success status: " + success);

		if (success)
			billerIsReady = true;

		if (billerStarted != null)
			billerStarted();
	}

	// there are specific scenarios we want this, but assume we're not doing it during a session where stuff got unlocked
	public void restoreItem(string restoredItemID)
	{
		unlockDurableItem(restoredItemID);
	}

	/// <summary>
	/// Shows a wait panel for the whole restore and hides it before passing the result on.
	/// restoreCompletion is called without a null check.
	/// </summary>
	public void restorePurchases(Action<bool> restoreCompletion)
	{
		PleaseWaitPanel.show();

		biller.restorePurchases(
			(bool result) =>
			{
				PleaseWaitPanel.hide();
				
				restoreCompletion(result);
			});
	}

	/// <summary>
	/// The caller's callbacks are stored in fields and the biller's handlers are re-bound on each
	/// call, so only the latest purchase's callbacks are kept.
	/// </summary>
	private void inAppPurchase(string itemID, Action<string> success, Action<string> fail)
	{
		if (biller == null)
		{
			MDebug.LogError("[EconomyController] biller is somehow null during an IAP attempt. Aborting");

			if (fail != null)
				fail("biller is somehow null during an IAP attempt. Aborting");

			return;
		}

		buyItemFail = fail;
		buyItemSuccess = success;

		biller.purchaseSuccess = purchaseWasGood;
		biller.purchaseFail = purchaseWasBad;

		biller.startPurchase(itemID);

		PiffleAnalyticsController.instance.logEventIAPClicked(itemID);
	}

	Action<string> buyItemFail;
	Action<string> buyItemSuccess;

	private void purchaseWasGood(string itemID)
	{
		MDebug.Log("[EconomyController] PURCHASE GOOD!");

		SegmentController.setPlayerInSegment(PlayerSegment.buyer);

		SpecialOfferController.specialOfferWasViewedThisSession();

		// update the data we store for purchase count
		string idLower = itemID.ToLower();
		// Adds one to the stored count. An item bought twice before goes from 2 to 3, and the new
		// count is saved before the success callback runs.
		purchaseCounts[idLower] = economyItemPurchaseCount(idLower, true) + 1;
		saveState();

		// business as usual
		if (buyItemSuccess != null)
			buyItemSuccess(itemID);
	}

	private void purchaseWasBad(string itemID)
	{
		MDebug.Log("[EconomyController] PURCHASE BAD!");

		if (buyItemFail != null)
			buyItemFail(itemID);
	}

	private void purchaseWasCancelled(string itemID)
	{
		MDebug.Log("[EconomyController] PURCHASE CANCELLED!");

		if (buyItemFail != null)
			buyItemFail(itemID);
	}

	/// <summary>
	/// Returns "???" when there is no biller. In the editor it returns the item's editorPrice, or
	/// "$ER.OR" for an unknown item. Otherwise it asks the biller for the localized price.
	/// </summary>
	public static string priceStringForItem(string itemID)
	{
		if (biller == null)
			return "???";

		if (Application.isEditor)
		{
			EconomyItem maybeItem = SingletonMono<EconomyController>.instance.economyItemWithID(itemID);
			if (maybeItem != null)
				return maybeItem.editorPrice;

			return "$ER.OR";
		}


		return biller.localizedPrice(itemID);
	}

	// just says whether such a screen contains any stuff
	public static bool canShowStore()
	{
		if (Application.isEditor)
			return true;

		if (AutotestController.isTestbot())
			return true;

		if (biller == null)
			return false;

		// Compares the exact runtime type, so a biller that is a plain IAPWrapper and not a
		// subclass gives false.
		return biller.GetType() != typeof(IAPWrapper);
	}

	// this is a better overasll check that might bar people from the store is they visit right before a 
	// store happens to be in the process of updating
	public static bool canMakePurchase()
	{
		// Short-circuits, so the biller is asked only after canShowStore succeeds.
		return canShowStore() && biller.canMakePurchase();
	}

	/// <summary>
	/// Reads the starter pack ID from the "current starter pack" environment key. Returns null when
	/// the item is unknown or shouldBeShown says no.
	/// </summary>
	public static EconomyItem getActiveStarterPack()
	{
		EconomyItem starterPack = instance.economyItemWithID(EnvironmentController.stringForKey("current starter pack"));

		if (starterPack != null && starterPack.shouldBeShown())
			return starterPack;

		return null;
	}

	/// <summary>
	/// Builds the icon name from a prefix and the item's suffix. For example, a shop icon with
	/// suffix "coins" is "shop_icon_coins". It is matched against loaded SVGs without regard to
	/// case, so before onBundleSVGsLoaded runs every lookup logs an error and returns null.
	/// </summary>
	public SVGAsset iconForItem(EconomyItem theItem, bool isShop)
	{
		if (theItem == null)
		{
			Debug.LogError("[EconomyController] null item when trying to retrieve a SVG icon!");
			return null;
		}

		var svgIdSuffix = theItem.svgIconIdSuffix;
		if (String.IsNullOrEmpty(svgIdSuffix))
		{
			Debug.LogError("[EconomyController] empty svg ID suffix used to retrieve shop icon");
			return null;
		}

		var svgIdPrefix = isShop ? ShopIconPrefix : BannerIconPrefix;
		var fullSvgIconName = $"{svgIdPrefix}{svgIdSuffix}";
		var countBundleImages = bundleImages.Count;

		for (int i = 0; i < countBundleImages; ++i)
		{
			if (!String.Equals(bundleImages[i].name, fullSvgIconName, StringComparison.OrdinalIgnoreCase))
				continue;

			return bundleImages[i];
		}

		Debug.LogError($"[EconomyController] could not find svg icon for id with suffix {svgIdSuffix}!");
		return null;
	}

	/// <summary>
	/// Adds the loaded SVGs to bundleImages, leaving it unchanged if the asset is null.
	/// </summary>
	void onBundleSVGsLoaded(AssetProxyListSvgs asset)
	{
		if (asset != null)
			bundleImages.AddRange(asset.Items);
	}
}
