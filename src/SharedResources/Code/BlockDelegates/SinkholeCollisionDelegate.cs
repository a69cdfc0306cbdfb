/*
 * Moves balls that enter a sinkhole's trigger to a paired exit block, for a limited number of
 * entries per turn. The counter is refilled on enable and on each "turnDidComplete" notification,
 * which also asks for the original material. Each entry is reported to the collision callback and
 * then decrements the counter. When the counter runs out or no exit block is set, the exit block
 * is told it vanished, the link is cleared and the deactivation material is shown. Disabling
 * unsubscribes and releases the exit block as well.
 */
using UnityEngine;

public sealed class SinkholeCollisionDelegate : CollisionDelegate
{
    [Header("Block deactivation controls")]
    public int hitsPerTurnBeforeDeactivate = 16;
    [HideInInspector] public BlockController exitBlock;

    public Material deactivationMaterial;

    private int hitsLeftThisTurn;

    void OnEnable()
    {
        resetHitsInTurn();
        NotificationServer.instance.addObserver(gameObject, "turnDidComplete", resetHitsInTurn);
    }

    void OnDisable()
    {
        NotificationServer.instance.removeObserver(gameObject, "turnDidComplete");
        cleanupExitBlock();
    }

    void resetHitsInTurn()
    {
        hitsLeftThisTurn = hitsPerTurnBeforeDeactivate;
        // Once the exit block is cleared, updateMaterial shows the deactivation material instead,
        // so a refill alone does not restore the original look.
        updateMaterial(originalMaterial);
    }

    protected override void handleTrigger(Collider2D collisionObject)
    {
        if (ignoreCollisions)
            return;
        if (collisionObject == null) 
            return;

        GameObject objectToCheck = collisionObject.gameObject;
        Physics2DBall ballComponent = objectToCheck.GetComponent<Physics2DBall>();

        if (ballComponent == null)
            return;
        if (ballComponent.ballWasCaptured)
            return;


        // With the counter used up, the ball is not moved, but it is still reported and the
        // counter keeps dropping below zero.
        if (hitsLeftThisTurn <= 0)
        {
            updateMaterial(deactivationMaterial);
        }
        else if (exitBlock != null)
        {
            ballDidRedirect(ballComponent);
        }

        if (collisionCallback != null)
            collisionCallback(ballComponent, takeDamageFromBalls, takeDamageFromBombs);

        // Example: with 16 allowed, the 16th entry still moves the ball, then brings the counter
        // to 0 and releases the exit block.
        hitsLeftThisTurn--;

        if(hitsLeftThisTurn > 0 && exitBlock != null)
        {
            RunHitMaterial();
        }
        else
        {
            cleanupExitBlock();
            updateMaterial(deactivationMaterial);
        }
    }

    void updateMaterial(Material material)
    {
        if (myRenderer != null)
        {
            // Without an exit block, the deactivation material is applied whatever material was
            // asked for.
            if(exitBlock == null)
            {
                myRenderer.material = deactivationMaterial;
            }
            else if (myRenderer.material != material)
            {
                myRenderer.material = material;
            }
        }
    }

    void ballDidRedirect(Physics2DBall theBall)
    {
        if (exitBlock != null)
        {
            Vector3 newPosition = exitBlock.transform.position;
            // Keeps the ball's own depth, so only its x and y jump to the exit.
            newPosition.z = theBall.transform.position.z;
            theBall.transform.position = newPosition;
        }
    }

    public void cleanupExitBlock()
    {
        if (exitBlock != null)
        {
            exitBlock.blockDidVanish();
            exitBlock = null;
        }
    }

}
