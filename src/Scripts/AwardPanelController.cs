/*
 * Static helpers that turn loot item strings into awards. Item strings take the form id or
 * id:count. expandRandomDropItems swaps generic drop ids for a concrete rolled item.
 * expandLootItem also replaces generic or already unlocked patterns with a fresh pattern drop.
 * awardItemNoFanfare expands the id and then grants it through the matching controller without
 * showing any panel, while itemIsAvailable checks whether an id may be offered.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public sealed class AwardPanelController
{
	/// <summary>
	/// Branches are tried in order, so an id that matches several categories is granted as the
	/// first one; coinCost and source are passed on to the award and analytics calls.
	/// </summary>
	public static void awardItemNoFanfare(string itemID, int amount, string source, int coinCost = 0)
	{
		itemID = AwardPanelController.expandLootItem(itemID);
		if (itemID == null)
		{
			return;
		}

		if (string.Equals(itemID, "coins", StringComparison.OrdinalIgnoreCase))
		{
			SingletonMono<PlaytimeOverseer>.instance.awardCoins(amount, false, source);
		}
		else if (itemID.StartsWithFast("coins:"))
		{
			// Skips the six-character coins: prefix, so coins:250 awards 250 and ignores amount.
			int coinAmount = itemID.Substring(6).parseInt();
			SingletonMono<PlaytimeOverseer>.instance.awardCoins(coinAmount, false, source);
		}
		else if (SingletonMono<PowerupController>.instance.isPowerup(itemID))
		{
			PowerupMeta powerup = SingletonMono<PowerupController>.instance.getPowerup(itemID, false);
			SingletonMono<PowerupController>.instance.awardPowerup(powerup, amount, source, coinCost);
		}
		else if (SingletonMono<PowerupController>.instance.isBoost(itemID))
		{
			BoostMeta boost = SingletonMono<PowerupController>.instance.boostWithID(itemID);
			SingletonMono<PowerupController>.instance.awardBoost(boost.boostType, amount, source, coinCost);
		}
		else if (SingletonMono<CraftingController>.instance.isPattern(itemID))
		{
			SingletonMono<CraftingController>.instance.namedPatternDidDrop(itemID);
			PiffleAnalyticsController.instance.logEventItemAcquired(itemID, 1, 1, coinCost, source);
		}
		else if (SingletonMono<CraftingController>.instance.isIngredient(itemID))
		{
			SingletonMono<CraftingController>.instance.awardIngredient(itemID, amount);
			CraftingIngredient ingredient = SingletonMono<CraftingController>.instance.ingredientWithID(itemID);
			PiffleAnalyticsController.instance.logEventItemAcquired(itemID, amount, ingredient.count(), coinCost, source);
		}
		else if (LifeController.isInfiniteLivesReward(itemID))
		{
			SingletonMono<LifeController>.instance.awardInfiniteLives(amount);
			// Logged as a single item, with the amount folded into the id as id:amount.
			string fmtItem = string.Format("{0}:{1}", itemID, amount);
			PiffleAnalyticsController.instance.logEventItemAcquired(fmtItem, 1, 1, coinCost, source);
		}
		else
		{
			// Anything unmatched is tried as a sticker id, then as sticker:id with the
			// eight-character prefix dropped; ids matching neither are ignored without error.
			StickerMeta newSticker = SingletonMono<EventsController>.instance.getSticker(itemID);
			if (newSticker != null)
			{
				if (!newSticker.isStickerUnlocked())
				{
					newSticker.unlockSticker();
				}
				// A sticker found directly ends the method here, even if it was already unlocked,
				// so the prefixed form is not also tried.
				return;
			}
			if (itemID.StartsWithFast("sticker:"))
			{
				newSticker = SingletonMono<EventsController>.instance.getSticker(itemID.Substring(8));
				if (newSticker != null && !newSticker.isStickerUnlocked())
				{
					newSticker.unlockSticker();
				}
			}
		}
	}

	/// <summary>
	/// Powerups and boosts count as available once unlocked, and the crafting drop ids and generic
	/// pattern unlocks count while crafting items are available. Stickers count while they are
	/// still locked, and any other id is available.
	/// </summary>
	public static bool itemIsAvailable(string itemID)
	{
		if (SingletonMono<PowerupController>.instance.isPowerup(itemID))
		{
			PowerupMeta powerup = SingletonMono<PowerupController>.instance.getPowerup(itemID, false);
			return powerup.IsUnlocked;
		}
		if (SingletonMono<PowerupController>.instance.isBoost(itemID))
		{
			BoostMeta boost = SingletonMono<PowerupController>.instance.boostWithID(itemID);
			return boost.IsUnlocked;
		}
		if (string.Equals(itemID, "crafting_ingredient", StringComparison.OrdinalIgnoreCase))
		{
			return CraftingController.areCraftingItemsAvailable();
		}
		if (string.Equals(itemID, "crafting_ingredient_rare", StringComparison.OrdinalIgnoreCase))
		{
			return CraftingController.areCraftingItemsAvailable();
		}
		if (string.Equals(itemID, "crafting_ingredient_uncommon", StringComparison.OrdinalIgnoreCase))
		{
			return CraftingController.areCraftingItemsAvailable();
		}
		if (CraftingController.isGenericPatternUnlock(itemID))
		{
			return CraftingController.areCraftingItemsAvailable();
		}
		if (SingletonMono<EventsController>.instance.isSticker(itemID))
		{
			StickerMeta sticker = SingletonMono<EventsController>.instance.getSticker(itemID);
			return sticker.isStickerLocked();
		}
		return true;
	}

	public static List<string> expandRandomDropItemsInList(List<string> source)
	{
		// Keeps the input order and length, with one expanded entry per source entry.
		List<string> result = new List<string>(source.Count);
		for (int i = 0; i < source.Count; i++)
		{
			result.Add(AwardPanelController.expandRandomDropItems(source[i]));
		}
		return result;
	}

	public static string expandRandomDropItems(string itemWithCount)
	{
		MDebug.LogGreen(string.Format("expandRandomDropItems {0}", itemWithCount));
		string[] split = itemWithCount.Split(new char[]
		{
			':'
		});
		// A missing count is 1; for example, crafting_ingredient_rare:3 becomes a rolled rare
		// ingredient id followed by :3.
		int count = 1;
		if (split.Length > 1)
		{
			count = split[1].parseInt(1);
		}
		string itemID = split[0];
		if (string.Equals(itemID, "crafting_ingredient", StringComparison.OrdinalIgnoreCase))
		{
			string item = SingletonMono<CraftingController>.instance.ingredientLootDrop(CraftingRarity.common, "bounceVision:1");
			return string.Format("{0}:{1}", item, count);
		}
		if (string.Equals(itemID, "crafting_ingredient_rare", StringComparison.OrdinalIgnoreCase))
		{
			string item = SingletonMono<CraftingController>.instance.ingredientLootDrop(CraftingRarity.rare, "bounceVision:1");
			return string.Format("{0}:{1}", item, count);
		}
		if (string.Equals(itemID, "crafting_ingredient_uncommon", StringComparison.OrdinalIgnoreCase))
		{
			string item = SingletonMono<CraftingController>.instance.ingredientLootDrop(CraftingRarity.uncommon, "bounceVision:1");
			return string.Format("{0}:{1}", item, count);
		}
		if (string.Equals(itemID, "boost_drop", StringComparison.OrdinalIgnoreCase))
		{
			string item = PowerupController.chestLootDrop(false, true, "bouncevision");
			return string.Format("{0}:{1}", item, count);
		}
		if (string.Equals(itemID, "powerup_drop", StringComparison.OrdinalIgnoreCase))
		{
			string item = PowerupController.chestLootDrop(true, false, "bomb");
			return string.Format("{0}:{1}", item, count);
		}
		// Ids that are not generic drops come back unchanged, count included.
		return itemWithCount;
	}

	public static string expandLootItem(string itemWithCount)
	{
		// Random drops are expanded first, but the generic pattern check below reads the id and
		// count from the unexpanded string.
		string expandedItem = AwardPanelController.expandRandomDropItems(itemWithCount);
		string[] split = itemWithCount.Split(new char[]
		{
			':'
		});
		int count = 1;
		if (split.Length > 1)
		{
			count = split[1].parseInt(1);
		}
		string itemID = split[0];
		if (CraftingController.isGenericPatternUnlock(itemID))
		{
			string item = SingletonMono<CraftingController>.instance.patternLootDrop();
			return string.Format("{0}:{1}", item, count);
		}
		CraftingPattern craftingPattern = SingletonMono<CraftingController>.instance.patternWithID(expandedItem);
		// A specific pattern the player already has is swapped for a fresh pattern drop, keeping
		// the original count.
		if (craftingPattern != null && craftingPattern.isUnlocked())
		{
			string item = SingletonMono<CraftingController>.instance.patternLootDrop();
			return string.Format("{0}:{1}", item, count);
		}
		return expandedItem;
	}

	public static string lootItemOfLastResort()
	{
		// Reads the fallback gift item from the environment settings by key.
		return EnvironmentController.stringForKey("free gift item of last resort", null);
	}
}
