/*
 * Serializable description of a block set: an item ID and a list of entries, each setting the
 * block types, the treasure, the drop rate and the angle for one kind of block.
 */
using System.Collections.Generic;

[System.Serializable]
public sealed class BlockSetMeta
{
    [System.Serializable]
    public sealed class Entry
    {
        public BlockType blockType = BlockType.square;
        public BlockType blockTypeSecondary = BlockType.none;
        public BlockTreasureType treasure = BlockTreasureType.none;
        public int dropRate = 1;
        public bool randomAngle = true;
        public float angle;
    }

    public string itemID;
    public List<Entry> entries = new List<Entry>();
}
