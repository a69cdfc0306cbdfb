/*
 * Forwards ball hits on a block to a callback set by Setup, passing the ball and the block's
 * damage flags, and also manages the block's look. Collision enters, throttled stay contacts and
 * trigger entries go through handleCollision or handleTrigger; after ten handled stays, the stuck
 * ball is handed back to PlaytimeOverseer. paletteSwap loads the block's SVG, cull color and death
 * effect name from its tileset. getBlockColors extracts the distinct vertex colors of that SVG
 * mesh and caches them per block type in a static map shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CollisionDelegate : MonoBehaviour
{
    public BlockType blockType;
    public SVGImporter.SVGRenderer theSVG;
    public bool handleHitMaterialSwapping = true;
    public bool takeDamageFromBalls = true;
    public bool takeDamageFromBombs = true;

    /// <summary>
    /// Called with the ball (null for triggers), takeDamageFromBalls and takeDamageFromBombs.
    /// </summary>
    protected Action<Physics2DBall, bool, bool> collisionCallback;
    protected MeshRenderer myRenderer;
    protected Material originalMaterial;
    protected Material swapMaterial;
    private Color cullColor;
    /// <summary>
    /// Number of stay contacts handled since the last enter; it also scales the wait before the
    /// next one.
    /// </summary>
    private int collisionStayCount;
    /// <summary>
    /// Time of the last handled enter, or -1 when no handled contact is ongoing; stay and exit do
    /// nothing while it is negative.
    /// </summary>
    private float collisionEnterTime = -1;

    public string blockDeathName { get; set; }

    public Color[] blockColors { get; set; }

    public bool ignoreCollisions { get; set; } = false;
        
    /// <summary>
    /// When there is no SVG renderer, returns right after storing the callback. The renderer and
    /// both materials are captured only on the first call, so later calls keep the original
    /// materials.
    /// </summary>
    public void Setup(Action<Physics2DBall, bool, bool> inputCallback, Material hitMaterial, Material defaultMaterial)
    {
        collisionCallback = inputCallback;
        if (theSVG == null)
        {
            return;
        }

        updateSVGRenderer(originalMaterial);

        if (handleHitMaterialSwapping)
        {
            if (myRenderer == null)
            {
                myRenderer = theSVG.gameObject.GetComponent<MeshRenderer>();
                originalMaterial = defaultMaterial;
                swapMaterial = hitMaterial;
            } 

            myRenderer.material = originalMaterial;
        }
    }

    public virtual void resetBlock()
    {
        // Clears contact tracking so that a reused block starts with no stuck-ball count.
        collisionEnterTime = -1;
        collisionStayCount = 0;

        if (handleHitMaterialSwapping)
        {
            paletteSwap();

            if (myRenderer == null)
            {
                return;
            }

            myRenderer.material = originalMaterial;
        }

        updateSVGRenderer(originalMaterial);
    }

    protected void updateSVGRenderer(Material material)
    {
        theSVG.transparentMaterial = material;
        theSVG.opaqueMaterial = material;


        theSVG.UpdateMaterials();
        theSVG.UpdateRenderer();
    }

    void OnCollisionEnter2D(Collision2D collisionObject)
    {
        bool valid = handleCollision(collisionObject);
        if (valid)
        {
            collisionEnterTime = Time.time;
        }
    }

    void OnCollisionStay2D(Collision2D collisionObject)
    {
        if (collisionEnterTime < 0)
        {
            return;
        }

        // Waits 0.5 s times the stay count between handled stays: the first is handled at once,
        // the second 0.5 s after the enter, the third 1 s after, and so on.
        if (Time.time - collisionEnterTime < 0.5f * collisionStayCount)
        {
            return;
        }

        bool valid = handleCollision(collisionObject);
        if (valid)
        {
            collisionStayCount++;

            // Every handled stay from the tenth onward returns the ball, which happens after about
            // 4.5 s of contact.
            if (collisionStayCount >= 10)
            {
                // Rogue ball, a ball has been stuck touching it for quite some time now.
                // Return it so the game isn't stuck
                var ball = collisionObject.gameObject.GetComponent<Physics2DBall>();
                PlaytimeOverseer.instance.returnRogueBall(ball);
            }
        }
    }

    void OnCollisionExit2D(Collision2D collisionObject)
    {
        // Not interested in collision exit
        if (collisionEnterTime < 0)
        {
            return;
        }

        // Resets on exit so that the next contact is treated as fresh.
        collisionEnterTime = -1;
        collisionStayCount = 0;
    }

    void OnTriggerEnter2D(Collider2D collisionObject)
    {
        handleTrigger(collisionObject);
    }

    /// <summary>
    /// Ignores the trigger when collisions are off, when the collider is not a ball, or when the
    /// ball was captured; otherwise calls the callback with null in place of the ball.
    /// </summary>
    protected virtual void handleTrigger(Collider2D collisionObject)
    {
        if (ignoreCollisions)
        {
            return;
        }

        if (collisionObject == null)
        {
            return;
        }

        Physics2DBall ball = collisionObject.gameObject.GetComponent<Physics2DBall>();
        if (ball == null)
        {
            return;
        }
        if (ball.ballWasCaptured)
        {
            return;
        }

        if (collisionCallback != null)
        {
            collisionCallback(null, takeDamageFromBalls, takeDamageFromBombs);
        }
    }

    /// <summary>
    /// Returns true once it reaches the callback step for an uncaptured ball, even when no callback
    /// is set; that result drives the enter time and the stay count.
    /// </summary>
    protected virtual bool handleCollision(Collision2D collisionObject)
    {
        if (ignoreCollisions)
        {
            return false;
        }

        if (collisionObject == null)
        {
            return false;
        }

        Physics2DBall ball = collisionObject.gameObject.GetComponent<Physics2DBall>();
        if (ball == null)
        {
            return false;
        }
        if (ball.ballWasCaptured)
        {
            return false;
        }

        if (collisionCallback != null)
        {
            collisionCallback(ball, takeDamageFromBalls, takeDamageFromBombs);
        }

        return true;
    }

    public void RunHitMaterial()
    {
    }

    /// <summary>
    /// Does nothing when material swapping is off. Otherwise it finds the SVG renderer if none is
    /// set, and if the tileset lookup fails it logs an error and leaves the current graphics.
    /// </summary>
    public void paletteSwap()
    {
        if (!handleHitMaterialSwapping)
        {
            return;
        }

        if (theSVG == null)
        {
            theSVG = GetComponent<SVGImporter.SVGRenderer>();
        }

        TilesetMeta tileSet = TilesetController.tileForType(blockType);
        if (tileSet == null)
        {
            MDebug.LogError($"[CollisionDelegate] Cannot find tileset for tile: {blockType}");
            return;
        }

        theSVG.vectorGraphics = tileSet.svgForRotation0;
        cullColor = tileSet.cullColor;
        blockDeathName = tileSet.deathEffectName;
    }

    /// <summary>
    /// Shared across all instances and keyed by block type, so the first block of a type to compute
    /// its colors sets them for every block of that type.
    /// </summary>
    public static Dictionary<BlockType, Color[]> colorMap = new Dictionary<BlockType, Color[]>(BlockController.BlockTypeDictionaryComparer);

    /// <summary>
    /// Returns blockColors as it is (possibly null) when swapping is off or there is no mesh.
    /// Otherwise it uses the per-instance value, then the shared map, and only then scans the mesh.
    /// </summary>
    public Color[] getBlockColors()
    {
        if (!handleHitMaterialSwapping)
        {
            return blockColors;
        }

        if (theSVG == null)
        {
            return blockColors;
        }

        if (theSVG.vectorGraphics == null)
        {
            return blockColors;
        }

        if (theSVG.vectorGraphics.sharedMesh == null)
        {
            return blockColors;
        }

        if (blockColors != null)
        {
            return blockColors;
        }

        Color[] cachedColors;
        if (colorMap.TryGetValue(blockType, out cachedColors))
        {
            blockColors = cachedColors;
            return blockColors;
        }

        float culler = colorCheck(cullColor);
        var vert = theSVG.vectorGraphics.sharedMesh.colors;
        // Used as a set, so each color is kept once.
        var hash = new Dictionary<Color, bool>();

        for (int iter = 0; iter < vert.Length; iter++)
        {
            if (cullOutlineColours(vert[iter], culler))
            {
                continue;
            }

            hash[vert[iter]] = true;
        }

        colorMap[blockType] = new List<Color>(hash.Keys).ToArray();
        blockColors = colorMap[blockType];

        return blockColors;
    }

    /// <summary>
    /// Drops a color whose floored average matches the cull color's, or whose plain average exceeds
    /// 0.975, which is near white.
    /// </summary>
    private static bool cullOutlineColours(Color colorToCheck, float cullColorFloat)
    {
        float colorsNumber = (colorToCheck.r + colorToCheck.g + colorToCheck.b) / 3;
        if ((colorCheck(colorToCheck) == cullColorFloat) || (colorsNumber > 0.975f))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Averages r, g and b, scales by 1000 and floors. Example: (0.5, 0.25, 0.75) gives 1.5 *
    /// 0.3333 = 0.49995, then 499.95, which floors to 499.
    /// </summary>
    private static float colorCheck(Color colorToCheck)
    {
        float colorAverage = (colorToCheck.r + colorToCheck.b + colorToCheck.g) * 0.3333f;
        return Mathf.Floor(colorAverage * 1000);
    }
}
