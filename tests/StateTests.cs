/*
 * Checks state that must outlive a restart: difficulty moving to easy after failures, a
 * GameStateList returning typed values in order, and lock flags with their stored key. A config
 * line is also dispatched to its command. Most tests write, call restart, boot again and read
 * back.
 */
using System;
using UnityEngine;
using Xunit;

public sealed class StateTests : Scene
{
	[Fact]
	public void difficultyComesFromItsConfigCommandDropsAfterFailuresAndSurvivesARestart()
	{
		bootControllers();
		Assert.Equal(PlayerDifficulty.normal, DifficultyController.currentDifficultyInformation().difficultyLevel);
		// Failures change the difficulty only once dynamic difficulty is unlocked; the last test
		// covers the locked case.
		GameStateController.unlockItem(GameStateLocks.dynamicDifficulty);

		// Two failures keep normal; the third moves to easy, whose ball drop adjust is 1.15.
		DifficultyController.levelWasFailed();
		DifficultyController.levelWasFailed();
		Assert.Equal(PlayerDifficulty.normal, DifficultyController.currentDifficultyInformation().difficultyLevel);
		DifficultyController.levelWasFailed();
		PlayerDifficultyMeta easier = DifficultyController.currentDifficultyInformation();
		Assert.Equal(PlayerDifficulty.easy, easier.difficultyLevel);
		Assert.Equal(1.15f, easier.ballDropAdjust);

		restart();
		bootControllers();
		// After the restart the easy level is read from saved state, not recomputed.
		Assert.Equal(PlayerDifficulty.easy, DifficultyController.instance.currentDifficulty);
		Assert.True(GameStateController.itemIsUnlocked(GameStateLocks.dynamicDifficulty));
	}

	static void bootState()
	{
		// Builds only the state controller with an empty completion callback, not the full boot
		// scene.
		new GameObject("GameStateController").AddComponent<GameStateController>().bootstrap(() => { });
	}

	[Fact]
	public void valuesOfEveryKindPushedToAListComeBackInOrderAfterARestart()
	{
		bootState();
		// A leap day one second before a day ends, in UTC, checks that the date and its kind come
		// back exactly.
		DateTime when = new DateTime(2024, 2, 29, 23, 59, 58, DateTimeKind.Utc);
		GameStateList list = new GameStateList("testlist");
		list.pushState(-7);
		list.pushState(-3.14159f);
		list.pushState(true);
		// Tab, spaces, quotes, a non-ASCII letter and a comma: characters a separator-based format
		// must not split on.
		list.pushState("a\tb \"c\" é,");
		list.pushState(when);
		list.pushState(false);
		list.save();

		restart();
		bootState();
		GameStateList read = new GameStateList("testlist");
		// Values come back in push order through the matching typed readers.
		Assert.Equal(-7, read.nextInt());
		Assert.Equal(-3.14159f, read.nextFloat());
		Assert.True(read.nextBool());
		Assert.Equal("a\tb \"c\" é,", read.nextString());
		Assert.Equal(when, read.nextDate(DateTime.MinValue));
		// The stored false wins over the default of true.
		Assert.False(read.nextBool(true));
		// All six values have been read, so the given default of 42 comes back.
		Assert.Equal(42, read.nextInt(42));
	}

	[Fact]
	public void locksSurviveARestartAndClearingTheUnlocksRemovesTheirKey()
	{
		bootState();
		GameStateController.unlockItem(GameStateLocks.freeGifts);
		GameStateController.unlockItem(GameStateLocks.starCountv2);
		GameStateController.lockItem(GameStateLocks.freeGifts);

		restart();
		bootState();
		Assert.True(GameStateController.itemIsLocked(GameStateLocks.freeGifts));
		Assert.True(GameStateController.itemIsUnlocked(GameStateLocks.starCountv2));
		// The unlock flags are stored under the player key "gscunlk".
		Assert.True(GameStateController.playerKeyExists("gscunlk"));

		// After clearing and a restart the key is gone, and a formerly unlocked item reads as
		// locked.
		GameStateController.clearUnlockerState();
		restart();
		bootState();
		Assert.False(GameStateController.playerKeyExists("gscunlk"));
		Assert.True(GameStateController.itemIsLocked(GameStateLocks.starCountv2));
	}

	[Fact]
	public void aConfigLineRunsItsCommandWithItsTabbedArgumentsAndAnUnknownCommandIsSkipped()
	{
		bootControllers();
		// The comment line, the blank line and the unknown command are skipped; the last line's
		// tab-separated arguments set normal difficulty to ball drop 1.5, HP 0.5 and 2 extra
		// blocks, with its trailing \r ignored.
		CommandDispatch.dispatcher.splitAndExecute("// comment\n\nnoSuchCommand\tnormal\t9\nDefinePlayerDifficulty\tNormal\t1.5\t0.5\t2\r\n");

		PlayerDifficultyMeta normal = DifficultyController.currentDifficultyInformation();
		Assert.Equal(PlayerDifficulty.normal, normal.difficultyLevel);
		Assert.Equal(1.5f, normal.ballDropAdjust);
		Assert.Equal(0.5f, normal.normalHPAdjust);
		Assert.Equal(2f, normal.extraBlocks);
	}

	[Fact]
	public void lockedDynamicDifficultyIgnoresFailures()
	{
		bootControllers();
		// Dynamic difficulty is never unlocked here, so five failures leave it normal.
		for (int i = 0; i < 5; i++)
		{
			DifficultyController.levelWasFailed();
		}
		Assert.Equal(PlayerDifficulty.normal, DifficultyController.currentDifficultyInformation().difficultyLevel);
	}
}
