/*
 * Exercises the lives system and the refill flow through the shared Scene harness. The first test
 * drains lives to zero and reads the saved "lifes" state list in its fixed order: count, next-life
 * time, then infinite-lives end. It moves the next-life time back by one regeneration period and
 * writes the list back, so the restarted controllers must give one life back on load. The second
 * test drives the refill panel from a level start: a free first refill, then a paid one, then a
 * redirect to the mini shop when coins fall short.
 */
using System;
using UnityEngine;
using Xunit;

public sealed class LifeTests : Scene
{
	[Fact]
	public void livesAreLostDownToZeroOneComesBackAfterTheRegenerationTimeAndTheCountSurvivesARestart()
	{
		bootControllers();
		LifeController lives = LifeController.instance;
		Assert.Equal(5, lives.livesLeft);
		// Six removals against five lives check that the count stops at zero and does not go
		// negative.
		for (int i = 0; i < 6; i++)
		{
			LifeController.removeLife();
		}
		Assert.Equal(0, lives.livesLeft);
		Assert.False(LifeController.hasLivesLeft());

		GameStateList saved = new GameStateList("lifes");
		int savedLives = saved.nextInt(-1);
		DateTime nextLife = saved.nextDate(DateTime.MinValue);
		DateTime infiniteLivesEnd = saved.nextDate(DateTime.MinValue);
		Assert.Equal(0, savedLives);
		// The window requires the next life to be due just under 30 minutes from now, which allows
		// for the time spent since the last removal.
		Assert.InRange((nextLife - DateTime.UtcNow).TotalMinutes, 29.9, 30.0);

		// The list is rewritten in the order it was read, and nextDate is moved back by
		// lifeRegenerationTime seconds, so the restarted controller finds one life already due.
		saved.reset();
		saved.pushState(savedLives);
		saved.pushState(nextLife.AddSeconds(-lives.lifeRegenerationTime));
		saved.pushState(infiniteLivesEnd);
		saved.save();
		restart();
		bootControllers();
		Assert.Equal(1, LifeController.instance.livesLeft);
		Assert.True(LifeController.hasLivesLeft());
	}

	[Fact]
	public void withNoLivesPlayShowsTheRefillFreeTheFirstTimeThenBoughtWithCoinsAndWithTooFewCoinsTheMiniShop()
	{
		bootToMap(1);
		int coins = PlaytimeOverseer.instance.coinCount;
		for (int i = 0; i < 5; i++)
		{
			LifeController.removeLife();
		}
		Player.startLevel(2);
		Assert.Equal("Free", Player.textAt("RefillPanel/Frame/RefillButton/Cost"));
		Player.tap("RefillButton");
		Assert.Equal(5, LifeController.instance.livesLeft);
		Assert.Equal(coins, PlaytimeOverseer.instance.coinCount);
		Assert.True(GameStateController.itemIsUnlocked(GameStateLocks.lifeRefillFirstTime));
		FrameLoop.Run(1f);
		Player.tap("RefillAwardPanel");

		// The 150 coins cover the 100-coin refill shown next, which leaves the balance at coins +
		// 50.
		PlaytimeOverseer.instance.awardCoins(150, false, "test");
		for (int i = 0; i < 5; i++)
		{
			LifeController.removeLife();
		}
		Player.tap("playButton");
		Assert.Equal("100", Player.textAt("RefillPanel/Frame/RefillButton/Cost"));
		Player.tap("RefillButton");
		Assert.Equal(5, LifeController.instance.livesLeft);
		Assert.Equal(coins + 50, PlaytimeOverseer.instance.coinCount);
		FrameLoop.Run(1f);
		Player.tap("RefillAwardPanel");
		Assert.Equal("LevelDetailPanel", Player.topPanel());

		// The balance left after the paid refill is too small for another refill, so the button
		// opens the mini shop and neither lives nor coins change.
		for (int i = 0; i < 5; i++)
		{
			LifeController.removeLife();
		}
		Player.tap("playButton");
		Player.tap("RefillButton");
		Assert.Equal("MiniShopPanel", Player.topPanel());
		Assert.Equal(0, LifeController.instance.livesLeft);
		Assert.Equal(coins + 50, PlaytimeOverseer.instance.coinCount);
		Assert.Equal(0, FrameLoop.exceptionCount);
	}
}
