/*
 * Tracks one row's blocks in two lists, all active blocks and the solid subset among them, to
 * answer whether the row still holds anything, or anything solid. The queries prune nulls and
 * inactive blocks first and rebuild the solid list from scratch, so solidity changes made after
 * adding are picked up.
 */
using System.Collections.Generic;

public sealed class RowClearChecker
{
    public readonly List<BlockLayout> activeBlocks = new List<BlockLayout>(8);
    public readonly List<BlockLayout> activeSolidBlocks = new List<BlockLayout>(8);

    public void addBlock(BlockLayout layout)
    {
        // Null and duplicate layouts are ignored.
        if (layout == null || activeBlocks.Contains(layout))
        {
            return;
        }

        activeBlocks.Add(layout);
        if (layout.blockIsSolid())
        {
            activeSolidBlocks.Add(layout);
        }
    }

    public void removeBlock(BlockLayout layout)
    {
        activeBlocks.Remove(layout);
        activeSolidBlocks.Remove(layout);
    }

    /// <summary>
    /// The new layout takes the old one's index. If the new one is null or already listed, the old
    /// is only removed, and an unknown old layout changes nothing.
    /// </summary>
    public void replaceBlock(BlockLayout oldLayout, BlockLayout newLayout)
    {
        int index = activeBlocks.IndexOf(oldLayout);
        if (index < 0)
        {
            return;
        }

        activeSolidBlocks.Remove(oldLayout);
        if (newLayout == null || activeBlocks.Contains(newLayout))
        {
            activeBlocks.RemoveAt(index);
        }
        else
        {
            activeBlocks[index] = newLayout;
        }

        checkListsForCleaning();
    }

    public void checkListsForCleaning()
    {
        activeSolidBlocks.Clear();
        // Walks backward so RemoveAt doesn't skip entries; inserting at 0 while going backward
        // keeps the solid list in activeBlocks order.
        for (int ii = activeBlocks.Count - 1; ii >= 0; ii--)
        {
            BlockLayout layout = activeBlocks[ii];
            if (layout == null || !layout.blockIsActive)
            {
                activeBlocks.RemoveAt(ii);
                continue;
            }

            if (layout.blockIsSolid())
            {
                activeSolidBlocks.Insert(0, layout);
            }
        }
    }

    public bool rowIsActive()
    {
        checkListsForCleaning();
        return activeBlocks.Count > 0;
    }

    public bool rowIsActiveWithSolidBlocks()
    {
        checkListsForCleaning();
        return activeSolidBlocks.Count > 0;
    }

    /// <summary>
    /// Uses the lists as last cleaned; nothing is pruned first.
    /// </summary>
    public void showHideBlocks(bool doShow)
    {
        for (int ii = 0; ii < activeBlocks.Count; ii++)
        {
            if (activeBlocks[ii] != null)
            {
                activeBlocks[ii].gameObject.SetActive(doShow);
            }
        }
    }
}
