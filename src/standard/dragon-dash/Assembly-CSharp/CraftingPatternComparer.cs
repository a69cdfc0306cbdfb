/*
 * Sorts crafting patterns: non-null first, then unlocked, crafted, those the player has
 * ingredients for, and finally lower rarity first.
 */
using System.Collections.Generic;

public sealed class CraftingPatternComparer : IComparer<CraftingPattern>
{
	public int Compare(CraftingPattern x, CraftingPattern y)
	{
		if (x == null)
		{
			if (y == null)
			{
				return 0;
			}
			return 1;
		}
		else
		{
			if (y == null)
			{
				return -1;
			}
			if (x.isUnlocked() && !y.isUnlocked())
			{
				return -1;
			}
			if (y.isUnlocked() && !x.isUnlocked())
			{
				return 1;
			}
			if (x.isCrafted() && !y.isCrafted())
			{
				return -1;
			}
			if (!x.isCrafted() && y.isCrafted())
			{
				return 1;
			}
			if (CraftingController.hasIngredientsFor(x) && !CraftingController.hasIngredientsFor(y))
			{
				return -1;
			}
			if (CraftingController.hasIngredientsFor(y) && !CraftingController.hasIngredientsFor(x))
			{
				return 1;
			}
			// Equal rarity returns 0. For example, rarity 1 against rarity 3 returns -1.
			bool xHasLowerRarity = x.rarity <= y.rarity;
			return (x.rarity == y.rarity) ? 0 : ((!xHasLowerRarity) ? 1 : -1);
		}
	}
}
