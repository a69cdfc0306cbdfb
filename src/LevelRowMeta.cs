/*
 * One row of a level set, holding the IDs of the block set, count, position and specific-row
 * definitions it uses, plus ball and HP tuning values; ProceduralBlockRowMeta resolves the IDs.
 */
using System;

[Serializable]
public sealed class LevelRowMeta
{
    public string itemID;
    public int rowIndex;

    public string blockSetID;
    public string secondaryBlockSetID;
    public string blockCountID;
    public string blockPositionsID;
    public string specificRowID;

    public float ballCounter;
    public float blobSpacing;

    public float regularHPFactor = 1f;
    public float hardHPFactor = 2f;
    public float vhardHPFactor = 3f;
    public float blobHPFactor = 0.5f;

    public bool isSpecificRow()
    {
        return !string.IsNullOrEmpty(specificRowID);
    }

    public bool shouldTryToAddBall()
    {
        // Only procedural rows with a positive ballCounter try to add a ball.
        return !isSpecificRow() && ballCounter > 0f;
    }
}
