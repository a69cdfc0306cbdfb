using UnityEngine;
using Xunit;

public sealed class StateTests : Scene
{
	static void bootDifficulty()
	{
		new GameObject("GameStateController").AddComponent<GameStateController>().bootstrap(() => { });
		new GameObject("DifficultyController").AddComponent<DifficultyController>().bootstrap();
		CommandDispatch.bootstrapScripts();
	}

	[Fact]
	public void difficultyComesFromItsConfigCommandDropsAfterFailuresAndSurvivesARestart()
	{
		bootDifficulty();
		Assert.Equal(PlayerDifficulty.normal, DifficultyController.currentDifficultyInformation().difficultyLevel);
		GameStateController.unlockItem(GameStateLocks.dynamicDifficulty);

		DifficultyController.levelWasFailed();
		DifficultyController.levelWasFailed();
		Assert.Equal(PlayerDifficulty.normal, DifficultyController.currentDifficultyInformation().difficultyLevel);
		DifficultyController.levelWasFailed();
		PlayerDifficultyMeta easier = DifficultyController.currentDifficultyInformation();
		Assert.Equal(PlayerDifficulty.easy, easier.difficultyLevel);
		Assert.Equal(1.15f, easier.ballDropAdjust);

		restart();
		bootDifficulty();
		Assert.Equal(PlayerDifficulty.easy, DifficultyController.instance.currentDifficulty);
		Assert.True(GameStateController.itemIsUnlocked(GameStateLocks.dynamicDifficulty));
	}

	[Fact]
	public void lockedDynamicDifficultyIgnoresFailures()
	{
		bootDifficulty();
		for (int i = 0; i < 5; i++)
		{
			DifficultyController.levelWasFailed();
		}
		Assert.Equal(PlayerDifficulty.normal, DifficultyController.currentDifficultyInformation().difficultyLevel);
	}
}
