/*
 * A BlockAnimator that adds only three public ooze-osmosis animation references.
 */
using UnityEngine;

public sealed class BlockFaceOoze:BlockAnimator
{

    public SimpleAnimationOozeOsmosis OsmosisAnimation;
    public SimpleAnimationOozeOsmosis SpawnAnimation;
    public SimpleAnimationOozeOsmosis dropPiffleAnimation;

}
