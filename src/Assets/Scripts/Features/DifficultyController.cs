/*
 * Adjusts the player's difficulty from recent level results and keeps per-difficulty tuning parsed
 * from commands. bootstrap registers the definePlayerDifficulty command and reads three saved
 * ints: difficulty, level count and packed history. levelDone prepends each result and saves.
 * checkDifficulty rebuilds the newest-first history, measures the streak of identical latest
 * results, and steps difficulty down or up one level when a configured threshold is met, then
 * clears the history. While the dynamicDifficulty lock is set, results are not recorded and
 * checkDifficulty reports normal.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerDifficultyMeta {
    public PlayerDifficulty difficultyLevel;

	public float ballDropAdjust;
	public float normalHPAdjust;
	public float extraBlocks;

    /// <summary>
    /// Lookups are exact and case-sensitive: "hard" maps to hard, while "Hard" is not found and the
    /// caller's default is used.
    /// </summary>
    static readonly Dictionary<string, PlayerDifficulty> parseMap = new Dictionary<string, PlayerDifficulty>(8) {
        {"veryeasy", PlayerDifficulty.veryEasy},
        {"easy", PlayerDifficulty.easy},
        {"normal", PlayerDifficulty.normal},
        {"hard", PlayerDifficulty.hard},
        {"veryhard", PlayerDifficulty.veryHard},
    };

    /// <summary>
    /// Reads the difficulty name from argument 1, then three floats from arguments 2 to 4. Argument
    /// 0 is not read.
    /// </summary>
    public PlayerDifficultyMeta (Command theCommand) {
        int argNumber = 1;
        difficultyLevel = fastParsePlayerDifficulty(theCommand[argNumber++], PlayerDifficulty.normal);

		ballDropAdjust = theCommand.floatForArg(argNumber++);
		normalHPAdjust = theCommand.floatForArg(argNumber++);
		extraBlocks = theCommand.floatForArg(argNumber++);
    }

    public static PlayerDifficulty fastParsePlayerDifficulty (string raw, PlayerDifficulty defaultType) {
        PlayerDifficulty diff;

        if (parseMap.TryGetValue(raw, out diff)) {
            return diff;
        } else {
            return defaultType;
        }
    }
}

public class DifficultyController : SingletonMono<DifficultyController> {
	GameStateList stateList;
	GameStateFlags levelHistory;

    public PlayerDifficulty currentDifficulty;
    public int levelCount;

    public List<bool> levelHistoryList = new List<bool>();

    /// <summary>
    /// Keyed by difficulty level; a later definePlayerDifficulty command for the same level
    /// replaces the earlier entry.
    /// </summary>
    Dictionary<PlayerDifficulty, PlayerDifficultyMeta> difficultyMap = new Dictionary<PlayerDifficulty, PlayerDifficultyMeta>(8);

    /// <summary>
    /// Must run before any other method, because stateList is created here. The three reads must
    /// stay in the same order as the pushes in saveState.
    /// </summary>
    public void bootstrap () {
        CommandDispatch.dispatcher.registerFunction("definePlayerDifficulty", definePlayerDifficulty);
		stateList = new GameStateList("plydff");
		currentDifficulty = (PlayerDifficulty)stateList.nextInt((int)PlayerDifficulty.normal);
		levelCount = stateList.nextInt(0);
		levelHistory = new GameStateFlags(stateList.nextInt(0));
		loadList();
    }

	void saveState () {
		stateList.reset();
		stateList.pushState((int)currentDifficulty);
		stateList.pushState(levelCount);
		stateList.pushState(levelHistory.intValue());
		stateList.save();
	}

    void definePlayerDifficulty (Command theCommand) {
        PlayerDifficultyMeta meta = new PlayerDifficultyMeta(theCommand);
        difficultyMap[meta.difficultyLevel] = meta;
    }

    PlayerDifficultyMeta metaForDifficulty (PlayerDifficulty diff) {
        PlayerDifficultyMeta meta = null;

        if (difficultyMap.TryGetValue(diff, out meta)) {
            return meta;
        }

        return null;
    }

	/// <summary>
	/// Rebuilds the list from the first levelCount flags. Index 0 holds the newest result, because
	/// levelDone inserts at the front.
	/// </summary>
	void loadList () {
		levelHistoryList.Clear();

		for (int i = 0; i < levelCount; i++) {
			levelHistoryList.Add(levelHistory[i]);
		}
	}

	/// <summary>
	/// Copies every list entry into the flag at the same index, so the flags match the list after
	/// an insert shifts it.
	/// </summary>
	void setList () {
		for (int i = 0; i < levelHistoryList.Count; i++) {
			levelHistory[i] = levelHistoryList[i];
		}
	}

    /// <summary>
    /// Example: the list [true, false] followed by a failure becomes [false, true, false],
    /// levelCount becomes 3, and flags 0 to 2 are rewritten before saving.
    /// </summary>
    void levelDone (bool success) {
        levelCount++;
        levelHistoryList.Insert(0, success);
		setList();
		saveState();
    }

    /// <summary>
    /// Drops the oldest entries from the end until 16 remain. The new levelCount is not saved here;
    /// the next saveState stores it.
    /// </summary>
    void pruneLevelHistory () {
        while (levelHistoryList.Count > 16) {
            levelHistoryList.RemoveAt(levelHistoryList.Count - 1);
        }

        levelCount = levelHistoryList.Count;
    }

    /// <summary>
    /// Only the count is reset. Stale flags stay stored, but loadList reads just levelCount of
    /// them, so the next rebuild is empty.
    /// </summary>
    void clearLevelHistory () {
        levelCount = 0;
		saveState();
    }

	public PlayerDifficulty checkDifficulty () {
		if (GameStateController.itemIsLocked(GameStateLocks.dynamicDifficulty)) {
			return PlayerDifficulty.normal;
		}

        loadList();

		if (levelHistoryList.Count == 0) {
			return PlayerDifficulty.normal;
		}

		int consecutiveSuccess = 0;
		int consecutiveFailures = 0;

		// Counts the run of results equal to the newest one. For [false, false, true, false], the
		// count is 2 failures, and the loop stops at the true.
		bool first = levelHistory[0];

		if (first) {
			consecutiveSuccess++;
		} else {
			consecutiveFailures++;
		}

		for (int i = 1; i < levelHistoryList.Count; i++) {
			if (levelHistoryList[i] == first) {
				if (first) {
					consecutiveSuccess++;
				} else {
					consecutiveFailures++;
				}
			} else {
				break;
			}
		}

		// The failure check runs before the success check. Both thresholds come from
		// EnvironmentController, with 0 used when a key is missing.
		if (consecutiveFailures >= EnvironmentController.intForKey("difficulty fail threshold", 0)) {
			// Player has failed enough levels, so lower the difficulty
			int newLevel = (int)currentDifficulty - 1;

			// Clamped at the ends: stepping down from veryEasy stays veryEasy, and stepping up
			// past the highest value stays veryHard.
			if (newLevel < 0) {
				currentDifficulty = PlayerDifficulty.veryEasy;
			} else {
				currentDifficulty = (PlayerDifficulty)newLevel;
			}

			clearLevelHistory();
			return currentDifficulty;
		} else if (consecutiveSuccess >= EnvironmentController.intForKey("difficulty success threshold", 0)) {
            // Player has succeeded enough levels, so increase difficulty
            int newLevel = (int)currentDifficulty + 1;

			if (newLevel > 4) {
				currentDifficulty = PlayerDifficulty.veryHard;
			} else {
				currentDifficulty = (PlayerDifficulty)newLevel;
			}

            clearLevelHistory();
			return currentDifficulty;
		} else {
			pruneLevelHistory();
			return currentDifficulty;
		}
	}

    public static void levelWasFailed () {
        if (GameStateController.itemIsLocked(GameStateLocks.dynamicDifficulty)) {
			return;
		}

        SingletonMono<DifficultyController>.instance.levelDone(false);
    }

    public static void levelWasCompleted () {
        if (GameStateController.itemIsLocked(GameStateLocks.dynamicDifficulty)) {
			return;
		}

        SingletonMono<DifficultyController>.instance.levelDone(true);
    }

    public static PlayerDifficultyMeta currentDifficultyInformation () {
        // Runs checkDifficulty first, which may change and save the difficulty. The result is null
        // when no definePlayerDifficulty command defined that level.
        return SingletonMono<DifficultyController>.instance.metaForDifficulty(SingletonMono<DifficultyController>.instance.checkDifficulty());
    }
}
