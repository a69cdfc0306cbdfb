/*
 * Builds shop items from positional command arguments and answers display questions about them:
 * which callout and localized text to show, whether the item is on offer right now, and which
 * reward strings to grant. Rewards are kept as a space-separated "name:value" string. Those values
 * also fill numbered placeholders in descriptions. Purchase limits are checked against counts kept
 * by the economy controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class EconomyItem
{
	public string itemID;

	public int itemIDint;

	public int coinCount;

	public string nonCoinRewards;

	public string expandedNonCoinRewards;

	public string localizationID;

	public string editorPrice;

	public bool visibleInMainShop;

	public bool visibleInMiniShop;

	public bool isPromotedItem;

	public bool availableInSpecials;

	public string purchaseType = "consumable";

	public int maxPurchaseCount;

	public string svgIconIdSuffix;

	public string calloutLocId;

	public int shopSortOrder;

	public string calloutLocIdMiniShop;

	public int miniShopSortOrder;

	public bool isStarterPack { get; private set; }

	public bool containsCraftingItems { get; private set; }

	public EconomyItem(Command theCommand)
	{
		// Arguments are read strictly by position starting at 1, and positions 6, 8 and 9 are
		// skipped, so inserting or reordering a column shifts every later field.
		int argIndex = 1;
		itemID = theCommand[argIndex++];
		itemIDint = theCommand.intForArg(argIndex++);
		coinCount = theCommand.intForArg(argIndex++);
		nonCoinRewards = theCommand[argIndex++].Trim();
		localizationID = theCommand[argIndex++];
		argIndex++;
		editorPrice = theCommand[argIndex++];
		argIndex++;
		argIndex++;
		visibleInMainShop = theCommand.boolForArg(argIndex++);
		visibleInMiniShop = theCommand.boolForArg(argIndex++);
		isPromotedItem = theCommand.boolForArg(argIndex++);
		availableInSpecials = theCommand.boolForArg(argIndex++);
		maxPurchaseCount = theCommand.intForArg(argIndex++);
		svgIconIdSuffix = theCommand[argIndex++];
		calloutLocId = theCommand[argIndex++];
		shopSortOrder = theCommand.intForArg(argIndex++);
		calloutLocIdMiniShop = theCommand[argIndex++];
		miniShopSortOrder = theCommand.intForArg(argIndex++);
		// Any item whose ID contains this substring is treated as a starter pack, which
		// shouldBeShown gates on environment flags.
		isStarterPack = itemID.Contains("starter_pack");
		// "na" marks an empty column; turning it into an empty string lets justCoins and
		// hasCallout rely on Length alone.
		if (nonCoinRewards == "na")
		{
			nonCoinRewards = string.Empty;
		}
		if (calloutLocId == "na")
		{
			calloutLocId = string.Empty;
		}
		if (calloutLocIdMiniShop == "na")
		{
			calloutLocIdMiniShop = string.Empty;
		}
		containsCraftingItems = nonCoinRewards.CaseInsensitiveContains("crafting") || nonCoinRewards.CaseInsensitiveContains("pattern");
	}

	public bool justCoins()
	{
		if (nonCoinRewards.Length == 0)
		{
			return true;
		}
		return false;
	}

	public bool hasCallout(bool miniShop = false)
	{
		if (miniShop && calloutLocIdMiniShop.Length > 0)
		{
			return true;
		}
		if (!miniShop && calloutLocId.Length > 0)
		{
			return true;
		}
		return false;
	}

	public string localizedCallout(bool miniShop = false)
	{
		if (!hasCallout(miniShop))
		{
			return null;
		}
		if (miniShop)
		{
			return LocalizationController.stringForKey(calloutLocIdMiniShop);
		}
		return LocalizationController.stringForKey(calloutLocId);
	}

	public bool shouldBeShown()
	{
		if (isStarterPack)
		{
			if (!EnvironmentController.boolForKey("enable starter pack", false))
			{
				return false;
			}
			if (itemID != EnvironmentController.stringForKey("current starter pack"))
			{
				return false;
			}
		}
		if (containsCraftingItems && !CraftingController.canShowCraftingIAPs())
		{
			return false;
		}
		// A limit of zero or less means unlimited; otherwise the item hides once the stored
		// purchase count reaches the limit, e.g. a limit of 1 hides it after the first purchase.
		if (maxPurchaseCount > 0 && SingletonMono<EconomyController>.instance.economyItemPurchaseCount(itemID) >= maxPurchaseCount)
		{
			return false;
		}
		return true;
	}

	public string localizedDescription()
	{
		string description = LocalizationController.stringForKey(localizationID);
		if (string.IsNullOrEmpty(description))
		{
			return null;
		}
		return formatLocalizedDescription(description);
	}

	public string localizedDescription(SystemLanguage language)
	{
		string description = LocalizationController.stringForKeyInLanguage(localizationID, language);
		if (string.IsNullOrEmpty(description))
		{
			return null;
		}
		return formatLocalizedDescription(description);
	}

	public string localizedAppStoreDescription(SystemLanguage language)
	{
		// Store text uses a separate "_description" key and falls back to the in-game description
		// when that key gives nothing.
		string description = LocalizationController.stringForKeyInLanguage(localizationID + "_description", language);
		if (string.IsNullOrEmpty(description))
		{
			return localizedDescription(language);
		}
		return formatLocalizedDescription(description);
	}

	private string formatLocalizedDescription(string description)
	{
		description = description.Replace("<1>", coinCount.ToString());
		if (!string.IsNullOrEmpty(nonCoinRewards))
		{
			string[] rewardParts = nonCoinRewards.Split(' ');
			for (int i = 0; i < rewardParts.Length; i++)
			{
				// <1> takes the coin count, and each space-separated reward fills <2>, <3> and so
				// on with the text after its first colon, e.g. "bomb:3 freeze:2" puts 3 into <2>
				// and 2 into <3>; a part with no colon is used whole.
				description = description.Replace("<" + (i + 2) + ">", rewardParts[i].Remove(0, rewardParts[i].IndexOf(':') + 1).Trim());
			}
		}
		return description;
	}

	public List<string> rewards(bool includeCoins = true)
	{
		List<string> rewardList = new List<string>();
		if (coinCount > 0 && includeCoins)
		{
			rewardList.Add(string.Format("coins:{0}", coinCount));
		}
		string rewardString = nonCoinRewards;
		// A non-empty expanded reward string replaces the base one here, though description
		// formatting still reads the base string.
		if (!string.IsNullOrEmpty(expandedNonCoinRewards))
		{
			rewardString = expandedNonCoinRewards;
		}
		if (!string.IsNullOrEmpty(rewardString))
		{
			string[] rewardParts = rewardString.Split(' ');
			for (int i = 0; i < rewardParts.Length; i++)
			{
				// Tokens under three characters, such as the empty ones left by double spaces, are
				// dropped.
				if (rewardParts[i].Length >= 3)
				{
					rewardList.Add(rewardParts[i]);
				}
			}
		}
		return rewardList;
	}

	public void awardItems(string source)
	{
		if (ChestOpenPanel.useChestOpen())
		{
			ChestOpenPanel.showChestOpen(rewards(), source, BoxType.standard, null);
		}
		else
		{
			// Without the chest panel nothing is granted; this path only logs.
			MDebug.LogError("[EconomyController] Attempting to award items from old award panel code flow which has been removed!");
		}
	}
}
