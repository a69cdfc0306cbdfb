/*
 * Checks a LevelMeta for the level editor and adds errors and warnings to problems.
 * generateReportForLevel never clears the list, so reset must run between reports. Level set and
 * objective checks need the editor's level factory. The star, start and doc block checks run
 * without it. trimLevelSets is a separate static helper that drops level set IDs beyond the rows
 * needed for three stars plus a margin. Each levelSets entry is a comma-separated list of set IDs,
 * and an empty ID counts as one row.
 */
using System.Collections.Generic;

public sealed class LevelEditorProblemFinder
{
    /// <summary>
    /// The level sets may give up to 3 rows more than three stars need without a warning. If 20
    /// rows are needed, up to 23 passes and 24 warns.
    /// </summary>
    const int spareRows = 3;

    public List<LevelEditorProblem> problems = new List<LevelEditorProblem>();

    public void reset()
    {
        problems.Clear();
    }

    public void generateReportForLevel(LevelMeta theLevel)
    {
        // A null level gets a single error and no further checks.
        if (theLevel == null)
        {
            addError("No level is loaded");
            return;
        }

        ProceduralLevelFactory factory = levelFactory();
        // A missing factory is reported, and the checks that do not need it still run.
        if (factory == null)
        {
            addError("No level factory to read the level sets with");
        }
        else
        {
            checkLevelSets(theLevel, factory);
            checkObjective(theLevel, factory);
        }

        checkStars(theLevel);
        checkStart(theLevel);
        checkDocBlock(theLevel.docBlockMeta);

        if (problems.Count > 0)
        {
            MDebug.LogOrange(string.Format("[LevelEditorProblemFinder] {0}: {1} problem(s)", theLevel.itemID, problems.Count));
        }
    }

    public static void trimLevelSets(LevelMeta theLevel, int extraRows)
    {
        ProceduralLevelFactory factory = levelFactory();
        // The target is the row count for three stars; with no factory or no positive target
        // nothing is trimmed.
        int rowsNeeded = theLevel.rowsToStar(3);
        if (factory == null || rowsNeeded <= 0)
        {
            return;
        }

        // With 10 rows needed and extraRows 2, 12 rows are kept. IDs are kept in order until the
        // running count reaches 12, so the set that crosses 12 is kept whole.
        int rowsToKeep = rowsNeeded + extraRows;
        int rowCount = 0;
        int removed = 0;
        List<string> trimmed = new List<string>(theLevel.levelSets.Count);

        for (int i = 0; i < theLevel.levelSets.Count; i++)
        {
            string[] setIDs = theLevel.levelSets[i].Split(',');
            // Entries that start after the limit are dropped whole; each of their IDs counts
            // toward removed.
            if (rowCount >= rowsToKeep)
            {
                removed += setIDs.Length;
                continue;
            }

            List<string> kept = new List<string>(setIDs.Length);
            for (int j = 0; j < setIDs.Length; j++)
            {
                // Inside an entry, the IDs after the limit is reached are dropped. The first ID of
                // an entry that reaches this loop is always kept.
                if (rowCount >= rowsToKeep)
                {
                    removed++;
                    continue;
                }
                kept.Add(setIDs[j]);
                rowCount += rowsForSet(factory, setIDs[j]);
            }
            trimmed.Add(string.Join(",", kept.ToArray()));
        }

        // If nothing was dropped, levelSets is left exactly as it was.
        if (removed == 0)
        {
            return;
        }

        MDebug.LogOrange(string.Format("[LevelEditorProblemFinder] trimmed {0} level set(s) past row {1} from {2}", removed, rowsToKeep, theLevel.itemID));
        // The same list object is refilled rather than replaced.
        theLevel.levelSets.Clear();
        theLevel.levelSets.AddRange(trimmed);
    }

    static ProceduralLevelFactory levelFactory()
    {
        LevelEditorController editor = SingletonMono<LevelEditorController>.instance;
        if (editor == null)
        {
            return null;
        }
        return editor.factory;
    }

    static int rowsForSet(ProceduralLevelFactory factory, string setID)
    {
        // An empty ID counts as one row, the same as in checkLevelSets.
        if (string.IsNullOrEmpty(setID))
        {
            return 1;
        }
        return factory.rowsInLevelSet(setID);
    }

    static List<string> levelSetIDs(LevelMeta theLevel)
    {
        List<string> setIDs = new List<string>();
        for (int i = 0; i < theLevel.levelSets.Count; i++)
        {
            // All entries are flattened into one ID list. Empty IDs, as in "a,,b", are kept so
            // that they count as rows.
            setIDs.AddRange(theLevel.levelSets[i].Split(','));
        }
        return setIDs;
    }

    void checkLevelSets(LevelMeta theLevel, ProceduralLevelFactory factory)
    {
        int rowsNeeded = theLevel.rowsToStar(3);
        if (rowsNeeded <= 0)
        {
            // This is reported, but the set checks still run.
            addError("The level needs 0 rows for 3 stars");
        }

        List<string> setIDs = levelSetIDs(theLevel);
        int rowCount = 0;
        int namedSets = 0;

        for (int i = 0; i < setIDs.Count; i++)
        {
            string setID = setIDs[i];
            if (string.IsNullOrEmpty(setID))
            {
                // The warning gives the 1-based row at which the empty set would begin.
                addWarning(string.Format("Missing level set at row {0}", rowCount + 1));
                rowCount++;
                continue;
            }

            namedSets++;
            int rows = factory.rowsInLevelSet(setID);
            if (rows == 0)
            {
                // A set with no rows is reported but still adds 0 to the count.
                addError(string.Format("Level set '{0}' (row {1}) has no rows", setID, rowCount + 1));
            }
            rowCount += rows;
        }

        if (namedSets == 0)
        {
            // When every ID is empty, this error replaces the row-total comparison below.
            addError("The level has no level sets");
            return;
        }

        // With 20 rows needed: 18 is an error, 20 to 23 give nothing, and 24 is a warning.
        if (rowCount < rowsNeeded)
        {
            addError(string.Format("The level needs {0} rows but its sets give {1}", rowsNeeded, rowCount));
        }
        else if (rowsNeeded > 0 && rowCount > rowsNeeded + spareRows)
        {
            addWarning(string.Format("The sets give {0} rows, {1} more than the {2} needed: trim the sets", rowCount, rowCount - rowsNeeded, rowsNeeded));
        }
    }

    void checkObjective(LevelMeta theLevel, ProceduralLevelFactory factory)
    {
        BlockType objectiveBlock = BlockType.none;
        BlockTreasureType objectiveTreasure = BlockTreasureType.none;

        switch (theLevel.objectiveMode)
        {
            case LevelObjectiveMode.none:
                addError("The level has no objective");
                return;
            case LevelObjectiveMode.clearAll:
                // A clear-all objective needs no block search.
                return;
            case LevelObjectiveMode.gems:
                objectiveBlock = BlockType.gem;
                // A gem counts whether it is the block type or the treasure the block carries.
                objectiveTreasure = BlockTreasureType.gem;
                break;
            case LevelObjectiveMode.pinatas:
                objectiveBlock = BlockType.pinata;
                break;
            case LevelObjectiveMode.pineapples:
                objectiveBlock = BlockType.pineapple;
                objectiveTreasure = BlockTreasureType.pineapple;
                break;
            case LevelObjectiveMode.oozes:
                objectiveBlock = BlockType.ooze;
                break;
            case LevelObjectiveMode.painting:
                objectiveBlock = BlockType.painting;
                break;
        }

        if (theLevel.objectiveCount <= 0)
        {
            // A non-positive count is reported, but the row scan still runs.
            addError(string.Format("The objective is {0} but the objective count is {1}", theLevel.objectiveMode, theLevel.objectiveCount));
        }

        int rowsNeeded = theLevel.rowsToStar(3);
        int rowCount = 0;
        int found = 0;
        List<string> setIDs = levelSetIDs(theLevel);

        // Only the first rowsNeeded rows are scanned. If rowsNeeded is 0 or less, no row is
        // scanned and found stays 0.
        for (int i = 0; i < setIDs.Count && rowCount < rowsNeeded; i++)
        {
            if (string.IsNullOrEmpty(setIDs[i]))
            {
                rowCount++;
                continue;
            }

            int rows = factory.rowsInLevelSet(setIDs[i]);
            for (int r = 0; r < rows && rowCount < rowsNeeded; r++)
            {
                LevelRowMeta row = factory.rowForLevel(setIDs[i], r);
                // A row that cannot be read still counts toward rowsNeeded.
                rowCount++;
                if (row == null)
                {
                    continue;
                }

                // true is passed only for the first row scanned.
                List<BlockMeta> blocks = factory.buildRowMeta(row, rowCount == 1);
                for (int b = 0; b < blocks.Count; b++)
                {
                    BlockMeta block = blocks[b];
                    // Each block counts once, even when more than one of these tests matches.
                    if (block.blockType == objectiveBlock || block.blockTypeSecondary == objectiveBlock || (objectiveTreasure != BlockTreasureType.none && block.treasure == objectiveTreasure))
                    {
                        found++;
                    }
                }
            }
        }

        if (found == 0)
        {
            addError(string.Format("The objective is {0} but the first {1} rows have no {2} blocks", theLevel.objectiveMode, rowsNeeded, objectiveBlock));
        }
        else if (found < theLevel.objectiveCount && (theLevel.objectiveMode == LevelObjectiveMode.gems || theLevel.objectiveMode == LevelObjectiveMode.pinatas || theLevel.objectiveMode == LevelObjectiveMode.pineapples))
        {
            addWarning(string.Format("The objective needs {0} {1} but the rows gave {2}", theLevel.objectiveCount, theLevel.objectiveMode, found));
        }
    }

    void checkStars(LevelMeta theLevel)
    {
        int previousScore = 0;
        int previousRows = 0;

        for (int star = 1; star <= 5; star++)
        {
            int score = theLevel.scoreNeededForStar(star);
            int rows = theLevel.rowsToStar(star);

            // A fourth or fifth star with no positive row count is taken as unused and skipped.
            if (star > 3 && rows <= 0)
            {
                continue;
            }

            if (score <= 0)
            {
                addError(string.Format("The score for {0} star(s) is {1}", star, score));
            }
            else if (score < previousScore)
            {
                // Scores must not go down from one star to the next.
                addError(string.Format("The score for {0} stars ({1}) is lower than for {2} ({3})", star, score, star - 1, previousScore));
            }

            // Rows are compared only for stars 4 and 5, against the last positive row count. Three
            // stars at 20 rows and four at 18 is an error.
            if (star > 3 && rows < previousRows)
            {
                addError(string.Format("{0} star(s) need {1} rows, fewer than the {2} for {3}", star, rows, previousRows, star - 1));
            }

            previousScore = score;
            // Non-positive row counts never replace previousRows, so a gap does not reset the
            // comparison.
            if (rows > 0)
            {
                previousRows = rows;
            }
        }
    }

    void checkStart(LevelMeta theLevel)
    {
        if (theLevel.startingBallCount <= 0)
        {
            addError(string.Format("The level starts with {0} piffles", theLevel.startingBallCount));
        }

        if (theLevel.startRowAdvance <= 0)
        {
            addWarning("No rows show at the start of the level");
        }
        else if (theLevel.rowsToStar(3) > 0 && theLevel.startRowAdvance > theLevel.rowsToStar(3))
        {
            addWarning(string.Format("{0} rows show at the start but the level only has {1}", theLevel.startRowAdvance, theLevel.rowsToStar(3)));
        }
    }

    void checkDocBlock(DocBlockMeta doc)
    {
        // A null or disabled doc block is not checked.
        if (doc == null || !doc.IsEnabled)
        {
            return;
        }

        if (doc.healingEffectWeighting <= 0 && doc.transformEffectWeighting <= 0 && doc.addBlocksEffectWeighting <= 0)
        {
            addWarning("The doc block visits but every effect weighting is 0");
        }

        checkRange("doc block turns between visits", doc.minTurnsBetweenVisits, doc.maxTurnsBetweenVisits);

        // Ranges are checked only for effects that have a positive weighting.
        if (doc.healingEffectWeighting > 0)
        {
            checkRange("doc block % of blocks healed", doc.countPercentMin, doc.countPercentMax);
            checkRange("doc block % of hp restored", doc.hpPercentMin, doc.hpPercentMax);
        }

        if (doc.transformEffectWeighting > 0)
        {
            if (doc.blocksToChangeTo.Count == 0)
            {
                addError("The doc block transforms blocks but has no block types to transform to");
            }
            checkRange("doc block blocks to transform", doc.minBlocksToTransform, doc.maxBlocksToTransform);
        }

        if (doc.addBlocksEffectWeighting > 0)
        {
            if (doc.blocksToAdd.Count == 0)
            {
                addError("The doc block adds blocks but has no block types to add");
            }
            checkRange("doc block blocks to add", doc.minBlocksToAdd, doc.maxBlocksToAdd);
            checkRange("doc block hp of added blocks", doc.minBlockHP, doc.maxBlockHP);
        }
    }

    void checkRange(string what, float min, float max)
    {
        // Equal min and max are allowed; only min above max is an error.
        if (min > max)
        {
            addError(string.Format("The {0}: min {1} is more than max {2}", what, min, max));
        }
    }

    void addError(string description)
    {
        problems.Add(new LevelEditorProblem(description, true));
    }

    void addWarning(string description)
    {
        problems.Add(new LevelEditorProblem(description, false));
    }
}
