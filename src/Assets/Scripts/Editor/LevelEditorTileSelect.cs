/*
 * Builds a palette of editor blocks cloned from the firstBlock template, plus one display block
 * that mirrors the current selection. generateGrid runs only once: it clears both holders, adds a
 * plain block, a procedural block and one block per icon of the block icon prefab, then creates
 * the display block. Pressing a block copies its tile onto the display block and its description
 * into the name label. selectedBlock returns the display block, so it is null until generateGrid
 * has run.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class LevelEditorTileSelect : SingletonMono<LevelEditorTileSelect>
{

    public Transform tileGridHolder;

    public LevelEditorBlockPlace firstBlock;

    public Transform displayTileHolder;
    public Text displayBlockName;

    /// <summary>
    /// Tile index given to each icon block; because generateGrid runs once, it counts 0 to
    /// iconCount - 1.
    /// </summary>
    private int tileIndex = 0;

    private LevelEditorBlockPlace displayBlock;

    private bool gridWasGenerated;

    public LevelEditorBlockPlace selectedBlock()
    {
        return displayBlock;
    }

    void clearGrid()
    {
        // The template is moved under this object while the grid holder's children are destroyed,
        // so it survives, then moved back.
        firstBlock.transform.SetParent(transform);
        tileGridHolder.DestroyChildren(true);
        firstBlock.transform.SetParent(tileGridHolder);
        displayTileHolder.DestroyChildren(true);

    }
    public void generateGrid()
    {
        // Don't build the grid twice.
        if (gridWasGenerated)
            return;
        gridWasGenerated = true;

        this.clearGrid();

        // The first two clones get no tile index; the second is flagged procedural.
        LevelEditorBlockPlace blockInstance = nextBlock();

        blockInstance.setPosition(0,0);
        blockInstance.attachIconControllers();

        LevelEditorBlockPlace proceduralBlockInstance = nextBlock();

        proceduralBlockInstance.setPosition(0, 0);
        proceduralBlockInstance.attachIconControllers();
        proceduralBlockInstance.setProcedural(true);


        LevelEditorBlockIconController iconPrefab = LevelEditorController.blockIconPrefab();

        int iconCount = iconPrefab.iconCount();

        for(int iconIndex = 0; iconIndex < iconCount;iconIndex++ )
        {
            LevelEditorBlockPlace blockInstance2 = nextBlock();

            blockInstance2.setPosition(iconIndex,0);
            blockInstance2.attachIconControllers();
            blockInstance2.setTileAtIndex(tileIndex);

            tileIndex++;
        }

        // nextBlock has already hidden the template, so this clone starts inactive and must be
        // activated.
        GameObject displayTileObject = Instantiate<GameObject>(firstBlock.gameObject, displayTileHolder, false);

        displayBlock = displayTileObject.GetComponent<LevelEditorBlockPlace>();

        displayTileObject.SetActive(true);
        displayTileObject.transform.localPosition = Vector3.zero;

        displayBlock.setPosition(0, 0);
        displayBlock.attachIconControllers();

        // make the display match the holder
        RectTransform holderTransform = displayTileHolder.GetComponent<RectTransform>();
        RectTransform displayTransform = displayBlock.GetComponent<RectTransform>();

        // All four edges use the holder's width, so the display becomes a square as wide as the
        // holder.
        displayTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, holderTransform.rect.size.x);
        displayTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, holderTransform.rect.size.x);
        displayTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, 0, holderTransform.rect.size.x);
        displayTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, holderTransform.rect.size.x);

        displayBlockName.text = displayBlock.description();
    }

    LevelEditorBlockPlace nextBlock()
    {
        // The template is hidden after the first clone so it never shows as a palette entry; each
        // clone is activated explicitly because later clones copy the template's inactive state.
        GameObject blockObject = Instantiate<GameObject>(firstBlock.gameObject, tileGridHolder, false);

        firstBlock.gameObject.SetActive(false);

        blockObject.SetActive(true);

        LevelEditorBlockPlace blockInstance = blockObject.GetComponent<LevelEditorBlockPlace>();

        return blockInstance;
    }

    public void blockPressed(LevelEditorBlockPlace theBlock)
    {
        MDebug.LogGreen("BLOCK WAS SELECTED! " + theBlock.description());

        selectBlock(theBlock);
    }

    public void selectBlock(LevelEditorBlockPlace theBlock)
    {
        displayBlock.setTile(theBlock);

        displayBlockName.text = theBlock.description();
    }

}
