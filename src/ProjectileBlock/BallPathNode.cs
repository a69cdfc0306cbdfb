/*
 * Predicts a ball's bounce path as a chain of linked nodes. Each node circle-casts from its
 * position along its up vector, then places and turns the next node at the reflected bounce point
 * and recurses into it. The chain stops at a miss, a floor hit or the last node, and a node that
 * misses or hits the floor clears every node after it. setLaunchAngle on the head node drives the
 * whole chain. The hit queries read the cached casts, and the arrow methods walk the same links,
 * drawing past the first segment only while bounce vision is on.
 */
using UnityEngine;

public sealed class BallPathNode : MonoBehaviour
{
    /// <summary>
    /// Moves each bounce point off the surface along its normal so the next node's cast starts
    /// clear of the collider that was just hit.
    /// </summary>
    const float surfaceOffset = 0.01f;

    public BallPathNode nextNode;
    public bool autotestOnly;
    public LayerMask collisionLayers = ~0;
    public float maxCastDistance = 40f;

    [Header("Arrow")]
    public Transform arrowGraphic;
    public Renderer arrowRenderer;
    public Material standardMaterial;
    public Material megascopeMaterial;

    RaycastHit2D lastHit;
    float lastDistance;
    bool hasPath;
    Vector2 lastOrigin;
    Vector2 lastDirection;

    public void setLaunchAngle(float ballRadius, bool forceRecalculation)
    {
        Vector2 origin = transform.position;
        Vector2 direction = transform.up;

        // The cache compares only the head node's origin and direction, not ballRadius or
        // colliders, so a change in those needs forceRecalculation to recast.
        if (!forceRecalculation && hasPath && origin == lastOrigin && direction == lastDirection)
        {
            return;
        }

        calculatePath(origin, direction.normalized, ballRadius);
    }

    void calculatePath(Vector2 origin, Vector2 direction, float ballRadius)
    {
        hasPath = true;
        lastOrigin = origin;
        lastDirection = direction;
        // The hit is cached even on a miss; lastDistance then falls back to maxCastDistance, so a
        // clear shot with the default reports 40.
        lastHit = Physics2D.CircleCast(origin, ballRadius, direction, maxCastDistance, collisionLayers);
        lastDistance = lastHit.collider != null ? lastHit.distance : maxCastDistance;

        if (nextNode == null)
        {
            return;
        }

        // A miss or a floor hit ends the path here, and every later node is reset so it reports no
        // hit and zero distance.
        if (lastHit.collider == null || doesNodeHitFloor())
        {
            nextNode.clearPath();
            return;
        }

        // centroid is the circle's centre at contact, so the next segment starts where the ball's
        // centre would be, 0.01 out along the normal.
        Vector2 bouncePoint = lastHit.centroid + lastHit.normal * surfaceOffset;
        Vector2 bounceDirection = Vector2.Reflect(direction, lastHit.normal).normalized;

        Transform nextTransform = nextNode.transform;
        nextTransform.position = new Vector3(bouncePoint.x, bouncePoint.y, nextTransform.position.z);
        // Atan2 gives the bounce angle from +x, and subtracting 90 turns the next node's local +y
        // onto it; for example, a bounce straight up, (0,1), gives 90 - 90 = 0, so no rotation.
        nextTransform.rotation = Quaternion.AngleAxis(Mathf.Atan2(bounceDirection.y, bounceDirection.x) * Mathf.Rad2Deg - 90f, Vector3.forward);
        // Calls calculatePath directly, so downstream nodes skip the cache check and always
        // recast; recursion depth equals the chain length.
        nextNode.calculatePath(bouncePoint, bounceDirection, ballRadius);
    }

    void clearPath()
    {
        hasPath = false;
        lastHit = new RaycastHit2D();
        lastDistance = 0f;
        if (nextNode != null)
        {
            nextNode.clearPath();
        }
    }

    public RaycastHit2D hit()
    {
        return lastHit;
    }

    public float nodeDistance()
    {
        return hasPath ? lastDistance : 0f;
    }

    public bool doesNodeHitBlock()
    {
        return lastHit.collider != null && lastHit.collider.GetComponentInParent<BlockController>() != null;
    }

    public bool doesNodeHitFloor()
    {
        return lastHit.collider != null && lastHit.collider.GetComponentInParent<LowerEdgeCollector>() != null;
    }

    public bool doesNodeHitTop()
    {
        if (lastHit.collider == null)
        {
            return false;
        }

        WallCollider wall = lastHit.collider.GetComponentInParent<WallCollider>();
        return wall != null && wall.name.Equals("upperEdge", System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Walks forward and returns true only if the last node that has a hit struck a block; reaching
    /// a miss or a floor hit first gives false.
    /// </summary>
    public bool doesChainEndOnBlock()
    {
        BallPathNode node = this;
        while (node != null)
        {
            if (node.lastHit.collider == null || node.doesNodeHitFloor())
            {
                return false;
            }

            // A next node without a hit marks this node as the chain's last real segment.
            if (node.nextNode == null || node.nextNode.lastHit.collider == null)
            {
                return node.doesNodeHitBlock();
            }

            node = node.nextNode;
        }
        return false;
    }

    public void showArrow(float maxArrowDistance)
    {
        bool megascope = isMegascopeActive();
        // Without bounce vision the first arrow is capped at maxArrowDistance; with it, the arrow
        // shows the full cast length.
        float length = megascope ? nodeDistance() : Mathf.Min(nodeDistance(), maxArrowDistance);
        displayArrow(length);

        if (nextNode == null)
        {
            return;
        }

        // Draws further only while bounce vision is on, this segment hit something other than the
        // floor, and the next node is not autotestOnly; otherwise the rest is hidden.
        if (megascope && lastHit.collider != null && !doesNodeHitFloor() && !nextNode.autotestOnly)
        {
            nextNode.showArrow(maxArrowDistance);
        }
        else
        {
            nextNode.hideArrow();
        }
    }

    public void hideArrow()
    {
        if (arrowGraphic != null)
        {
            arrowGraphic.gameObject.SetActive(false);
        }

        if (nextNode != null)
        {
            nextNode.hideArrow();
        }
    }

    public void setArrowMaterial()
    {
        Material material = isMegascopeActive() ? megascopeMaterial : standardMaterial;
        if (arrowRenderer != null && material != null)
        {
            arrowRenderer.material = material;
        }

        if (nextNode != null)
        {
            nextNode.setArrowMaterial();
        }
    }

    void displayArrow(float length)
    {
        if (arrowGraphic == null)
        {
            return;
        }

        // A cleared node has length 0, so its arrow is hidden. Otherwise the y scale equals the
        // distance, so the graphic's unit height maps to one world unit.
        arrowGraphic.gameObject.SetActive(length > 0f);
        Vector3 scale = arrowGraphic.localScale;
        scale.y = length;
        arrowGraphic.localScale = scale;
    }

    static bool isMegascopeActive()
    {
        // A missing PlaytimeOverseer counts as bounce vision off.
        PlaytimeOverseer overseer = SingletonMono<PlaytimeOverseer>.instance;
        return overseer != null && overseer.hasBounceVision;
    }
}
