/*
 * Holds the treasure a block carries, maps treasure kinds to block types, and hands the treasure
 * to the TreasureDropper singleton once when dropLoot runs.
 */
using UnityEngine;

public sealed class BlockTreasure : MonoBehaviour
{
    private BlockTreasureType currentTreasure = BlockTreasureType.none;

    public static BlockType blockForTreasure(BlockTreasureType theTreasure)
    {
        // Only four treasure kinds have a block type. ball_magic, megaScope, the exploding kinds
        // and none all give BlockType.none.
        switch (theTreasure)
        {
            case BlockTreasureType.ball_standard:
                return BlockType.ballCrate;
            case BlockTreasureType.ball_gold:
                return BlockType.goldBallCrate;
            case BlockTreasureType.gem:
                return BlockType.gem;
            case BlockTreasureType.pineapple:
                return BlockType.pineapple;
            default:
                return BlockType.none;
        }
    }

    public BlockTreasureType treasureType()
    {
        return currentTreasure;
    }

    public BlockType setTreasure(BlockTreasureType theTreasure)
    {
        // Stores the treasure and returns its block type, so the caller can set up the block in
        // the same step.
        currentTreasure = theTreasure;
        return blockForTreasure(theTreasure);
    }

    public void dropLoot()
    {
        if (currentTreasure == BlockTreasureType.none)
        {
            return;
        }

        BlockTreasureType droppedTreasure = currentTreasure;
        // The treasure is cleared before the dropper is looked up, so a second dropLoot does
        // nothing even when this drop found no dropper.
        currentTreasure = BlockTreasureType.none;

        TreasureDropper dropper = SingletonMono<TreasureDropper>.instance;
        if (dropper == null)
        {
            MDebug.LogError(string.Format("[BlockTreasure] No TreasureDropper to drop '{0}' from {1}", droppedTreasure, name));
            return;
        }

        dropper.dropTreasure(droppedTreasure, transform, 0f);
    }
}
