/*
 * Makes a block switch between a shelled and an open state by row. On even rows it is covered and
 * shows its tileset's unrotated art; on odd rows it shows a separate uncovered asset. While
 * covered, a ball hit is reported with ball damage off and bomb damage on. Uncovered hits use the
 * block's own damage flags.
 */
using SVGImporter;
using UnityEngine;

public sealed class ShelledCollisionDelegate : CollisionDelegate
{
    bool isCovered;

    [Header("Shelled Block")]
    public SVGAsset uncoveredSVG;
    
    TilesetMeta tilesetForBlock;

    public void updateCoveredState(int currentRow)
    {
        // Example: row 4 is covered and row 3 is not; row -3 gives -1 here, so it is uncovered
        // too.
        isCovered = currentRow % 2 == 0;

        if (isCovered)
        {
            // The tileset is looked up once and then cached for later row changes.
            if (tilesetForBlock == null)
                tilesetForBlock = TilesetController.tileForType(blockType);
            
            theSVG.vectorGraphics = tilesetForBlock.svgForRotation(0);
        }
        else
        {
            theSVG.vectorGraphics = uncoveredSVG;
        }
    }

    /// <summary>
    /// Returns true for any live, uncaptured ball hit, even when no callback is registered.
    /// </summary>
    protected override bool handleCollision(Collision2D collisionObject)
    {
        if (ignoreCollisions)
            return false;
        if (collisionObject == null)
            return false;

        GameObject objectToCheck = collisionObject.gameObject;
        Physics2DBall ballComponent = objectToCheck.GetComponent<Physics2DBall>();

        if (ballComponent == null)
            return false;
        if (ballComponent.ballWasCaptured)
            return false;

        if (collisionCallback != null)
        {
            if (isCovered)
            {
                collisionCallback(ballComponent, false, true);
            }
            else {
                collisionCallback(ballComponent, takeDamageFromBalls, takeDamageFromBombs);
            }
        }

        return true;
    }
}
