using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

/// <summary>
/// Represents the data representation for what a level is.
/// Each LevelMeta will have a star rating, a cutoff for when the
/// player got a specific star, and how many moves it took to get said star.
/// Also has some other things like the starting and advance row count. This is super important for
/// arbitrating how fast the levels goes on.
/// </summary>
[Serializable]
public sealed class LevelMeta : IExportable
{
    public string levelID;

    /// <summary>
    /// The ID of the map this level belongs to, defaults to "main", which is the vanilla map.
    /// </summary>
    public string mapId = "main";

    /// <summary>
    /// The number of the level such as 1, 2, 3, 4, this does not include the revision
    /// </summary>
    public int levelNumber;

    /// <summary>
    /// Empty unless the ID ends in a revision letter; compoundLevelID appends it only when
    /// non-empty.
    /// </summary>
    public string revision = String.Empty;

    /// <summary>
    /// Whether or not this level is a revision (a, b, c, d)
    /// </summary>
    public bool isRevision;

    /// <summary>
    /// If this is an event level, it SHOULD have an event_ id_lvl
    /// </summary>
    public bool isEventLevel;

    /// <summary>
    /// A collection of the number of rows each star requires, the indexes are offset from what the numbers are
    /// Where the first star = index 0
    /// </summary>
    private List<int> levelMoves = new List<int>(5);

    /// <summary>
    /// The star ratings of a level, this can vary and set when the player gets a star or not.
    /// The values correlate to the index startIndex == 1
    /// </summary>
    private List<int> starScoreCount = new List<int>(5);

    public int startRowAdvance = 0;
    public int rowAdvance = 0;
    public int startingBallCount = 0;
    public int objectiveCount = 10;
    public LevelObjectiveMode objectiveMode;
    public int starsToUnlock = 0;
    public string reward;
    public int baseHPOffset = 0;

    /// <summary>
    /// Reference to this level's doc block
    /// </summary>
    public DocBlockMeta docBlockMeta = new DocBlockMeta();

    /// <summary>
    /// Collection of level set IDs. Level sets are 'tags' on levels, allowing the level
    /// selection system to determine which levels set rotators and narratives should be displayed on.
    /// Each item in this list is expected to be a serialized list seperated by commas.
    /// Consequently, this list will only ever have 1 or 0 entries, so list may become legacy
    /// </summary>
    public List<string> levelSets = new List<string>(8);

    /// <summary>
    /// A list of recommended boosts to the player.
    /// </summary>
    public List<BoostType> boostRecommendations = new List<BoostType>(0);

    /// <summary>
    /// Used only by the special factories, which leave levelMoves and starScoreCount empty, so star
    /// getters and setters need the five entries the Command constructor adds.
    /// </summary>
    private LevelMeta()
    {

    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LevelMeta" /> class.
    /// </summary>
    /// <param name="theCommand">The command.</param>
    public LevelMeta(Command theCommand, int version = 1)
    {
        int argumentIndex = 1;
        levelID = theCommand[argumentIndex++];

        // Don't use range checks because it creates unnecessary allocations, use a version that doesn't vend garbage
        if (levelID.EndsWithFast("a") || levelID.EndsWithFast("b") || levelID.EndsWithFast("c"))
        {
            this.levelNumber = MathfExtensions.parseInt(levelID.Substring(0, levelID.Length - 1));
            this.isRevision = true;
            this.revision = levelID.Substring(levelID.Length - 1, 1);
        }
        else
        {
            this.levelNumber = MathfExtensions.parseInt(levelID);
        }

        // Argument 1 is the level ID as written, so itemID starts out equal to levelID.
        this.itemID = theCommand[1];

        // Version 3 and later carry a map column after the ID. Any map other than "main" prefixes
        // itemID and marks an event level: map "x" with ID "12" gives itemID "x_12".
        if (version > 2)
        {
            this.mapId = theCommand[argumentIndex++];

            if (this.mapId != "main")
            {
                this.itemID = this.mapId + "_" + this.itemID;
                this.isEventLevel = true;
            }
        }

        this.objectiveMode = LevelController.fastParseLevelObjective(theCommand[argumentIndex++]);

        // Column order is score 1, score 2, rows 3, score 3, rows 4, score 4, rows 5, score 5.
        // Stars 1 and 2 have no row count, so 0 is stored for them.
        int starRating3 = theCommand.intForArg(argumentIndex++);
        int starRating4 = theCommand.intForArg(argumentIndex++);

        starScoreCount.Add(starRating3);
        starScoreCount.Add(starRating4);
        levelMoves.Add(0);
        levelMoves.Add(0);

        int moves3 = theCommand.intForArg(argumentIndex++);
        starScoreCount.Add(theCommand.intForArg(argumentIndex++));

        int moves4 = theCommand.intForArg(argumentIndex++);
        starScoreCount.Add(theCommand.intForArg(argumentIndex++));

        int moves5 = theCommand.intForArg(argumentIndex++);
        starScoreCount.Add(theCommand.intForArg(argumentIndex++));

        // Both lists now hold five entries, with index 0 being star 1; the star getters and
        // setters rely on that length.
        levelMoves.Add(moves3);
        levelMoves.Add(moves4);
        levelMoves.Add(moves5);

        // These five columns are read in the same order exportConfig writes them.
        startingBallCount = theCommand.intForArg(argumentIndex++);
        startRowAdvance = theCommand.intForArg(argumentIndex++);
        rowAdvance = theCommand.intForArg(argumentIndex++);
        baseHPOffset = theCommand.intForArg(argumentIndex++);
        objectiveCount = theCommand.intForArg(argumentIndex++);

        // Version 2 and later insert a doc block reference before the level sets; either way the
        // level sets come from the next argument.
        if (version > 1)
        {
            string reference = theCommand[argumentIndex++];
            docBlockMeta = new DocBlockMeta(reference, levelID);
            levelSets = theCommand.slicedArgList(argumentIndex++);
        }
        else
        {
            levelSets = theCommand.slicedArgList(argumentIndex++);
        }
    }

    /// <summary>
    /// One builder is shared by every call, so compoundLevelID must not run on two threads at once;
    /// ToString copies the result out before the next call clears it.
    /// </summary>
    private static StringBuilder compoundBuilder = new StringBuilder(20);

    public static string compoundLevelID(int levelNumber, string revision, string mapID)
    {
        // With the flag off, the map and revision are dropped: level 12 of any map returns "12".
        // With it on, map "x", level 12, revision "b" gives "x_12b", and the main map gives "12b".
        if (EnvironmentController.boolForKey("analytics use compound levelID") == false)
        {
            return levelNumber.ToString();
        }

        LevelMeta.compoundBuilder.Clear();

        if (string.IsNullOrEmpty(mapID) == false && mapID != "main")
        {
            compoundBuilder.Append(mapID);
            compoundBuilder.Append("_");
        }

        compoundBuilder.Append(levelNumber.ToString());

        if (string.IsNullOrEmpty(revision) == false)
        {
            compoundBuilder.Append(revision);
        }

        return compoundBuilder.ToString();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string compoundLevelID(LevelMeta theLevel)
    {
        if (theLevel == null)
        {
            // A null level logs and returns null rather than throwing.
            MDebug.LogError("[LevelController] compoundLevelID was passed a null LevelMeta");
            return null;
        }

        return compoundLevelID(theLevel.levelNumber, theLevel.revision, theLevel.mapId);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public string compoundLevelID()
    {
        return LevelMeta.compoundLevelID(this);
    }

    /// <summary>
    /// ID prefix for docblock.
    /// </summary>
    public string itemID { get; set; }

    /// <summary>
    /// Reference to the WorldMeta that this levelMeta belongs to
    /// </summary>
    public WorldMeta world { get; set; }

    /// <summary>
    /// Returns a special LevelMeta. We can this whenever we need to create a Win, Loss
    /// LocalNotification level meta. This will also initialize all the fields that we need.
    /// </summary>
    /// <returns>The special level meta.</returns>
    /// <param name="theCommand">The command.</param>
    public static LevelMeta newSpecialLevelMeta(Command theCommand)
    {
        LevelMeta meta = new LevelMeta();
        int index = 1;

        meta.levelID = theCommand[index++];
        meta.levelNumber = MathfExtensions.parseInt(meta.levelID);
        meta.starsToUnlock = theCommand.intForArg(index++);
        meta.startingBallCount = theCommand.intForArg(index++);
        meta.startRowAdvance = theCommand.intForArg(index++);
        meta.rowAdvance = theCommand.intForArg(index++);
        meta.reward = theCommand[index++];
        string worldID = theCommand[index++];
        meta.world = SingletonMono<LevelController>.instance.worldWithID(worldID);
        meta.levelSets = theCommand.slicedArgList(index++);
        meta.itemID = meta.levelID;

        return meta;
    }

    /// <summary>
    /// Helper method to create a new special level meta
    /// </summary>
    /// <returns>The special level meta.</returns>
    /// <param name="levelSetID">Level set I.</param>
    /// <param name="worldId">World identifier.</param>
    public static LevelMeta newSpecialLevelMeta(string levelSetID, string worldId)
    {
        return newSpecialLevelMeta(levelSetID, SingletonMono<LevelController>.instance.worldWithID(worldId));
    }

    /// <summary>
    /// Helper method to create a new special level meta
    /// </summary>
    /// <returns>The special level meta.</returns>
    /// <param name="levelSetID">Level set I.</param>
    /// <param name="world">World identifier.</param>
    public static LevelMeta newSpecialLevelMeta(string levelSetID, WorldMeta world)
    {
        LevelMeta meta = new LevelMeta();
        // Special metas have levelNumber 0 and an ID built from the set: set "s" gives "fake_s".
        meta.levelID = "fake_" + levelSetID;
        meta.itemID = meta.levelID;
        meta.levelNumber = 0;
        meta.starsToUnlock = 0;
        meta.startingBallCount = 3;
        meta.startRowAdvance = 3;
        meta.rowAdvance = 1;
        meta.reward = "none";
        meta.world = world;
        meta.levelSets.Add(levelSetID);

        return meta;
    }

    /// <summary>
    /// Replaces the level set v ID.
    /// First, splits each levelset by ',' delimiter, then checks the old value to the current value and replaces it.
    /// this methods remakes each entry in level set
    /// </summary>
    /// <param name="sourceID">Source I.</param>
    /// <param name="destinationID">Destination I.</param>
    public void replaceLevelSetID(string sourceID, string destinationID)
    {
        // The old entries are copied first because levelSets is cleared and rebuilt. Matching is
        // exact and case-sensitive, unlike containsLevelSetID: "a,b,c" with source "b" and
        // destination "z" becomes "a,z,c".
        List<string> oldSet = new List<string>();
        oldSet.AddRange(levelSets);
        this.levelSets.Clear();
        for (int index = 0; index < oldSet.Count; index++)
        {
            string[] components = oldSet[index].Split(',');
            string rebuiltSet = System.String.Empty;
            for (int componentsIndex = 0; componentsIndex < components.Length; componentsIndex++)
            {
                if (componentsIndex > 0)
                {
                    rebuiltSet += ",";
                }

                if (components[componentsIndex] == sourceID)
                {
                    rebuiltSet += destinationID;
                }
                else
                {
                    rebuiltSet += components[componentsIndex];
                }
            }

            levelSets.Add(rebuiltSet);
        }
    }

    /// <summary>
    /// Check to see if the 'source' level set id is contained in this instance of level metas
    /// </summary>
    /// <returns><c>true</c>, if level set ID was contained, <c>false</c> otherwise.</returns>
    /// <param name="sourceID">Source I.</param>
    public bool containsLevelSetID(string sourceID)
    {
        for (int index = 0; index < levelSets.Count; index++)
        {
            string[] components = levelSets[index].Split(',');
            for (int componentsIndex = 0; componentsIndex < components.Length; componentsIndex++)
            {
                if (string.Equals(components[componentsIndex], sourceID, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Writes one tab-separated "_dlv3" line in the column order the version 3 constructor reads,
    /// then optional "_hdlv" and "_brec" lines after newlines. withName defaults to itemID and is
    /// split into map and ID parts, with an empty map written as "main".
    /// </summary>
    public string exportConfig(string withName = null)
    {
        if (withName == null)
        {
            withName = itemID;
        }

        string mapId = LevelController.mapComponentOfID(withName);
        withName = LevelController.configIDComponentsOfID(withName);

        if (string.IsNullOrEmpty(mapId))
        {
            mapId = "main";
        }


        StringBuilder sb = new StringBuilder(50);
        sb.Append("_dlv3\t");
        sb.Append(withName);
        sb.Append("\t");
        sb.Append(mapId);
        sb.Append("\t");
        sb.Append(objectiveMode.ToString());
        sb.Append("\t");

        sb.Append(scoreNeededForStar(1).ToString());
        sb.Append("\t");
        sb.Append(scoreNeededForStar(2).ToString());
        sb.Append("\t");
        sb.Append(rowsToStar(3).ToString());
        sb.Append("\t");

        sb.Append(scoreNeededForStar(3).ToString());
        sb.Append("\t");
        sb.Append(rowsToStar(4).ToString());
        sb.Append("\t");

        sb.Append(scoreNeededForStar(4).ToString());
        sb.Append("\t");
        sb.Append(rowsToStar(5).ToString());
        sb.Append("\t");

        sb.Append(scoreNeededForStar(5).ToString());
        sb.Append("\t");

        sb.Append(startingBallCount.ToString());
        sb.Append("\t");
        sb.Append(startRowAdvance.ToString());
        sb.Append("\t");
        sb.Append(rowAdvance.ToString());
        sb.Append("\t");
        sb.Append(baseHPOffset.ToString());
        sb.Append("\t");
        sb.Append(objectiveCount.ToString());
        sb.Append("\t");
        // New doc block export 3-20-18
        sb.Append(docBlockMeta.export());

        for (int index = 0; index < levelSets.Count; index++)
        {
            sb.Append("\t");
            sb.Append(levelSets[index]);
        }

        // Hard status is looked up by itemID even when the export uses another name.
        if (SingletonMono<LevelController>.instance.isLevelHard(this.itemID))
        {
            sb.Append("\n_hdlv\t");
            sb.Append(withName);
        }

        if (this.boostRecommendations != null && this.boostRecommendations.Count > 0)
        {
            string recommendLID = withName;

            // Export map IDs
            if (!string.IsNullOrEmpty(mapId) && mapId != "main")
            {
                // Don't double export...
                if (!recommendLID.StartsWithFast(mapId))
                {
                    // Map "x" with name "12" gives "x_12".
                    recommendLID = string.Format("{0}_{1}", mapId, withName);
                }
            }

            sb.Append("\n_brec\t");
            sb.Append(recommendLID);
            sb.Append("\t");
            for (int index = 0; index < this.boostRecommendations.Count; index++)
            {
                // Boost IDs are joined with commas, the same form addBoostRecommendations splits.
                BoostMeta boost = SingletonMono<PowerupController>.instance.boostWithType(this.boostRecommendations[index]);
                if (index > 0)
                {
                    sb.Append(",");
                }

                sb.Append(boost.boostID);
            }
        }

        return sb.ToString();
    }

    public static LevelMeta makeCopy(LevelMeta source, string withName)
    {
        // Only the first line is parsed, so the hard flag is not carried to the copy; boost
        // recommendations are added directly instead, and the world is shared by reference.
        string exported = source.exportConfig(withName);
        string[] components = exported.Split('\n');
        Command conf = new Command(components[0], true);
        LevelMeta copy = new LevelMeta(conf, 3);
        if (source.boostRecommendations.Count > 0)
        {
            copy.boostRecommendations.AddRange(source.boostRecommendations);
        }
        copy.world = source.world;
        return copy;
    }

    /// <summary>
    /// Sets the star score.
    /// </summary>
    /// <param name="starNumber">Star number.</param>
    /// <param name="score">Score.</param>
    public void setStarScore(int starNumber, int score)
    {
        // Star numbers outside 1 to 5 are ignored without error.
        if (starNumber < 1)
        {
            return;
        }

        if (starNumber > 5)
        {
            return;
        }

        this.starScoreCount[starNumber - 1] = score;
    }

    /// <summary>
    /// Gets the score needed for a star
    /// </summary>
    /// <returns>The score needed for star.</returns>
    /// <param name="starNumber">Star number.</param>
    public int scoreNeededForStar(int starNumber)
    {
        // Out-of-range star numbers are clamped: 0 reads star 1 and 7 reads star 5.
        if (starNumber < 1)
        {
            return starScoreCount[0];
        }

        if (starNumber > 5)
        {
            return starScoreCount[4];
        }

        return starScoreCount[starNumber - 1];
    }

    /// <summary>
    /// Sets the moves for star.
    /// </summary>
    /// <param name="starNumber">Star number.</param>
    /// <param name="rows">Rows.</param>
    public void setRowsToStar(int starNumber, int rows)
    {
        if (starNumber < 1)
        {
            return;
        }

        if (starNumber > 5)
        {
            return;
        }

        this.levelMoves[starNumber - 1] = rows;
    }

    /// <summary>
    /// Gets the moves for star.
    /// </summary>
    /// <returns>The moves for star.</returns>
    /// <param name="starNumber">Star number.</param>
    public int rowsToStar(int starNumber)
    {
        if (starNumber < 1)
        {
            return levelMoves[0];
        }

        if (starNumber > 5)
        {
            return levelMoves[4];
        }

        return levelMoves[starNumber - 1];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool isMainMap()
    {
        return LevelController.isMainMap(this.mapId);
    }

    public void addBoostRecommendations(string raw)
    {
        // Replaces rather than appends; each comma-separated entry is parsed as one boost.
        this.boostRecommendations.Clear();

        string[] boostStrings = raw.Split(',');
        for (int index = 0; index < boostStrings.Length; index++)
        {
            this.boostRecommendations.Add(BoostMeta.fastParseBoostType(boostStrings[index]));
        }
    }

    public void setBoostRecommendation(BoostType boostType, bool yes)
    {
        if (yes)
        {
            // Adding is skipped when the type is already present, so this method never creates a
            // duplicate.
            if (this.boostRecommendations.Contains(boostType))
            {
                return;
            }

            this.boostRecommendations.Add(boostType);
        }
        else
        {
            if (!this.boostRecommendations.Contains(boostType))
            {
                return;
            }

            this.boostRecommendations.Remove(boostType);
        }
    }
}
