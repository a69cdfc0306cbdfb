/*
 * A serializable description of one block in a layout: its primary and secondary types, an
 * optional treasure, and angle settings, with helpers for the display type, comparison and debug
 * text.
 */
using UnityEngine;
using MustHaveUnityPackageCentralTools;

[System.Serializable]
public sealed class BlockMeta
{
    public BlockType blockType = BlockType.square;
    public BlockType blockTypeSecondary;

    public int rowIndex {get;set;}
    public int positionIndex;
    public BlockTreasureType treasure;


    public bool randomAngle = true;
    public float angle;

    public float secondaryAngle;

    public BlockSetMeta proceduralBlockSet { get; set; }

    /// <summary>
    /// A treasure block is displayed as its treasure's block type rather than blockType.
    /// </summary>
    public BlockType blockTypeForDisplay()
    {
        if (treasure != BlockTreasureType.None) {
            return BlockTreasure.blockForTreasure (treasure);
        } else {
            return blockType;
        }
    }


    /// <summary>
    /// Ignores positionIndex, rowIndex, secondaryAngle and proceduralBlockSet, and compares angle
    /// only approximately. A null argument throws.
    /// </summary>
    public static bool EqualsIgnoringPosition(BlockMeta a, BlockMeta b) {
        if (a.blockType != b.blockType)
            return false;
        if (a.blockTypeSecondary != b.blockTypeSecondary)
            return false;
        if (a.treasure != b.treasure)
            return false;
        if (a.randomAngle != b.randomAngle)
            return false;
        if (!Mathf.Approximately(a.angle, b.angle))
            return false;
        return true;
    }


    public override string ToString (){
        return string.Format ("positionIndex: {0} - blockType: {1} - blockTypeSecondary: {2}",
                              positionIndex, blockType, blockTypeSecondary);
    }
}
