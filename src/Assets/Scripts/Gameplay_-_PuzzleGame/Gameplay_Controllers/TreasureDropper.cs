/*
 * Singleton that drops treasure and runs treasure explosions on the playfield. dropTreasure sends
 * the exploding types to explode, which damages blocks in the source's row, its column or the 3x3
 * box around it. Other types become a pooled TreasureItem falling with a random sideways speed.
 * Both paths can be delayed through schedule, which records the pending coroutines.
 * dropBallsFromCan spawns standard balls at once. reset stops pending drops and pools every active
 * dropped item.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class TreasureDropper : SingletonMono<TreasureDropper>
{
    public string treasureObjectKey = "TreasureItem";
    public string explosionParticleKey = "BLOCK_bomb_explosion_primary";
    public float explosionShakeIntensity = 1f;
    public float explosionShakeDuration = 0.75f;
    /// <summary>
    /// Number of standard balls spawned by each dropBallsFromCan call.
    /// </summary>
    public int ballsPerCanDrop = 1;
    /// <summary>
    /// Total width of the random offset; it is halved when used, so 1.5 puts each ball within ±0.75
    /// of the target.
    /// </summary>
    public float canDropSpread = 1.5f;
    public float maxSidewaysSpeed = 1.5f;

    /// <summary>
    /// Items spawned by this dropper, kept so reset can pool them; entries that are null or
    /// inactive are pruned on each spawn.
    /// </summary>
    readonly List<TreasureItem> droppedItems = new List<TreasureItem>();
    /// <summary>
    /// Coroutines of delayed drops that have not fired yet, so reset can stop them.
    /// </summary>
    readonly List<Coroutine> pendingDrops = new List<Coroutine>();

    public void dropTreasure(BlockTreasureType treasureType, Transform source, float delay)
    {
        if (treasureType == BlockTreasureType.none || source == null)
        {
            return;
        }

        // The position is captured now, so a delayed drop appears where the source was at the time
        // of the call.
        Vector3 position = source.position;
        if (isExplosion(treasureType))
        {
            // The grid cell and the source block are also resolved before the delay; only the
            // particle effect uses the live source transform later.
            Vector2i blockPosition = gridPositionOf(source);
            BlockLayout sourceBlock = source.GetComponentInParent<BlockLayout>();
            schedule(delay, () => explode(treasureType, blockPosition, sourceBlock, source));
            return;
        }

        // The sideways speed is drawn at call time, not when the delayed drop fires.
        float sideways = MightyRandom.Range(-maxSidewaysSpeed, maxSidewaysSpeed);
        schedule(delay, () => spawnTreasure(treasureType, position, sideways));
    }

    public void dropBallsFromCan(Transform dropTarget)
    {
        if (dropTarget == null)
        {
            return;
        }

        for (int ii = 0; ii < ballsPerCanDrop; ii++)
        {
            Vector3 position = dropTarget.position;
            // Each ball draws its own offset, so balls from one can spread out instead of
            // stacking.
            position.x += MightyRandom.Range(-canDropSpread, canDropSpread) * 0.5f;
            spawnTreasure(BlockTreasureType.ball_standard, position, MightyRandom.Range(-maxSidewaysSpeed, maxSidewaysSpeed));
        }
    }

    public void reset()
    {
        for (int ii = 0; ii < pendingDrops.Count; ii++)
        {
            if (pendingDrops[ii] != null)
            {
                // Pending drops are stopped first, so none of them can spawn after the clear
                // below.
                StopCoroutine(pendingDrops[ii]);
            }
        }
        pendingDrops.Clear();

        for (int ii = droppedItems.Count - 1; ii >= 0; ii--)
        {
            TreasureItem item = droppedItems[ii];
            // Items that are already back in the pool are skipped.
            if (item != null && item.gameObject.activeSelf)
            {
                item.returnSelfToPool();
            }
        }
        droppedItems.Clear();
    }

    void schedule(float delay, System.Action action)
    {
        // A delay of zero or less runs the action at once, and no coroutine is recorded.
        if (delay <= 0f)
        {
            action();
            return;
        }

        // pending is declared before it is assigned, so the delayed closure can remove its own
        // coroutine from pendingDrops when it fires.
        Coroutine pending = null;
        pending = AnimationHelper.playAfterDelay(this, delay, () =>
        {
            pendingDrops.Remove(pending);
            action();
        });
        pendingDrops.Add(pending);
    }

    void spawnTreasure(BlockTreasureType treasureType, Vector3 position, float sideways)
    {
        GameObject theObject = SingletonMono<ObjectFactory>.instance.pooledObject(treasureObjectKey);
        // A missing pooled object and a missing TreasureItem component both lead to the error
        // below.
        TreasureItem item = theObject == null ? null : theObject.GetComponent<TreasureItem>();
        if (item == null)
        {
            MDebug.LogError("[TreasureDropper] The pooled object '" + treasureObjectKey + "' has no TreasureItem; cannot drop " + treasureType);
            return;
        }

        // Pruning here keeps the list from growing with items that have already returned to the
        // pool.
        droppedItems.RemoveAll(dropped => dropped == null || !dropped.gameObject.activeSelf);
        droppedItems.Add(item);
        // Parenting to the dropper keeps dropped items together under this object.
        item.transform.parent = transform;
        item.drop(treasureType, position, sideways);
    }

    static bool isExplosion(BlockTreasureType treasureType)
    {
        return treasureType == BlockTreasureType.exploding_box
            || treasureType == BlockTreasureType.exploding_row
            || treasureType == BlockTreasureType.exploding_column;
    }

    static Vector2i gridPositionOf(Transform source)
    {
        // A block's live grid cell is used when there is one. Otherwise the world position is
        // converted by the level builder.
        BlockLayout layout = source.GetComponentInParent<BlockLayout>();
        if (layout != null)
        {
            return new Vector2i(layout.liveColumn, layout.rowInPlayfield);
        }
        return SingletonMono<PlaytimeOverseer>.instance.levelBuilder.blockPositionFromWorldPosition(source.position);
    }

    void explode(BlockTreasureType treasureType, Vector2i center, BlockLayout sourceBlock, Transform source)
    {
        MDebug.Log(string.Format("[TreasureDropper] {0} at column {1}, row {2}", treasureType, center.x, center.y));

        SingletonMono<ParticleController>.instance.playParticleEventAtSource(explosionParticleKey, source);
        NotificationServer.instance.postNotification("ShakeShake", new ShakeParams(explosionShakeIntensity, explosionShakeDuration));

        // The loop runs over a copy, so changes to the builder's collection during damage do not
        // affect it.
        List<BlockLayout> blocks = new List<BlockLayout>(SingletonMono<PlaytimeOverseer>.instance.levelBuilder.allActiveBlocks());
        for (int ii = 0; ii < blocks.Count; ii++)
        {
            BlockLayout layout = blocks[ii];
            // The exploding block itself and inactive blocks are never hit.
            if (layout == null || layout == sourceBlock || !layout.blockIsActive)
            {
                continue;
            }

            int column = layout.liveColumn;
            int row = layout.rowInPlayfield;
            bool isHit;
            switch (treasureType)
            {
                case BlockTreasureType.exploding_row:
                    isHit = row == center.y;
                    break;
                case BlockTreasureType.exploding_column:
                    isHit = column == center.x;
                    break;
                default:
                    // The box case covers exploding_box and hits every block at most one column
                    // and one row away. A centre of (3,5) hits columns 2 to 4 and rows 4 to 6.
                    isHit = Mathf.Abs(column - center.x) <= 1 && Mathf.Abs(row - center.y) <= 1;
                    break;
            }

            if (isHit)
            {
                layout.controller.delayedBombDamage();
            }
        }
    }
}
