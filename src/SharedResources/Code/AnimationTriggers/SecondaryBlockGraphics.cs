/*
 * Draws the art of a block's secondary type on a separate renderer, one frame after the component
 * is enabled. A ball crate takes its art from the crafting controller; any other type takes its
 * tileset's interior art. The materials always come from the type's tileset, and a type of none
 * clears the graphic.
 */
using UnityEngine;
using SVGImporter;

public sealed class SecondaryBlockGraphics : MonoBehaviour
{
    [Header("Target Renderer")]
    public SVGRenderer secondaryBlockRenderer;

    BlockController thisBlock;

    void OnEnable()
    {
        thisBlock = GetComponent<BlockController>();

        // Deferred one frame; it reads the block's secondary type and angle as they are at that
        // point.
        AnimationHelper.playOnNextFrame(this, delegate { SetupSecondaryBlockGraphic (thisBlock.secondaryBlockType, thisBlock.secondaryBlockAngle); });
    }

    void OnDisable()
    {
        thisBlock = null;
    }

    void SetupSecondaryBlockGraphic(BlockType blockType, float angle)
    {
        if (blockType == BlockType.none)
        {
            secondaryBlockRenderer.vectorGraphics = null;
        }
        else
        {
            var tilest = TilesetController.tileForType(blockType);

            if (blockType == BlockType.ballCrate)
            {
                secondaryBlockRenderer.vectorGraphics = CraftingController.instance.currentPiffleSVGCrate();
            }
            else
            {
                // The interior art is always fetched at angle 0; the rotation comes only from the
                // transform below, even for tiles that cannot rotate.
                secondaryBlockRenderer.vectorGraphics = tilest.svgForInteriors(0);
            }

            secondaryBlockRenderer.transform.localEulerAngles = new Vector3(0, 0, angle);
            // For a ball crate the tileset is still looked up, and its material is used with the
            // crate art.
            secondaryBlockRenderer.transparentMaterial = tilest.blockMaterial;
            secondaryBlockRenderer.opaqueMaterial = tilest.blockMaterial;
            secondaryBlockRenderer.UpdateMaterials();
        }
    }
}
