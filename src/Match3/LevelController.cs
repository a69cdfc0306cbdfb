/*
 * Keeps the player's main-map progress and the registry of world, level and special-level
 * metadata. The progress covers the highest completed level, best scores, completion counts,
 * revision completion counts, completed world and special IDs, and stars. bootstrap registers
 * command handlers that build the registry, then reads the saved progress from GameStateList
 * records. bootstrapDidComplete then links each level to its world. Levels missing from the
 * registry are loaded on demand by running baked resource text through CommandDispatch, which
 * calls back into the define handlers. Queries for any map other than the main one go to
 * EventsController, and saveState rewrites every saved record after a change.
 */
using Match3;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Singleton component; the static helpers further down reach the live object through
/// LevelController.instance.
/// </summary>
public sealed class LevelController : SingletonMono<LevelController>
{
    /// <summary>
    /// Storage key for the main player record, read in bootstrap and written in saveState in the
    /// same field order.
    /// </summary>
    public const string levelStateKey = "lvlctr";

    /// <summary>
    /// Map ID for the main map; a null or empty map ID counts as the main map too. isMainMap
    /// ignores case, while the inline checks in this class use ordinal ==.
    /// </summary>
    public const string mainMapId = "main";

    /// <summary>
    /// Record layout: highestLevel, then the completed world count and its IDs, then the completed
    /// special count and its IDs.
    /// </summary>
    private GameStateList stateList;
    /// <summary>
    /// Record layout: a count, then one best score per level at index levelNumber - 1.
    /// </summary>
    private GameStateList scoreStateList;
    /// <summary>
    /// Record layout: a count, then one completion count per level at index levelNumber - 1.
    /// </summary>
    private GameStateList completionStateList;
    /// <summary>
    /// Record layout: a count, then that many pairs of a key string followed by its completion
    /// count.
    /// </summary>
    private GameStateList revisionCompletionStateList;
    /// <summary>
    /// Per-level star flags for the main map, loaded under its own key and saved by its own save
    /// call.
    /// </summary>
    private StarsCompletedState starState;
    /// <summary>
    /// Highest main-map level with at least one star; 0 means nothing is completed yet. It is
    /// raised by oneStarLevel and levelWasCompletedWithScore and lowered by uncompleteHighestLevel.
    /// </summary>
    private int highestLevel = 0;
    /// <summary>
    /// Star total captured just before the latest completion is recorded, so the UI can compare
    /// before and after through totalStarsEarnedBeforeLastAward.
    /// </summary>
    private int previousStarCount = 0;
    /// <summary>
    /// Set at the end of bootstrapDidComplete. After that, defineLevel assigns a level's world
    /// immediately, and before it hasEnoughStarsToOpenChest always returns false.
    /// </summary>
    private bool hasBooted = false;
    /// <summary>
    /// Stored lowercased. currentWorld uses only the count of this list, as an index into worldMap.
    /// </summary>
    private List<string> completedWorldIDs = new List<string>(8);
    private List<string> completedSpecialIDs = new List<string>(8);
    public GameObject levelEditorPrefab;
    /// <summary>
    /// Index is levelNumber - 1, and -1 marks a level with no recorded score.
    /// </summary>
    public List<int> levelScores = new List<int>(64);
    /// <summary>
    /// Index is levelNumber - 1. Entries padded in by bootstrap or levelWasCompleted start at 1.
    /// </summary>
    public List<int> levelCompleteCounts = new List<int>(64);
    /// <summary>
    /// Lookups in timesLevelHasBeenCompleted build the key as the level number followed by the
    /// revision, for example 12 and "b" give "12b".
    /// </summary>
    public Dictionary<string, int> revisionCompleteCounts = new Dictionary<string, int>(); // we add the revisionID to the end of the key to store these

    /// <summary>
    /// Keys ignore case; a level with no entry counts as not hard.
    /// </summary>
    public Dictionary<string, bool> hardLevels = new Dictionary<string, bool>(50, StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, BoostType> levelRecommendations = new Dictionary<string, BoostType>(50, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Overwritten in bootstrapDidComplete from the environment value, which defaults to false.
    /// </summary>
    public bool enableSkullIconsOnHardLevels = true;

    #region Map Info
    /// <summary>
    /// Keyed by worldID and also indexed by definition order; index 0 is the fallback world for
    /// unmatched level numbers.
    /// </summary>
    private MappedList<WorldMeta> worldMap = new MappedList<WorldMeta>(8);
    /// <summary>
    /// Keyed by each level's itemID. loadLevelFromResources looks a freshly loaded level up by its
    /// name, so the two must match.
    /// </summary>
    private MappedList<LevelMeta> levelMap = new MappedList<LevelMeta>(8);
    /// <summary>
    /// Keyed by each special's levelID.
    /// </summary>
    private MappedList<LevelMeta> specialLevelMap = new MappedList<LevelMeta>(8);
    #endregion

    #region Bootstrap
    /// <summary>
    /// A null or empty ID counts as the main map; any other ID is compared to mainMapId ignoring
    /// case.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool isMainMap(string mapID)
	{
		if (string.IsNullOrEmpty(mapID))
			return true;

		return string.Equals(mapID, mainMapId, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Must run before bootstrapDidComplete and before any save, because the state lists are only
	/// created here and saveState dereferences them.
	/// </summary>
	public void bootstrap()
    {
        // Add the functions before we load levels so the level definitions work properly
        CommandDispatch.dispatcher.registerFunction("defineWorld", defineWorld);
        // Each handler is registered under a long name and a short alias. defineLevel maps to
        // version 1, while versions 2 and 3 exist only as _dlv2 and _dlv3.
        CommandDispatch.dispatcher.registerFunction("_dw", defineWorld);
        CommandDispatch.dispatcher.registerFunction("defineLevel", defineLevelV1);
        CommandDispatch.dispatcher.registerFunction("_dlv1", defineLevelV1);
        CommandDispatch.dispatcher.registerFunction("_dlv2", defineLevelV2);
        CommandDispatch.dispatcher.registerFunction("_dlv3", defineLevelV3);
        CommandDispatch.dispatcher.registerFunction("defineSpecialLevel", defineSpecialLevel);
        CommandDispatch.dispatcher.registerFunction("_dsl", defineSpecialLevel);
        CommandDispatch.dispatcher.registerFunction("markLevelHard", markLevelHard);
        CommandDispatch.dispatcher.registerFunction("_hdlv", markLevelHard);
        // Level recommendations have only the short command name.
        CommandDispatch.dispatcher.registerFunction("_brec", addLevelRecommendation);
        #region Player State
        // Player State
        stateList = new GameStateList(levelStateKey);

        // Fields are read in exactly the order saveState pushes them. Missing data defaults to 0,
        // so a fresh save starts at level 0 with no completed worlds or specials.
        this.highestLevel = this.stateList.nextInt(0);

        int worldCount = this.stateList.nextInt(0);
        for (int i = 0; i < worldCount; i++)
        {
            // Null or empty IDs are skipped. IDs are lowercased to match the lowercase lookup in
            // worldIsCompleted.
            string worldID = this.stateList.nextString(null);
            if (!string.IsNullOrEmpty(worldID))
            {
                this.completedWorldIDs.Add(worldID.ToLower());
            }
        }

        int specialCount = stateList.nextInt(0);
        for (int i = 0; i < specialCount; i++)
        {
            string completedID = stateList.nextString(null);
            if (!string.IsNullOrEmpty(completedID))
            {
                this.completedSpecialIDs.Add(completedID.ToLower());
            }
        }

        // Stars load before previousStarCount is taken, so the initial count reflects saved stars.
        starState = new StarsCompletedState("lvstz");

        previousStarCount = this.totalStarsEarned();

        // fill in any empty levels between
        scoreStateList = new GameStateList("lvlscr");
        int scoreCount = scoreStateList.nextInt(0);
        for (int i = 0; i < scoreCount; i++)
        {
            int score = this.scoreStateList.nextInt(0);
            this.levelScores.Add(score);
        }

        // Pads with -1 until Count exceeds highestLevel. For example, highestLevel 5 with 3 stored
        // scores adds three entries, making indices 0 to 5.
        while (this.levelScores.Count <= this.highestLevel)
        {
            this.levelScores.Add(-1);
        }

        this.completionStateList = new GameStateList("lvlcom");
        int completeCount = this.completionStateList.nextInt(0);
        for (int i = 0; i < completeCount; i++)
        {
            int count = this.completionStateList.nextInt(0);
            this.levelCompleteCounts.Add(count);
        }

        // Pads with 1 until Count reaches highestLevel, so every level up to the highest one
        // completed counts as completed at least once. For example, highestLevel 5 with 2 stored
        // counts adds three 1s.
        while (this.highestLevel > this.levelCompleteCounts.Count)
        {
            this.levelCompleteCounts.Add(1);
        }

        this.revisionCompletionStateList = new GameStateList("lvlrcom");
        int recCompleteCount = this.revisionCompletionStateList.nextInt(0);
        for (int i = 0; i < recCompleteCount; i++)
        {
            // Each key is read before its count. A null key still consumes its count, which keeps
            // the following pairs aligned.
            string revisionID = this.revisionCompletionStateList.nextString(null);
            int count = this.revisionCompletionStateList.nextInt(0);
            if (revisionID != null)
            {
                this.revisionCompleteCounts[revisionID] = count;
            }
        }
        #endregion

        // These controllers bootstrap only after this controller's saved state is in memory.
        DifficultyController.instance.bootstrap();
        HeroesJourneyController.instance.boostrap();
    }

    /// <summary>
    /// Each defined level gets the first world whose inclusive start-to-end range contains its
    /// level number, or the first defined world if none matches. Levels defined later get the same
    /// rule through worldForLevelNumber in defineLevel.
    /// </summary>
    public void bootstrapDidComplete()
    {
        // Load the world object for each level
        int totalLevels = levelMap.Count;
        int totalSpecialLevels = specialLevelMap.Count;
        int totalWorlds = worldMap.Count;

        for (int i = 0; i < totalLevels; i++)
        {
            bool foundWorld = false;
            for (int j = 0; j < totalWorlds; j++)
            {
                if (levelMap[i].levelNumber >= worldMap[j].startLevel &&
                    levelMap[i].levelNumber <= worldMap[j].endLevel)
                {
                    levelMap[i].world = worldMap[j];
                    foundWorld = true;
                    break;
                }
            }

            if (!foundWorld)
            {
                levelMap[i].world = worldMap[0];
            }
        }

        hasBooted = true;

        // Environment values are read here rather than at field initialisation, overriding the
        // inspector default.
        enableSkullIconsOnHardLevels = EnvironmentController.boolForKey("enable skull icon on hard levels", false);
    }

    /// <summary>
    /// Wipes all main-map progress in memory and persists the empty state at once. levelScores is
    /// not re-padded, so missing scores read as -1 through scoreForLevel's bounds check.
    /// </summary>
    public void clearState()
    {
        this.highestLevel = 0;
        this.completedWorldIDs.Clear();
        this.completedSpecialIDs.Clear();
        this.starState.clearState();
        this.levelScores.Clear();
        this.levelCompleteCounts.Clear();
        this.revisionCompleteCounts.Clear();
        this.saveState();
    }

    /// <summary>
    /// Each record is reset and then pushed in the same order bootstrap reads it, so the saved data
    /// replaces the old record rather than adding to it.
    /// </summary>
    private void saveState()
    {
        // Player State
        this.stateList.reset();
        this.stateList.pushState(this.highestLevel);
        this.stateList.pushState(this.completedWorldIDs.Count);
        for (int i = 0; i < this.completedWorldIDs.Count; i++)
        {
            this.stateList.pushState(this.completedWorldIDs[i]);
        }

        this.stateList.pushState(this.completedSpecialIDs.Count);
        for (int i = 0; i < this.completedSpecialIDs.Count; i++)
        {
            this.stateList.pushState(this.completedSpecialIDs[i]);
        }

        this.stateList.save();
        this.starState.save();

        this.scoreStateList.reset();
        int scoreCount = this.levelScores.Count;
        this.scoreStateList.pushState(scoreCount);
        for (int i = 0; i < scoreCount; i++)
        {
            this.scoreStateList.pushState(this.levelScores[i]);
        }

        this.scoreStateList.save();

        this.completionStateList.reset();
        int countCount = this.levelCompleteCounts.Count;
        this.completionStateList.pushState(countCount);
        for (int i = 0; i < countCount; i++)
        {
            this.completionStateList.pushState(this.levelCompleteCounts[i]);
        }

        this.completionStateList.save();

        this.revisionCompletionStateList.reset();
        // The keys are copied into a list so they can be walked by index while the dictionary
        // supplies each count.
        List<string> revisionKeys = new List<string>(this.revisionCompleteCounts.Keys);
        this.revisionCompletionStateList.pushState(revisionKeys.Count);
        for (int i = 0; i < revisionKeys.Count; i++)
        {
            this.revisionCompletionStateList.pushState(revisionKeys[i]);
            this.revisionCompletionStateList.pushState(this.revisionCompleteCounts[revisionKeys[i]]);
        }

        this.revisionCompletionStateList.save();
    }

    #endregion

    #region Level Helpers
    /// <summary>
    /// Uses the current map's ID; with no MapController the ID is null and the main map is used.
    /// </summary>
    public int highestLevelUnlocked()
    {
        string mapID = MapController.instance?.mapID();
        return this.highestLevelUnlocked(mapID);
    }

    /// <summary>
    /// On the main map this returns one past the highest completed level, capped at
    /// highestAvailableLevel. For example, highestLevel 10 with a cap of 50 gives 11, and
    /// highestLevel 50 gives 50.
    /// </summary>
    public int highestLevelUnlocked(string mapID = null)
    {
        if (!string.IsNullOrEmpty(mapID) && mapID != mainMapId)
        {
            return EventsController.instance.highestLevelUnlocked(mapID);
        }

        if (this.highestLevel >= this.highestAvailableLevel())
            return this.highestAvailableLevel();
        else
            return this.highestLevel + 1;
    }

    /// <summary>
    /// The main-map cap comes from the release or the dev environment value, chosen by build type,
    /// and defaults to 0. With a cap of 0, highestLevelUnlocked returns 0.
    /// </summary>
    public int highestAvailableLevel(string mapID = null)
    {
        if (string.IsNullOrEmpty(mapID) || mapID == mainMapId)
        {
            if (PlaytimeOverseer.isReleaseBuild())
                return EnvironmentController.intForKey("max level number in release", 0);
            else
                return EnvironmentController.intForKey("max level number in dev", 0);
        }
        else
        {
            return EventsController.instance.highestAvailableLevel(mapID);
        }
    }

    public int highestLevelCompleted()
    {
        string mapID = MapController.instance?.mapID();
        return this.highestLevelCompleted(mapID);
    }

    /// <summary>
    /// Null or empty IDs and mainMapId read this controller's state; any other map goes to
    /// EventsController.
    /// </summary>
    public int highestLevelCompleted(string mapID)
    {
        if (string.IsNullOrEmpty(mapID) || mapID == mainMapId)
            return this.highestLevel;
        else
            return EventsController.instance.highestLevelCompleted(mapID);
    }

    /// <summary>
    /// For the narrative/chest maps, we care about the highest level unlocked and
    /// the highest level completed on the current map
    /// </summary>
    public bool narrativeMapButtonIsUnlocked(int unlockedAfterLevel)
    {
        // For example, with 11 unlocked and 10 completed, didCompleteUpTo is false. An
        // unlockedAfterLevel of 8 still unlocks the button, because 11 > 8.
        int mainHighestUnlocked = this.highestLevelUnlocked();
        int highestCompleted = this.highestLevelCompleted();
        bool didCompleteUpTo = highestCompleted >= mainHighestUnlocked;    // Have we completed enough levels to unlock the new button?
        bool isBeyondUnlockedRange = mainHighestUnlocked > unlockedAfterLevel;    // Is the level we are up to have the narrative 
        return didCompleteUpTo || isBeyondUnlockedRange;
    }

    /// <summary>
    /// If we are on the world's end level, show waffles!
    /// </summary>
    public bool narrativeButtonIsShowingWaffles(int unlockAfterLevel)
    {
        // 0 means the button is not tied to a level, so it never shows waffles.
        if (unlockAfterLevel == 0)
            return false;

        string mapID = MapController.instance?.mapID();
        // Waffles only appear on the main map.
        if (!string.IsNullOrEmpty(mapID) && mapID != mainMapId)
        {
            return false;
        }

        // The current world is chosen by the number of completed worlds, not by the player's level
        // number.
        var cw = currentWorld();
        return unlockAfterLevel == cw.endLevel;
    }

    /// <summary>
    /// Level 1 is always unlocked, and main-map levels beyond highestLevel + 1 are locked.
    /// Otherwise any narrative chat or map chest attached to the previous level must already have
    /// been seen. The highestAvailableLevel cap is not applied here.
    /// </summary>
    public bool levelIsUnlocked(int levelNumber, string mapID)
    {
        if (!string.IsNullOrEmpty(mapID) && mapID != mainMapId)
        {
            return EventsController.instance.levelIsUnlocked(levelNumber, mapID);
        }

        if (levelNumber == 1)
        {
            return true;
        }

        if (levelNumber > (this.highestLevel + 1))
        {
            return false;
        }

        // before we pre boss creation these levels would need to be completed
        NarrativeChatHolder previousChat = NarrativeController.instance.narrativeChatForLevel(levelNumber - 1);
        if (previousChat != null && !previousChat.hasNarrativeBeenSeen())
        {
            return false;
        }

        NarrativeHolder previousMapChest = NarrativeController.instance.mapChestForLevel(levelNumber - 1);
        if (previousMapChest != null && !previousMapChest.narrativeHasBeenSeen())
        {
            return false;
        }

        return true;
    }

    public int scoreForLevel(LevelMeta theLevel)
    {
        if (theLevel.isEventLevel)
            return EventsController.instance.scoreForLevel(theLevel);

        // Scores are stored at levelNumber - 1, so level 1 reads index 0. Level numbers below 1
        // return -1.
        int index = theLevel.levelNumber - 1; // old way it used to do this was theLevel.levelNumber

        if (index < 0)
        {
            return -1;
        }

        if (index < this.levelScores.Count)
        {
           return this.levelScores[index];
        }

        return -1;
    }

    /// <summary>
    /// Only updates memory; levelWasCompleted calls saveState afterwards.
    /// </summary>
    public void updateScoreForLevel(LevelMeta theLevel, int score)
    {
        if (theLevel == null)
            return;

        if (theLevel.isEventLevel)
        {
            EventsController.instance.updateScoreForLevel(theLevel, score);
            return;
        }

        // Pads until Count exceeds levelNumber, one entry beyond the slot written. For example,
        // level 7 with 3 scores pads to 8 entries and writes index 6.
        while (this.levelScores.Count <= theLevel.levelNumber)
        {
            this.levelScores.Add(-1);
        }

        int index = theLevel.levelNumber - 1;
        this.levelScores[index] = score;
    }

    /// <summary>
    /// An empty mapID or mainMapId reads local counts; other maps go to EventsController.
    /// </summary>
    public int timesLevelHasBeenCompleted(int levelNumber, string revision = "", string mapID = "")
    {
        if (!string.IsNullOrEmpty(mapID) && mapID != mainMapId)
        {
            return EventsController.instance.timesEventLevelHasBeenCompleted(levelNumber, revision, mapID);
        }
        int index = levelNumber - 1;
        // This check runs before the revision branch, so level numbers below 1 return 0 even when
        // a revision is given.
        if (index < 0)
        {
            return 0;
        }

        if (!string.IsNullOrEmpty(revision))
        {
            // For example, level 12 with revision "b" looks up "12b", and an absent key returns 0.
            string key = levelNumber + revision;
            if (this.revisionCompleteCounts.ContainsKey(key))
            {
                return this.revisionCompleteCounts[key];
            }

            return 0;
        }

        if (index < this.levelCompleteCounts.Count)
        {
            return this.levelCompleteCounts[index];
        }

        return 0;
    }
    #endregion

    #region World Helpers

        #region Logic
    /// <summary>
    /// Lowercases the argument to match stored IDs, so worldID must not be null.
    /// </summary>
    public bool worldIsCompleted(string worldID)
    {
        return this.completedWorldIDs.Contains(worldID.ToLower());
    }

    public bool worldShouldComplete(string worldID)
    {
        if (this.worldIsCompleted(worldID))
            return false;

        var world = this.worldWithID(worldID);
        return worldShouldComplete(world);
    }

    /// <summary>
    /// True once highestLevel reaches the world's end level and the world has not yet been recorded
    /// as completed.
    /// </summary>
    public bool worldShouldComplete(WorldMeta world)
    {
        MDebug.LogGreen("worldShouldComplete " + world.worldID + " " + highestLevel + " " + world.endLevel);
        if (this.worldIsCompleted(world.worldID))
            return false;

        return this.highestLevel >= world.endLevel;
    }

    public void worldDidComplete(string worldID)
    {
        var world = this.worldWithID(worldID);
        this.worldDidComplete(world);
    }

    /// <summary>
    /// There is no duplicate check here. worldShouldComplete returns false for an already recorded
    /// world, so checking it first keeps each ID once in the list that currentWorld and
    /// totalSelfiesEarned count.
    /// </summary>
    public void worldDidComplete(WorldMeta world)
    {
        this.completedWorldIDs.Add(world.worldID.ToLower());
        this.saveState();

        // Posted after saving, with the WorldMeta as the payload.
        NotificationServer.instance.postNotification("WorldCompleted", world);
    }
    #endregion

    #region User Queries
    /// <summary>
    /// With 2 worlds completed out of 5, this returns worldMap[2], the third world defined. Once
    /// all are completed it returns the last world, and with no worlds it returns null.
    /// </summary>
    public WorldMeta currentWorld()
    {
        if (this.worldMap.Count == 0)
        {
            return null;
        }

        int worldsCompleted = this.completedWorldIDs.Count;
        if (worldsCompleted >= this.worldMap.Count)
        {
            return this.worldMap.lastItem();
        }

        return this.worldMap[worldsCompleted];
    }

    /// <summary>
    /// Uses the row count for the top star, which maxStarsForLevel always sets at 3.
    /// </summary>
    public int totalMovesForLevel(LevelMeta theLevel)
    {
        int numerStars = this.maxStarsForLevel(theLevel);

        int totalRows = theLevel.rowsToStar(numerStars);
        return totalRows;
    }
    #endregion
    #endregion

    #region World Definition Interface

    /// <summary>
    /// The order in which worlds are defined sets their index in worldMap, which currentWorld and
    /// the index-0 fallbacks depend on.
    /// </summary>
    public void defineWorld(Command theCommand)
    {
        WorldMeta theWorld = new WorldMeta(theCommand);
        this.worldMap.Add(theWorld, theWorld.worldID);
    }

    public void defineLevelV1(Command theCommand)
    {
        this.defineLevel(theCommand, 1);
    }

    public void defineLevelV2(Command theCommand)
    {
        this.defineLevel(theCommand, 2);
    }

    public void defineLevelV3(Command theCommand)
    {
        this.defineLevel(theCommand, 3);
    }

    /// <summary>
    /// Before boot the world link is left for bootstrapDidComplete to fill in; after boot it is set
    /// at definition time.
    /// </summary>
    private void defineLevel(Command theCommand, int version)
    {
        var level = new LevelMeta(theCommand, version);
        if (this.hasBooted)
        {
            level.world = this.worldForLevelNumber(level.levelNumber);
        }

        this.levelMap.Add(level, level.itemID);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public List<LevelMeta> allLevels()
    {
        return this.levelMap.mappedValues();
    }

    private void defineSpecialLevel(Command theCommand)
    {
        var newLevel = LevelMeta.newSpecialLevelMeta(theCommand);
        this.specialLevelMap.Add(newLevel, newLevel.levelID);
    }

    /// <summary>
    /// Builds a special from a bare level set ID and attaches it to the first defined world.
    /// </summary>
    public void addFakeSpecial(string levelSetID)
    {
        var newLevel = LevelMeta.newSpecialLevelMeta(levelSetID, worldMap[0]);
        this.specialLevelMap.Add(newLevel, newLevel.levelID);
    }

    /// <summary>
    /// Returns the IDs in the order mappedValues gives them.
    /// </summary>
    public List<string> allSpecials()
    {
        var levels = this.specialLevelMap.mappedValues();
        var list = new List<string>(levels.Count);
        for (int i = 0; i < levels.Count; i++)
        {
            list.Add(levels[i].levelID);
        }

        return list;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public LevelMeta specialMetaWithID(string metaID)
    {
        return this.specialLevelMap.itemWithKey(metaID);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int starsNeededForSpecial(string specialID)
    {
        return this.specialMetaWithID(specialID).starsToUnlock;
    }

    /// <summary>
    /// Sums the row counts of every level set in the special, using the level builder.
    /// </summary>
    public int totalMovesForSpecial(string specialID)
    {
        var theSpecial = this.specialMetaWithID(specialID);
        MDebug.LogGreen("THE SPECIAL: " + specialID);
        MDebug.LogGreen("theSpecial: " + theSpecial);
        var builder = PlaytimeOverseer.instance.levelBuilder;
        int total = 0;
        for (int i = 0; i < theSpecial.levelSets.Count; i++)
        {
            total += builder.rowsInLevelSet(theSpecial.levelSets[i]);
        }

        return total;
    }
    #endregion

    #region World Query Interface

    /// <summary>
    /// Logs an error when the world is missing and returns null.
    /// </summary>
    public WorldMeta worldWithID(string worldID)
    {
        var world = this.worldMap.itemWithKey(worldID);
        if (world == null)
        {
            MDebug.LogError(string.Format("[LevelController] Failed to find world with ID: {0}", worldID));
        }

        return world;
    }

    /// <summary>
    /// First match wins if ranges overlap. An unmatched number falls back to the first defined
    /// world, the same rule bootstrapDidComplete uses.
    /// </summary>
    public WorldMeta worldForLevelNumber(int levelNumber)
    {
        int maxTotalWorlds = this.worldMap.Count;
        for (int i = 0; i < maxTotalWorlds; i++)
        {
            if (levelNumber >= this.worldMap[i].startLevel && levelNumber <= this.worldMap[i].endLevel)
            {
                return this.worldMap[i];
            }
        }

        return this.worldMap[0];
    }

    public List<string> allWorldIDs()
    {
        return this.worldMap.keys();
    }
    #endregion

    #region Level Query Interface
    /// <summary>
    /// Level 0 returns null. Otherwise the lookup uses the compound ID in this order: the cached
    /// map, then a copy of the level from the event whose level config this event borrows, then the
    /// baked resource.
    /// </summary>
    public LevelMeta levelWithNumber(int levelNumber, string rev = null, string mapId = null)
    {
        if (levelNumber == 0)
        {
            return null;
        }

        string levelID = LevelMeta.compoundLevelID(levelNumber, rev, mapId);
        LevelMeta level = this.levelMap.itemWithKey(levelID);
        if (level != null)
        {
            return level;
        }

        TimedEventMeta eventMeta = EventsController.instance.timedEventMetaWithId(mapId);
        if (eventMeta != null && eventMeta.eventIdForLevelConfig != eventMeta.eventId)
        {
            // Pull the active event level and copy it for the current event.

            level = levelWithNumber(levelNumber, rev, eventMeta.eventIdForLevelConfig);
            if (level == null)
            {
                return null;
            }

            level = LevelMeta.makeCopy(level, levelID);
            this.levelMap.Add(level, levelID);
            return level;
        }

        level = this.loadLevelFromResources(levelID);
        return level;
    }

    /// <summary>
    /// Copies main-map level 1 and stamps it with the requested number, revision and map. The copy
    /// is not added to levelMap.
    /// </summary>
    public LevelMeta generatePlaceholderLevel(int levelNumber, string rev, string mapID)
    {
        string levelID = LevelMeta.compoundLevelID(levelNumber, rev, mapID);
        var newLevel = this.generatePlaceholderLevel(levelID);

        newLevel.levelNumber = levelNumber;
        newLevel.revision = rev;
        newLevel.mapId = mapID;
        return newLevel;
    }

    public LevelMeta generatePlaceholderLevel(string levelID)
    {
        // Always copies main-map level 1, which must be loadable for the copy to succeed.
        var firstLevel = this.levelWithNumber(1, null, null);
        var copyLevel = LevelMeta.makeCopy(firstLevel, levelID);
        return copyLevel;
    }

    /// <summary>
    /// Checks the cache first, then loads from the baked resource, which registers the level in
    /// levelMap as a side effect.
    /// </summary>
    public LevelMeta levelWithName(string levelName)
    {
        LevelMeta level = this.levelMap.itemWithKey(levelName);
        if (level != null)
        {
            return level;
        }

        level = this.loadLevelFromResources(levelName);
        return level;
    }

    /// <summary>
    /// True if the level is cached or its baked asset exists; the asset's commands are not run.
    /// </summary>
    public bool levelWithNameExists(string levelName)
    {
        LevelMeta level = this.levelMap.itemWithKey(levelName);
        if (level != null)
        {
            return true;
        }

        TextAsset theAsset = Resources.Load("baked/levelBake_" + levelName) as TextAsset;
        if (theAsset != null)
        {
            return true;
        }

        return false;
    }

    public void removeLevelWithName(string levelName)
    {
        this.levelMap.remove(levelName);
    }

    /// <summary>
    /// Running the asset text calls the registered define handlers, which add levels to levelMap;
    /// the level is then looked up by name. If the text defines it under a different ID, the result
    /// is null.
    /// </summary>
    private LevelMeta loadLevelFromResources(string levelName)
    {
        TextAsset rawFile = Resources.Load("baked/levelBake_" + levelName) as TextAsset;

        if (rawFile == null)
        {
            MDebug.LogError(string.Format("[LevelController] Failed to load level with ID: '{0}'", levelName));
            return null;
        }

        try
        {
            CommandDispatch.dispatcher.splitAndExecute(rawFile.text);
            LevelMeta level = this.levelMap.itemWithKey(levelName);
            return level;
        }
        catch (Exception ex)
        {
            MDebug.LogError(string.Format("[LevelController] Failed to load level with ID: '{0}'. Encountered exception: {1}", levelName, ex));
            return null;
        }
    }

    public bool unloadLevel(string levelName)
    {
        if (this.levelMap != null)
        {
            return this.levelMap.remove(levelName);
        }

        return false;
    }
    #endregion

    #region Stars
    public void dumpLevelStars()
    {
        // Logs the star state's text dump.
        MDebug.LogSeaFoam(this.starState.dumpAllLevels());
    }

    public Vector3 getStarLevelStats()
    {
        return this.starState.calculateAllLevelStats();
    }

    /// <summary>
    /// Scans levels 1 to levelMap.Count - 1 on the current map. The bound is the number of entries
    /// in levelMap, which includes every defined level under any ID. If all are three-starred, it
    /// returns the last index checked.
    /// </summary>
    public int levelNumberForFirstLevelWithoutThreeStars()
    {
        string mapId = MapController.instance?.mapID();

		for (int i = 1; i < this.levelMap.Count; i++)
        {
            if (!this.starForLevel(i, mapId, 3))
            {
                return i;
            }
        }

        return this.levelMap.Count - 1;
    }

    public bool starForLevel(int levelNumber, string mapID, int starNumber)
    {
        if (string.IsNullOrEmpty(mapID) || mapID == mainMapId)
        {
            return this.starState.starIsAchievedForLevel(levelNumber, starNumber);
        }
        else
        {
            return EventsController.instance.starForLevel(levelNumber, mapID, starNumber);
        }
    }

    /// <summary>
    /// On the main map this sets star 1 and raises highestLevel without saving. EventsController is
    /// notified for every map, the main one included.
    /// </summary>
    public void oneStarLevel(int levelNumber, string mapID)
    {
        if (string.IsNullOrEmpty(mapID) || mapID == mainMapId)
        {
            this.starState.setStarForLevel(levelNumber, 1, true);

            if (levelNumber > this.highestLevel)
            {
                this.highestLevel = levelNumber;
            }
        }

        EventsController.instance.oneStarLevel(levelNumber, mapID);
    }

    /// <summary>
    /// Clears all three stars of the highest completed level on the current map and drops
    /// highestLevel to one below it, never below 0. If nothing is completed, level 0 gives null and
    /// nothing changes.
    /// </summary>
    public void uncompleteHighestLevel()
    {
        string mapID = MapController.instance?.mapID();
        var level = this.levelWithNumber(this.highestLevelCompleted(mapID), null, mapID);
        if (level == null)
        {
            return;
        }

        int levelNumber = level.levelNumber;
        this.starState.setStarForLevel(levelNumber, 1, false);
        this.starState.setStarForLevel(levelNumber, 2, false);
        this.starState.setStarForLevel(levelNumber, 3, false);

        this.highestLevel = levelNumber - 1;
        if (this.highestLevel < 0)
        {
            this.highestLevel = 0;
        }

        this.saveState();
    }

    /// <summary>
    /// The steps run in order: snapshot the star total, record the stars, post the three-star
    /// notice, keep the best score, bump the completion count, then save once at the end.
    /// </summary>
    public void levelWasCompleted(LevelMeta levelCompleted, int score)
    {
        if (levelCompleted == null)
            return;

        // We pre record this before we commit new stars earned
        this.previousStarCount = this.totalStarsEarned();

        int howManyStars = 0;
        howManyStars = this.levelWasCompletedWithScore(levelCompleted, score);

        // should   be considered one star for level even if star is dished out by bonus rows
        howManyStars = Mathf.Max(howManyStars, 1);
        if (howManyStars >= 3)
        {
            NotificationServer.instance.postNotification("LevelWasThreeStared", levelCompleted);
		}

        int levelNumber = levelCompleted.levelNumber;

        // Level scores
        int previousscore = this.scoreForLevel(levelCompleted);
        // Only a strictly higher score replaces the stored one. Since an unplayed level reads -1,
        // a score of 0 still gets recorded.
        if (score > previousscore)
        {
            this.updateScoreForLevel(levelCompleted, score);
        }

        // Level complete counts
        if (levelCompleted.isRevision)
        {   // save the number of times the revision has been completed
            if (this.revisionCompleteCounts.ContainsKey(levelCompleted.levelID))
            {
                this.revisionCompleteCounts[levelCompleted.levelID] += 1;
            }
            else
            {
                this.revisionCompleteCounts[levelCompleted.levelID] = 1;
            }
        }
        else if (levelCompleted.isMainMap())
        {
            // overwrite the level if it was previously completed
            int index = levelNumber - 1;
            // For example, level 8 with 5 stored counts gives index 7. The loop pads the list to 7
            // entries, the branch below appends 1, and later completions increment that entry.
            while (index > this.levelCompleteCounts.Count)
            {
                this.levelCompleteCounts.Add(1);
            }
            if (index >= this.levelCompleteCounts.Count)
            {
                this.levelCompleteCounts.Add(1);
            }
            else
            {
                this.levelCompleteCounts[index] += 1;
            }
        }

        // save state after everything is updated
        this.saveState();
    }

    /// <summary>
    /// Returns the highest star whose score threshold is met, without changing any state. For
    /// example, thresholds of 100, 200 and 300 with a score of 250 give 2. A score of 50 gives 0,
    /// raised to 1 when didBeatLevel is true.
    /// </summary>
    public int starsForScoreOnLevel(LevelMeta levelCompleted, int score, bool didBeatLevel = true)
    {
        int totalStars = this.maxStarsForLevel(levelCompleted);
        int howManyStars = 0;
        for (int i = 1; i <= totalStars; i++)
        {
            if (score >= levelCompleted.scoreNeededForStar(i))
            {
                howManyStars = i;
            }
        }

        if (didBeatLevel)
        {
            howManyStars = Mathf.Max(howManyStars, 1);
        }

        return howManyStars;
    }

    /// <summary>
    /// On the main map, star 1 is always set and stars 2 and up are set when the score meets their
    /// threshold. The result is the highest star index met. It only updates memory;
    /// levelWasCompleted saves afterwards.
    /// </summary>
    private int levelWasCompletedWithScore(LevelMeta levelCompleted, int scoreAchieved)
    {
        if (!levelCompleted.isMainMap())
        {
            return EventsController.instance.levelWasCompletedWithScore(levelCompleted, scoreAchieved);
        }

        int levelNumber = levelCompleted.levelNumber;
        int howManyStars = 1;
        this.starState.setStarForLevel(levelNumber, 1, true);

        if (levelCompleted.levelNumber > this.highestLevel)
        {
            this.highestLevel = levelCompleted.levelNumber;
        }

        // let's do the rest of the math now
        int totalStars = this.maxStarsForLevel(levelCompleted);
        for (int i = 2; i <= totalStars; i++)
        {
            if (scoreAchieved >= levelCompleted.scoreNeededForStar(i))
            {
                this.starState.setStarForLevel(levelNumber, i, true);
                howManyStars = i;
            }
        }

        // Kick off the HeroController
        if (howManyStars >= totalStars)
        {
            HeroesJourneyController.instance.tryAwardHeroStar(levelNumber);
        }

        return howManyStars;
    }

    /// <summary>
    /// Every level has three stars; the argument is not consulted.
    /// </summary>
    public int maxStarsForLevel(LevelMeta theLevel)
    {
        return 3;
    }

    public int totalStarsEarned()
    {
        return this.starState.totalStars();
    }

    public int totalStarsEarnedBeforeLastAward()
    {
        return this.previousStarCount;
    }

    /// <summary>
    /// For example, with a requirement of 20 and 3 chests opened, 65 stars leave 5 and return
    /// false, while 85 stars leave 25 and return true. It also returns false before boot or without
    /// a PlaytimeOverseer.
    /// </summary>
    public bool hasEnoughStarsToOpenChest()
    {
        if (!hasBooted)
        {
            return false;
        }

        int opensCount = GameStateController.playerIntForKey("scd_scc", 0);
        int starRequirement = EnvironmentController.intForKey("star chest star requirement", 20);

        if (PlaytimeOverseer.instance == null)
        {
            return false;
        }

        int starsEarnedSincePreviousSafeBreaker = PlaytimeOverseer.instance.starCount - (opensCount * starRequirement);
        bool  result = starsEarnedSincePreviousSafeBreaker >= starRequirement;

        return result;
    }

    /// <summary>
    /// One selfie per completed world, counted from the completed-world list.
    /// </summary>
    public int totalSelfiesEarned()
    {
        return this.completedWorldIDs.Count;
    }

    public bool isSpecialLevelCompleted(string specialID)
    {
        return this.completedSpecialIDs.Contains(specialID.ToLower());
    }

    /// <summary>
    /// No duplicate check; the ID is lowercased to match isSpecialLevelCompleted.
    /// </summary>
    public void playerCompletedSpecialLevel(string specialID)
    {
        this.completedSpecialIDs.Add(specialID.ToLower());
        this.saveState();
    }

    public void unplaySpecials()
    {
        this.completedSpecialIDs.Clear();
        this.saveState();
    }

    /// <summary>
    /// Each star flag is counted on its own, so the result ranges from 0 to 3.
    /// </summary>
    public int totalStarsEarnedOnLevel(int levelNumber, string mapID = null)
    {
        int totalStars = 0;
        if (this.starForLevel(levelNumber, mapID, 3))
        {
            totalStars++;
        }

        if (this.starForLevel(levelNumber, mapID, 2))
        {
            totalStars++;
        }

        if (this.starForLevel(levelNumber, mapID, 1))
        {
            totalStars++;
        }

        return totalStars;
    }

    public int starsEarnedInWorld(string worldID)
    {
        WorldMeta theWorld = this.worldWithID(worldID);
        if (theWorld == null)
        {
            MDebug.LogGreen("CANNOT FIND WORLD: " + worldID);
            return 0;  // should never happen
        }

        return this.starsEarnedInWorld(theWorld);
    }

    /// <summary>
    /// Counts main-map star flags over the world's inclusive range; for example, levels 1 to 10
    /// give at most 30.
    /// </summary>
    public int starsEarnedInWorld(WorldMeta theWorld)
    {
        if (theWorld == null)
        {
            return 0;
        }

        int totalStarsEarned = 0;

        for (int i = theWorld.startLevel; i <= theWorld.endLevel; i++)
        {
            if (this.starForLevel(i, null, 1))
            {
                totalStarsEarned += 1;
            }

            if (this.starForLevel(i, null, 2))
            {
                totalStarsEarned += 1;
            }

            if (this.starForLevel(i, null, 3))
            {
                totalStarsEarned += 1;
            }
        }

        return totalStarsEarned;
    }
    #endregion

    #region Hard Levels Override
    /// <summary>
    /// Stores false rather than removing the entry; isLevelHard returns false either way.
    /// </summary>
    public void clearHardLevelEntry(string levelID)
    {
        this.markLevelHard(levelID, false);
    }

    private void markLevelHard(Command theCommand)
    {
        // Argument 1 of the command is the level ID.
        this.markLevelHard(theCommand[1], true);
    }

    public void markLevelHard(string levelID, bool isHard)
    {
        this.hardLevels[levelID] = isHard;
    }

    public bool isLevelHard(string levelID)
    {
        bool isHard = false;
        if (this.hardLevels.TryGetValue(levelID, out isHard))
        {
            return isHard;
        }

        return false;
    }
    #endregion

    #region Level Recommendations 
    /// <summary>
    /// Argument 1 is the level ID, and argument 2 is the boost ID text that LevelMeta parses.
    /// levelWithName may load the level from its baked resource first.
    /// </summary>
    private void addLevelRecommendation(Command theCommand)
    {
        string levelID = theCommand[1];
        string boostIDs = theCommand[2];

        LevelMeta levelMeta = this.levelWithName(levelID);
        levelMeta.addBoostRecommendations(boostIDs);
    }

    public List<BoostType> levelBoostRecommendations(int levelNumber, string rev, string mapID)
    {
        LevelMeta levelMeta = this.levelWithNumber(levelNumber, rev, mapID);
        return levelBoostRecommendations(levelMeta);
    }

    public List<BoostType> levelBoostRecommendations(LevelMeta level)
    {
        // A missing level yields a new empty list.
        if (level == null) return new List<BoostType>();

        return level.boostRecommendations;
    }

    public bool isDocBlockInLevel(int levelNumber, string rev, string mapID)
    {
        LevelMeta levelMeta = this.levelWithNumber(levelNumber, rev, mapID);
        return isDocBlockInLevel(levelMeta);
    }

    public bool isDocBlockInLevel(LevelMeta level)
    {
        // False when the level or its doc block metadata is missing.
        if (level == null || level.docBlockMeta == null) return false;

        return level.docBlockMeta.IsEnabled;
    }


    #endregion
    #region Level Name Utils

    /// <summary>
    /// Picks the mode from the first character, and for 'p' also the fourth. "pinatas",
    /// "pineapples" and "painting" differ at index 3 as 'a', 'e' and 'n'. raw must be non-empty,
    /// and at least 4 characters long when it starts with 'p'.
    /// </summary>
    public static LevelObjectiveMode fastParseLevelObjective(string raw, LevelObjectiveMode defaultType = LevelObjectiveMode.none)
    {
        if (raw[0] == 'c')
        {
            return LevelObjectiveMode.clearAll;
        }

        if (raw[0] == 'g')
        {
            return LevelObjectiveMode.gems;
        }

        if (raw[0] == 'p' && raw[3] == 'a')
        {
            return LevelObjectiveMode.pinatas;
        }

        if (raw[0] == 'p' && raw[3] == 'e')
        {
            return LevelObjectiveMode.pineapples;
        }
        if (raw[0] == 'p' && raw[3] == 'n')
        {
            return LevelObjectiveMode.painting;
        }

        if (raw[0] == 'o')
        {
            return LevelObjectiveMode.oozes;
        }

        return defaultType;
    }

    /// <summary>
    /// Only the "a" revision is checked, for the same level number and map.
    /// </summary>
    public static bool levelHasRevisions(LevelMeta theLevel)
    {
        if (theLevel.isRevision)
        {
            return true;
        }

        string aID = LevelMeta.compoundLevelID(theLevel.levelNumber, "a", theLevel.mapId);
        return LevelController.instance.levelWithNameExists(aID);
    }
    #endregion

    #region Level ID Stuff
    // New format is map?_levelID
    public static int numberComponentOfID(string levelID)
    {
        // For example, "event_12b" splits into "event" and "12b", keeping "12b". The trailing
        // revision letter is then dropped and "12" parses to 12; unparseable text gives 0.
        if (levelID.Contains("_"))
        {
            var items = levelID.Split('_');
            levelID = items[1];
        }

        if (levelID.EndsWithFast("a") || levelID.EndsWithFast("b") || levelID.EndsWithFast("c"))
        {
            levelID = levelID.Substring(0, levelID.Length - 1);
        }

        return MathfExtensions.parseInt(levelID, 0);
    }

    public static string mapComponentOfID(string levelID)
    {
        // "event_12b" gives "event"; an ID without an underscore gives null.
        if (levelID.Contains("_"))
        {
            var items = levelID.Split('_');
            return items[0];
        }

        return null;
    }

    public static string configIDComponentsOfID(string levelID)
    {
        // "event_12b" gives "12b"; an ID without an underscore is returned unchanged.
        if (levelID.Contains("_"))
        {
            var items = levelID.Split('_');
            return items[1];
        }

        return levelID;
    }

    public static string baseComponentsOfID(string levelID)
    {
        // Drops one trailing a, b or c, so "12b" becomes "12".
        if (levelID.EndsWithFast("a") || levelID.EndsWithFast("b") || levelID.EndsWithFast("c"))
        {
            return levelID.Substring(0, levelID.Length - 1);
        }

        return levelID;
    }

    public static string revisionComponentOfID(string levelID)
    {
        // "12b" gives "b"; an ID without a trailing a, b or c gives null.
        if (levelID.EndsWithFast("a") || levelID.EndsWithFast("b") || levelID.EndsWithFast("c"))
        {
            return levelID.Substring(levelID.Length - 1, 1);
        }

        return null;
    }

    public static List<string> existingRevisionsForLevel(string levelID)
    {
        // The first entry is the full base ID, added without an existence check; the rest are bare
        // letters. For example, "12b" with 12a and 12b present gives "12", "a", "b".
        string baseLevelID = LevelController.baseComponentsOfID(levelID);
        List<string> revisions = new List<string>(4);
        revisions.Add(baseLevelID);

        string checkID = baseLevelID + "a";
        if (LevelController.instance.levelWithNameExists(checkID))
        {
            revisions.Add("a");
        }

        checkID = baseLevelID + "b";
        if (LevelController.instance.levelWithNameExists(checkID))
        {
            revisions.Add("b");
        }

        checkID = baseLevelID + "c";
        if (LevelController.instance.levelWithNameExists(checkID))
        {
            revisions.Add("c");
        }

        return revisions;
    }

    public static string nextAvailableRevision(string levelID)
    {
        // Letters are appended directly to levelID, checked from c down to a. If only "a" exists,
        // the result is "b", and if "c" exists, the result is null.
        string checkID = levelID + "c";
        if (LevelController.instance.levelWithNameExists(checkID))
        {
            return null;
        }

        checkID = levelID + "b";
        if (LevelController.instance.levelWithNameExists(checkID))
        {
            return "c";
        }

        checkID = levelID + "a";
        if (LevelController.instance.levelWithNameExists(checkID))
        {
            return "b";
        }

        return "a";
    }
    #endregion

    public void loadEditTool()
    {
    }

    /// <summary>
    /// Scans only levels already in levelMap and returns the itemID of each one that contains the
    /// set.
    /// </summary>
    public List<string> levelsContainingSet(string setID)
    {
        var list = new List<string>();
        for (int i = 0; i < this.levelMap.Count; i++)
        {
            if (this.levelMap[i].containsLevelSetID(setID))
            {
                list.Add(this.levelMap[i].itemID);
            }
        }

        return list;
    }
}
