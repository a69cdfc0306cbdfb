/*
 * TilesetMeta describes how one BlockType is drawn: up to four rotation-specific SVGs, an optional
 * interior SVG, a cull colour, a death effect name and a material. PlayfieldTileset turns its list
 * of these into a BlockType-keyed dictionary. It starts from the dictionary of the tileset it
 * inherits from, recursively, and lets its own entries override inherited ones. As it adds each
 * tile, it recomputes that tile's canRotate. bootstrap must run before tilesetForBlocktype,
 * because the lookup reads the cached map it builds. fastParseTilesetType maps a string to a
 * TilesetType by inspecting at most three characters.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using SVGImporter;
using UnityEngine;

[Serializable]
public sealed class TilesetMeta
{
    public BlockType blockType;
    public SVGAsset svgForRotation0;
    public SVGAsset svgForRotation90;
    public SVGAsset svgForRotation180;
    public SVGAsset svgForRotation270;
    [Tooltip ("If present, this svg will be used first for the icon inside blocks like jelly and changelings")]
    public SVGAsset svgForBlockInteriors;
    public Color cullColor = new Color(0.6941f, 0.2313f, 0.298f, 1f);
    public string deathEffectName;
    public Material blockMaterial;
    /// <summary>
    /// Stays false until calculateCanRotate runs; getTilesetDictionary calls it for every tile it
    /// adds.
    /// </summary>
    public bool canRotate { get; private set; }
    
    public void calculateCanRotate()
    {
        int rotationCount = 0;
        if (svgForRotation0 != null)
        {
            rotationCount++;
        }

        if (svgForRotation90 != null)
        {
            rotationCount++;
        }

        if (svgForRotation180 != null)
        {
            rotationCount++;
        }

        if (svgForRotation270 != null)
        {
            rotationCount++;
        }

        // True only with at least two rotation SVGs assigned; for example, only the 0 and 180
        // slots set gives a count of 2, so true, while a single slot gives false.
        canRotate = (rotationCount > 1);
    }

    /// <summary>
    /// Wraps rotation into [0, 360) and then matches each right angle within Mathf.Approximately's
    /// tolerance. For example, -90 becomes 270 and returns svgForRotation270. Other angles such as
    /// 45 return null, and so does an unassigned slot.
    /// </summary>
    public SVGAsset svgForRotation(float rotation)
    {
        while (rotation < 0)
            rotation += 360;
        while (rotation >= 360)
            rotation -= 360;

        if (Mathf.Approximately(rotation, 0))
        {
            return svgForRotation0;
        }
        if (Mathf.Approximately(rotation, 90))
        {
            return svgForRotation90;
        }
        if (Mathf.Approximately(rotation, 180))
        {
            return svgForRotation180;
        }
        if (Mathf.Approximately(rotation, 270))
        {
            return svgForRotation270;
        }
        return null;
    }

    public SVGAsset svgForInteriors(float rotation)
    {
        // With no interior SVG, the interior uses the same art as the rotated block.
        if (svgForBlockInteriors == null)
        {
            return svgForRotation(rotation);
        }
        else
        {
            return svgForBlockInteriors;
        }
    }
}

public sealed class PlayfieldTileset : MonoBehaviour
{
    public TilesetType tileType;
    public PlayfieldTileset inheritTilesFrom;
    public List<TilesetMeta> tiles = new List<TilesetMeta>();

    /// <summary>
    /// Null until bootstrap fills it; tilesetForBlocktype dereferences it directly.
    /// </summary>
    private Dictionary<BlockType, TilesetMeta> tileMap;

    public void bootstrap()
    {
        tileMap = getTilesetDictionary();
    }

    /// <summary>
    /// Builds a new dictionary on every call, recursing through inheritTilesFrom. Later list
    /// entries with the same blockType replace earlier ones, and this tileset's entries replace
    /// inherited ones.
    /// </summary>
    public Dictionary<BlockType, TilesetMeta> getTilesetDictionary()
    {
        Dictionary<BlockType, TilesetMeta> base_dictionary = null;
        if (inheritTilesFrom != null)
        {
            base_dictionary = inheritTilesFrom.getTilesetDictionary();
        }
        else
        {
            // The root of the inheritance chain creates the dictionary with BlockController's
            // BlockType comparer; inheriting tilesets reuse whatever dictionary their parent
            // returns.
            base_dictionary = new Dictionary<BlockType, TilesetMeta>(BlockController.BlockTypeDictionaryComparer);
        }

        for (int i = 0; i < tiles.Count; i++)
        {
            tiles[i].calculateCanRotate();
            base_dictionary[tiles[i].blockType] = tiles[i];
        }

        return base_dictionary;
    }
    
    public TilesetMeta tilesetForBlocktype(BlockType theType)
    {
        TilesetMeta toRet = null;
        // Leaves toRet null when the type has no entry, so callers get null rather than an
        // exception.
        tileMap.TryGetValue(theType, out toRet);
        return toRet;
    }
    
    /// <summary>
    /// Dispatches on the first character, then on the second or third to split names that share a
    /// first letter. raw needs at least one character, and three when it starts with 'd' or with
    /// 'f' not followed by 'r'. An unrecognised first letter returns defaultType. A 'd' whose third
    /// character is not 's' always returns defaultTiles, ignoring defaultType.
    /// </summary>
    public static TilesetType fastParseTilesetType(string raw, TilesetType defaultType = TilesetType.defaultTiles)
    {
        switch (raw[0])
        {
            case 'b':
                return TilesetType.beachTiles;
            case 'd':
                if (raw[2] == 's')
                {
                    return TilesetType.dessertTiles;
                }
                return TilesetType.defaultTiles;
            case 'f':
                // Among 'f' names: a second character of 'r' selects fruit, a third of 'o' selects
                // food, and anything else selects forest.
                if (raw[1] == 'r')
                {
                    return TilesetType.fruitTiles;
                }
                else if (raw[2] == 'o')
                {
                    return TilesetType.foodTiles;
                }
                return TilesetType.forestTiles;
            case 'n':
                return TilesetType.nightTiles;
            case 's':
                return TilesetType.snowTiles;
            case 'v':
                return TilesetType.vikingTiles;
            default:
                break;
        }
        return defaultType;
    }
}
