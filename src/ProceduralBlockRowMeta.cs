/*
 * Stores the procedural level data that text commands define and builds block rows from it. The
 * commands registered in bootstrap parse arguments into LevelRowMeta rows, grouped by level set ID
 * in row order, and into block set, block count, block position and specific row definitions keyed
 * case-insensitively by ID. blocksWithRow resolves a row's IDs: a specific row is copied as it is,
 * and otherwise a count is drawn, that many distinct columns are drawn, and each column gets a
 * block dealt from a per-set drop bag plus an optional secondary type. Bags persist between rows
 * until resetDropRates runs or that set is redefined.
 */
using System;
using System.Collections.Generic;

public sealed class ProceduralBlockRowMeta
{
    /// <summary>
    /// Rows are seven columns wide, and positions are stored centred: column indices 0..6 become
    /// -3..3 through halfColumnCount (7 / 2 = 3).
    /// </summary>
    const int columnCount = 7;
    const int halfColumnCount = columnCount / 2;

    readonly Dictionary<string, List<LevelRowMeta>> levelRows = new Dictionary<string, List<LevelRowMeta>>(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, BlockSetMeta> blockSets = new Dictionary<string, BlockSetMeta>(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, BlockCountMeta> blockCounts = new Dictionary<string, BlockCountMeta>(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, BlockPositionsMeta> blockPositions = new Dictionary<string, BlockPositionsMeta>(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, SpecificRowMeta> specificRows = new Dictionary<string, SpecificRowMeta>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Remaining draws per block set ID. Each list holds entry indices, one per unit of drop rate,
    /// and shrinks as blocks are dealt.
    /// </summary>
    readonly Dictionary<string, List<int>> dropBags = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Each command is registered under a long name and a short alias with the same handler, so
    /// both spellings work in data.
    /// </summary>
    public void bootstrap()
    {
        CommandDispatch.dispatcher.registerFunction("defineLevelRow", defineLevelRow);
        CommandDispatch.dispatcher.registerFunction("_dlr", defineLevelRow);
        CommandDispatch.dispatcher.registerFunction("defineBlockSet", defineBlockSet);
        CommandDispatch.dispatcher.registerFunction("_dbs", defineBlockSet);
        CommandDispatch.dispatcher.registerFunction("defineBlockCount", defineBlockCount);
        CommandDispatch.dispatcher.registerFunction("_dbc", defineBlockCount);
        CommandDispatch.dispatcher.registerFunction("defineBlockPositions", defineBlockPositions);
        CommandDispatch.dispatcher.registerFunction("_dbp", defineBlockPositions);
        CommandDispatch.dispatcher.registerFunction("defineSpecificRow", defineSpecificRow);
        CommandDispatch.dispatcher.registerFunction("_dsr", defineSpecificRow);
    }

    #region Commands
    void defineLevelRow(Command theCommand)
    {
        // Arguments after the command name are the level set ID, row index, five definition IDs,
        // then ballCounter, blobSpacing and four HP factors. Missing or unparseable numbers keep
        // the LevelRowMeta defaults.
        List<string> args = theCommand.slicedArgList(1);
        LevelRowMeta row = new LevelRowMeta();
        row.itemID = idArg(args, 0);
        // The row index falls back to -1, which updateLevelRow treats as appending after the last
        // row.
        row.rowIndex = MathfExtensions.parseInt(textArg(args, 1), -1);
        row.blockSetID = idArg(args, 2);
        row.secondaryBlockSetID = idArg(args, 3);
        row.blockCountID = idArg(args, 4);
        row.blockPositionsID = idArg(args, 5);
        row.specificRowID = idArg(args, 6);
        row.ballCounter = MathfExtensions.parseFloat(textArg(args, 7), row.ballCounter);
        row.blobSpacing = MathfExtensions.parseFloat(textArg(args, 8), row.blobSpacing);
        row.regularHPFactor = MathfExtensions.parseFloat(textArg(args, 9), row.regularHPFactor);
        row.hardHPFactor = MathfExtensions.parseFloat(textArg(args, 10), row.hardHPFactor);
        row.vhardHPFactor = MathfExtensions.parseFloat(textArg(args, 11), row.vhardHPFactor);
        row.blobHPFactor = MathfExtensions.parseFloat(textArg(args, 12), row.blobHPFactor);

        // The whole row is parsed before this check, and a row without a level set ID is
        // discarded.
        if (row.itemID == null)
        {
            MDebug.LogError("[ProceduralBlockRowMeta] defineLevelRow without a level set ID: " + theCommand);
            return;
        }
        updateLevelRow(row);
    }

    void defineBlockSet(Command theCommand)
    {
        List<string> args = theCommand.slicedArgList(1);
        BlockSetMeta blockSet = new BlockSetMeta();
        blockSet.itemID = idArg(args, 0);

        // Each token is an optional 'rate*' prefix followed by an entry. "3*square" gives drop
        // rate 3, and plain "square" gives 1. An unparseable rate falls back to 0, which keeps the
        // entry out of drop bags, secondary picks and the mechanics list.
        for (int ii = 1; ii < args.Count; ii++)
        {
            string token = args[ii].Trim();
            if (token.Length == 0)
            {
                continue;
            }

            int dropRate = 1;
            int rateSeparator = token.IndexOf('*');
            if (rateSeparator >= 0)
            {
                dropRate = MathfExtensions.parseInt(token.Substring(0, rateSeparator), 0);
                token = token.Substring(rateSeparator + 1);
            }

            BlockSetMeta.Entry entry = parseEntry(token);
            // An invalid entry is logged and skipped, and the rest of the set still loads.
            if (entry == null)
            {
                MDebug.LogError(string.Format("[ProceduralBlockRowMeta] Block set '{0}' has an empty entry '{1}'", blockSet.itemID, args[ii]));
                continue;
            }
            entry.dropRate = dropRate;
            blockSet.entries.Add(entry);
        }

        if (blockSet.itemID == null)
        {
            MDebug.LogError("[ProceduralBlockRowMeta] defineBlockSet without an ID: " + theCommand);
            return;
        }
        updateBlockSet(blockSet);
    }

    void defineBlockCount(Command theCommand)
    {
        List<string> args = theCommand.slicedArgList(1);
        BlockCountMeta blockCount = new BlockCountMeta();
        blockCount.itemID = idArg(args, 0);
        // Up to eight weights are read. Weight index n is the chance of n blocks, so counts run
        // from 0 to all seven columns.
        for (int ii = 1; ii < args.Count && ii <= columnCount + 1; ii++)
        {
            blockCount.countWeights.Add(MathfExtensions.parseInt(args[ii], 0));
        }

        if (blockCount.itemID == null)
        {
            MDebug.LogError("[ProceduralBlockRowMeta] defineBlockCount without an ID: " + theCommand);
            return;
        }
        updateBlockCount(blockCount);
    }

    void defineBlockPositions(Command theCommand)
    {
        List<string> args = theCommand.slicedArgList(1);
        BlockPositionsMeta positions = new BlockPositionsMeta();
        positions.itemID = idArg(args, 0);
        // Up to seven weights, one per column from left (-3) to right (3); columns that are not
        // listed get weight 0 when picking.
        for (int ii = 1; ii < args.Count && ii <= columnCount; ii++)
        {
            positions.columnWeights.Add(MathfExtensions.parseInt(args[ii], 0));
        }

        if (positions.itemID == null)
        {
            MDebug.LogError("[ProceduralBlockRowMeta] defineBlockPositions without an ID: " + theCommand);
            return;
        }
        updateBlockPosition(positions);
    }

    void defineSpecificRow(Command theCommand)
    {
        List<string> args = theCommand.slicedArgList(1);
        SpecificRowMeta specific = new SpecificRowMeta();
        specific.itemID = idArg(args, 0);
        // Argument n describes column n - 1. An unparseable or empty argument leaves its column
        // empty without shifting later blocks, so the fourth column argument always lands at
        // position 0, the centre.
        for (int ii = 1; ii < args.Count && ii <= columnCount; ii++)
        {
            BlockSetMeta.Entry entry = parseEntry(args[ii]);
            if (entry == null)
            {
                continue;
            }
            BlockMeta block = blockMetaFor(entry);
            block.positionIndex = ii - 1 - halfColumnCount;
            specific.blocks.Add(block);
        }

        if (specific.itemID == null)
        {
            MDebug.LogError("[ProceduralBlockRowMeta] defineSpecificRow without an ID: " + theCommand);
            return;
        }
        updateSpecificRow(specific);
    }

    static string textArg(List<string> args, int index)
    {
        if (index < 0 || index >= args.Count)
        {
            return null;
        }
        return args[index];
    }

    /// <summary>
    /// Blank, "-" and "none" in any case all mean no ID and return null.
    /// </summary>
    static string idArg(List<string> args, int index)
    {
        string text = textArg(args, index);
        if (text == null)
        {
            return null;
        }

        text = text.Trim();
        if (text.Length == 0 || text == "-" || string.Equals(text, "none", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        return text;
    }

    /// <summary>
    /// Entries read 'type:secondary:treasure:angle', and only the first part is needed. An entry
    /// with neither a block type nor a treasure returns null, while a treasure-only entry such as
    /// "-::ball_standard" is kept with type none.
    /// </summary>
    static BlockSetMeta.Entry parseEntry(string token)
    {
        if (token == null)
        {
            return null;
        }

        string[] parts = token.Trim().Split(':');
        string typeName = parts[0].Trim().ToLowerInvariant();
        BlockType blockType = BlockType.none;
        if (typeName.Length > 0 && typeName != "-")
        {
            blockType = BlockController.fastParseBlockType(typeName, BlockType.none);
        }

        BlockType secondaryType = BlockType.none;
        if (parts.Length > 1 && parts[1].Trim().Length > 0)
        {
            secondaryType = BlockController.fastParseBlockType(parts[1].Trim().ToLowerInvariant(), BlockType.none);
        }

        BlockTreasureType treasure = BlockTreasureType.none;
        // An unknown treasure name is logged and treated as none; the block type still counts.
        if (parts.Length > 2 && parts[2].Trim().Length > 0 && !Enum.TryParse(parts[2].Trim(), true, out treasure))
        {
            MDebug.LogError(string.Format("[ProceduralBlockRowMeta] Unknown treasure '{0}' in '{1}'", parts[2], token));
            treasure = BlockTreasureType.none;
        }

        if (blockType == BlockType.none && treasure == BlockTreasureType.none)
        {
            return null;
        }

        BlockSetMeta.Entry entry = new BlockSetMeta.Entry();
        entry.blockType = blockType;
        entry.blockTypeSecondary = secondaryType;
        entry.treasure = treasure;

        // An empty angle or "r" means a random rotation; any other value is parsed as a fixed
        // angle, falling back to 0.
        string angle = parts.Length > 3 ? parts[3].Trim() : string.Empty;
        entry.randomAngle = angle.Length == 0 || angle == "r";
        entry.angle = entry.randomAngle ? 0f : MathfExtensions.parseFloat(angle, 0f);
        return entry;
    }
    #endregion

    #region Definitions
    public List<string> allRowSets()
    {
        // Level set IDs sorted case-insensitively, matching the dictionary's key comparison.
        List<string> result = new List<string>(levelRows.Keys);
        result.Sort(StringComparer.OrdinalIgnoreCase);
        return result;
    }

    public int totalRowsForLevel(string levelSetID)
    {
        List<LevelRowMeta> rows;
        if (levelSetID == null || !levelRows.TryGetValue(levelSetID, out rows))
        {
            return 0;
        }
        return rows.Count;
    }

    public LevelRowMeta levelRowFor(string levelSetID, int setRow)
    {
        List<LevelRowMeta> rows;
        // An out-of-range row is logged and replaced by a new empty row carrying the requested set
        // ID and index, instead of null.
        if (levelSetID != null && levelRows.TryGetValue(levelSetID, out rows) && setRow >= 0 && setRow < rows.Count)
        {
            return rows[setRow];
        }

        MDebug.LogError(string.Format("[ProceduralBlockRowMeta] No row {0} in level set '{1}'; using an empty row", setRow, levelSetID));
        LevelRowMeta emptyRow = new LevelRowMeta();
        emptyRow.itemID = levelSetID;
        emptyRow.rowIndex = setRow;
        return emptyRow;
    }

    /// <summary>
    /// Removes every row of the set at once; the definitions those rows referred to stay.
    /// </summary>
    public void clearLevelSet(string levelSetID)
    {
        levelRows.Remove(levelSetID);
    }

    public void updateLevelRow(LevelRowMeta newMeta)
    {
        if (string.IsNullOrEmpty(newMeta.itemID))
        {
            MDebug.LogError("[ProceduralBlockRowMeta] updateLevelRow was passed a row without a level set ID");
            return;
        }

        List<LevelRowMeta> rows;
        if (!levelRows.TryGetValue(newMeta.itemID, out rows))
        {
            rows = new List<LevelRowMeta>(16);
            levelRows[newMeta.itemID] = rows;
        }

        // A negative index appends, and a larger index pads the gap with empty rows. With 2 rows
        // and rowIndex 4, empty rows fill positions 2, 3 and 4, and then the new meta replaces
        // position 4.
        if (newMeta.rowIndex < 0)
        {
            newMeta.rowIndex = rows.Count;
        }

        while (rows.Count <= newMeta.rowIndex)
        {
            LevelRowMeta emptyRow = new LevelRowMeta();
            emptyRow.itemID = newMeta.itemID;
            emptyRow.rowIndex = rows.Count;
            rows.Add(emptyRow);
        }
        rows[newMeta.rowIndex] = newMeta;
    }

    public void removeLevelRow(LevelRowMeta metaToRemove)
    {
        List<LevelRowMeta> rows;
        if (string.IsNullOrEmpty(metaToRemove.itemID) || !levelRows.TryGetValue(metaToRemove.itemID, out rows))
        {
            return;
        }

        // Rows are matched by reference first, then by their stored rowIndex if that object is not
        // in the list.
        int index = rows.IndexOf(metaToRemove);
        if (index < 0 && metaToRemove.rowIndex >= 0 && metaToRemove.rowIndex < rows.Count)
        {
            index = metaToRemove.rowIndex;
        }
        if (index < 0)
        {
            return;
        }

        rows.RemoveAt(index);
        // Later rows shift down one place, so their rowIndex fields are renumbered to match their
        // list position.
        for (int ii = index; ii < rows.Count; ii++)
        {
            rows[ii].rowIndex = ii;
        }
    }

    public void updateBlockSet(BlockSetMeta newMeta)
    {
        if (string.IsNullOrEmpty(newMeta.itemID))
        {
            MDebug.LogError("[ProceduralBlockRowMeta] updateBlockSet was passed a block set without an ID");
            return;
        }
        blockSets[newMeta.itemID] = newMeta;
        // Dropping the set's bag makes the next draw refill from the new entries and rates instead
        // of dealing indices from the old definition.
        dropBags.Remove(newMeta.itemID);
    }

    public void updateBlockCount(BlockCountMeta newMeta)
    {
        if (string.IsNullOrEmpty(newMeta.itemID))
        {
            MDebug.LogError("[ProceduralBlockRowMeta] updateBlockCount was passed a block count without an ID");
            return;
        }
        blockCounts[newMeta.itemID] = newMeta;
    }

    public void updateBlockPosition(BlockPositionsMeta newMeta)
    {
        if (string.IsNullOrEmpty(newMeta.itemID))
        {
            MDebug.LogError("[ProceduralBlockRowMeta] updateBlockPosition was passed block positions without an ID");
            return;
        }
        blockPositions[newMeta.itemID] = newMeta;
    }

    public void updateSpecificRow(SpecificRowMeta newMeta)
    {
        if (string.IsNullOrEmpty(newMeta.itemID))
        {
            MDebug.LogError("[ProceduralBlockRowMeta] updateSpecificRow was passed a specific row without an ID");
            return;
        }
        specificRows[newMeta.itemID] = newMeta;
    }

    public BlockSetMeta blockSetForRow(LevelRowMeta theRow)
    {
        return lookup(blockSets, theRow == null ? null : theRow.blockSetID);
    }

    public BlockSetMeta secondaryBlockSetForRow(LevelRowMeta theRow)
    {
        return lookup(blockSets, theRow == null ? null : theRow.secondaryBlockSetID);
    }

    public BlockCountMeta blockCountForRow(LevelRowMeta theRow)
    {
        return lookup(blockCounts, theRow == null ? null : theRow.blockCountID);
    }

    public BlockPositionsMeta blockPositionsForRow(LevelRowMeta theRow)
    {
        return lookup(blockPositions, theRow == null ? null : theRow.blockPositionsID);
    }

    public SpecificRowMeta specificForRow(LevelRowMeta theRow)
    {
        return lookup(specificRows, theRow == null ? null : theRow.specificRowID);
    }

    /// <summary>
    /// A null key or an unknown ID yields null, which callers treat as no definition.
    /// </summary>
    static T lookup<T>(Dictionary<string, T> map, string key) where T : class
    {
        T found;
        if (key == null || !map.TryGetValue(key, out found))
        {
            return null;
        }
        return found;
    }
    #endregion

    #region Row Building
    /// <summary>
    /// Empties every drop bag, so each block set deals from a full bag on its next draw.
    /// </summary>
    public void resetDropRates()
    {
        dropBags.Clear();
    }

    /// <summary>
    /// Lists the distinct mechanics a row can produce, in definition order. These are
    /// 'type:secondary' pairs and treasure names for block set entries, bare type names for
    /// secondary set entries, and ball_standard if a ball may be added. Entries with a zero rate
    /// are left out.
    /// </summary>
    public List<string> allPossibleMechanics(LevelRowMeta levelRow)
    {
        List<string> mechanics = new List<string>();
        if (levelRow == null)
        {
            return mechanics;
        }

        if (levelRow.isSpecificRow())
        {
            SpecificRowMeta specific = specificForRow(levelRow);
            if (specific != null)
            {
                for (int ii = 0; ii < specific.blocks.Count; ii++)
                {
                    BlockMeta block = specific.blocks[ii];
                    addMechanic(mechanics, block.blockType, block.blockTypeSecondary, block.treasure);
                }
            }
            return mechanics;
        }

        BlockSetMeta blockSet = blockSetForRow(levelRow);
        if (blockSet != null)
        {
            for (int ii = 0; ii < blockSet.entries.Count; ii++)
            {
                BlockSetMeta.Entry entry = blockSet.entries[ii];
                if (entry.dropRate > 0)
                {
                    addMechanic(mechanics, entry.blockType, entry.blockTypeSecondary, entry.treasure);
                }
            }
        }

        BlockSetMeta secondarySet = secondaryBlockSetForRow(levelRow);
        if (secondarySet != null)
        {
            for (int ii = 0; ii < secondarySet.entries.Count; ii++)
            {
                if (secondarySet.entries[ii].dropRate > 0)
                {
                    addMechanic(mechanics, secondarySet.entries[ii].blockType.ToString());
                }
            }
        }

        if (levelRow.shouldTryToAddBall())
        {
            addMechanic(mechanics, BlockTreasureType.ball_standard.ToString());
        }

        return mechanics;
    }

    static void addMechanic(List<string> mechanics, BlockType blockType, BlockType secondaryType, BlockTreasureType treasure)
    {
        // Example: square with no secondary gives "square:none".
        addMechanic(mechanics, blockType + ":" + secondaryType);
        if (treasure != BlockTreasureType.none)
        {
            addMechanic(mechanics, treasure.ToString());
        }
    }

    static void addMechanic(List<string> mechanics, string mechanic)
    {
        if (!mechanics.Contains(mechanic))
        {
            mechanics.Add(mechanic);
        }
    }

    /// <summary>
    /// extraBlocks is added to the drawn count before columns are chosen. The result can still be
    /// smaller, because pickColumns stops once no weighted column remains.
    /// </summary>
    public List<BlockMeta> blocksWithRow(LevelRowMeta levelRow, bool allowBlobs, int extraBlocks)
    {
        List<BlockMeta> result = new List<BlockMeta>(columnCount);
        if (levelRow == null)
        {
            return result;
        }

        if (levelRow.isSpecificRow())
        {
            SpecificRowMeta specific = specificForRow(levelRow);
            if (specific == null)
            {
                MDebug.LogError(string.Format("[ProceduralBlockRowMeta] Row {0} of '{1}' uses the undefined specific row '{2}'", levelRow.rowIndex, levelRow.itemID, levelRow.specificRowID));
                return result;
            }

            for (int ii = 0; ii < specific.blocks.Count; ii++)
            {
                // Copies are returned so callers can change positions or angles without altering
                // the stored definition.
                result.Add(copyOf(specific.blocks[ii]));
            }
            return result;
        }

        int count = pickBlockCount(blockCountForRow(levelRow)) + extraBlocks;
        List<int> columns = pickColumns(blockPositionsForRow(levelRow), count);

        BlockSetMeta blockSet = blockSetForRow(levelRow);
        BlockSetMeta secondarySet = secondaryBlockSetForRow(levelRow);
        for (int ii = 0; ii < columns.Count; ii++)
        {
            BlockMeta block = pickFromSet(blockSet, allowBlobs);
            block.positionIndex = columns[ii];
            block.proceduralBlockSet = blockSet;

            // A secondary type is only drawn when the dealt entry has none of its own and its
            // primary type accepts one.
            if (secondarySet != null && block.blockTypeSecondary == BlockType.none && BlockController.blockTypeCanHaveSecondaryBlock(block.blockType))
            {
                block.blockTypeSecondary = pickSecondary(secondarySet, block.blockType);
            }

            result.Add(block);
        }

        return result;
    }

    /// <summary>
    /// The picked weight index is the count itself. No count definition, or all-zero weights, means
    /// zero blocks.
    /// </summary>
    static int pickBlockCount(BlockCountMeta countMeta)
    {
        if (countMeta == null)
        {
            return 0;
        }

        int index = pickWeightedIndex(countMeta.countWeights);
        return index < 0 ? 0 : index;
    }

    static List<int> pickColumns(BlockPositionsMeta positionsMeta, int count)
    {
        List<int> weights = new List<int>(columnCount);
        for (int ii = 0; ii < columnCount; ii++)
        {
            int weight = 1;
            if (positionsMeta != null)
            {
                // With a positions definition, unlisted columns get weight 0; without one, every
                // column has weight 1.
                weight = ii < positionsMeta.columnWeights.Count ? positionsMeta.columnWeights[ii] : 0;
            }
            weights.Add(Math.Max(weight, 0));
        }

        List<int> columns = new List<int>(columnCount);
        // Each chosen column's weight is zeroed, so no column is drawn twice, and the loop ends
        // early once every remaining weight is zero. The results are sorted left to right, e.g.
        // indices 5 and 1 become positions -2 and 2.
        while (columns.Count < count)
        {
            int index = pickWeightedIndex(weights);
            if (index < 0)
            {
                break;
            }
            weights[index] = 0;
            columns.Add(index - halfColumnCount);
        }

        columns.Sort();
        return columns;
    }

    /// <summary>
    /// Weighted pick over weights clamped at zero. With [2, 0, 3] the total is 5: rolls 0-1 return
    /// 0 and rolls 2-4 return 2. An empty or all-zero list gives -1.
    /// </summary>
    static int pickWeightedIndex(List<int> weights)
    {
        int total = 0;
        for (int ii = 0; ii < weights.Count; ii++)
        {
            total += Math.Max(weights[ii], 0);
        }
        if (total <= 0)
        {
            return -1;
        }

        int roll = MightyRandom.Range(0, total);
        for (int ii = 0; ii < weights.Count; ii++)
        {
            int weight = Math.Max(weights[ii], 0);
            if (roll < weight)
            {
                return ii;
            }
            roll -= weight;
        }
        return -1;
    }

    /// <summary>
    /// Deals from this set's bag, where each draw removes its slot. Across rows, entries therefore
    /// come out in proportion to their drop rates, like a deck that is refilled when empty.
    /// </summary>
    BlockMeta pickFromSet(BlockSetMeta blockSet, bool allowBlobs)
    {
        if (blockSet == null || blockSet.entries.Count == 0)
        {
            return new BlockMeta();
        }

        List<int> bag;
        if (!dropBags.TryGetValue(blockSet.itemID, out bag))
        {
            bag = new List<int>(16);
            dropBags[blockSet.itemID] = bag;
        }

        // The second attempt refills even a non-empty bag, covering a bag whose leftovers are all
        // blobs when blobs are not allowed. With rates square 3 and blobGreen 1, three squares
        // leave only the blob, so with allowBlobs false the bag refills to four slots and deals a
        // square.
        for (int attempt = 0; attempt < 2; attempt++)
        {
            if (bag.Count == 0 || attempt > 0)
            {
                fillBag(bag, blockSet);
            }

            int picked = pickFromBag(bag, blockSet, allowBlobs);
            if (picked >= 0)
            {
                return blockMetaFor(blockSet.entries[picked]);
            }
        }

        // Reached when even a full bag has no allowed slot, e.g. a set of only blobs with blobs
        // disallowed, or a set where every rate is 0.
        return new BlockMeta();
    }

    /// <summary>
    /// Each entry index is repeated dropRate times, so zero or negative rates add nothing.
    /// </summary>
    static void fillBag(List<int> bag, BlockSetMeta blockSet)
    {
        bag.Clear();
        for (int ii = 0; ii < blockSet.entries.Count; ii++)
        {
            for (int jj = 0; jj < blockSet.entries[ii].dropRate; jj++)
            {
                bag.Add(ii);
            }
        }
    }

    /// <summary>
    /// Counts the allowed slots, rolls among them, then walks the bag skipping disallowed slots
    /// until the roll reaches zero, and removes the chosen slot. Skipped blob slots stay in the bag
    /// for later draws.
    /// </summary>
    static int pickFromBag(List<int> bag, BlockSetMeta blockSet, bool allowBlobs)
    {
        int candidates = 0;
        for (int ii = 0; ii < bag.Count; ii++)
        {
            if (allowBlobs || !isBlob(blockSet.entries[bag[ii]].blockType))
            {
                candidates++;
            }
        }
        if (candidates == 0)
        {
            return -1;
        }

        int roll = MightyRandom.Range(0, candidates);
        for (int ii = 0; ii < bag.Count; ii++)
        {
            if (!allowBlobs && isBlob(blockSet.entries[bag[ii]].blockType))
            {
                continue;
            }

            if (roll == 0)
            {
                int picked = bag[ii];
                bag.RemoveAt(ii);
                return picked;
            }
            roll--;
        }
        return -1;
    }

    /// <summary>
    /// Secondary types are weighted by drop rate, and combinations that BlockController rejects for
    /// this primary get weight 0. Returns none when nothing qualifies.
    /// </summary>
    static BlockType pickSecondary(BlockSetMeta secondarySet, BlockType primaryType)
    {
        List<int> weights = new List<int>(secondarySet.entries.Count);
        for (int ii = 0; ii < secondarySet.entries.Count; ii++)
        {
            BlockSetMeta.Entry entry = secondarySet.entries[ii];
            weights.Add(BlockController.isAllowedSecondarySetup(primaryType, entry.blockType) ? entry.dropRate : 0);
        }

        int index = pickWeightedIndex(weights);
        return index < 0 ? BlockType.none : secondarySet.entries[index].blockType;
    }

    static bool isBlob(BlockType blockType)
    {
        // blobGreen and ooze both count as blobs for the allowBlobs filter.
        return blockType == BlockType.blobGreen || blockType == BlockType.ooze;
    }

    /// <summary>
    /// Builds a new block from a set entry with its position left unset; callers assign
    /// positionIndex.
    /// </summary>
    static BlockMeta blockMetaFor(BlockSetMeta.Entry entry)
    {
        BlockMeta block = new BlockMeta();
        block.blockType = entry.blockType;
        block.blockTypeSecondary = entry.blockTypeSecondary;
        block.treasure = entry.treasure;
        block.randomAngle = entry.randomAngle;
        block.angle = entry.angle;
        return block;
    }

    static BlockMeta copyOf(BlockMeta source)
    {
        BlockMeta copy = new BlockMeta();
        copy.blockType = source.blockType;
        copy.blockTypeSecondary = source.blockTypeSecondary;
        copy.treasure = source.treasure;
        copy.randomAngle = source.randomAngle;
        copy.angle = source.angle;
        copy.secondaryAngle = source.secondaryAngle;
        copy.positionIndex = source.positionIndex;
        copy.proceduralBlockSet = source.proceduralBlockSet;
        return copy;
    }
    #endregion
}
