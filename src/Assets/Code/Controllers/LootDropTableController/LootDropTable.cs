/*
 * Weighted random picker over item IDs with two modes. dropLoot draws from every entry with
 * replacement. dropLootFromBag draws from a bag that loses each drawn entry and is refilled from
 * the full list once it is empty. Additions and removals apply to both lists, and both modes share
 * pickIndex.
 */
using System.Collections.Generic;

public sealed class LootDropTable
{
    private readonly List<LootEntry> entries = new List<LootEntry>();
    private readonly List<LootEntry> bag = new List<LootEntry>();

    public int Count
    {
        // Counts only the entries left in the bag, not all entries.
        get { return bag.Count; }
    }

    public void addEntry(LootEntry entry)
    {
        if (entry == null || string.IsNullOrEmpty(entry.itemID))
        {
            MDebug.LogError("[LootDropTable] addEntry() was called without an item");
            return;
        }

        // Weights of zero or below are refused because pickIndex treats each weight as the width
        // of that entry's slice of the roll.
        if (entry.weight <= 0)
        {
            MDebug.LogWarning("[LootDropTable] Ignoring '" + entry.itemID + "' with weight " + entry.weight);
            return;
        }

        entries.Add(entry);
        bag.Add(entry);
    }

    public void addEntry(string itemID, int weight)
    {
        addEntry(new LootEntry(itemID, weight));
    }

    public void addEntries(LootDropTable otherTable)
    {
        if (otherTable == null)
        {
            return;
        }

        // Each entry is checked again by addEntry and also lands in this table's bag, even if the
        // other table has already drawn it.
        for (int i = 0; i < otherTable.entries.Count; i++)
        {
            addEntry(otherTable.entries[i]);
        }
    }

    public List<string> allEntries()
    {
        List<string> allIDs = new List<string>(entries.Count);
        for (int i = 0; i < entries.Count; i++)
        {
            allIDs.Add(entries[i].itemID);
        }
        return allIDs;
    }

    public void removeEntriesFromTable(List<string> itemIDs)
    {
        if (itemIDs == null)
        {
            return;
        }

        entries.RemoveAll(entry => itemIDs.Contains(entry.itemID));
        bag.RemoveAll(entry => itemIDs.Contains(entry.itemID));
    }

    public bool tableIsEmpty()
    {
        // Checks the full list, so this stays false while only the bag is empty.
        return entries.Count == 0;
    }

    public void resetBag()
    {
        bag.Clear();
        bag.AddRange(entries);
    }

    public string dropLoot()
    {
        int index = pickIndex(entries);
        if (index < 0)
        {
            MDebug.LogError("[LootDropTable] dropLoot() on an empty table");
            return null;
        }

        return entries[index].itemID;
    }

    public string dropLootFromBag()
    {
        if (bag.Count == 0)
        {
            resetBag();
        }

        int index = pickIndex(bag);
        if (index < 0)
        {
            MDebug.LogError("[LootDropTable] dropLootFromBag() on an empty table");
            return null;
        }

        LootEntry dropped = bag[index];
        bag.RemoveAt(index);
        return dropped.itemID;
    }

    private static int pickIndex(List<LootEntry> fromEntries)
    {
        int totalWeight = 0;
        for (int i = 0; i < fromEntries.Count; i++)
        {
            totalWeight += fromEntries[i].weight;
        }

        if (totalWeight <= 0)
        {
            return -1;
        }

        // With weights 5, 3 and 2 the total is 10; a roll of 6 leaves 1 after the first entry and
        // -2 after the second, so index 1 wins.
        int roll = MightyRandom.Range(0, totalWeight);
        for (int i = 0; i < fromEntries.Count; i++)
        {
            roll -= fromEntries[i].weight;
            if (roll < 0)
            {
                return i;
            }
        }

        return fromEntries.Count - 1;
    }
}
