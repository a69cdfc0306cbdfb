/*
 * Scores the difficulty of every numbered level and writes the scores to a tab-separated file.
 * Start boots the prefab, level-factory and game-state systems in nested callbacks, and starts the
 * DoCalculation coroutine only from the innermost callback, after the shared factory has been
 * assigned. For each level, CalculateLevel points the PlaytimeOverseer singleton at that level,
 * rebuilds the level with the factory several times and averages three per-build metrics; two more
 * metrics are taken once. Each metric is put roughly on a 0 to 5 scale, and DifficultyValues
 * combines the five metrics with fixed weights into a final score.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Reflection = System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Purchasing;

using InControl;

sealed public class LevelDifficultyCalculator : SingletonMono<LevelEditorController> {
    /// <summary>
    /// Holds one level's five metric scores. Every weighting is 0.2, and there are five metrics, so
    /// the final score is their plain mean; for example, scores of 1, 2, 3, 4 and 5 give 3.00.
    /// </summary>
    class DifficultyValues {
        public int LevelNumber;
        public float BlockTypes;
        public const float BlockTypesWeighting = 0.2f;
        public float StartPiffleBallsVsBlockHealth;
        public const float StartPiffleBallsVsBlockHealthWeighting = 0.2f;
        public float EndPiffleBallsVsBlockHealth;
        public const float EndPiffleBallsVsBlockHealthWeighting = 0.2f;
        public float TotalRows;
        public const float TotalRowsWeighting = 0.2f;
        public float RowBlockDensity;
        public const float RowBlockDensityWeighting = 0.2f;

        const string toStringDelimiter = "\t";

        public DifficultyValues(int levelNumber) {
            LevelNumber = levelNumber;
            BlockTypes = 0;
            StartPiffleBallsVsBlockHealth = 0;
            EndPiffleBallsVsBlockHealth = 0;
            TotalRows = 0;
            RowBlockDensity = 0;
        }

        /// <summary>
        /// Builds one tab-separated row with the level number, then each score followed by its
        /// weighting, then the weighted sum, with every float shown to two decimals. The field
        /// order must stay in step with the header text built in DoCalculation, or the columns in
        /// the file will be mislabelled.
        /// </summary>
        public override string ToString() {
            float finalDifficultyScore = (BlockTypes * BlockTypesWeighting) +
                                         (StartPiffleBallsVsBlockHealth * StartPiffleBallsVsBlockHealthWeighting) +
                                         (EndPiffleBallsVsBlockHealth * EndPiffleBallsVsBlockHealthWeighting) +
                                         (TotalRows * TotalRowsWeighting) +
                                         (RowBlockDensity * RowBlockDensityWeighting);
            
            StringBuilder result = new StringBuilder(100);
            result.Append(LevelNumber);
            result.Append(toStringDelimiter);
            result.Append(BlockTypes.ToString("0.00"));
            result.Append(toStringDelimiter);
            result.Append(BlockTypesWeighting.ToString("0.00"));
            result.Append(toStringDelimiter);
            result.Append(StartPiffleBallsVsBlockHealth.ToString("0.00"));
            result.Append(toStringDelimiter);
            result.Append(StartPiffleBallsVsBlockHealthWeighting.ToString("0.00"));
            result.Append(toStringDelimiter);
            result.Append(EndPiffleBallsVsBlockHealth.ToString("0.00"));
            result.Append(toStringDelimiter);
            result.Append(EndPiffleBallsVsBlockHealthWeighting.ToString("0.00"));
            result.Append(toStringDelimiter);
            result.Append(TotalRows.ToString("0.00"));
            result.Append(toStringDelimiter);
            result.Append(TotalRowsWeighting.ToString("0.00"));
            result.Append(toStringDelimiter);
            result.Append(RowBlockDensity.ToString("0.00"));
            result.Append(toStringDelimiter);
            result.Append(RowBlockDensityWeighting.ToString("0.00"));
            result.Append(toStringDelimiter);
            result.Append(finalDifficultyScore.ToString("0.00"));

            return result.ToString();
        }
    }


    #region Static

    // Higher values are harder to break
    static readonly Dictionary<BlockType, float> blockDifficultyMap = new Dictionary<BlockType, float>(BlockController.BlockTypeDictionaryComparer) {
        {BlockType.square, 1f},
        {BlockType.angle, 1.5f},
        {BlockType.angleEdge, 1.5f},
        {BlockType.boulder, 2f},
        {BlockType.angleSmall, 1.5f},
        {BlockType.diamond, 2.5f},
        {BlockType.rotating, 3.12f},
        {BlockType.squareHard, 2f},
        {BlockType.squareVeryHard, 2.5f},
        {BlockType.giftCrate, 0},
        {BlockType.ballCrate, 0},
        {BlockType.bombSquare, 1.2f},
        {BlockType.bombHorizontal, 1.2f},
        {BlockType.bombVertical, 2f},
        {BlockType.rareDropCrate, 0},
        {BlockType.iceLeftRight, 3f},
        {BlockType.unbreakable, 4f},
        {BlockType.boulderRolling, 3.5f},
        {BlockType.iceRolling, 3.7f},
        {BlockType.star, 0},
        {BlockType.gem, 0},
        {BlockType.randomizer, 0},
        {BlockType.plusOnePowerup, 0},
        {BlockType.pineapple, 0.5f},
		{BlockType.ooze, 5},
		{BlockType.scatter, 3.5f},
        {BlockType.scatterPiece, 1.5f},
        {BlockType.pinata, 4},
        {BlockType.armouredSquareOneSide, 3.25f},
        {BlockType.armouredSquareTwoSides, 4},
        {BlockType.armouredAngle, 4},
        {BlockType.polymorph, 3.75f},
        {BlockType.goldBallCrate, 0},
        {BlockType.jelly, 3.5f},
        {BlockType.direction, 1},
        {BlockType.anchor, 4},
        {BlockType.shelled, 3},
        {BlockType.sinkHole, 0.5f}
    };

    #endregion

    /// <summary>
    /// Label that UpdateStatus writes progress messages into.
    /// </summary>
    public Text StatusText;

    /// <summary>
    /// Assigned inside Start's boot callback. Every metric method reads the factory's current
    /// build, so no calculation may run before booting finishes.
    /// </summary>
    private ProceduralLevelFactory factory;
    /// <summary>
    /// Number of rebuilds averaged for each level. CalculateLevel divides by this value, so it must
    /// be above zero.
    /// </summary>
    public int LevelGeneratesPerLevel = 10;
    /// <summary>
    /// Requested level range. DoCalculation raises the minimum to at least 1 and caps the maximum
    /// at the last level file that FindMaxLevel finds.
    /// </summary>
    public int MinLevel = 1;
    public int MaxLevel = 100;

    /// <summary>
    /// The boot steps depend on each other's completion: the factory is bootstrapped only after the
    /// prefabulator reports it is done, and the level, command, config and menu systems only after
    /// the game state finishes. The calculation starts last of all. The tileset call sits outside
    /// both callbacks and runs as soon as the prefabulator's bootstrap call returns.
    /// </summary>
    void Start() {
        UpdateStatus("Running boot chain", 0);
        MDebug.SetLogLevel(MDebug.LogLevel.Verbose);

        // A null texture restores the default system cursor.
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);

        var prefabulator = BuildTimePrefabulator.FindObjectOfType<BuildTimePrefabulator>();
        prefabulator.bootstrap(() => {
            MDebug.LogGreen("prefabulator booted");

            factory = ProceduralLevelFactory.FindObjectOfType<ProceduralLevelFactory>();
            factory.bootstrap();

            GameStateController.instance.bootstrap(() => {
                SingletonMono<LevelController>.instance.bootstrap();
                SingletonMono<LevelController>.instance.bootstrapDidComplete();
                CommandDispatch.bootstrapScripts();
                ConfigurationControllerBooter.reloadRobotConfigs();
                SingletonMono<MenuController>.instance.bootstrap();

                StartCoroutine(DoCalculation());
            });
        });

        TilesetController.setTileset("defaultTiles");
    }

    protected override void OnDestroy() {
        base.OnDestroy();
    }

    /// <summary>
    /// Replaces the status label's text with the given message.
    /// </summary>
    void UpdateStatus(string status, float progress) {
        StatusText.text = status;
    }

    /// <summary>
    /// Scores each level in range, yielding one frame per level so the status label can repaint,
    /// then writes all rows at once. For example, with MinLevel 1, MaxLevel 100 and 40 level files,
    /// levels 1 to 40 are scored.
    /// </summary>
    IEnumerator DoCalculation() {
        int minLevel = Mathf.Max(MinLevel, 1);
        int maxLevel = Mathf.Min(MaxLevel, FindMaxLevel());

        // When no level files exist, maxLevel is 0, so the capacity is 0, the loop does nothing
        // and the file gets only its header.
        List<DifficultyValues> allDifficultyValues = new List<DifficultyValues>(maxLevel - minLevel + 1);
        for (int i = minLevel; i <= maxLevel; i++) {
            UpdateStatus(string.Format("Doing calculations for level: {0}/{1}", i, maxLevel), i / (float)(maxLevel + 1));

            allDifficultyValues.Add(CalculateLevel(i));

            yield return null;
        }

        UpdateStatus("Writing to file", 0.99f);

        // These column names must match the order of the fields in DifficultyValues.ToString.
        string output = "Level Number" + "\t" +
                             "Block Types" + "\t" +
                             "BT Weighting" + "\t" +
                             "Start Piffle Balls Vs Block Health" + "\t" +
                             "SPBVBH Weighting" + "\t" +
                             "End Piffle Balls Vs Block Health" + "\t" +
                             "EPBVBH Weighting" + "\t" +
                             "Total Rows" + "\t" +
                             "TR Weighting" + "\t" +
                             "Row Block Density" + "\t" +
                             "RBD Weighting" + "\t" +
                             "Final Difficulty Score" + Environment.NewLine;

        for (int i = 0; i < allDifficultyValues.Count; i++) {
            // Concatenating the object with a string calls DifficultyValues.ToString, which
            // produces the row.
            output += allDifficultyValues[i] + Environment.NewLine;
        }

        // File.WriteAllText overwrites any earlier LevelDifficulties.tsv in the documents path.
        File.WriteAllText(SystemHelper.documentFilePath("LevelDifficulties.tsv"), output);
        yield return null;

        UpdateStatus("Calculation complete", 1);
    }

    /// <summary>
    /// Checks for level_1.txt, level_2.txt and so on, and stops at the first missing number, so a
    /// gap ends the count. For example, files 1, 2, 3 and 5 return 3.
    /// </summary>
    int FindMaxLevel() {
        int currentLevelNumber = 1;
        string path = ConfigurationController.levelDefineDirectory();

        while (File.Exists(path + string.Format("/level_{0}.txt", currentLevelNumber))) {
            currentLevelNumber++;
        }

        return currentLevelNumber - 1;
    }

    DifficultyValues CalculateLevel(int levelNumber) {
        LevelMeta theLevel = SingletonMono<LevelController>.instance.levelWithNumber(levelNumber);

        // The private instance field theLevel on the PlaytimeOverseer singleton is set through
        // reflection before any build. If that field is renamed, GetField returns null and
        // SetValue throws a NullReferenceException.
        var theLevelPropertyInfo = typeof (PlaytimeOverseer).GetField("theLevel", Reflection.BindingFlags.NonPublic | Reflection.BindingFlags.Instance);
        theLevelPropertyInfo.SetValue(SingletonMono<PlaytimeOverseer>.instance, theLevel);

        DifficultyValues difficultyValues = new DifficultyValues(levelNumber);

        // Each pass resets the factory to this level and builds all of its rows again, then adds
        // that build's three metrics to running totals that are divided by the pass count below.
        for (int i = 0; i < LevelGeneratesPerLevel; i++) {
            factory.resetLevel(theLevel);

            factory.buildAllRows();

            difficultyValues.BlockTypes                   += GetAverageBlockDifficulty();
            difficultyValues.EndPiffleBallsVsBlockHealth  += GetEndPiffleBallsVsBlockHealth(theLevel);
            difficultyValues.RowBlockDensity              += GetRowBlockDensity();
        }

        difficultyValues.BlockTypes                  /= LevelGeneratesPerLevel;
        difficultyValues.EndPiffleBallsVsBlockHealth /= LevelGeneratesPerLevel;
        difficultyValues.RowBlockDensity             /= LevelGeneratesPerLevel;
        // The start metric reads only the level's metadata, so one reading is enough. TotalRows is
        // read from the factory state left by the final rebuild.
        difficultyValues.StartPiffleBallsVsBlockHealth = GetStartPiffleBallsVsBlockHealth(theLevel);
        difficultyValues.TotalRows = GetTotalRows();

        return difficultyValues;
    }

    /// <summary>
    /// Averages the map weight over blocks whose weight is not zero, so crates and other
    /// zero-weight types are left out of both the sum and the count. For example, two squares (1
    /// each), one diamond (2.5) and one giftCrate give 4.5 / 3 = 1.5. Types missing from the map
    /// are logged and skipped. The method returns 0 when no block is counted.
    /// </summary>
    float GetAverageBlockDifficulty() {
        float totalDifficulty = 0;
        int totalBlocks = 0;

        List<BlockLayout> entireLevel = factory.allBlocksToCome();

        for (int i = 0; i < entireLevel.Count; i++) {
            BlockType currentBlockType = entireLevel[i].blockType;

            if (blockDifficultyMap.ContainsKey(currentBlockType)) {
                float blockDifficulty = blockDifficultyMap[currentBlockType];

                if (!Mathf.Approximately(blockDifficulty, 0)) {
                    totalDifficulty += blockDifficultyMap[currentBlockType];
                    totalBlocks++;
                }
            } else {
                MDebug.LogError(string.Format("[LevelDifficultyCalculator] BlockType '{0}' is not contained in the blockDifficultyMap Dictionary", currentBlockType));
            }
        }
        return totalBlocks > 0 ? totalDifficulty / (float)totalBlocks : 0;
    }

    /// <summary>
    /// Computes ((baseHPOffset + 1) - startingBallCount) / 4 + 2, clamped to 0..5. For example, an
    /// offset of 5 with 3 balls gives (6 - 3) / 4 + 2 = 2.75. When the ball count equals the offset
    /// plus one, the score is 2.
    /// </summary>
    float GetStartPiffleBallsVsBlockHealth(LevelMeta theLevel) {
        return Mathf.Clamp(((theLevel.baseHPOffset + 1) - theLevel.startingBallCount) / 4f + 2f, 0, 5);
    }

    /// <summary>
    /// Estimates total health as baseHPOffset plus the rows still to come, and counts balls as the
    /// starting count plus one for each ballCrate or goldBallCrate in the build. For example, an
    /// offset of 5, 20 rows, 3 balls and 4 crates give (25 - 7) / 4 + 2 = 6.5, which clamps to 5.
    /// </summary>
    float GetEndPiffleBallsVsBlockHealth(LevelMeta theLevel) {
        float totalBlockHealth = theLevel.baseHPOffset + factory.rowsToCome();
        int totalPiffleBalls = theLevel.startingBallCount;

        List<BlockLayout> entireLevel = factory.allBlocksToCome();
        for (int i = 0; i < entireLevel.Count; i++) {
            BlockType currentBlockType = entireLevel[i].blockType;
            if (currentBlockType == BlockType.ballCrate || currentBlockType == BlockType.goldBallCrate) {
                totalPiffleBalls++;
            }
        }      

        return Mathf.Clamp(((totalBlockHealth - totalPiffleBalls) / 4f) + 2f, 0, 5);
    }


    /// <summary>
    /// Scales the row count so that 30 rows score 5; for example, 12 rows give 12 / 30 * 5 = 2.
    /// </summary>
    float GetTotalRows() {
        return Mathf.Clamp(factory.rowsToCome() / 30f * 5f, 0, 5);
    }

    /// <summary>
    /// Counts solid blocks per row in a temporary native array indexed by rowIndex, so every
    /// rowIndex must be below rowsToCome. The mean per row is scaled so that 7 blocks per row
    /// scores 5; for example, a mean of 3.5 gives 2.5.
    /// </summary>
    float GetRowBlockDensity() {
        int totalRows = factory.rowsToCome();
        var blocksPerRow = new Unity.Collections.NativeArray<int>(totalRows, Unity.Collections.Allocator.Temp);

        List<BlockLayout> entireLevel = factory.allBlocksToCome();

        for (int i = 0; i < entireLevel.Count; i++) {
            if (entireLevel[i].blockIsSolid()) {
                blocksPerRow[entireLevel[i].rowIndex] += 1;
            }
        }

        float totalBlocks = 0;
        for (int i = 0; i < totalRows; i++) {
            totalBlocks += blocksPerRow[i];
        }

        // Memory from a Temp native allocation is not reclaimed by the garbage collector, so the
        // array is released here, before the method returns.
        blocksPerRow.Dispose();

        // 7 is max for now - three pairs and one single
        return Mathf.Clamp((totalBlocks / totalRows / 7f) * 5f, 0, 5);
    }
}
