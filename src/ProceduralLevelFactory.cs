/*
 * Builds a block-breaker level from row definitions and then runs its rows. Rows are presented
 * onto the playfield, blocks are moved, queried, replaced, shuffled and returned to the pool.
 * resetLevel loads the level's row list and resets state, buildAllRows turns each row into pooled
 * blocks held hidden in a RowClearChecker, and presentRow/removeTopRow move those checkers between
 * the to-come and active lists. The block pool, the two checker lists, the flat levelSetIDs list
 * and rowsPresented are shared by nearly every method. A block's grid row and its checker are
 * linked by rowIndex = rowsPresented - rowInPlayfield.
 */
using System;
using MightyUtils;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

/// <summary>
/// Requires a ProceduralBlockPool on the same GameObject, and bootstrap must run before any other
/// call, because blockPool is only assigned there.
/// </summary>
public sealed class ProceduralLevelFactory : MonoBehaviour 
{
    /// <summary>
    /// Filters the Physics2D overlap queries in blockAtPositionUsingPhysics and
    /// doesPositionContainBlock, so only colliders on these layers count as blocks.
    /// </summary>
    public LayerMask blockLayerMask;
    /// <summary>
    /// Count of rows pushed onto the playfield, including padding rows added after the level ran
    /// out. It rises with presentRow and falls with removeTopRow, and blocks with rowIndex below it
    /// are treated as on screen by the movement methods.
    /// </summary>
    public int rowsPresented;
    #region Private Vars
    ProceduralBlockPool blockPool;
    /// <summary>
    /// Holds the row, block set, count and position data that rows are generated from; the factory
    /// forwards every row lookup and editor update to it.
    /// </summary>
    ProceduralBlockRowMeta blockRowControl = new ProceduralBlockRowMeta();
    /// <summary>
    /// Checkers for rows already presented, in presentation order, so a block's rowIndex is its
    /// position in this list; removeTopRow takes from the end.
    /// </summary>
    List<RowClearChecker> rowClearCheckersActive = new List<RowClearChecker>(32);
    /// <summary>
    /// Checkers for built rows not yet shown. The front entry is the next row presentRow will
    /// reveal, and removeTopRow puts a withdrawn row back at the front.
    /// </summary>
    List<RowClearChecker> rowClearCheckersToCome = new List<RowClearChecker>(32);
    /// <summary>
    /// One BlockMeta per distinct block setup built so far (position ignored). Random secondary
    /// types, delayed blocks and GetSecondaryBlockType draw from it, so it must already be filled
    /// when those run.
    /// </summary>
    List<BlockMeta> uniqueBlocksInLevel = new List<BlockMeta>(16);
    /// <summary>
    /// Fractional ball drop progress carried from row to row; buildRowMeta places a ball crate each
    /// time it reaches 1.
    /// </summary>
    float ballCounter;
    /// <summary>
    /// Rows since the last blob or ooze appeared; buildRowMeta compares it with the row's
    /// blobSpacing to decide whether blob placement rules are ignored.
    /// </summary>
    float blobCounter;
    /// <summary>
    /// Upper bound on how many rows are built and presented; set from the level controller in
    /// resetLevel or from the row count in buildLevelInEditor.
    /// </summary>
    int rowTotalForSuccess;
    /// <summary>
    /// Fetched in resetFactory; supplies the ball drop adjust, extra block rate and HP adjust. When
    /// null, buildRowMeta and hitPointsForBlock use neutral values.
    /// </summary>
    PlayerDifficultyMeta difficultyMeta;
    /// <summary>
    /// Padding rows presented after the level's rows ran out. removeTopRow takes these back first,
    /// before moving any real row out of the active list.
    /// </summary>
    int emptyEndRows;
    /// <summary>
    /// Added to the row number in every HP calculation for this level's blocks.
    /// </summary>
    int levelBaseHPOffset;
    /// <summary>
    /// Fractional extra block progress; each time it reaches 1, one extra block is requested for a
    /// row.
    /// </summary>
    float extraBlockCount;
    #endregion
    #region Global Vars
    /// <summary>
    /// World distance between neighbouring grid cells, used for every grid to world conversion and
    /// for the physics box size.
    /// </summary>
    public readonly float blockSize = 2.55f;
    /// <summary>
    /// World position of grid cell (0, 0). Column x moves right by blockSize and row y moves down
    /// by blockSize from here.
    /// </summary>
    public Vector3 zeroPosition = new Vector3(0f, 10.2f, 0f);
    public string currentLevelID = "1";
    [Header("Animation")]
    public float rowAdvanceTime = .35f;
    public float finalRowAdvanceTime = .65f;
    /// <summary>
    /// Running delay for the staggered last-row animation. The public prepareAdvance resets it, and
    /// advanceLastRow adds advanceDelayTime for each block it schedules.
    /// </summary>
    float advanceDelay;
    const float advanceDelayTime = .1f;
    #endregion
    [Header("Error Handling")]
    public int shufflerLoopAttemptsBeforeBailing = 30;

    public ProceduralLevelFactory()
    {
    }

    #region Setup
    /// <summary>
    /// Pool setup must come first because every build and query path goes through blockPool.
    /// </summary>
    public void bootstrap()
    {
        blockPool = GetComponent<ProceduralBlockPool>();
        blockPool.bootstrap();

        blockRowControl.bootstrap();
    }

    /// <summary>
    /// Puts the factory back to an empty, unpresented state while keeping the loaded levelSetIDs,
    /// so buildAllRows can run right after. Blocks held by both checker lists go back to the pool
    /// before the pool returns everything else.
    /// </summary>
    public void resetFactory()
    {
        ballCounter = 0f;
        blobCounter = 0f;
        extraBlockCount = 0;
        rowsPresented = 0;
        emptyEndRows = 0;
        // Posts the new row count, which is zero at this point, so listeners see the reset.
        rowCountChange();
        resetRowClearCheckers();

        blockPool.returnEverythingToPool();
        uniqueBlocksInLevel.Clear();
        // Taken fresh here so difficulty changes apply from the next build onward.
        difficultyMeta = DifficultyController.currentDifficultyInformation();
        destroyedBlockList.Clear();
    }

    /// <summary>
    /// Returns every block that either checker list still holds, then empties both lists. Without
    /// this, stale checkers would keep pointing at pooled blocks that get reused.
    /// </summary>
    void resetRowClearCheckers()
    {
        for (int ii = 0; ii < rowClearCheckersActive.Count; ii++)
        {
            RowClearChecker checker = rowClearCheckersActive[ii];
            for (int jj = 0; jj < checker.activeBlocks.Count; jj++)
            {
                blockPool.returnToPool(checker.activeBlocks[jj]);
            }
        }
        rowClearCheckersActive.Clear();

        for (int ii = 0; ii < rowClearCheckersToCome.Count; ii++)
        {
            RowClearChecker checker = rowClearCheckersToCome[ii];
            for (int jj = 0; jj < checker.activeBlocks.Count; jj++)
            {
                blockPool.returnToPool(checker.activeBlocks[jj]);
            }
        }
        rowClearCheckersToCome.Clear();
    }

     /// <summary>
     /// Loads the level's rows into levelSetIDs in set order, sets the success row total and
     /// tileset, then resets the factory. buildAllRows is the expected next call. resetFactory
     /// comes last, so the level sets it leaves intact are the ones just loaded.
     /// </summary>
     public void resetLevel(LevelMeta theLevel)
    {
        currentLevelID = theLevel.itemID;
        levelBaseHPOffset = theLevel.baseHPOffset;

        clearLevelSets();

        for (int ii = 0; ii < theLevel.levelSets.Count; ii++)
        {
            addLevelSet(theLevel.levelSets[ii]);
        }
        rowTotalForSuccess = SingletonMono<LevelController>.instance.totalMovesForLevel(theLevel);

        TilesetController.setTileset(theLevel);
        TilesetController.setTheme(theLevel);

        resetFactory();
    }

    /// <summary>
    /// Estimates a score floor by summing the HP every solid block in the listed sets would get,
    /// without creating any blocks. Each row uses its 0-based index as the row count, and no
    /// difficulty adjust is passed. It runs buildRowMeta, so the ball, blob and extra block
    /// counters move. It also clears levelSetIDs at both ends, so a loaded level must be loaded
    /// again with resetLevel before building.
    /// </summary>
    public int calculateMinimumLevelScore(List<string> levelSetList, int hpOffset)
    {
        clearLevelSets();

        for (int ii = 0; ii < levelSetList.Count; ii++)
        {
            addLevelSet(levelSetList[ii]);
        }

        int totalRows = levelSetIDs.Count;
        int lowestScoreSoFar = 0;
        for (int ii = 0; ii < totalRows; ii++)
        {
            string levelID = levelSetIDs[ii].levelID;
            int setRow = levelSetIDs[ii].setRow;

            LevelRowMeta levelRow = blockRowControl.levelRowFor(levelID, setRow);

            List<BlockMeta> blockTypes = buildRowMeta(levelRow);

            for (int jj = 0; jj < blockTypes.Count; jj++)
            {
                BlockMeta blockType = blockTypes[jj];

                if (!BlockController.blockTypeIsSolid(blockType.blockType))
                {
                    continue;
                }

                int hp = hitPointsForBlock(ii, hpOffset, blockType.blockType, levelRow);

                lowestScoreSoFar += hp;

                // A jelly with a secondary type counts its HP twice. Scatter and pinata blocks add
                // a random bonus from a fifth or a half of their HP, so repeated calls can give
                // different totals unless MightyRandom is seeded. Example: a scatter block with hp
                // 12 gives scatterValue max(12/5, 1) = 2, times a random multiplier.
                if (blockType.blockType == BlockType.jelly && blockType.blockTypeSecondary != BlockType.none)
                {
                    lowestScoreSoFar += hp;
                }
                else if (blockType.blockType == BlockType.scatter)
                {
                    int scatterValue = Mathf.Max(hp / 5, 1);
                    lowestScoreSoFar += scatterValue * MightyRandom.Range(1, 5);
                }
                else if(blockType.blockType == BlockType.pinata)
                {
                    int pinataValue = Mathf.Max(hp / 2, 1);

                    lowestScoreSoFar += pinataValue * MightyRandom.Range(1, 5);
                }
            }
        }
        clearLevelSets();
        return lowestScoreSoFar;
    }

    /// <summary>
    /// Diagnostic pass over the active blocks. It keys each block by "row,column" and logs an error
    /// each time a key is seen again. Example: a third block at "4,1" logs all three types recorded
    /// there.
    /// </summary>
    public void checkForDoubleUpBlocks()
    {
        int totalBlocks = blockPool.activeBlocks.Count;

        Dictionary<string, bool> takenPositions = new Dictionary<string, bool>();
        Dictionary<string, List<BlockType>> myBlockPositions = new Dictionary<string, List<BlockType>>();
        for (int ii = 0; ii < totalBlocks; ii++)
        {
            string keyName = blockPool.activeBlocks[ii].rowInPlayfield + "," + blockPool.activeBlocks[ii].liveColumn;

            if (!myBlockPositions.ContainsKey(keyName))
            {
                myBlockPositions[keyName] = new List<BlockType>();
            }
            myBlockPositions[keyName].Add(blockPool.activeBlocks[ii].blockType);


            if (takenPositions.TryGetValue(keyName, out bool posItem))
            {
                string message = $"[DOUBLE BLOCK] double block at '{keyName}' in level '{currentLevelID}'";
                foreach(BlockType blockType in myBlockPositions[keyName])
                {
                    message += $" BlockType: {blockType}";
                }
                
                MDebug.LogError(message);
            }
            takenPositions[keyName] = true;
        }
    }
    #endregion

    #region Row Meta / Level Data
    /// <summary>
    /// Seeding MightyRandom before building and clearing it afterwards makes the same seed produce
    /// the same layout. The string overload below does the same.
    /// </summary>
    public void buildAllRows(ulong seed)
    {
        MightyRandom.Init(seed);

        buildAllRows();

        MightyRandom.Clear();
    }

    public void buildAllRows(string seed)
    {
        MightyRandom.Init(seed);

        buildAllRows();

        MightyRandom.Clear();
    }

    /// <summary>
    /// Metas whose secondary type must be picked from the level's full block variety; they are
    /// collected during row building and built only after every row exists.
    /// </summary>
    readonly List<BlockMeta> blocksToDelayBuilding = new List<BlockMeta>(16);
    /// <summary>
    /// Builds up to min(rowTotalForSuccess, levelSetIDs.Count) rows in order. Each row's checker is
    /// queued before its blocks are built, so each checker's position in rowClearCheckersToCome
    /// equals the row index. buildBlock relies on this when it finds the checker for a delayed
    /// block. Every built row is hidden and deactivated until presentRow reveals it.
    /// </summary>
    public void buildAllRows()
    {
        MDebug.LogBlue("[ProceduralLevelFactory] buildAllRows()");

        blockRowControl.resetDropRates();
        blocksToDelayBuilding.Clear();

        ballCounter = 0f;
        blobCounter = 0f;
        extraBlockCount = 0;

        // Example: 40 success rows with 35 loaded set rows builds 35; the remaining presentRow
        // calls then count as empty end rows.
        int totalItems = Mathf.Min(rowTotalForSuccess, levelSetIDs.Count);
        for (int ii = 0; ii < totalItems; ii++)
        {
            string levelID = levelSetIDs[ii].levelID;
            int setRow = levelSetIDs[ii].setRow;

            RowClearChecker checker = new RowClearChecker();
            rowClearCheckersToCome.Add(checker);
            buildRow(ii, levelID, setRow, checker);

            checker.showHideBlocks(false);
            blockPool.deactivateBlocks(checker.activeBlocks);
        }

        // Runs only after all rows are built, so uniqueBlocksInLevel holds every block setup of
        // the level when random secondaries are drawn.
        buildDelayedBlocks();

        // Objective adjustment failures are logged instead of thrown, so the built rows stay
        // usable even if the objective count comes out wrong.
        try
        {
            addOrRemoveObjectivesFromLevel();
        }
        catch(Exception e)
        {
            MDebug.LogError($"[ProceduralLevelFactory] Failed to add all the objectives to level. Got exception: {(e != null ? e.Message : "null")}");
        }
    }

    /// <summary>
    /// Completes each delayed meta with a random setup from uniqueBlocksInLevel. Jelly, polymorph
    /// and knock keep their primary type and get an allowed secondary; polymorph also refuses the
    /// level's objective type. Any other delayed meta has its primary type replaced. The drawn
    /// setup's treasure and angles are then copied. The blocks are built hidden, with row data
    /// looked up from blockMeta.rowIndex.
    /// </summary>
    void buildDelayedBlocks()
    {
        BlockType objectiveBlockType = SingletonMono<PlaytimeOverseer>.instance.objectiveBlockTypeForCurrentLevel();

        for (int ii = 0; ii < blocksToDelayBuilding.Count; ii++)
        {
            BlockMeta delayedMeta = blocksToDelayBuilding[ii];
            BlockMeta newBlockType = uniqueBlocksInLevel.PickRandom();

            int loopCount = 0;
             if (delayedMeta.blockType == BlockType.jelly)
            {
                while (!BlockController.blockTypeIsAllowedForJelly(newBlockType.blockType))
                {
                    newBlockType = uniqueBlocksInLevel.PickRandom();

                    // The redraw loop gives up on the 101st failed draw (loopCount goes 0 to 100)
                    // and falls back to a plain square with no treasure, so a level with no
                    // allowed type cannot hang here.
                    if(loopCount++ > 99)
                    {
                        newBlockType.blockType = BlockType.square;
                        newBlockType.treasure = BlockTreasureType.none;
                        break;
                    }
                }
                delayedMeta.blockTypeSecondary = newBlockType.blockType;
            }
            else if (delayedMeta.blockType == BlockType.polymorph)
            {
                while (!BlockController.blockTypeIsAllowedForPolymorph(newBlockType.blockType) || newBlockType.blockType == objectiveBlockType)
                {
                    newBlockType = uniqueBlocksInLevel.PickRandom();

                    if (loopCount++ > 99)
                    {
                        newBlockType.blockType = BlockType.square;
                        newBlockType.treasure = BlockTreasureType.none;
                        break;
                    }
                }
                delayedMeta.blockTypeSecondary = newBlockType.blockType;
            }
            else if (delayedMeta.blockType == BlockType.knock)
            {
                while (!BlockController.blockTypeIsAllowedForKnockBlocks(newBlockType.blockType))
                {
                    newBlockType = uniqueBlocksInLevel.PickRandom();

                    if (loopCount++ > 99)
                    {
                        newBlockType.blockType = BlockType.square;
                        newBlockType.treasure = BlockTreasureType.none;
                        break;
                    }
                }
                delayedMeta.blockTypeSecondary = newBlockType.blockType;
            }
            else
            {
                delayedMeta.blockType = newBlockType.blockType;
            }

            delayedMeta.treasure = newBlockType.treasure;
            delayedMeta.randomAngle = newBlockType.randomAngle;
            delayedMeta.angle = newBlockType.angle;

            buildBlock(delayedMeta, deactivateBlockOnCreation: true);
        }
    }

    /// <summary>
    /// Brings the number of objective blocks in the unpresented rows to the level's objectiveCount.
    /// Jellies whose secondary is the objective type count as objectives. Example: objectiveCount
    /// 10 with 7 found adds 3; with 12 found it removes 2. Nothing happens in levels without an
    /// objective mode.
    /// </summary>
    void addOrRemoveObjectivesFromLevel()
    {
        LevelMeta levelMeta = SingletonMono<PlaytimeOverseer>.instance.currentLevel();

        if (levelMeta.objectiveMode == LevelObjectiveMode.none)
        {
            return;
        }

        BlockType objectiveBlockType = SingletonMono<PlaytimeOverseer>.instance.objectiveBlockTypeForCurrentLevel();
        
        int objectiveBlocksInLevel = 0;
        for(int ii = 0; ii < blockPool.blocksToCome.Count; ii++)
        {
            BlockLayout blockLayout = blockPool.blocksToCome[ii];
            if(isBlockValidForObjectiveType(blockLayout, objectiveBlockType))
            {
                objectiveBlocksInLevel++;
            }
        }

        int objectivesToAdd = levelMeta.objectiveCount - objectiveBlocksInLevel;
        if(objectivesToAdd > 0)
        {
            addObjectivesToLevel(objectivesToAdd);
        }
        else if(objectivesToAdd < 0)
        {
            removeObjectivesFromLevel(-objectivesToAdd);
        }
    }

    /// <summary>
    /// Adds objectives to random unpresented rows. Row picks are rolled up front into a temporary
    /// NativeArray, which is disposed at the end of this call after any recursive call returns. A
    /// pick can fail because the row is empty, the chosen block is already an objective, or the
    /// replacement comes back without a layout. Failed picks are retried by recursion while some
    /// row still has a non-treasure, non-objective block.
    /// </summary>
    void addObjectivesToLevel(int objectivesToAdd)
    {
        BlockType objectiveBlockType = SingletonMono<PlaytimeOverseer>.instance.objectiveBlockTypeForCurrentLevel();
        BlockTreasureType objectiveBlockTreasureType = SingletonMono<PlaytimeOverseer>.instance.objectiveBlockTreasureTypeForCurrentLevel();

        var random = new NativeArray<int>(objectivesToAdd, Allocator.Temp);
        for (int ii = 0; ii < objectivesToAdd; ii++)
        {
            random[ii] = MightyRandom.Range(0, rowClearCheckersToCome.Count);
        }

        int countObjectivesAdded = 0;
        for(int ii = 0; ii < objectivesToAdd; ii++)
        { 
            int randomRow = random[ii];
            List<BlockLayout> activeBlocks = rowClearCheckersToCome[randomRow].activeBlocks;

            if (activeBlocks is null || activeBlocks.Count == 0)
            {
                continue;
            }

            // Prefers a block with no treasure so existing loot is not overwritten. In a row of
            // one block, index 0 is used regardless of its treasure.
            int notLootIndex = indexOfNotLoot(activeBlocks);
            BlockLayout blockLayout = activeBlocks[notLootIndex];

            if (isBlockValidForObjectiveType(blockLayout, objectiveBlockType))
            {
                continue;
            }
            else if (blockLayout.blockType == BlockType.jelly)
            {
                blockLayout.controller.changeSecondaryType(objectiveBlockType);
                countObjectivesAdded++;
            }
            else
            {
                // The replacement is hidden and deactivated at once because its row has not been
                // presented; presentRow activates it later with the rest of the row.
                BlockController replacement = replaceBlock(blockLayout.controller, objectiveBlockType, objectiveBlockTreasureType);
                
                if (replacement != null && replacement.layout != null)
                {
                    replacement.layout.gameObject.SetActive(false);
                    blockPool.deactivateBlock(replacement.layout);
                    countObjectivesAdded++;
                }
            }
        }

        // Guards the recursion below: the retry only happens while at least one unpresented block
        // could still be converted, which keeps the recursion from looping on a level with no
        // room.
        bool anyRowCanTakeAnObjective = rowClearCheckersToCome.Exists(row => row.activeBlocks != null && row.activeBlocks.Exists(block => block.controller.treasure.treasureType() == BlockTreasureType.none && !isBlockValidForObjectiveType(block, objectiveBlockType)));
        if (countObjectivesAdded < objectivesToAdd && anyRowCanTakeAnObjective)
        {
            addObjectivesToLevel(objectivesToAdd - countObjectivesAdded);
        }
        
        random.Dispose();
    }

    /// <summary>
    /// Removes objectives from the unpresented rows in row order, converting only every other
    /// objective found. skipFirstObjective flips after each objective and carries across rows, so
    /// the first is kept, the second converted, and so on. Example: objectives A, B, C, D and 2 to
    /// remove converts B and D. A pass that removes nothing ends the recursion, so an unreachable
    /// target cannot loop.
    /// </summary>
    void removeObjectivesFromLevel(int objectivesToRemove)
    {
        BlockType objectiveBlockType = SingletonMono<PlaytimeOverseer>.instance.objectiveBlockTypeForCurrentLevel();

        int countObjectivesRemoved = 0;
        bool skipFirstObjective = false;
        for(int ii = 0; ii < rowClearCheckersToCome.Count; ii++)
        {
            List<BlockLayout> activeBlocks = rowClearCheckersToCome[ii].activeBlocks;

            if(activeBlocks is null || activeBlocks.Count == 0)
            {
                continue;
            }

            for(int jj = 0; jj < activeBlocks.Count; jj++)
            {
                if (!isBlockValidForObjectiveType(activeBlocks[jj], objectiveBlockType))
                {
                    continue;
                }

                if(skipFirstObjective)
                {
                    // A jelly loses its objective status by clearing its secondary type; other
                    // blocks become plain squares with no treasure, hidden and deactivated like
                    // the rest of their unpresented row.
                    if (activeBlocks[jj].blockType == BlockType.jelly)
                    {
                        activeBlocks[jj].controller.changeSecondaryType(BlockType.none);
                        countObjectivesRemoved++;
                        if(countObjectivesRemoved >= objectivesToRemove)
                        {
                            return;
                        }
                    }
                    else
                    {
                        BlockController replacement = replaceBlock(activeBlocks[jj].controller, BlockType.square, BlockTreasureType.none);

                        if (replacement != null && replacement.layout != null)
                        {
                            replacement.layout.gameObject.SetActive(false);
                            blockPool.deactivateBlock(replacement.layout);
                            countObjectivesRemoved++;
                            if (countObjectivesRemoved >= objectivesToRemove)
                            {
                                return;
                            }
                        }
                    }
                }
                skipFirstObjective = !skipFirstObjective;
            }
        }

        if (countObjectivesRemoved > 0 && countObjectivesRemoved < objectivesToRemove)
        {
            removeObjectivesFromLevel(objectivesToRemove - countObjectivesRemoved);
        }
    }
    /// <summary>
    /// A block counts toward the objective when its own type matches, or when it is a jelly whose
    /// secondary type matches.
    /// </summary>
    bool isBlockValidForObjectiveType(BlockLayout blockLayout, BlockType objectiveBlockType)
    {
        if (blockLayout.blockType == objectiveBlockType)
        {
            return true;
        }

        if (blockLayout.blockType == BlockType.jelly && blockLayout.controller.secondaryBlockType == objectiveBlockType)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// This method and the similar update, clear and remove methods below ignore null input and
    /// otherwise pass the change straight to blockRowControl, so later builds use the edited row
    /// data.
    /// </summary>
    public void updateLevelRow(LevelRowMeta newMeta)
    {
        if (newMeta == null) { return; }
        blockRowControl.updateLevelRow(newMeta);
    }

    public void clearLevelSet(string levelSetID)
    {
        if (levelSetID == null) { return; }
        blockRowControl.clearLevelSet(levelSetID);
    }

    public void removeLevelRow(LevelRowMeta metaToRemove)
    {
        if (metaToRemove == null) { return; }
        blockRowControl.removeLevelRow(metaToRemove);
    }

    public void updateBlockSet(BlockSetMeta newMeta)
    {
        if (newMeta == null) { return; }
        blockRowControl.updateBlockSet(newMeta);
    }

    public void updateSecondaryBlockSet(BlockSetMeta newMeta)
    {
        if (newMeta == null) { return; }
        blockRowControl.updateBlockSet(newMeta);
    }

    public void updateBlockCount(BlockCountMeta newMeta)
    {
        if (newMeta == null) { return; }
        blockRowControl.updateBlockCount(newMeta);
    }

    public void updateBlockPosition(BlockPositionsMeta newMeta)
    {
        if (newMeta == null) { return; }
        blockRowControl.updateBlockPosition(newMeta);
    }

    public void updateSpecificRow(SpecificRowMeta newMeta)
    {
        if (newMeta == null) { return; }
        blockRowControl.updateSpecificRow(newMeta);
    }

    /// <summary>
    /// Editor preview: returns the block metas for every row of one set without creating blocks. It
    /// calls resetFactory, which returns all pooled blocks and empties both checker lists, and it
    /// overwrites rowTotalForSuccess. A null name returns an empty list.
    /// </summary>
    public List<List<BlockMeta>> buildLevelInEditor(string levelName)
    {
        var toReturn = new List<List<BlockMeta>>();
        if (levelName == null) { return toReturn; }

        rowTotalForSuccess = blockRowControl.totalRowsForLevel(levelName);

        resetFactory();

        for (int ii = 0; ii < rowTotalForSuccess; ii++)
        {
            LevelRowMeta row = blockRowControl.levelRowFor(levelName, ii);
            List<BlockMeta> theList = buildRowMeta(row);
            toReturn.Add(theList);
        }
        return toReturn;
    }

    /// <summary>
    /// Null or empty IDs give 0 instead of being passed on to blockRowControl.
    /// </summary>
    public int rowsInLevelSet(string levelSetID)
    {
        if (string.IsNullOrEmpty(levelSetID))
        {
            return 0;
        }

        return blockRowControl.totalRowsForLevel(levelSetID);
    }

    /// <summary>
    /// True as soon as any row of the set is not a specific row; a set with no rows returns false.
    /// </summary>
    public bool levelSetHasProceduralContent(string levelSetID)
    {
        int total = rowsInLevelSet(levelSetID);
        for (int ii = 0; ii < total; ii++)
        {
            LevelRowMeta meta = rowForLevel(levelSetID, ii);
            if (!meta.isSpecificRow())
            {
                return true;
            }
        }

        return false;
    }

    public LevelRowMeta rowForLevel(string levelID, int rowNumber)
    {
        return blockRowControl.levelRowFor(levelID, rowNumber);
    }

    public BlockSetMeta blockSetForRow(LevelRowMeta theRow)
    {
        return blockRowControl.blockSetForRow(theRow);
    }

    public BlockSetMeta secondaryBlockSetForRow(LevelRowMeta theRow)
    {
        return blockRowControl.secondaryBlockSetForRow(theRow);
    }

    public BlockCountMeta blockCountForRow(LevelRowMeta theRow)
    {
        return blockRowControl.blockCountForRow(theRow);
    }

    public BlockPositionsMeta blockPositionsForRow(LevelRowMeta theRow)
    {
        return blockRowControl.blockPositionsForRow(theRow);
    }

    public SpecificRowMeta specificForRow(LevelRowMeta theRow)
    {
        return blockRowControl.specificForRow(theRow);
    }
    #endregion

    #region Build Row Logic
    /// <summary>
    /// Listeners receive the current rowsPresented value with every change, including padding rows.
    /// </summary>
    void rowCountChange()
    {
        NotificationServer.instance.postNotification("RowCountDidChange", rowsPresented);
    }

    /// <summary>
    /// True once the active list has reached rowTotalForSuccess or no built rows are left. Either
    /// condition makes presentRow add an empty end row instead.
    /// </summary>
    public bool allRowsHaveBeenPresented()
    {
        if (totalRowsPresentedThisLevel() >= rowTotalForSuccess)
        {
            return true;
        }
        return rowClearCheckersToCome.Count == 0;
    }

    /// <summary>
    /// Reverses one presentRow. Padding rows are taken back first and move no blocks. Otherwise the
    /// most recently presented checker is hidden, its blocks are deactivated, and it goes to the
    /// front of the to-come list so the next presentRow shows the same row again. Example: with
    /// emptyEndRows 2, two calls only count it down.
    /// </summary>
    public void removeTopRow()
    {
        if (rowClearCheckersActive == null || rowClearCheckersActive.Count == 0) { return; }
        
        if (emptyEndRows > 0)
        {
            emptyEndRows--;
        }
        else
        {
            var thisChecker = rowClearCheckersActive.PopLast();
            thisChecker.showHideBlocks(false);
            blockPool.deactivateBlocks(thisChecker.activeBlocks);
            rowClearCheckersToCome.Insert(0, thisChecker);
        }

        rowsPresented--;
        rowCountChange();
    }

    /// <summary>
    /// Reveals the next built row and reports whether it brings anything. With
    /// rowIsGoodOnlyForSolid, only solid blocks count. Once rows are exhausted, each call adds a
    /// padding row and reports success. rowsPresented rises in both cases and the new count is
    /// posted.
    /// </summary>
    public bool presentRow(bool rowIsGoodOnlyForSolid = true)
    {
        bool rowSuccess = false;
        if (allRowsHaveBeenPresented())
        {
            emptyEndRows++;
            rowSuccess = true;
        }
        else
        {
            var thisChecker = rowClearCheckersToCome.PopFirst();
            thisChecker.showHideBlocks(true);
            blockPool.activateBlocksToCome(thisChecker.activeBlocks);
            if (rowIsGoodOnlyForSolid)
            {
                rowSuccess = thisChecker.activeSolidBlocks.Count > 0;
            }
            else
            {
                rowSuccess = thisChecker.activeBlocks.Count > 0;
            }
            rowClearCheckersActive.Add(thisChecker);
        }

        rowsPresented++;
        rowCountChange();

        return rowSuccess;
    }

    /// <summary>
    /// Types of blocks the player destroyed, kept so dropDestroyedBlocks can later spawn them as
    /// falling blocks; resetFactory clears it.
    /// </summary>
    readonly List<BlockMeta> destroyedBlockList = new List<BlockMeta>(50);
    /// <summary>
    /// Returns a block's GameObject to the pool. Player kills are recorded for the falling-block
    /// effect; replaceBlock passes false so swapped-out blocks are not recorded. The row checker is
    /// told to re-check its lists after the block is gone, and rows outside the active list are
    /// skipped.
    /// </summary>
    public void returnToPool(GameObject theObject, bool wasDestroyedByPlayer = true)
    {
        if (theObject == null) { return; }
        
        var blockLayout = theObject.GetComponent<BlockLayout>();

        if(wasDestroyedByPlayer)
        {
            var blockMeta = new BlockMeta();
            blockMeta.blockType = blockLayout.controller.blockType;
            destroyedBlockList.Add(blockMeta);
        }

        blockPool.returnToPool(blockLayout);

        //  last thing to do, check the row for clearing
        if (blockLayout.rowIndex >= 0 && blockLayout.rowIndex < rowClearCheckersActive.Count)
        {
            rowClearCheckersActive[blockLayout.rowIndex].checkListsForCleaning();
        }
    }

    /// <summary>
    /// Scans the active blocks and stops at the first match.
    /// </summary>
    public bool isShowingBlockOfType(BlockType theType)
    {
        for (int ii = blockPool.activeBlocks.Count - 1; ii >= 0; ii--)
        {
            if (blockPool.activeBlocks[ii].blockType == theType)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Destroys every active block and returns every unpresented block to the pool. Both loops run
    /// from the end and re-check the index against the current count, because entries removed
    /// during earlier steps shrink the list under the loop. Null entries are logged and removed
    /// rather than dereferenced.
    /// </summary>
    public void forceDestroyAllActiveBlocks()
    {
        for (int ii = blockPool.activeBlocks.Count - 1; ii >= 0; ii--)
        {
            if (ii < blockPool.activeBlocks.Count)
            {
                if (blockPool.activeBlocks[ii] == null)
                {
                    MDebug.LogError($"[ProceduralLevelFactory] Somehow blockPool.activeBlocks has a null entry at index '{ii}'");
                    blockPool.activeBlocks.RemoveAt(ii);
                    continue;
                }
                blockPool.activeBlocks[ii].forceDestroyBlock();
            }
        }

        for (int ii = blockPool.blocksToCome.Count - 1; ii >= 0; ii--)
        {
            if (ii < blockPool.blocksToCome.Count)
            {
                if (blockPool.blocksToCome[ii] == null)
                {
                    MDebug.LogError($"[ProceduralLevelFactory] Somehow blockPool.blocksToCome has a null entry at index '{ii}'");
                    blockPool.blocksToCome.RemoveAt(ii);
                    continue;
                }
                blockPool.returnToPool(blockPool.blocksToCome[ii]);
            }
        }
    }

    #endregion

    #region Count/List Getters
    public int activeBlockCount()
    {
        return blockPool.activeBlocks.Count;
    }

    public int activeSolidBlockCount()
    {
        return blockPool.activeSolidBlocks.Count;
    }

    /// <summary>
    /// Counts active checkers rather than rowsPresented, so padding rows from presentRow are not
    /// included.
    /// </summary>
    public int totalRowsPresentedThisLevel()
    {
        return rowClearCheckersActive.Count;
    }

    public int rowsToCome()
    {
        return rowClearCheckersToCome.Count;
    }

    public List<BlockLayout> getActiveBlocksOfType(BlockType blockType)
    {
        List<BlockLayout> result = new List<BlockLayout>();
        for (int ii = 0; ii < blockPool.activeBlocks.Count; ii++)
        {
            if (blockPool.activeBlocks[ii].blockType == blockType)
            {
                result.Add(blockPool.activeBlocks[ii]);
            }
        }
        return result;
    }

    /// <summary>
    /// Picks up to blockCount active blocks for a polymorph effect. It excludes the destroyed
    /// polymorph itself, ignored types, and blocks still spawning or already polymorphing. If no
    /// more candidates remain than requested, all are returned. Otherwise solid blocks are
    /// preferred: extra solids are dropped at random, or missing slots are filled with random
    /// non-solid blocks. Example: blockCount 3 with 2 solids among 5 candidates returns both solids
    /// plus one random non-solid.
    /// </summary>
    public List<BlockLayout> getBlocksToPolymorph(int blockCount, List<BlockType> blockTypesToIgnore, BlockLayout destroyedPolymorphBlock)
    {
        List<BlockLayout> allLayouts = new List<BlockLayout>(blockPool.activeBlocks);

        for(int ii = allLayouts.Count - 1; ii >= 0; ii--)
        {
            BlockLayout blockLayout = allLayouts[ii];
            if(blockLayout == destroyedPolymorphBlock)
            {
                allLayouts.RemoveAt(ii);
                continue;
            }

            if(blockTypesToIgnore.Contains(blockLayout.blockType))
            {
                allLayouts.RemoveAt(ii);
                continue;
            }

            if(blockLayout.controller.isCurrentlySpawning)
            {
                allLayouts.RemoveAt(ii);
                continue;
            }

            if (blockLayout.controller.isActivelyPolymorphing)
            {
                allLayouts.RemoveAt(ii);
                continue;
            }
        }

        if (allLayouts.Count <= blockCount)
        {
            return allLayouts;
        }

        List<BlockLayout> solidLayouts = new List<BlockLayout>();
        for(int ii = allLayouts.Count - 1; ii >= 0; ii--)
        {
            if(allLayouts[ii].blockIsSolid())
            {
                solidLayouts.Add(allLayouts.Pop(ii));
            }
        }

        if (solidLayouts.Count < blockCount)
        {
            while (solidLayouts.Count < blockCount && allLayouts.Count > 0)
            {
                solidLayouts.Add(allLayouts.PopRandom());
            }
        }
        else
        {
            while (solidLayouts.Count > blockCount)
            {
                solidLayouts.PopRandom();
            }
        }

        return solidLayouts;
    }

    /// <summary>
    /// A presented row counts as cleared when its checker reports it inactive; padding rows are not
    /// counted because they have no checker.
    /// </summary>
    public int clearedRowCount()
    {
        int clearedRows = 0;
        for (int ii = 0; ii < rowClearCheckersActive.Count; ii++)
        {
            if (!rowClearCheckersActive[ii].rowIsActive())
            {
                clearedRows++;
            }
        }
        return clearedRows;
    }

    public int clearedSolidRowCount()
    {
        int clearedRows = 0;
        for (int ii = 0; ii < rowClearCheckersActive.Count; ii++)
        {
            if (!rowClearCheckersActive[ii].rowIsActiveWithSolidBlocks())
            {
                clearedRows++;
            }
        }
        return clearedRows;
    }
    #endregion

    #region Movement Wrappers
    /// <summary>
    /// Entry point for a row move. It resets the stagger delay used by advanceLastRow, then
    /// prepares every on-screen block relative to zeroPosition. Expected order: prepareAdvance,
    /// then advance with a lerp value each frame, then finishAdvance.
    /// </summary>
    public void prepareAdvance(float direction = 1f)
    {
        advanceDelay = 0f;
        prepareAdvance(zeroPosition, direction);
    }

    void prepareAdvance(Vector3 zeroPoint, float direction = 1f)
    {
        // Checkers are cleaned first so rows emptied since the last move are settled before blocks
        // get their new targets.
        for (int ii = 0; ii < rowClearCheckersActive.Count; ii++)
        {
            rowClearCheckersActive[ii].checkListsForCleaning();
        }

        int totalBlocks = blockPool.activeBlocks.Count-1;
        for (int ii = totalBlocks; ii >= 0; ii--)
        {
            BlockLayout block = blockPool.activeBlocks[ii];
            // Only blocks in presented rows move; hidden blocks of unpresented rows are skipped. A
            // positive direction moves forward and anything else retreats.
            if (block.rowIndex < rowsPresented)
            {
                if (direction > 0f)
                {
                    block.prepareAdvance(blockSize, zeroPoint);
                }
                else
                {
                    block.prepareRetreat(blockSize, zeroPoint);
                }
            }
        }
    }

    public void advance(float lerp)
    {
        int totalBlocks = blockPool.activeBlocks.Count-1;
        for (int ii = totalBlocks; ii >= 0; ii--)
        {
            BlockLayout block = blockPool.activeBlocks[ii];
            if (block.rowIndex < rowsPresented)
            {
                block.advance(lerp);
            }
        }
    }

    /// <summary>
    /// Schedules each last-row block of a presented row to move onto the player, spaced
    /// advanceDelayTime apart. The death callback goes to the first last-row block in the scan
    /// only, because playerDeath is nulled after that block. Each closure captures its own
    /// deathCallback copy, since a closure over playerDeath would see the later null.
    /// </summary>
    public void advanceLastRow(float advanceTime, System.Action playerDeath)
    {
        int totalBlocks = blockPool.activeBlocks.Count - 1;
        for (int ii = totalBlocks; ii >= 0; ii--)
        {
            BlockLayout theBlock = blockPool.activeBlocks[ii];
            if (!theBlock.inLastRow()) { continue; }

            if (theBlock.rowIndex < rowsPresented)
            {
                System.Action deathCallback = playerDeath;
                AnimationHelper.playAfterDelay(this, advanceDelay, () =>
                {
                    theBlock.advanceOntoPlayer(advanceTime, deathCallback);
                });
                advanceDelay += advanceDelayTime;
            }

            playerDeath = null;
        }
    }

    /// <summary>
    /// Two passes over the presented blocks: every block finishes part 1 before any block starts
    /// part 2. The count is read again before the second pass in case part 1 changed the active
    /// list.
    /// </summary>
    public void finishAdvance(int direction = 1)
    {
        int totalBlocks = blockPool.activeBlocks.Count - 1;
        for (int ii = totalBlocks; ii >= 0; ii--)
        {
            BlockLayout block = blockPool.activeBlocks[ii];
            if (block.rowIndex < rowsPresented)
            {
                block.finishAdvancePart1(direction);
            }
        }

        totalBlocks = blockPool.activeBlocks.Count - 1;
        for (int ii = totalBlocks; ii >= 0; ii--)
        {
            BlockLayout block = blockPool.activeBlocks[ii];
            if (block.rowIndex < rowsPresented)
            {
                block.finishAdvancePart2(direction);
            }
        }
    }
    #endregion

    #region Specialized Build/Location Functions
    /// <summary>
    /// Sets the counter high so the next buildRowMeta call, which adds 1, compares 11 with the
    /// row's blobSpacing when deciding whether to ignore blob rules.
    /// </summary>
    public void resetBlobCounter()
    {
        blobCounter = 10f;
    }

    public BlockController makeBlockForTestingPurposes(BlockType newType)
    {
        BlockLayout layout = blockPool.nextBlock(newType);
        return layout.controller;
    }

    /// <summary>
    /// This is used ONLY in the editor and the debug level builder
    /// </summary>
    public BlockController instantInsertBlockAt(BlockType newType, int hp, int rowInPlayfield, int column, bool randomiseRotation = false, bool isSilent = false)
    {
        if (newType == BlockType.none)
        {
            return null;
        }

        BlockType secondaryBlock = GetSecondaryBlockType(newType);

        int rowIndex = rowsPresented - rowInPlayfield;

        BlockLayout layout = blockPool.nextBlock(newType);
        layout.appearAtColumn(column);
        layout.rowIndex = rowIndex;
        layout.rowInPlayfield = rowInPlayfield;
        BlockController theBlock = layout.controller;
        theBlock.setBlockType(newType, secondaryBlock);
        theBlock.setHitPoints(BlockController.blockTypeIsSolid(newType)? hp: 1);
        theBlock.setStarLife(rowInPlayfield);
        theBlock.setBlockAngle(randomiseRotation);

        Vector3 toPosition = zeroPosition;
        toPosition.x += blockSize * column;
        toPosition.y -= blockSize * rowInPlayfield;
        theBlock.transform.position = toPosition;

        if (rowIndex >= 0 && rowIndex < rowClearCheckersActive.Count)
        {
            rowClearCheckersActive[rowIndex].addBlock(layout);
        }

        return theBlock;
    }

    /// <summary>
    /// Draws random setups from uniqueBlocksInLevel until one is an allowed secondary for
    /// blockType. After about a hundred failed draws it returns a square. Types that cannot have a
    /// secondary get none.
    /// </summary>
    BlockType GetSecondaryBlockType(BlockType blockType)
    {
        if (BlockController.blockTypeCanHaveSecondaryBlock(blockType))
        {
            BlockMeta secondaryMeta = uniqueBlocksInLevel.PickRandom();

            int loopCount = 0;
            while (!BlockController.isAllowedSecondarySetup(blockType, secondaryMeta.blockType))
            {
                secondaryMeta = uniqueBlocksInLevel.PickRandom();

                if(loopCount++ > 99)
                {
                    return BlockType.square;
                }
            }

            return secondaryMeta.blockType;
        }

        return BlockType.none;
    }

    /// <summary>
    /// Spawns a block produced by parentBlock and animates it into its new cell. It starts at the
    /// midpoint between the old and new cells. Example: old column 0 and new column 2 on one row
    /// start it at x 2.55, halfway between 0 and 5.1. parentBlock must be non-null, since its curve
    /// sets both the duration and the easing.
    /// </summary>
    public BlockController insertBlockAt(BlockType newType, BlockTreasureType treasureType, int hp, int oldRowInPlayfield, int oldColumn, int newRowInPlayfield, int newColumn, BlockController parentBlock)
    {
        if (newType == BlockType.none)
        {
            return null;
        }

        int rowIndex = rowsPresented - newRowInPlayfield;

        BlockLayout layout = blockPool.nextBlock(newType);
        layout.appearAtColumn(newColumn);
        layout.rowIndex = rowIndex;
        layout.rowInPlayfield = newRowInPlayfield;
        BlockController theBlock = layout.controller;
        theBlock.setBlockType(newType);
        theBlock.setTreasure(treasureType);
        theBlock.setHitPoints(BlockController.blockTypeIsSolid(newType) ? hp : 1);
        theBlock.setStarLife(newRowInPlayfield);

        Vector3 fromPosition = zeroPosition;
        fromPosition.x += blockSize * oldColumn;
        fromPosition.y -= blockSize * oldRowInPlayfield;

        Vector3 toPosition = zeroPosition;
        toPosition.x += blockSize * newColumn;
        toPosition.y -= blockSize * newRowInPlayfield;

        //  figure the midway point, for the spawning place
        fromPosition.x = toPosition.x - (toPosition.x - fromPosition.x) / 2;
        fromPosition.y = toPosition.y - (toPosition.y - fromPosition.y) / 2;

        // While spawning, the block is flagged and its collider layer is switched;
        // getBlocksToPolymorph skips flagged blocks. The completion callback clears the flag and
        // restores the layer.
        theBlock.isCurrentlySpawning = true;
        theBlock.setColliderLayer(18);

        if(theBlock.spawnBlockEffect != null)
        {
            theBlock.spawnBlockEffect.Play();
        }

        // The animation length is the time of the curve's last key, so the motion ends exactly
        // where the curve does.
        float animationDuration = parentBlock.insertNewBlockLerpCurve.keys[parentBlock.insertNewBlockLerpCurve.length - 1].time;
        var blockTransform = theBlock.transform;
        var visualTransform = theBlock.blockVisualsParent;
        AnimationHelper.lerpMe(this, animationDuration, (lerpValue)=>
        {
            blockTransform.position = Vector3.Lerp(fromPosition, toPosition, lerpValue);
        }, ()=>
        {
            blockTransform.position = toPosition;

            if(parentBlock.blockType == BlockType.pinata)
            {
                visualTransform.localScale = Vector3.one;
            }

            theBlock.isCurrentlySpawning = false;
            theBlock.revertColliderLayer();
        }, parentBlock.insertNewBlockLerpCurve);

        if (rowIndex >= 0 && rowIndex < rowClearCheckersActive.Count)
        {
            rowClearCheckersActive[rowIndex].addBlock(layout);
        }
        
        if (newType == BlockType.ooze)
        {
            newOozeBlockEffects(theBlock, oldRowInPlayfield, oldColumn, newRowInPlayfield, newColumn);
        }

        return theBlock;
    }
    
    /// <summary>
    /// Aims the ooze spawn animation from the new cell back toward the old one. The x part is
    /// oldColumn minus newColumn and the y part is newRow minus oldRow. Example: a block spawned
    /// one column right of its source gets (-1, 0). The block's animator must be a BlockFaceOoze,
    /// since the cast result is used without a check.
    /// </summary>
    public void newOozeBlockEffects(BlockController block, int oldRow, int oldColumn, int newRow, int newColumn)
    {
        Vector2i thisDirection = new Vector2i(oldColumn - newColumn,(oldRow - newRow) * -1);

        //play the Ooze Spawn Animation
        BlockFaceOoze myOozeAnimator = block.myBlockAnimator as BlockFaceOoze;
        myOozeAnimator.SpawnAnimation.SetMyDirection(thisDirection);

    }

    /// <summary>
    /// Swaps a block for a new one of another type in the same cell, row and checker slot. Asking
    /// for the same type only rotates the existing block and returns it. The new block keeps the
    /// old one's visibility, so hidden blocks of unpresented rows stay hidden. The old block is
    /// returned to the pool without being recorded as destroyed.
    /// </summary>
    public BlockController replaceBlock(BlockController oldBlock, BlockType newBlockType, BlockTreasureType newTreasureType, float newRotation = 0f, bool randomRotation = false)
    {
        if(oldBlock.blockType == newBlockType)
        {
            oldBlock.moveToNextRotation();
            return oldBlock;
        }

        //if this is an ooze then uncapture all balls to be safe
        if (oldBlock.blockType == BlockType.ooze)
        {
            oldBlock.uncaptureBalls(false, true);
        }

        BlockType secondaryBlockType = GetSecondaryBlockType(newBlockType);

        BlockLayout oldLayout = oldBlock.layout;
        BlockLayout newLayout = blockPool.nextBlock(newBlockType);
        newLayout.appearAtColumn(oldLayout.liveColumn, oldBlock.gameObject.activeSelf);
        newLayout.rowIndex = oldLayout.rowIndex;
        newLayout.rowInPlayfield = oldLayout.rowInPlayfield;
        
        BlockController newBlock = newLayout.controller;
        newBlock.setBlockType(newBlockType, secondaryBlockType);
        newBlock.setTreasure(newTreasureType);

        // Crate types always carry their matching ball treasure, overriding newTreasureType.
        if (newBlockType == BlockType.ballCrate)
        {
            newBlock.setTreasure(BlockTreasureType.ball_standard);
        }
        else if(newBlockType == BlockType.goldBallCrate)
        {
            newBlock.setTreasure(BlockTreasureType.ball_gold);
        }

        newBlock.setBlockAngle(randomRotation, newRotation);
        // Solid to solid keeps the current HP, so damage already dealt carries over. Non-solid to
        // solid computes fresh HP from the row's level data with row count rowIndex + 1, or uses 1
        // when the row index is outside levelSetIDs. Non-solid results always get 1.
        if (BlockController.blockTypeIsSolid(newBlockType))
        {
            if (BlockController.blockTypeIsSolid(oldBlock.blockType))
            {
                newBlock.setHitPoints(oldBlock.currentHitPoints);
            }
            else
            {
                int hp = 1;
                int rowIndex = oldLayout.rowIndex;
                if (rowIndex >= 0 && rowIndex < levelSetIDs.Count)
                {
                    LevelRowMeta levelRow = blockRowControl.levelRowFor(levelSetIDs[rowIndex].levelID, levelSetIDs[rowIndex].setRow);
                    hp = hitPointsForBlock(rowIndex + 1, levelBaseHPOffset, newBlockType, levelRow);
                }
                newBlock.setHitPoints(hp);
            }
        }
        else
        {
            newBlock.setHitPoints(1);
        }
        newBlock.setStarLife(oldLayout.rowInPlayfield);
        newBlock.transform.position = oldBlock.transform.position;

        // Both checker lists are updated because the old block may belong to a presented or an
        // unpresented row.
        for (int ii = 0; ii < rowClearCheckersActive.Count; ii++)
        {
            rowClearCheckersActive[ii].replaceBlock(oldLayout, newLayout);
        }

        for (int ii = 0; ii < rowClearCheckersToCome.Count; ii++)
        {
            rowClearCheckersToCome[ii].replaceBlock(oldLayout, newLayout);
        }

        returnToPool(oldBlock.gameObject, false);
        return newBlock;
    }

    /// <summary>
    /// Shuffles all active blocks to random free cells within the playfield. Each solid block
    /// placed in the bottom row, or the row above it, must fit the total HP that row held before,
    /// so the shuffle cannot add HP right in front of the player. Example: columnCount 7 gives
    /// columns -3 to 3. Every block gets 100 random tries; if any block finds no cell, all blocks
    /// return to their original cells and the shuffle restarts.
    /// </summary>
    public void shuffleAllActiveBlocks(bool updateStarLife, BlockShuffleConfig blockShuffleConfig, int shuffleLoopAttempts = 0)
    {
        int minCol = -(SingletonMono<PlaytimeOverseer>.instance.columnCount/2);
        int maxCol = SingletonMono<PlaytimeOverseer>.instance.columnCount/2;
        int minRow = 1;
        int maxRow = SingletonMono<PlaytimeOverseer>.instance.rowsInPlayfield;
  
        var availableBlocks = new List<BlockLayout>(blockPool.activeBlocks);
        availableBlocks.Shuffle();

        int itemsToMove = availableBlocks.Count;
        int totalActiveRows = rowClearCheckersActive.Count;

        NativeArray<int> myStoredPosX = new NativeArray<int>(itemsToMove, Allocator.Temp);
        NativeArray<int> myStoredPosY = new NativeArray<int>(itemsToMove, Allocator.Temp);

        int myExposedHealth = 0;
        int myExposedHealth2 = 0;
        
        int totalExposedHealth = 0;
        int totalExposedHealth2 = 0;

        //remove all blocks and store them and hold HW
        for (int ii = 0; ii < itemsToMove; ii++)
        {
            BlockLayout thisLayout = availableBlocks[ii];
            BlockController thisController = thisLayout.controller;

            for(int jj = 0; jj < totalActiveRows; jj++)
            {
                rowClearCheckersActive[jj].removeBlock(thisLayout);
            }

            if(thisController.blockIsSolid())
            {
                if (thisLayout.rowInPlayfield == maxRow)
                {
                    myExposedHealth += thisController.currentHitPoints;
                }

                if (thisLayout.rowInPlayfield == maxRow - 1)
                {
                    myExposedHealth2 += thisController.currentHitPoints;
                }
            }

            myStoredPosY[ii] = thisLayout.rowInPlayfield;
            myStoredPosX[ii] = thisLayout.columnSpawnedIn;
            // Stored positions are moved to int.MinValue so blockAtPositionUsingStoredValues
            // treats every cell as free except those filled by blocks already placed in this pass.
            thisLayout.rowInPlayfield = int.MinValue;
            thisLayout.columnSpawnedIn = int.MinValue;
        }

        // After a continue, if the two bottom rows held no solid HP, they get small budgets of 5
        // and 10 so solid blocks can still land there.
        if(SingletonMono<PlaytimeOverseer>.instance.continuesUsedThisLevel > 0)
        {
            if(myExposedHealth == 0 && myExposedHealth2 == 0)
            {
                myExposedHealth = 5;
                myExposedHealth2 = 10;
            }
        }

        for (int ii = 0; ii < itemsToMove; ii++)
        {
            BlockLayout thisLayout = availableBlocks[ii];
            BlockController thisController = thisLayout.controller;

            //  prime the seeds
            bool success = false;
            for (int jj = 0; jj < 100; jj++)
            {
                int posX = MightyRandom.Range(minCol, maxCol+1);
                int posY = MightyRandom.Range(minRow, maxRow+1);

                if (blockAtPositionUsingStoredValues(posX, posY) == null)
                {
                    if(thisController.blockIsSolid())
                    {
                        if (posY == maxRow)
                        {
                            if (totalExposedHealth + thisController.currentHitPoints > myExposedHealth)
                            {
                                continue;
                            }
                            else
                            {
                                totalExposedHealth += thisController.currentHitPoints;
                            }
                        }

                        if (posY == maxRow - 1)
                        {
                            if (totalExposedHealth2 + thisController.currentHitPoints > myExposedHealth2)
                            {
                                continue;
                            }
                            else
                            {
                                totalExposedHealth2 += thisController.currentHitPoints;
                            }
                        }
                    }

                    moveBlockForShuffler(thisLayout, myStoredPosY[ii], myStoredPosX[ii], posY, posX, updateStarLife, blockShuffleConfig);
                    success = true;
                    break;
                }
            }
            
            if (!success)
            {
                MDebug.LogWarning($"[ProceduralLevelFactory] Failed to insert all blocks back in during the shuffle process so I'm going to restart the whole process. Loop attempts = {shuffleLoopAttempts}");
                
                // Stops the move animations already started for blocks placed in this pass before
                // they are put back at their stored cells.
                StopAllCoroutines();

                for(int jj  = 0; jj < itemsToMove; jj++)
                {
                    BlockLayout restoredLayout = availableBlocks[jj];
                    for (int kk = 0; kk < totalActiveRows; kk++)
                    {
                        rowClearCheckersActive[kk].removeBlock(restoredLayout);
                    }
                    restoredLayout.appearAtColumn(myStoredPosX[jj]);
                    restoredLayout.rowIndex = rowsPresented - myStoredPosY[jj];
                    availableBlocks[jj].rowInPlayfield = myStoredPosY[jj];
                    availableBlocks[jj].columnSpawnedIn = myStoredPosX[jj];
                    restoredLayout.controller.transform.position = worldPosition(myStoredPosX[jj], myStoredPosY[jj]);
                    if (restoredLayout.rowIndex >= 0 && restoredLayout.rowIndex < totalActiveRows)
                    {
                        rowClearCheckersActive[restoredLayout.rowIndex].addBlock(restoredLayout);
                    }
                }

                // Example: with the default limit of 30, calls numbered 0 through 31 can run, so
                // at most 32 attempts are made before giving up with the blocks left in their
                // original cells.
                if (shuffleLoopAttempts <= shufflerLoopAttemptsBeforeBailing)
                {
                    shuffleAllActiveBlocks(updateStarLife, blockShuffleConfig, shuffleLoopAttempts + 1);
                }
                // The temporary arrays are disposed on both the failure and success paths; the
                // shuffle sound plays only when every block was placed.
                myStoredPosY.Dispose();
                myStoredPosX.Dispose();
                return;
            }
        }
        SoundController.playSoundEvent("EVENT_Powerup_Shuffler_Shuffle");
        myStoredPosY.Dispose();
        myStoredPosX.Dispose();
    }

    /// <summary>
    /// Moves one block to its shuffled cell. The grid fields and the checker are updated at once,
    /// while the visual moves over timeForEachShuffle along a randomly chosen pair of x and y
    /// curves. lerpNoClamp lets curve values outside 0 to 1 overshoot the path. The block snaps to
    /// the exact target and restarts its idle animation when done.
    /// </summary>
    void moveBlockForShuffler(BlockLayout layout, int oldRowInPlayfield, int oldColumn, int newRowInPlayfield, int newColumn, bool updateStarLife, BlockShuffleConfig blockShuffleConfig)
    {
        int rowIndex = rowsPresented - newRowInPlayfield;

        layout.appearAtColumn(newColumn);
        layout.rowIndex = rowIndex;
        layout.rowInPlayfield = newRowInPlayfield;

        if (updateStarLife)
        {
            layout.controller.setStarLife(layout.rowInPlayfield);
        }

        Vector3 fromPosition = zeroPosition;
        fromPosition.x += blockSize * oldColumn;
        fromPosition.y -= blockSize * oldRowInPlayfield;

        Vector3 toPosition = zeroPosition;
        toPosition.x += blockSize * newColumn;
        toPosition.y -= blockSize * newRowInPlayfield;

        int randomIndex = MightyRandom.Range(0, blockShuffleConfig.listOfCurves.Count);
        var myCurves = blockShuffleConfig.listOfCurves[randomIndex];

        Transform blockTransform = layout.controller.transform;
        Vector3 pos = blockTransform.position;
        AnimationHelper.lerpMe(this, blockShuffleConfig.timeForEachShuffle, (t) => 
        {
            pos.x = AnimationHelper.lerpNoClamp(fromPosition.x, toPosition.x, myCurves.xCurve.Evaluate(t));
            pos.y = AnimationHelper.lerpNoClamp(fromPosition.y, toPosition.y, myCurves.yCurve.Evaluate(t));
            blockTransform.position = pos;
        }, ()=>
        {
            blockTransform.position = toPosition;
            layout.controller.animateSolidBlockIdles();
        }, SingletonMono<AnimationHelper>.instance.easeOut);

        //replace all the active block rows with this block
        if (rowIndex >= 0 && rowIndex < rowClearCheckersActive.Count)
        {
            rowClearCheckersActive[rowIndex].addBlock(layout);
        }
    }

    public List<string> allMechanicsInRow(LevelRowMeta levelRow)
    {
        return blockRowControl.allPossibleMechanics(levelRow);
    }

    /// <summary>
    /// Ball progress needed per ball crate; each placed crate subtracts this from ballCounter.
    /// </summary>
    const float MAX_BALL_SPAWN_COUNTER = 1f;
    /// <summary>
    /// Generates one row's block metas and advances the counters that carry across rows.
    /// extraBlockCount gains the difficulty rate each row. Example: with 0.5 a row, every second
    /// row asks for one extra block. ballCounter gains the row's ballCounter times the drop adjust.
    /// Example: 0.4 a row puts a ball crate on the third row and leaves 0.2. Pass
    /// resetCountersFirst to start the counters from zero.
    /// </summary>
    public List<BlockMeta> buildRowMeta(LevelRowMeta levelRow, bool resetCountersFirst = false)
    {
        if(resetCountersFirst)
        {
            ballCounter = 0f;
            blobCounter = 0f;
            extraBlockCount = 0;
        }

        float difficultyBallDropAdjust = 1f;
        int extraBlock = 0;
        
        if (difficultyMeta != null)
        {
            difficultyBallDropAdjust = difficultyMeta.ballDropAdjust;
            extraBlockCount += difficultyMeta.extraBlocks;
        }

        if(extraBlockCount >= 1f)
        {
            extraBlock = 1;
            extraBlockCount -= 1f;
        }

        ballCounter += levelRow.ballCounter * difficultyBallDropAdjust;
        blobCounter += 1f;

        // Once blobSpacing rows have passed without a blob, the block generator is told to ignore
        // blob rules for this row.
        bool ignoreBlobs = blobCounter >= levelRow.blobSpacing;
        bool allowNormalBall = ballCounter >= MAX_BALL_SPAWN_COUNTER && levelRow.shouldTryToAddBall();

        List<BlockMeta> toReturn = blockRowControl.blocksWithRow(levelRow, ignoreBlobs, extraBlock);

        int randomBlock = 0;

        if (allowNormalBall)
        {
            randomBlock = indexOfNotLoot(toReturn);
        }

        //  if this is set to be a ball drop, insert it where planned, 
        //  otherwise let it be a blob/ooze and reset to go again
        for (int ii = 0; ii < toReturn.Count; ii++)
        {
            // The ball crate overwrites whatever block was chosen, including a blob. In that case
            // the overwritten blob does not reset blobCounter, because the check below is in the
            // else branch.
            if (allowNormalBall && ii == randomBlock)
            {
                toReturn[ii].blockType = BlockType.ballCrate;
                toReturn[ii].blockTypeSecondary = BlockType.none;
                toReturn[ii].treasure = BlockTreasureType.ball_standard;
                ballCounter -= MAX_BALL_SPAWN_COUNTER;
            }
            else if (toReturn[ii].blockType == BlockType.blobGreen || toReturn[ii].blockType == BlockType.ooze)
            {
                blobCounter = 0f;
                ignoreBlobs = false;
            }
        }
        //  return
        return toReturn;
    }

    /// <summary>
    /// Shared scratch list for both indexOfNotLoot overloads; it is cleared on each call, so
    /// neither overload may run inside the other.
    /// </summary>
    List<int> notLootListCache = new List<int>(8);
    /// <summary>
    /// Returns a random index of a meta with no treasure. For zero or one item it returns 0 without
    /// checking treasure, so callers must not assume index 0 holds a valid entry in an empty list.
    /// </summary>
    int indexOfNotLoot(List<BlockMeta> blockMetas)
    {
        int totalItems = blockMetas.Count;
        if (totalItems == 0 || totalItems == 1)
        {
            return 0;
        }

        notLootListCache.Clear();
        for (int ii = 0; ii < totalItems; ii++)
        {
            if (blockMetas[ii].treasure == BlockTreasureType.none)
            {
                notLootListCache.Add(ii);
            }
        }

        return notLootListCache.PickRandom();
    }
    
    /// <summary>
    /// Same selection as the BlockMeta overload, but reads treasure from each live block's
    /// controller.
    /// </summary>
    int indexOfNotLoot(List<BlockLayout> blockLayouts)
    {
        int totalItems = blockLayouts.Count;
        if (totalItems == 0 || totalItems == 1)
        {
            return 0;
        }

        notLootListCache.Clear();
        for (int ii = 0; ii < totalItems; ii++)
        {
            if (blockLayouts[ii].controller.treasure.treasureType() == BlockTreasureType.none)
            {
                notLootListCache.Add(ii);
            }
        }

        return notLootListCache.PickRandom();
    }

    //  Build A Row
    int buildRow(int rowIndex, string levelSetID, int setIndex, RowClearChecker rowChecker)
    {
        LevelRowMeta levelRow = blockRowControl.levelRowFor(levelSetID, setIndex);

        List<BlockMeta> blockMeta = buildRowMeta(levelRow);
        for (int ii = 0; ii < blockMeta.Count; ii++)
        {
            if(blockMeta[ii].blockType == BlockType.none 
                && blockMeta[ii].blockTypeSecondary == BlockType.none 
                && blockMeta[ii].treasure == BlockTreasureType.none)
            {
                MDebug.LogError($"[ProceduralLevelFactory] Level '{SingletonMono<PlaytimeOverseer>.instance.currentLevel().levelID}' in map '{SingletonMono<PlaytimeOverseer>.instance.currentLevel().mapId}' somehow has a BlockMeta with no block types or treasure types defined. This shouldn't be able to happen is probably indicative of a bigger problem.");
                continue;
            }

            blockMeta[ii].rowIndex = rowIndex;
            
            if (isBlockToDelayBuilding(blockMeta[ii]))
            {
                blocksToDelayBuilding.Add(blockMeta[ii]);
                continue;
            }

            buildBlock(blockMeta[ii], levelRow, rowChecker);
        }
        return blockMeta.Count;
    }

    /// <summary>
    /// A block is delayed when its type takes a secondary but has none, when it is a jelly without
    /// a secondary, or when its secondary pairing is not allowed. These cases get a secondary from
    /// the level's full block set later.
    /// </summary>
    bool isBlockToDelayBuilding(BlockMeta blockMeta)
    {
        BlockType primary = blockMeta.blockTypeForDisplay();
        BlockType secondary = blockMeta.blockTypeSecondary;

        if(BlockController.blockTypeCanHaveSecondaryBlock(primary) && secondary == BlockType.none)
        {
            return true;
        }

        if (primary == BlockType.jelly && secondary == BlockType.none)
        {
            return true;
        }

        if(BlockController.blockTypeCanHaveSecondaryBlock(primary) && !BlockController.isAllowedSecondarySetup(primary, secondary))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Creates one pooled block from a meta. If the meta holds a disallowed pair with polymorph or
    /// knock as the secondary, primary and secondary are swapped first. When no row or checker is
    /// given, they are looked up through blockMeta.rowIndex. This is why buildAllRows queues each
    /// checker before building its row. Crate types get their ball treasure on both the block and
    /// the meta.
    /// </summary>
    void buildBlock(BlockMeta blockMeta, LevelRowMeta levelRow = null, RowClearChecker rowChecker = null, bool deactivateBlockOnCreation = false)
    {
        if (!BlockController.isAllowedSecondarySetup(blockMeta))
        {
            if(blockMeta.blockTypeSecondary == BlockType.polymorph || blockMeta.blockTypeSecondary == BlockType.knock)
            {
                MDebug.LogWarning($"[ProceduralLevelFactory] handling legacy polymorph and knock block definitons by switching assignments");

                BlockType newPrimary = blockMeta.blockType;
                blockMeta.blockType = blockMeta.blockTypeSecondary;
                blockMeta.blockTypeSecondary = newPrimary;
            }
        }
        BlockType primaryBlockType = blockMeta.blockTypeForDisplay();

        BlockLayout blockLayout = blockPool.nextBlock(primaryBlockType);
        BlockController theBlock = blockLayout.controller;
        blockLayout.rowIndex = blockMeta.rowIndex;
        blockLayout.appearAtColumn(blockMeta.positionIndex, false);
        theBlock.setBlockType(primaryBlockType, blockMeta.blockTypeSecondary);
        theBlock.setTreasure(blockMeta.treasure);

        if (primaryBlockType == BlockType.ballCrate)
        {
            theBlock.setTreasure(BlockTreasureType.ball_standard);
            blockMeta.treasure = BlockTreasureType.ball_standard;
        }
        else if (primaryBlockType == BlockType.goldBallCrate)
        {
            theBlock.setTreasure(BlockTreasureType.ball_gold);
            blockMeta.treasure = BlockTreasureType.ball_gold;
        }
        else
        {
            theBlock.setBlockAngle(blockMeta.randomAngle, blockMeta.angle);
            theBlock.setBlockAngle(blockMeta.randomAngle, blockMeta.secondaryAngle, true);
        }

        if (levelRow == null)
        {
            levelRow = blockRowControl.levelRowFor(levelSetIDs[blockMeta.rowIndex].levelID, levelSetIDs[blockMeta.rowIndex].setRow);
        }
        if (rowChecker == null && blockMeta.rowIndex < rowClearCheckersToCome.Count)
        {
            rowChecker = rowClearCheckersToCome[blockMeta.rowIndex];
        }

        // HP must be set after setBlockType, since setHitPoints reads the block's type to pick the
        // HP factor.
        setHitPoints(theBlock, levelRow);

        if (rowChecker != null)
        {
            rowChecker.addBlock(blockLayout);
        }

        //  set this one up as a unique block for the level, used for random blocks tthat need overlays
        bool blockMetaIsUnique = false;
        // The flag is true when an equal setup is already listed; only setups not yet listed are
        // added to uniqueBlocksInLevel.
        for (int ii = 0; ii < uniqueBlocksInLevel.Count; ii++)
        {
            if (BlockMeta.EqualsIgnoringPosition(blockMeta, uniqueBlocksInLevel[ii]))
            {
                blockMetaIsUnique = true;
                break;
            }
        }
        
        if (!blockMetaIsUnique)
        {
            uniqueBlocksInLevel.Add(blockMeta);
        }

        if (deactivateBlockOnCreation)
        {
            blockLayout.gameObject.SetActive(false);
            blockPool.deactivateBlock(blockLayout);
        }
    }

    public List<BlockMeta> getUniqueBlocksInLevel()
    {
        return uniqueBlocksInLevel.Clone();
    }

    /// <summary>
    /// Computes HP as round(factor times (rowCount + baseHPOffset) times adjust), never below 1.
    /// The factor is picked by block type, and the difficulty adjust applies only off normal
    /// difficulty. Non-solid and sand blocks get 1 and unbreakable gets 999. Example:
    /// regularHPFactor 1.5, rowCount 4 and offset 2 give 1.5 times 6 = 9.
    /// </summary>
    public static int hitPointsForBlock(int rowCount, int baseHPOffset, BlockType blockType, LevelRowMeta levelRow, PlayerDifficultyMeta diffMeta = null)
    {
        int rowNumberHP = rowCount + baseHPOffset;
        float normalHPAdjust = 1f;
        if (diffMeta != null)
        {
            if (diffMeta.difficultyLevel != PlayerDifficulty.normal)
            {
                normalHPAdjust = diffMeta.normalHPAdjust;
            }
        }

        if (!BlockController.blockTypeIsSolid(blockType))
        {
            return 1;
        }

        if (blockType == BlockType.blobGreen || blockType == BlockType.ooze)
        {
            int theValue = Mathf.RoundToInt(levelRow.blobHPFactor * rowNumberHP * normalHPAdjust );
            if (theValue < 1) { theValue = 1; }
            return theValue;
        }
        else if (blockType == BlockType.squareHard)
        {
            int theValue = Mathf.RoundToInt(levelRow.hardHPFactor * rowNumberHP * normalHPAdjust);
            if (theValue < 1) { theValue = 1; }
            return theValue;
        }
        else if (blockType == BlockType.squareVeryHard)
        {
            int theValue = Mathf.RoundToInt(levelRow.vhardHPFactor * rowNumberHP * normalHPAdjust);
            if (theValue < 1) { theValue = 1; }
            return theValue;
        }
        else if (blockType == BlockType.sand)
        {
            return 1;
        }
        else if(blockType == BlockType.unbreakable)
        {
            return 999;
        }

        int value = Mathf.RoundToInt(levelRow.regularHPFactor * rowNumberHP * normalHPAdjust);
        if (value < 1) 
        { 
            value = 1; 
        }
        return value;
    }

    /// <summary>
    /// The row count is rowIndex + 1, so the first built row counts as row 1. Star life starts at 0
    /// for freshly built blocks.
    /// </summary>
    void setHitPoints(BlockController theBlock, LevelRowMeta levelRow = null)
    {
        int rowNumberHP = hitPointsForBlock(theBlock.layout.rowIndex + 1, levelBaseHPOffset, theBlock.blockType, levelRow, difficultyMeta);

        theBlock.setHitPoints(rowNumberHP);
        theBlock.setStarLife(0);
    }

    /// <summary>
    /// Row numbers grow downward on screen, so "below" means a larger rowInPlayfield. This and the
    /// solid-only version return true at the first such block.
    /// </summary>
    public bool hasBlocksBelowRow(int rowNumber)
    {
        int totalItems = blockPool.activeBlocks.Count;
        for (int ii = 0; ii < totalItems; ii++)
        {
            if (blockPool.activeBlocks[ii].rowInPlayfield > rowNumber)
            {
                return true;
            }
        }
        return false;
    }

    public bool hasSolidBlocksBelowRow(int rowNumber)
    {
        int totalItems = (blockPool.activeSolidBlocks.Count);
        for (int ii = 0; ii < totalItems; ii++)
        {
            if (blockPool.activeSolidBlocks[ii].rowInPlayfield > rowNumber)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Finds the largest rowInPlayfield among active blocks and returns the world position of
    /// column 0 one row beyond it. With no active blocks, row 0 plus one gives row 1.
    /// </summary>
    public Vector3 firstRowWorldPosition()
    {
        int firstRow = 0;
        for (int ii = 0; ii < blockPool.activeBlocks.Count; ii++)
        {
            if (blockPool.activeBlocks[ii].rowInPlayfield > firstRow)
            {
                firstRow = blockPool.activeBlocks[ii].rowInPlayfield;
            }
        }
        firstRow = firstRow + 1;

        return worldPosition(0, firstRow);
    }

    #endregion

    #region Level Builder Utilities

    public BlockLayout blockAtPositionUsingStoredValues(Vector2 pos)
    {
        return blockAtPositionUsingStoredValues((int)pos.x, (int)pos.y);
    }

    public BlockLayout blockAtPositionUsingStoredValues(Vector2i pos)
    {
        return blockAtPositionUsingStoredValues(pos.x, pos.y);
    }

    /// <summary>
    /// Matches the stored grid fields instead of querying physics. During a shuffle, blocks with
    /// fields set to int.MinValue never match.
    /// </summary>
    public BlockLayout blockAtPositionUsingStoredValues(int x, int y)
    {
        //  it's faster this way than going through x and y and using if statements
        int totalBlocks = blockPool.activeBlocks.Count;
        for (int ii = 0; ii < totalBlocks; ii++)
        {
            if (blockPool.activeBlocks[ii].rowInPlayfield == y && blockPool.activeBlocks[ii].columnSpawnedIn == x)
            {
                return blockPool.activeBlocks[ii];
            }
        }
        return null;
    }

    /// <summary>
    /// Compares positions with each block's own z, so only x and y matter. Any block within 1 unit
    /// matches, which is under the 2.55 spacing, so a neighbouring cell's block is never returned.
    /// The first match in the active list wins.
    /// </summary>
    public BlockLayout blockAtWorldPosition(Vector3 worldPos)
    {
        //  it's faster this way than going through x and y and using if statements
        Vector3 foundPosition = worldPos;
        int totalBlocks = blockPool.activeBlocks.Count;
        for (int ii = 0; ii < totalBlocks; ii++)
        {
            foundPosition.z = blockPool.activeBlocks[ii].transform.position.z;
            if (Vector3.Distance(foundPosition, blockPool.activeBlocks[ii].transform.position) < 1f)
            {
                return blockPool.activeBlocks[ii];
            }
        }
        return null;
    }

    /// <summary>
    /// Uses the rendered world y, not the grid row, so blocks still animating are judged by where
    /// they are now. Returns null when nothing is active.
    /// </summary>
    public BlockLayout lowestBlock()
    {
        float myLowestSoFar = float.MaxValue;
        BlockLayout lowestBlock = null;
        int totalBlocks = blockPool.activeBlocks.Count;
        for (int ii = 0; ii < totalBlocks; ii++)
        {
            float myLocation = blockPool.activeBlocks[ii].transform.position.y;
            if (myLocation < myLowestSoFar)
            {
                myLowestSoFar = myLocation;
                lowestBlock = blockPool.activeBlocks[ii];
            }
        }
        return lowestBlock;
    }

    /// <summary>
    /// Measures from the factory's own transform and adds y upward, unlike worldPosition, which
    /// subtracts rows from zeroPosition.
    /// </summary>
    public BlockLayout blockAtEditorPosition(int x, int y)
    {
        Vector3 worldPosition = this.transform.position;
        worldPosition.x += blockSize * x;
        worldPosition.y += blockSize * y;
        return blockAtWorldPosition(worldPosition);
    }

    /// <summary>
    /// Inverse of worldPosition with rounding to the nearest cell. Example: world (5.1, 2.55) gives
    /// (2, 3).
    /// </summary>
    public Vector2i blockPositionFromWorldPosition(Vector3 worldPosition)
    {
        float diffX = worldPosition.x - zeroPosition.x;
        float diffY = zeroPosition.y - worldPosition.y;
        int blockX = Mathf.RoundToInt(diffX/blockSize);
        int blockY = Mathf.RoundToInt(diffY/blockSize);
        return new Vector2i(blockX, blockY);
    }

    /// <summary>
    /// Example: cell (2, 3) maps to (5.1, 10.2 - 7.65 = 2.55, 0).
    /// </summary>
    public Vector3 worldPosition(int x, int y)
    {
        Vector3 worldPosition = zeroPosition;
        worldPosition.x += blockSize * x;
        worldPosition.y -= blockSize * y;
        return worldPosition;
    }
    
    /// <summary>
    /// One-slot buffer shared by the physics queries: it avoids allocating per call and keeps only
    /// the first collider found.
    /// </summary>
    Collider2D[] blocksFound = new Collider2D[1];
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public BlockLayout blockAtPositionUsingPhysics(Vector2i position)
    {
        return blockAtPositionUsingPhysics(position.x, position.y);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public BlockLayout blockAtPositionUsingPhysics(int x, int y)
    {
        var count = Physics2D.OverlapBoxNonAlloc(worldPosition(x, y), Vector2.one * (blockSize * .99f), 0f, blocksFound, blockLayerMask);
        if (count > 0)
        {
            return blocksFound[0].GetComponentInParent<BlockLayout>();
        }

        return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public bool doesPositionContainBlock(Vector2i position)
    {
        return doesPositionContainBlock(position.x, position.y);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public bool doesPositionContainBlock(int x, int y, float sizeScaleFactor = 1f)
    {
        var count = Physics2D.OverlapBoxNonAlloc(worldPosition(x, y), Vector2.one * sizeScaleFactor * (blockSize * .99f), 0f, blocksFound, blockLayerMask);
        if (count > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the pool's own list, not a copy, so callers that modify it change the pool's active
    /// set.
    /// </summary>
    public List<BlockLayout> allActiveBlocks()
    {
        return blockPool.activeBlocks;
    }

    public List<BlockLayout> allActiveSolidBlocks()
    {
        return blockPool.activeSolidBlocks;
    }

    public List<BlockLayout> allBlocksToCome()
    {
        return blockPool.blocksToCome;
    }

    public List<BlockLayout> allSolidBlocksToCome()
    {
        List<BlockLayout> result = new List<BlockLayout>();
        int totalBlocks = blockPool.blocksToCome.Count;
        for (int ii = 0; ii < totalBlocks; ii++)
        {
            if (blockPool.blocksToCome[ii].blockIsSolid())
            {
                result.Add(blockPool.blocksToCome[ii]);
            }
        }
        return result;
    }

    /// <summary>
    /// Checks the four edge neighbours in the order (x, y-1), (x+1, y), (x-1, y), (x, y+1). Since
    /// worldPosition places larger y lower on screen, the first cell checked is one row up. Empty
    /// cells are left out, so the result holds 0 to 4 blocks.
    /// </summary>
    public List<BlockLayout> findBlocksAroundPosition(int x, int y)
    {
        List<BlockLayout> foundBlocks = new List<BlockLayout>();

        //  we start with the bottom one and move clockwise
        Vector2i position = new Vector2i(x, y - 1);
        BlockLayout blockFound = blockAtPositionUsingPhysics(position);
        if (blockFound != null)
        {
            foundBlocks.Add(blockFound);
        }

        position = new Vector2i(x + 1, y);
        blockFound = blockAtPositionUsingPhysics(position);
        if (blockFound != null)
        {
            foundBlocks.Add(blockFound);
        }

        position = new Vector2i(x - 1, y);
        blockFound = blockAtPositionUsingPhysics(position);
        if (blockFound != null)
        {
            foundBlocks.Add(blockFound);
        }

        position = new Vector2i(x, y + 1);
        blockFound = blockAtPositionUsingPhysics(position);
        if (blockFound != null)
        {
            foundBlocks.Add(blockFound);
        }

        return foundBlocks;
    }
    #endregion

    #region Level Set Utilities
    public List<string> allLevelSetIDs()
    {
        return blockRowControl.allRowSets();
    }
    
    /// <summary>
    /// Flat, ordered list of (set ID, row in set) pairs; its index is the row index used for
    /// building, HP and level-row lookups.
    /// </summary>
    readonly List<LevelSetIndicator> levelSetIDs = new List<LevelSetIndicator>();
    public void clearLevelSets()
    {
        levelSetIDs.Clear();
    }
    
    /// <summary>
    /// Expands a set ID, or a comma-separated list of IDs, into one entry per row, in order.
    /// Example: "a,b" with 3 and 2 rows gives a0, a1, a2, b0, b1. Items are not trimmed, so spaces
    /// after commas stay part of the ID.
    /// </summary>
    public void addLevelSet(string levelSetString)
    {
        if (levelSetString == null) { return; }

        if (!levelSetString.Contains(","))
        {
            int total = blockRowControl.totalRowsForLevel(levelSetString);
            for (int ii = 0; ii < total; ii++)
            {
                levelSetIDs.Add(new LevelSetIndicator(levelSetString, ii));
            }
        }
        else
        {
            string[] items = levelSetString.Split(',');
            for (int ii = 0; ii < items.Length; ii++)
            {
                int total = blockRowControl.totalRowsForLevel(items[ii]);
                for (int jj = 0; jj < total; jj++)
                {
                    levelSetIDs.Add(new LevelSetIndicator(items[ii], jj));
                }
            }
        }
    }
    #endregion

    #region Drop Dead Blocks
    public void dropDestroyedBlocks()
    {
        StartCoroutine(dropEmAll());
    }

    readonly WaitForSeconds dropEmAllDelay = new WaitForSeconds(.35f);
    /// <summary>
    /// Drains destroyedBlockList in batches of up to 7 solid blocks, one batch every 0.35 seconds.
    /// Non-solid entries are popped and dropped. Blocks destroyed while it waits join later
    /// batches, and the coroutine ends once the list is empty.
    /// </summary>
    System.Collections.IEnumerator dropEmAll()
    {
        var blocksToDrop = new List<BlockMeta>(7);
        while (destroyedBlockList.Count > 0)
        {
            blocksToDrop.Clear();
            while (blocksToDrop.Count < 7 && destroyedBlockList.Count > 0)
            {
                var block = destroyedBlockList.PopFirst();
                if(BlockController.blockTypeIsSolid(block.blockType))
                {
                    blocksToDrop.Add(block);
                }
            }
            dropBlocks(blocksToDrop, 0);
            yield return dropEmAllDelay;
        }
    }

    /// <summary>
    /// Spawns up to 7 falling copies in columns -3 to 3 from left to right, with 0 HP. Example: 5
    /// metas land in columns -3 to 1. prepareAdvance is set up from zeroPosition before each block
    /// is set to fall.
    /// </summary>
    public void dropBlocks(List<BlockMeta> blockMeta, int levelRow)
    {
        int dropPosition = -3;
        int items = blockMeta.Count;
        if (items > 7) { items = 7; }
        for (int ii = 0; ii < items; ii++)
        {
            BlockType primaryBlockType = blockMeta[ii].blockTypeForDisplay();

            BlockLayout layout = blockPool.nextBlock(primaryBlockType);
            layout.rowIndex = levelRow;
            layout.appearAtColumn(dropPosition, false);
            layout.prepareAdvance(blockSize, zeroPosition);
            dropPosition++;
            if (dropPosition > 3)
            {
                dropPosition = -3;
            }

            BlockController theBlock = layout.controller;
            theBlock.setBlockType(primaryBlockType, blockMeta[ii].blockTypeSecondary);
            theBlock.setTreasure(blockMeta[ii].treasure);
            theBlock.setBlockAngle(blockMeta[ii].randomAngle, blockMeta[ii].angle);
            theBlock.setHitPoints(0);
            theBlock.setToFall();
        }
    }

    #endregion
}
