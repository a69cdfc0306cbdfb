/*
 * Fades and shrinks a block's graphics as it loses hit points, and shows a silhouette of the block
 * type hidden inside it. On enable it records the block's current hit points as the full-health
 * baseline, schedules the silhouette setup for the next frame and subscribes to "BlockWasHit".
 * Each hit on this block maps the remaining hit-point ratio through three curves to the block's
 * alpha, the visuals' scale and the silhouette's scale. Disabling unsubscribes and drops the block
 * reference.
 */
using UnityEngine;
using SVGImporter;

public sealed class JellyBlock : MonoBehaviour
{
    [Header("Block Graphics")]
    public SVGRenderer blockRenderer;
    public AnimationCurve hpToAlphaCurve;
    public GameObject visuals;
    public AnimationCurve hpToScaleCurve;
    [Header("Silhouette Graphics")]
    public SVGRenderer silhouetteRenderer;
    public AnimationCurve hpToSilhouetteScaleCurve;

    BlockController thisBlock;
    /// <summary>
    /// Hit points at enable time; every later ratio is measured against this, so re-enabling resets
    /// what counts as full health.
    /// </summary>
    int startingHitpoints;

    void OnEnable()
    {
        thisBlock = GetComponent<BlockController>();
        startingHitpoints = thisBlock.currentHitPoints;

        // Runs one frame later and reads the secondary type and angle as they are at that time,
        // not as they are now.
        AnimationHelper.playOnNextFrame(this, delegate { SetupSilhouette(thisBlock.secondaryBlockType, thisBlock.secondaryBlockAngle); });

        blockRenderer.color = Color.white;
        NotificationServer.instance.addObserver(gameObject, "BlockWasHit", UpdateJelly);
    }

    void OnDisable()
    {
        NotificationServer.instance.removeObserver(gameObject, "BlockWasHit");
        thisBlock = null;
    }

    void SetupSilhouette(BlockType blockType, float angle)
    {
        if (blockType == BlockType.none)
        {
            silhouetteRenderer.vectorGraphics = null;
        }
        else
        {
            var tilest = TilesetController.tileForType(blockType);

            if (blockType == BlockType.ballCrate)
            {
                silhouetteRenderer.vectorGraphics = CraftingController.instance.currentPiffleSVGCrate();
            }
            else
            {
                // Non-rotating tiles get angle 0, which also zeroes the transform rotation set
                // below, so their silhouette is drawn upright.
                if (!tilest.canRotate)
                    angle = 0;
                silhouetteRenderer.vectorGraphics = tilest.svgForInteriors(angle);
            }

            silhouetteRenderer.transform.localEulerAngles = new Vector3(0, 0, angle);
            silhouetteRenderer.transparentMaterial = tilest.blockMaterial;
            silhouetteRenderer.opaqueMaterial = tilest.blockMaterial;
            silhouetteRenderer.UpdateMaterials();
        }
    }

    void UpdateJelly(object note)
    { 
        // The notification carries the hit block; hits on other blocks fail the reference
        // comparison and are ignored.
        var possibleBlock = note as BlockController;
        float currentHp = possibleBlock.currentHitPoints;
        // A hit that brings hit points to 0 or below leaves the graphics as they were after the
        // previous hit.
        if (possibleBlock == thisBlock && currentHp > 0)
        {
            // Example: 10 starting hit points and 4 left give a ratio of 0.4, and all three curves
            // are evaluated at 0.4.
            float ratio = (float)currentHp / (float)startingHitpoints;
            float currentAlpha = hpToAlphaCurve.Evaluate(ratio);
            Vector3 currentScale = Vector3.one * hpToScaleCurve.Evaluate(ratio);
            // The silhouette curve's value is halved, so a curve value of 1 gives a scale of 0.5.
            Vector3 silhouetteScale = Vector3.one * hpToSilhouetteScaleCurve.Evaluate(ratio) * 0.5f;

            Color c = Color.white;
            c.a = currentAlpha;

            blockRenderer.color = c;
            visuals.transform.localScale = currentScale;
            silhouetteRenderer.gameObject.transform.localScale = silhouetteScale;
        }
    }

    public void ExposeInternalBlock()
    {

    }
}
