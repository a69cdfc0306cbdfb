/*
 * Gameplay tests that boot the game, play levels by aiming shots through the Player helper, and
 * check panels, lives, stars, powerups and unlocks. The two static helpers give an aiming choice
 * (the top block) and an unlock check on the current map. Most tests start from bootToMap, but the
 * last one boots only the controllers and calls LevelController directly.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public sealed class PlayTests : Scene
{
	/// <summary>
	/// An aiming choice with the same shape as Player.lowest: the position of the block with the
	/// greatest y. The array must not be empty, or First throws.
	/// </summary>
	static Vector3 highest(BlockLayout[] blocks)
	{
		return blocks.OrderByDescending(b => b.transform.position.y).First().transform.position;
	}

	static bool unlocked(int level)
	{
		// Checks the unlock against the map that is current at the time of the call.
		return LevelController.instance.levelIsUnlocked(level, MapController.instance.mapID());
	}

	[Fact]
	public void theFirstRunPlaysTheOnboardingLevelThroughTypedThrowsAndTheNextBootShowsTheMap()
	{
		boot();
		Assert.True(MenuController.panelIsShowing("OnboardingV3Panel"));
		Player.play(Player.lowest, Player.levelEnded);

		Assert.True(MenuController.panelIsShowing("GameSuccessPanel"));
		Assert.False(MenuController.panelIsShowing("OnboardingV3Panel"));
		Assert.Contains("[ONBOARDINGv3] teachObjective", log);
		Assert.DoesNotContain(log, m => m.StartsWith("[OnboardingV3Panel]"));
		Assert.True(GameStateController.itemIsUnlocked(GameStateLocks.firstLevelTutorialComplete));
		Assert.Equal(0, FrameLoop.exceptionCount);

		restart();
		boot();
		// On the second boot the onboarding is skipped and the map is the only panel.
		Assert.Equal("MapPanel", MenuController.instance.currentPanels().Single().name);
	}

	[Fact]
	public void aLevelFromTheMapIsWonWithStarsAndUnlocksTheNextAndALossKeepsTheLifeLost()
	{
		bootToMap(1);
		int lives = LifeController.instance.livesLeft;
		Assert.False(unlocked(3));
		Player.startLevel(2);
		// Starting a level costs one life straight away.
		Assert.Equal(lives - 1, LifeController.instance.livesLeft);
		FrameLoop.RunUntil(DragInput.isActiveAndWaitingForDragInput, 10f);
		// Before the first shot the gun has not been rotated.
		Assert.True(Object.FindObjectOfType<DocBlockController>().gunTransform.localRotation == Quaternion.identity);
		BlockController target = Player.blocks().OrderBy(b => b.transform.position.y).First().controller;
		int hitPoints = target.currentHitPoints;
		Player.aimAt(target.transform.position);
		FrameLoop.RunUntil(DragInput.isActiveAndWaitingForDragInput, 30f);
		Assert.True(!target.gameObject.activeInHierarchy || target.currentHitPoints < hitPoints);

		int lost = 0;
		bool won = false;
		// Up to 6 tries, stopping once there has been both a win and a loss. It aims at the top
		// block until a loss happens, then at the lowest. When the loop continues, either every
		// earlier try was a win or every earlier try was a loss, so choosing the button from won
		// picks the panel that is actually showing.
		for (int tries = 0; tries < 6 && (!won || lost == 0); tries++)
		{
			if (tries > 0)
			{
				Player.tap(won ? "GameSuccessPanel/Frame/MapButton" : "GameFailPanel/Frame/MapButton");
				Player.startLevel(2);
			}
			Player.play(lost == 0 ? highest : Player.lowest, Player.levelEnded);
			won |= MenuController.panelIsShowing("GameSuccessPanel");
			if (MenuController.panelIsShowing("GameFailPanel"))
			{
				lost++;
				Assert.StartsWith("Character_Death", Object.FindObjectOfType<CharacterAnimator>().animatorController.currentState);
			}
			// After each try the lives are the starting count minus the losses, so a win gives
			// back the life its start cost.
			Assert.Equal(lives - lost, LifeController.instance.livesLeft);
		}
		Assert.True(won && lost > 0);
		Assert.True(LevelController.instance.starForLevel(2, MapController.instance.mapID(), 1));
		Assert.True(unlocked(3));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void oneContactOfABallWithABlockTakesOneHitPoint()
	{
		bootToMap(1);
		Player.startLevel(2);
		FrameLoop.RunUntil(DragInput.isActiveAndWaitingForDragInput, 10f);
		BlockController target = Player.blocks().OrderBy(b => b.transform.position.y).First().controller;
		int hitPoints = target.currentHitPoints;
		// A throwaway shot aimed off to one side, made only to get a live ball object that can be
		// relaunched by hand.
		Player.aimAt(new Vector3(-10f, -6f, 0f));
		Physics2DBall ball = null;
		FrameLoop.RunUntil(() => (ball = Object.FindObjectsOfType<Physics2DBall>().FirstOrDefault(b => b.gameObject.activeInHierarchy)) != null, 5f);
		// Collider radius times scale gives the ball's radius in world units.
		float radius = ball.GetComponent<CircleCollider2D>().radius * ball.transform.lossyScale.x;
		Vector2 below = target.transform.position + Vector3.down * 2f;
		// A circle cast upward from 2 units under the target, limited to the target's collider
		// layer, measures how far the ball can travel before touching it.
		float gap = Physics2D.CircleCast(below, radius, Vector2.up, 5f, 1 << target.collisionDelegate.gameObject.layer).distance;
		// The ball is launched straight up at speed 20 from just short of contact; the offset
		// grows with that speed, so within 0.1 s it touches the block once.
		ball.launchFrom(below + Vector2.up * (gap - 20f / 64f - 0.005f), Vector3.up, 20f, ball.theLauncher);
		FrameLoop.Run(0.1f);
		Assert.Equal(hitPoints - 1, target.currentHitPoints);
	}

	[Fact]
	public void thePausePanelResumesTheLevelOrQuitsItBackToTheMap()
	{
		bootToMap(1);
		Player.startLevel(2);
		FrameLoop.RunUntil(DragInput.isActiveAndWaitingForDragInput, 10f);
		Player.tap("TopBar/pauseButton");
		Assert.True(MenuController.panelIsShowing("PausePanel"));
		Player.tap("PausePanel/Frame/ResumeButton");
		Assert.False(MenuController.panelIsShowing("PausePanel"));
		Assert.True(DragInput.isActiveAndWaitingForDragInput());

		Player.tap("TopBar/pauseButton");
		Player.tap("PausePanel/Frame/MenuButton_mainmenu");
		Player.tap("AreYouSure/Frame/yes");
		// Quitting goes back to a map that is the only panel and is enabled.
		Assert.Equal("MapPanel", MenuController.instance.currentPanels().Single().name);
		Assert.True(MapController.instance.isEnabled);
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void theMapChestAfterLevelFiveGrantsItsRewardsThroughTheChestPanelAndUnlocksLevelSix()
	{
		bootToMap(5);
		Assert.False(unlocked(6));
		int coins = PlaytimeOverseer.instance.coinCount;

		Player.tap("MapChestButton-[5]");
		Assert.True(MenuController.panelIsShowing("ChestOpenPanel"));
		Player.openChest();

		Assert.False(MenuController.panelIsShowing("ChestOpenPanel"));
		// This chest pays exactly 100 coins and unlocks level 6.
		Assert.Equal(coins + 100, PlaytimeOverseer.instance.coinCount);
		Assert.True(unlocked(6));
		// the chest counts toward the map chest achievement, not the star chest one
		Assert.True(AchievementController.instance.handlerWithID("piffle_achievement_mapchest_1").needsToBeCollected());
		Assert.Equal(0, AchievementController.instance.handlerWithID("piffle_achievement_starchest_1").count());
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void theMalletBreaksATappedBlockAndSpendsOneAndWithNoneLeftCoinsBuyThree()
	{
		bootToMap(2);
		PlaytimeOverseer.instance.awardCoins(500, false, "test");
		Player.startLevel(3);
		FrameLoop.Run(3f);
		// The claim button is what gives the three mallets checked below.
		Player.tap("claimButton");
		FrameLoop.Run(1f);
		PowerupMeta mallet = PowerupController.instance.getPowerup("mallet");
		Assert.Equal(3, mallet.currentCount);

		// Only solid blocks are considered, and the lowest is picked.
		BlockLayout block = Player.blocks().Where(b => b.controller.blockIsSolid()).OrderBy(b => b.transform.position.y).First();
		Vector3 p = block.transform.position;
		Player.tap("MalletButton");
		Assert.True(MenuController.panelIsShowing("InteractionPanel"));
		// World position is turned into a touch at 60 pixels per unit from the screen center (540,
		// 960); for example a block at (1, -2) is tapped at (600, 840).
		Player.tap("InteractionPanel", new Vector2(540f + 60f * p.x, 960f + 60f * p.y));
		FrameLoop.Run(2f);
		Assert.False(block.gameObject.activeInHierarchy);
		Assert.Equal(2, mallet.currentCount);

		// With no mallets left, tapping the button opens the shop instead of the interaction
		// panel.
		mallet.currentCount = 0;
		Player.tap("MalletButton");
		Assert.True(MenuController.panelIsShowing("BuyPowerupPanel"));
		Player.tap("buyButton");
		Assert.Equal(3, mallet.currentCount);
		// 500 coins were awarded and 400 remain after buying three.
		Assert.Equal(400, PlaytimeOverseer.instance.coinCount);
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void afterThreeLossesInARowTheFailPanelOffersTheStarterPackWhosePurchaseAnswersUnpaid()
	{
		bootToMap(1);
		// Up to 8 tries, ending once the purchase error panel shows. Wins just go back to the map.
		for (int tries = 0; tries < 8 && !MenuController.panelIsShowing("PurchaseError"); tries++)
		{
			Player.startLevel(2);
			Player.play(highest, Player.levelEnded);
			if (MenuController.panelIsShowing("GameSuccessPanel"))
			{
				Player.tap("GameSuccessPanel/Frame/MapButton");
				continue;
			}
			// From the third loss in a row the starter pack takes the hint's place, and tapping it
			// ends in the purchase error.
			bool offered = PlaytimeOverseer.instance.loseStreak >= 3;
			Assert.Equal(offered, Player.shows("GameFailPanel/Frame/StarterPack"));
			Assert.Equal(!offered, Player.shows("GameFailPanel/Frame/Hint"));
			Player.tap(offered ? "GameFailPanel/Frame/StarterPack" : "GameFailPanel/Frame/MapButton");
		}
		Assert.True(MenuController.panelIsShowing("PurchaseError"));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void starsComeFromTheLevelsScoreThresholdsAndABeatenLevelKeepsAtLeastOne()
	{
		// Only the controllers are booted; the null map id below stands for the current map.
		bootControllers();
		LevelController levels = LevelController.instance;
		LevelMeta level = levels.levelWithNumber(2);
		int two = level.scoreNeededForStar(2);
		int three = level.scoreNeededForStar(3);
		Assert.True(two < three);
		// A score of 0 still gives one star to a beaten level; passing false removes that floor
		// and gives 0.
		Assert.Equal(1, levels.starsForScoreOnLevel(level, 0));
		Assert.Equal(0, levels.starsForScoreOnLevel(level, 0, false));
		Assert.Equal(2, levels.starsForScoreOnLevel(level, two));
		// A score one short of the three-star threshold stays at two stars.
		Assert.Equal(2, levels.starsForScoreOnLevel(level, three - 1));
		Assert.Equal(3, levels.starsForScoreOnLevel(level, three));

		levels.levelWasCompleted(level, two);
		Assert.True(levels.starForLevel(2, null, 2));
		Assert.False(levels.starForLevel(2, null, 3));
		// A later, lower score does not take away the two stars already earned.
		levels.levelWasCompleted(level, 0);
		Assert.True(levels.starForLevel(2, null, 2));
	}
}
