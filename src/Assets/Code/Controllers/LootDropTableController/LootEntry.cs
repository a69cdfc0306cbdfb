/*
 * Serializable pair of an item ID and its relative draw weight.
 */
using System;

[Serializable]
public sealed class LootEntry
{
    public string itemID;
    public int weight;

    public LootEntry()
    {
    }

    public LootEntry(string itemID, int weight)
    {
        this.itemID = itemID;
        this.weight = weight;
    }
}
