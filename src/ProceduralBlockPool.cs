/*
 * Reuses block objects for the procedural playfield instead of creating and destroying them. Each
 * block type maps to a prefab through typedBlockPrefabs, with blockPrefab as the default. Returned
 * blocks wait in a stack per prefab until nextBlock takes them again. The three public lists track
 * blocks in play, solid blocks in play, and blocks set aside for later. deactivateBlock and
 * activateBlocksToCome move blocks between these lists, while returnToPool takes a block out of
 * all three and stores it. bootstrap must run before nextBlock for the type table to apply.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class ProceduralBlockPool : MonoBehaviour
{
    [Serializable]
    public sealed class TypedBlockPrefab
    {
        public BlockType blockType;
        public BlockLayout prefab;
    }

    public BlockLayout blockPrefab;
    public List<TypedBlockPrefab> typedBlockPrefabs = new List<TypedBlockPrefab>();

    public readonly List<BlockLayout> activeBlocks = new List<BlockLayout>(64);
    public readonly List<BlockLayout> activeSolidBlocks = new List<BlockLayout>(64);
    public readonly List<BlockLayout> blocksToCome = new List<BlockLayout>(256);

    /// <summary>
    /// Filled by bootstrap; a type missing here uses blockPrefab.
    /// </summary>
    readonly Dictionary<BlockType, BlockLayout> prefabForType = new Dictionary<BlockType, BlockLayout>();
    readonly Dictionary<BlockLayout, Stack<BlockLayout>> freeBlocks = new Dictionary<BlockLayout, Stack<BlockLayout>>();
    /// <summary>
    /// Remembers which prefab made each instance, so a returned block goes back to the right stack.
    /// </summary>
    readonly Dictionary<BlockLayout, BlockLayout> prefabForBlock = new Dictionary<BlockLayout, BlockLayout>();
    /// <summary>
    /// Blocks currently sitting in a stack; guards against pushing one block twice.
    /// </summary>
    readonly HashSet<BlockLayout> pooledBlocks = new HashSet<BlockLayout>();

    public void bootstrap()
    {
        prefabForType.Clear();
        for (int ii = 0; ii < typedBlockPrefabs.Count; ii++)
        {
            TypedBlockPrefab entry = typedBlockPrefabs[ii];
            if (entry == null || entry.prefab == null)
            {
                MDebug.LogError("[ProceduralBlockPool] typedBlockPrefabs has an empty entry at index " + ii);
                continue;
            }
            // When two entries name the same type, the later one wins.
            prefabForType[entry.blockType] = entry.prefab;
        }

        if (blockPrefab == null)
        {
            MDebug.LogError("[ProceduralBlockPool] No block prefab assigned");
        }
    }

    public BlockLayout nextBlock(BlockType blockType)
    {
        BlockLayout prefab;
        if (!prefabForType.TryGetValue(blockType, out prefab))
        {
            prefab = blockPrefab;
        }

        BlockLayout layout = takeFreeBlock(prefab);
        if (layout == null)
        {
            // Made under this pool's object and renamed to the prefab's name without the "(Clone)"
            // suffix.
            layout = Instantiate(prefab, transform, false);
            layout.name = prefab.name;
            prefabForBlock[layout] = prefab;
        }
        layout.gameObject.SetActive(true);

        layout.blockType = blockType;
        // Row fields are reset because a reused block keeps the values from its last use.
        layout.rowIndex = 0;
        layout.rowInPlayfield = 0;
        layout.blockIsActive = true;

        activeBlocks.Add(layout);
        if (BlockController.blockTypeIsSolid(blockType))
        {
            activeSolidBlocks.Add(layout);
        }

        return layout;
    }

    BlockLayout takeFreeBlock(BlockLayout prefab)
    {
        Stack<BlockLayout> stack;
        if (!freeBlocks.TryGetValue(prefab, out stack))
        {
            return null;
        }

        // Entries destroyed while pooled compare equal to null in Unity, so they are discarded
        // until a live one is found.
        while (stack.Count > 0)
        {
            BlockLayout layout = stack.Pop();
            pooledBlocks.Remove(layout);
            if (layout != null)
            {
                return layout;
            }
        }

        return null;
    }

    public void deactivateBlock(BlockLayout layout)
    {
        if (layout == null)
        {
            return;
        }

        activeBlocks.Remove(layout);
        activeSolidBlocks.Remove(layout);
        // The block leaves play but stays out of the pool. The Contains check keeps blocksToCome
        // free of duplicates.
        if (!blocksToCome.Contains(layout))
        {
            blocksToCome.Add(layout);
        }
    }

    public void deactivateBlocks(List<BlockLayout> layouts)
    {
        for (int ii = 0; ii < layouts.Count; ii++)
        {
            deactivateBlock(layouts[ii]);
        }
    }

    public void activateBlocksToCome(List<BlockLayout> layouts)
    {
        for (int ii = 0; ii < layouts.Count; ii++)
        {
            BlockLayout layout = layouts[ii];
            if (layout == null)
            {
                continue;
            }

            blocksToCome.Remove(layout);
            // Solidity is read from the block itself here, while nextBlock asks BlockController by
            // type.
            if (!activeBlocks.Contains(layout))
            {
                activeBlocks.Add(layout);
                if (layout.blockIsSolid())
                {
                    activeSolidBlocks.Add(layout);
                }
            }
        }
    }

    public void returnToPool(BlockLayout layout)
    {
        if (layout == null)
        {
            return;
        }

        activeBlocks.Remove(layout);
        activeSolidBlocks.Remove(layout);
        blocksToCome.Remove(layout);

        // For a block already pooled, the list removals above still apply, but it is not reset or
        // pushed again.
        if (pooledBlocks.Contains(layout))
        {
            return;
        }

        layout.blockIsActive = false;
        // resetBlock runs only for a block still active in the scene.
        if (layout.controller != null && layout.gameObject.activeSelf)
        {
            layout.controller.resetBlock();
        }
        layout.gameObject.SetActive(false);

        BlockLayout prefab;
        // A block this pool did not create is filed under blockPrefab's stack.
        if (!prefabForBlock.TryGetValue(layout, out prefab))
        {
            prefab = blockPrefab;
            prefabForBlock[layout] = prefab;
        }

        Stack<BlockLayout> stack;
        if (!freeBlocks.TryGetValue(prefab, out stack))
        {
            stack = new Stack<BlockLayout>();
            freeBlocks[prefab] = stack;
        }
        stack.Push(layout);
        pooledBlocks.Add(layout);
    }

    public void returnEverythingToPool()
    {
        // Copied first because returnToPool removes entries from the very lists being walked.
        List<BlockLayout> everything = new List<BlockLayout>(activeBlocks.Count + blocksToCome.Count);
        everything.AddRange(activeBlocks);
        everything.AddRange(blocksToCome);

        for (int ii = 0; ii < everything.Count; ii++)
        {
            returnToPool(everything[ii]);
        }

        // Clearing also removes any null entries, which returnToPool returns early on and leaves
        // in the lists.
        activeBlocks.Clear();
        activeSolidBlocks.Clear();
        blocksToCome.Clear();
    }
}
