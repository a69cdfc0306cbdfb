/*
 * Holds one craftable pattern: its definition from a command, and the player's unlocked and
 * crafted flags. unlock and craft each act only once and report to CraftingController, which saves
 * the state. setState restores the flags from a save without reporting.
 */
using System;
using System.Collections.Generic;
using SVGImporter;

public sealed class CraftingPattern
{
    public string itemID;
    public string nameLocKey;
    public string svgName;
    public CraftingRarity rarity;

    private readonly List<string> ingredientIDs = new List<string>(3);
    private readonly Dictionary<string, int> ingredientAmounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    private bool unlocked;
    private bool crafted;

    public CraftingPattern(Command theCommand)
    {
        int index = 1;
        itemID = theCommand[index++];
        nameLocKey = theCommand[index++];
        svgName = theCommand[index++];
        rarity = CraftingController.parseRarity(theCommand[index++]);

        // Arguments from index 5 on are ingredient entries, "id" or "id:amount". A missing amount
        // counts as 1, and an amount that fails parseInt falls back to 1. Repeated IDs add up,
        // e.g. "gem" and "gem:2" → gem needs 3 and is listed once.
        List<string> ingredients = theCommand.slicedArgList(index);
        for (int i = 0; i < ingredients.Count; i++)
        {
            string entry = ingredients[i].Trim();
            if (entry.Length == 0)
            {
                continue;
            }

            string[] split = entry.Split(':');
            string ingredientID = split[0];
            int amount = split.Length > 1 ? split[1].parseInt(1) : 1;
            // The dictionary ignores case, so "Gem" and "gem" merge under the spelling seen first.
            if (!ingredientAmounts.ContainsKey(ingredientID))
            {
                ingredientIDs.Add(ingredientID);
                ingredientAmounts[ingredientID] = 0;
            }
            ingredientAmounts[ingredientID] += amount;
        }
    }

    public List<string> ingredientList()
    {
        // Returns a copy, so callers cannot change the pattern's ingredient order.
        return new List<string>(ingredientIDs);
    }

    public int amountNeeded(string ingredientID)
    {
        int amount;
        if (ingredientID != null && ingredientAmounts.TryGetValue(ingredientID, out amount))
        {
            return amount;
        }

        return 0;
    }

    public bool isUnlocked()
    {
        return unlocked;
    }

    public bool isCrafted()
    {
        return crafted;
    }

    public void unlock()
    {
        if (unlocked)
        {
            return;
        }

        unlocked = true;
        CraftingController.instance.patternDidChange(this);
    }

    public void craft()
    {
        if (crafted)
        {
            return;
        }

        // Crafting implies unlocked, even for a pattern that was never unlocked.
        unlocked = true;
        crafted = true;
        CraftingController.instance.patternDidChange(this);
    }

    public string localizedName()
    {
        return LocalizationController.stringForKey(nameLocKey);
    }

    public SVGAsset svg()
    {
        return SvgLibrary.svgWithName(svgName);
    }

    internal void setState(bool isUnlocked, bool isCrafted)
    {
        // Crafted implies unlocked, matching craft(), e.g. (false, true) → unlocked and crafted.
        unlocked = isUnlocked || isCrafted;
        crafted = isCrafted;
    }
}
