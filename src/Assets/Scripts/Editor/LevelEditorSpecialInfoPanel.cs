/*
 * Edits the doc block settings of one level through numeric detail rows and block type selectors,
 * grouped under common, healing, transformation and add-blocks parents. setPanelContext must run
 * before panelWillMoveIn, because the first panelWillMoveIn builds every widget once and then
 * copies the level's DocBlockMeta values into them. Edits flow the other way: a changed row or
 * selector turns on the build panel's save control and writes every widget's value back into the
 * stored DocBlockMeta. Block type lists are always shown as three slots, padded with
 * BlockType.none.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;

public sealed class LevelEditorSpecialInfoPanel : MonoBehaviour
{
    [Header("Header")]
    public Text headerElement;

    /// <summary>
    /// Header colors: green marks an enabled level or effect, white a disabled one.
    /// </summary>
    Color enabledColor = Color.green;
    Color disabledColor = Color.white;

    [Header("Templates")]
    public LevelEditorRowDetailItem detailItemTemplate;
    public LevelEditorBlockTypeSelector blockTypeSelectorTemplate;

    [Header("Detail Transforms")]
    public Transform commonInfoParent;
    public Transform healingInfoParent;
    public Transform transformationInfoParent;
    public Transform addBlocksInfoParent;

    [Header("Detail Headers")]
    public Text healingInfoHeader;
    public Text transformationInfoHeader;
    public Text addBlocksInfoHeader;

    /// <summary>
    /// Set by BootstrapPanel so widgets are created once; later panelWillMoveIn calls only refresh
    /// their values.
    /// </summary>
    bool bootstrapped;

    /// <summary>
    /// Each row and selector below maps to one DocBlockMeta field in both UpdatePanelUI and
    /// UpdateLevelMeta.
    /// </summary>
    LevelEditorRowDetailItem minTurnsDetail;
    LevelEditorRowDetailItem maxTurnsDetail;
    LevelEditorRowDetailItem healingWeightDetail;
    LevelEditorRowDetailItem transformationWeightDetail;
    LevelEditorRowDetailItem addBlocksWeightDetail;

    LevelEditorBlockTypeSelector healPreferredBlockType;
    LevelEditorRowDetailItem healMinBlockDetail;
    LevelEditorRowDetailItem healMaxBlockDetail;
    LevelEditorRowDetailItem healMinHPDetail;
    LevelEditorRowDetailItem healMaxHPDetail;

    /// <summary>
    /// Three selectors per list match the three padded slots from GetBlockTypeSelections.
    /// </summary>
    LevelEditorBlockTypeSelector transformationBlock1;
    LevelEditorBlockTypeSelector transformationBlock2;
    LevelEditorBlockTypeSelector transformationBlock3;
    LevelEditorRowDetailItem transformMinBlocksDetail;
    LevelEditorRowDetailItem transformMaxBlocksDetail;

    LevelEditorBlockTypeSelector addBlock1;
    LevelEditorBlockTypeSelector addBlock2;
    LevelEditorBlockTypeSelector addBlock3;
    LevelEditorRowDetailItem addMinBlocksDetail;
    LevelEditorRowDetailItem addMaxBlocksDetail;
    LevelEditorRowDetailItem addMinBlockHPDetail;
    LevelEditorRowDetailItem addMaxBlockHPDetail;

    /// <summary>
    /// Set by setPanelContext; all reads and writes of the panel go through LevelDocBlockMeta.
    /// </summary>
    LevelMeta LevelMeta;
    DocBlockMeta LevelDocBlockMeta;

    public void setPanelContext(object context)
    {
        // A context that is not a LevelMeta makes the as-cast yield null, and reading docBlockMeta
        // on the next line then throws a NullReferenceException.
        LevelMeta = context as LevelMeta;
        LevelDocBlockMeta = LevelMeta.docBlockMeta;
    }

    public void panelWillMoveIn()
    {
        // Called each time the panel is shown; bootstrapping reads LevelDocBlockMeta, so the
        // context must already be set.
        if (!bootstrapped)
        {
            BootstrapPanel();
        }

        UpdatePanelUI();
    }

    void BootstrapPanel()
    {
        // Rows are spawned with default and current value 0 and only get real values from the
        // UpdatePanelUI call that follows, while block selectors are seeded from the meta right
        // here. Steps are 1 for turns and counts, 10 for weightings and 0.1 for percentages.
        bootstrapped = true;

        // Disable templates so they're not taking up space.
        detailItemTemplate.gameObject.SetActive(false);
        // Clones are activated one by one as they are spawned.
        blockTypeSelectorTemplate.gameObject.SetActive(false);

        // Turns before visit (min/max)
        minTurnsDetail = SpawnLevelDetailItem(
            commonInfoParent,
            0,
            0,
            "TURNS BEFORE VISIT (MIN)",
            "Minimum turns before Doc visits level",
            1,
            true);

        // No check here keeps a MIN row at or below its MAX row; each row is stored as entered.
        maxTurnsDetail = SpawnLevelDetailItem(
            commonInfoParent,
            0,
            0,
            "TURNS BEFORE VISIT (MAX)",
            "Maximum turns before Doc visits level",
            1,
            true);

        // Weighting (weight of healing, transformation, adding blocks)
        healingWeightDetail = SpawnLevelDetailItem(
            commonInfoParent,
            0,
            0,
            "HEALING WEIGHTING",
            "Weight chance a visit will heal blocks",
            10,
            true);

        transformationWeightDetail = SpawnLevelDetailItem(
            commonInfoParent,
            0,
            0,
            "TRANSFORMATION WEIGHTING",
            "Weighted chance a visit will transform blocks",
            10,
            true);

        addBlocksWeightDetail = SpawnLevelDetailItem(
            commonInfoParent,
            0,
            0,
            "ADD BLOCKS WEIGHTING",
            "Weighted chance a visit will add blocks",
            10,
            true);

        // Healing Info (preferred block, %blocks to heal, % of hp to restore)
        healPreferredBlockType = SpawnBlockSelector(
            healingInfoParent,
            LevelDocBlockMeta.preferredBlock,
            "Block Type To Prefer");
        // Percentage rows step by 0.1 and allow fractions; every other row is limited to integers.
        healMinBlockDetail = SpawnLevelDetailItem(
            healingInfoParent,
            0,
            0,
            "% OF BLOCKS HEALED (MIN)",
            "Min % of blocks that will get healed",
            0.1f,
            false);

        healMaxBlockDetail = SpawnLevelDetailItem(
            healingInfoParent,
            0,
            0,
            "% OF BLOCKS HEALED (MAX)",
            "Max % of blocks that will get healed",
            0.1f,
            false);

        healMinHPDetail = SpawnLevelDetailItem(
            healingInfoParent,
            0,
            0,
            "% OF HP RESTORED (MIN)",
            "Min % of hp that will be added to healed blocks",
            0.1f,
            false);

        healMaxHPDetail = SpawnLevelDetailItem(
            healingInfoParent,
            0,
            0,
            "% OF HP RESTORED (MAX)",
            "Max % of hp that will be added to healed blocks",
            0.1f,
            false);

        // Transformation Info (must select up to 3 block types to transform to, min to transform, max to transform)
        List<BlockType> transformationBlocks = GetBlockTypeSelections(LevelDocBlockMeta.blocksToChangeTo);

        // GetBlockTypeSelections always returns three entries, so indexes 0 to 2 cannot go out of
        // range.
        transformationBlock1 = SpawnBlockSelector(
            transformationInfoParent,
            transformationBlocks[0],
            "Block Transformation (1)");

        transformationBlock2 = SpawnBlockSelector(
            transformationInfoParent,
            transformationBlocks[1],
            "Block Transformation (2)");

        transformationBlock3 = SpawnBlockSelector(
            transformationInfoParent,
            transformationBlocks[2],
            "Block Transformation (3)");

        transformMinBlocksDetail = SpawnLevelDetailItem(
            transformationInfoParent,
            0,
            0,
            "BLOCKS COUNT (MIN)",
            "Min blocks that can be transformed",
            1,
            true);

        transformMaxBlocksDetail = SpawnLevelDetailItem(
            transformationInfoParent,
            0,
            0,
            "BLOCKS COUNT (MAX)",
            "Max blocks that can be transformed",
            1,
            true);

        // Add Blocks Info (must select up to 3 block types to add, min blocks to add, max blocks to add, min hp of blocks added, max hp of blocks added)
        List<BlockType> addBlocks = GetBlockTypeSelections(LevelDocBlockMeta.blocksToAdd);

        // Add-block selectors are seeded the same way from blocksToAdd, also padded to three.
        addBlock1 = SpawnBlockSelector(
            addBlocksInfoParent,
            addBlocks[0],
            "Block To Add (1)");

        addBlock2 = SpawnBlockSelector(
            addBlocksInfoParent,
            addBlocks[1],
            "Block To Add (2)");

        addBlock3 = SpawnBlockSelector(
            addBlocksInfoParent,
            addBlocks[2],
            "Block To Add (3)");

        addMinBlocksDetail = SpawnLevelDetailItem(
            addBlocksInfoParent,
            0,
            0,
            "BLOCKS COUNT (MIN)",
            "Min blocks that can be added",
            1,
            true);

        addMaxBlocksDetail = SpawnLevelDetailItem(
            addBlocksInfoParent,
            0,
            0,
            "BLOCKS COUNT (MAX)",
            "Max blocks that can be added",
            1,
            true);

        addMinBlockHPDetail = SpawnLevelDetailItem(
            addBlocksInfoParent,
            0,
            0,
            "BLOCKS HP (MIN)",
            "Min hp of added blocks",
            1,
            true);

        addMaxBlockHPDetail = SpawnLevelDetailItem(
            addBlocksInfoParent,
            0,
            0,
            "BLOCKS HP (MAX)",
            "Max hp of added blocks",
            1,
            true);
    }

    /// <summary>
    /// Any time a detail item's value changes, this will get fired.
    /// </summary>
    /// <param name="theItem">The item that changed.</param>
    public void LevelEditorRowDetailItemDidChange(LevelEditorRowDetailItem theItem)
    {
        // Writes back all widgets rather than only theItem, then re-reads the meta so header
        // colors follow the new weightings and enabled state.
        FindObjectOfType<LevelEditorBuildPanel>().showSave(true);

        // Set level meta properties
        UpdateLevelMeta();

        // Update UI values with updated level meta.
        UpdatePanelUI();
    }

    /// <summary>
    /// Passed to every block selector in SpawnBlockSelector; unlike the row callback it does not
    /// call UpdatePanelUI, so the selectors keep their current display, including any none slot in
    /// the middle.
    /// </summary>
    void SelectorValueChanged()
    {
        FindObjectOfType<LevelEditorBuildPanel>().showSave(true);

        UpdateLevelMeta();
    }

    /// <summary>
    /// Copies DocBlockMeta into the widgets and recolors the headers.
    /// </summary>
    void UpdatePanelUI()
    {
        // Turns before visit (min/max)
        minTurnsDetail.setCurrent(LevelDocBlockMeta.minTurnsBetweenVisits);
        maxTurnsDetail.setCurrent(LevelDocBlockMeta.maxTurnsBetweenVisits);

        // Weighting (weight of healing, transformation, adding blocks)
        healingWeightDetail.setCurrent(LevelDocBlockMeta.healingEffectWeighting);
        transformationWeightDetail.setCurrent(LevelDocBlockMeta.transformEffectWeighting);
        addBlocksWeightDetail.setCurrent(LevelDocBlockMeta.addBlocksEffectWeighting);

        // Detail headers
        UpdateTextElement(
            headerElement,
            string.Format("DOC BLOCK LEVEL #{0}. (DISABLED)", LevelMeta.levelID),
            disabledColor);

        // Every header is first reset to the disabled text and color, then overwritten below; an
        // effect header turns green only when the level is enabled and that effect's weighting is
        // above 0. Example: enabled with healing 10 and transformation 0 gives a green healing
        // header and a white transformation header.
        UpdateTextElement(healingInfoHeader, "HEALING EFFECT (DISABLED)", disabledColor);
        UpdateTextElement(transformationInfoHeader, "TRANSFORMATION EFFECT (DISABLED)", disabledColor);
        UpdateTextElement(addBlocksInfoHeader, "ADD BLOCKS EFFECT (DISABLED)", disabledColor);

        // Determine color by if the level has doc block enabled.
        if (LevelDocBlockMeta.IsEnabled)
        {
            UpdateTextElement(
                headerElement,
                string.Format("DOC BLOCK LEVEL #{0}. (ENABLED)", LevelMeta.levelID),
                enabledColor);

            if (LevelDocBlockMeta.healingEffectWeighting > 0)
                UpdateTextElement(healingInfoHeader, "HEALING EFFECT (ENABLED)", enabledColor);

            if (LevelDocBlockMeta.transformEffectWeighting > 0)
                UpdateTextElement(transformationInfoHeader, "TRANSFORMATION EFFECT (ENABLED)", enabledColor);

            if (LevelDocBlockMeta.addBlocksEffectWeighting > 0)
                UpdateTextElement(addBlocksInfoHeader, "ADD BLOCKS EFFECT (ENABLED)", enabledColor);
        }

        // Healing Info (preferred block, %blocks to heal, % of hp to restore)
        healPreferredBlockType.SetSelectedBlockType(LevelDocBlockMeta.preferredBlock);
        healMinBlockDetail.setCurrent(LevelDocBlockMeta.countPercentMin);
        healMaxBlockDetail.setCurrent(LevelDocBlockMeta.countPercentMax);
        healMinHPDetail.setCurrent(LevelDocBlockMeta.hpPercentMin);
        healMaxHPDetail.setCurrent(LevelDocBlockMeta.hpPercentMax);

        // Transformation Info (must select up to 3 block types to transform to, min to transform, max to transform)
        List<BlockType> transformationBlocks = GetBlockTypeSelections(LevelDocBlockMeta.blocksToChangeTo);

        // blocksToChangeTo is compacted when saved, so a stored [A, B] fills slots 1 and 2 and
        // leaves slot 3 as none.
        transformationBlock1.SetSelectedBlockType(transformationBlocks[0]);
        transformationBlock2.SetSelectedBlockType(transformationBlocks[1]);
        transformationBlock3.SetSelectedBlockType(transformationBlocks[2]);
        transformMinBlocksDetail.setCurrent(LevelDocBlockMeta.minBlocksToTransform);
        transformMaxBlocksDetail.setCurrent(LevelDocBlockMeta.maxBlocksToTransform);

        // Add Blocks Info (must select up to 3 block types to add, min blocks to add, max blocks to add, min hp of blocks added, max hp of blocks added)
        List<BlockType> addBlocks = GetBlockTypeSelections(LevelDocBlockMeta.blocksToAdd);

        addBlock1.SetSelectedBlockType(addBlocks[0]);
        addBlock2.SetSelectedBlockType(addBlocks[1]);
        addBlock3.SetSelectedBlockType(addBlocks[2]);
        addMinBlocksDetail.setCurrent(LevelDocBlockMeta.minBlocksToAdd);
        addMaxBlocksDetail.setCurrent(LevelDocBlockMeta.maxBlocksToAdd);
        addMinBlockHPDetail.setCurrent(LevelDocBlockMeta.minBlockHP);
        addMaxBlockHPDetail.setCurrent(LevelDocBlockMeta.maxBlockHP);
    }

    /// <summary>
    /// Integer fields take currentValue cast to int, which truncates toward zero, so 2.9 becomes 2;
    /// the percentage fields keep the float.
    /// </summary>
    void UpdateLevelMeta()
    {
        LevelDocBlockMeta.minTurnsBetweenVisits = (int)minTurnsDetail.currentValue;
        LevelDocBlockMeta.maxTurnsBetweenVisits = (int)maxTurnsDetail.currentValue;
        LevelDocBlockMeta.healingEffectWeighting = (int)healingWeightDetail.currentValue;
        LevelDocBlockMeta.transformEffectWeighting = (int)transformationWeightDetail.currentValue;
        LevelDocBlockMeta.addBlocksEffectWeighting = (int)addBlocksWeightDetail.currentValue;

        // The heal preference is a single selector and is not padded or compacted like the lists
        // below.
        LevelDocBlockMeta.preferredBlock = healPreferredBlockType.CurrentValue;
        LevelDocBlockMeta.countPercentMin = healMinBlockDetail.currentValue;
        LevelDocBlockMeta.countPercentMax = healMaxBlockDetail.currentValue;
        LevelDocBlockMeta.hpPercentMin = healMinHPDetail.currentValue;
        LevelDocBlockMeta.hpPercentMax = healMaxHPDetail.currentValue;

        // Transformation must always have 3 entries (in case we update which entry is changed later).
        // So always add 3, and remove "none" entries if necessary.
        LevelDocBlockMeta.blocksToChangeTo.Clear();
        LevelDocBlockMeta.blocksToChangeTo.Add(transformationBlock1.CurrentValue);
        LevelDocBlockMeta.blocksToChangeTo.Add(transformationBlock2.CurrentValue);
        LevelDocBlockMeta.blocksToChangeTo.Add(transformationBlock3.CurrentValue);
        // Example: selectors showing (A, none, B) store [A, B]; on the next UpdatePanelUI they
        // show (A, B, none), so B moves up a slot.
        LevelDocBlockMeta.blocksToChangeTo.RemoveAll(blockType => blockType == BlockType.none);

        LevelDocBlockMeta.minBlocksToTransform = (int)transformMinBlocksDetail.currentValue;
        LevelDocBlockMeta.maxBlocksToTransform = (int)transformMaxBlocksDetail.currentValue;

        // Add blocks must always have 3 entries (in case we update which entry is changed later).
        // So always add 3, and remove "none" entries if necessary.
        LevelDocBlockMeta.blocksToAdd.Clear();
        LevelDocBlockMeta.blocksToAdd.Add(addBlock1.CurrentValue);
        LevelDocBlockMeta.blocksToAdd.Add(addBlock2.CurrentValue);
        LevelDocBlockMeta.blocksToAdd.Add(addBlock3.CurrentValue);
        // Same compaction; three none selections store an empty list.
        LevelDocBlockMeta.blocksToAdd.RemoveAll(blockType => blockType == BlockType.none);

        LevelDocBlockMeta.minBlocksToAdd = (int)addMinBlocksDetail.currentValue;
        LevelDocBlockMeta.maxBlocksToAdd = (int)addMaxBlocksDetail.currentValue;
        LevelDocBlockMeta.minBlockHP = (int)addMinBlockHPDetail.currentValue;
        LevelDocBlockMeta.maxBlockHP = (int)addMaxBlockHPDetail.currentValue;
    }

    /// <summary>
    /// Clones the row template under parent keeping its local layout, activates the clone because
    /// the template was deactivated in BootstrapPanel, then sets title, description, step and
    /// integer mode; this class always passes 0 for defaultVal and current.
    /// </summary>
    LevelEditorRowDetailItem SpawnLevelDetailItem(Transform parent, float defaultVal, float current, string itemTitle,
        string itemDescription, float increment, bool onlyIntegers)
    {
        if (this.transform == null)
        {
            MDebug.LogError("Could not find parent when spawning detail item " + itemTitle);
        }

        // The generic Instantiate returns the component on the clone, so no GetComponent lookup is
        // needed.
        LevelEditorRowDetailItem ricd = Instantiate<LevelEditorRowDetailItem>(detailItemTemplate, parent, false);
        ricd.gameObject.SetActive(true);
        ricd.reset(defaultVal, current, itemTitle, itemDescription, increment);
        ricd.setOnlyIntegers(onlyIntegers);
        ricd.doNotifyChanges = false;

        return ricd;
    }

    LevelEditorBlockTypeSelector SpawnBlockSelector(Transform parent, BlockType currentValue, string itemTitle)
    {
        // Cloned the same way as rows, with SelectorValueChanged wired as the change callback.
        LevelEditorBlockTypeSelector blockSelector = Instantiate(blockTypeSelectorTemplate, parent, false);
        blockSelector.gameObject.SetActive(true);

        blockSelector.Configure(currentValue, itemTitle, SelectorValueChanged);
        return blockSelector;
    }

    List<BlockType> GetBlockTypeSelections(List<BlockType> blocks)
    {
        // Returns exactly three block types, the first three of blocks padded with BlockType.none.
        // Example: [A] gives [A, none, none], an empty list gives three none, and any fourth entry
        // is dropped.
        List<BlockType> toReturn = new List<BlockType>();
        toReturn.Add(blocks.Count > 0 ? blocks[0] : BlockType.none);
        toReturn.Add(blocks.Count > 1 ? blocks[1] : BlockType.none);
        toReturn.Add(blocks.Count > 2 ? blocks[2] : BlockType.none);

        return toReturn;
    }

    void UpdateTextElement(Text target, string text, Color color)
    {
        target.text = text;
        target.color = color;
    }
}
