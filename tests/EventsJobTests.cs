/*
 * Plays each kind of event from the events list: the unlock, a map event with its own stars, the
 * daily challenge, the three-stage event won and lost, Heroes Journey hero stars and the daily
 * seeded level. It also checks event level IDs and timer strings directly. Play-throughs fix
 * Random with InitState first, run Player.play until levelEnded sees an end panel, then follow the
 * panels that come after.
 */
using System;
using System.Linq;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public sealed class EventsJobTests : Scene
{
	/// <summary>
	/// True while any panel that can end a level is showing: success, fail, continue, daily-seeded
	/// success or one of the three-stage outcome panels. Player.play uses it as its stop condition.
	/// </summary>
	static bool levelEnded()
	{
		return MenuController.panelIsShowing("GameSuccessPanel") || MenuController.panelIsShowing("GameFailPanel") || MenuController.panelIsShowing("ContinuePanel") || MenuController.panelIsShowing("DailySeededSuccessPanel")
			|| MenuController.panelIsShowing("ThreeStageEventProgress") || MenuController.panelIsShowing("ThreeStageEventSuccess") || MenuController.panelIsShowing("ThreeStageEventLostProgress");
	}

	static void openEvents()
	{
		Player.tap("BottomBar/NavButtons/EventsButton");
		FrameLoop.Run(1f);
		Assert.True(MenuController.panelIsShowing("EventsListPanel"));
	}

	[Fact]
	public void theEventsListShowsTheScheduledEventsWithTheirTimersOnceTheUnlockLevelIsReached()
	{
		bootToMap(18);
		openEvents();
		Assert.False(Player.shows("EventsListPanel/EventsList"));
		// With 18 levels done, the list is hidden and the locked note names level 20.
		Assert.Equal("Events open at level 20", Player.textAt("EventsListPanel/Locked/Note"));

		// Completing level 19 makes the list available; going to the map and opening events again
		// shows the unlocked list.
		LevelController.instance.levelWasCompleted(LevelController.instance.levelWithNumber(19), 0);
		Player.tap("BottomBar/NavButtons/MapButton");
		openEvents();
		Assert.False(Player.shows("EventsListPanel/Locked"));
		Assert.Equal("Spring Festival", Player.textAt("EventsListItem_springfest/Header"));
		// Map-event timers read days then hh:mm, while the daily challenge timer reads h:mm:ss.
		Assert.Matches(@"^\d+d \d\d:\d\d$", Player.textAt("EventsListItem_springfest/Active/Timer"));
		Assert.True(Player.shows("PlayEventButton_discoparty"));
		Assert.True(Player.shows("DailyChallengeItem/DailyChallengeButton"));
		Assert.Matches(@"^\d+:\d\d:\d\d$", Player.textAt("DailyChallengeItem/TimerFrame/Timer"));
		Assert.False(Player.shows("HeroesJourneyItem"));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void aMapEventLoadsItsOwnMapWhoseLevelsKeepTheirStarsApartAndTheNextBootReachesIt()
	{
		bootToMap(20);
		UnityEngine.Random.InitState(2);
		openEvents();
		Player.tap("PlayEventButton_springfest");
		Assert.True(MenuController.panelIsShowing("MapPanel"));
		Assert.Equal("springfest", MapController.instance.mapID());
		Assert.True(Player.shows("EventMapSpring/Levels/Level1/LevelButton-[1]"));
		Assert.False(Player.shows("EventMapSpring/Levels/Level2/LevelButton-[2]"));

		Player.tap("EventMapSpring/Levels/Level1/LevelButton-[1]");
		Player.tap("playButton");
		Player.play(Player.lowest, levelEnded);
		Assert.True(MenuController.panelIsShowing("GameSuccessPanel"));
		// The win is recorded under springfest only: main level 1 keeps score 0 and has no second
		// star.
		Assert.True(EventsController.instance.starForLevel(1, "springfest", 1));
		Assert.Equal(1, EventsController.instance.highestLevelCompleted("springfest"));
		Assert.Equal(0, LevelController.instance.scoreForLevel(LevelController.instance.levelWithNumber(1)));
		Assert.False(LevelController.instance.starForLevel(1, null, 2));
		Player.tap("GameSuccessPanel/Frame/MapButton");
		Assert.True(Player.shows("EventMapSpring/Levels/Level2/LevelButton-[2]"));
		// Springfest levels 2 to 5 are completed directly, then the level buttons are refreshed so
		// the chest after level 5 can be tapped.
		for (int level = 2; level <= 5; level++)
		{
			LevelController.instance.levelWasCompleted(LevelController.instance.levelWithNumber(level, null, "springfest"), 0);
		}
		MapController.instance.UpdateActiveLevelButtons();
		int coins = PlaytimeOverseer.instance.coinCount;
		// followTips is called until it returns false, stepping through every tip shown.
		while (Player.followTips())
		{
		}
		Player.tap("EventMapSpring/Levels/MapChestButton-[5]/MapChestButton-[5]");
		Assert.True(MenuController.panelIsShowing("ChestOpenPanel"));
		Player.openChest();
		// The chest adds 150 coins and unlocks the springsun sticker.
		Assert.Equal(coins + 150, PlaytimeOverseer.instance.coinCount);
		Assert.True(EventsController.instance.isStickerUnlocked("springsun"));

		restart();
		boot();
		// After the restart, boot lands on the springfest map with level 2 reachable.
		Assert.Equal("MapPanel", MenuController.instance.currentPanels().Single().name);
		Assert.Equal("springfest", MapController.instance.mapID());
		Assert.True(Player.shows("EventMapSpring/Levels/Level2/LevelButton-[2]"));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void theDailyChallengeWonAwardsItsLootThroughTheChestAndIsNotOfferedAgainToday()
	{
		bootToMap(20);
		UnityEngine.Random.InitState(1);
		openEvents();
		Player.tap("DailyChallengeItem/DailyChallengeButton");
		Player.tap("DailyChallengeInfoPanel/Frame/PlayButton");
		Assert.True(EventsController.isDailyChallengeLevel(PlaytimeOverseer.instance.currentLevel()));
		Player.play(Player.lowest, levelEnded);
		Assert.True(MenuController.panelIsShowing("GameSuccessPanel"));
		Assert.Equal("panel_backdrop_event", Taps.find("GameSuccessPanel/Backdrop").GetComponent<SVGImage>().vectorGraphics.name);
		// Counts powerups and boosts before the chest, so the chest must raise the total.
		int before = inventory();

		Player.tap("GameSuccessPanel/Frame/MapButton");
		Assert.True(MenuController.panelIsShowing("ChestOpenPanel"));
		Player.openChest();
		FrameLoop.Run(1f);
		Assert.True(MenuController.panelIsShowing("EventsListPanel"));
		Assert.True(inventory() > before);
		Assert.True(TimeController.isTodaysDailyChallengeComplete());
		Assert.False(Player.shows("DailyChallengeItem/DailyChallengeButton"));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void theThreeStageEventIsBoughtWithCoinsItsThreeStagesWonStageByStageAndItsPrizeGranted()
	{
		bootToMap(20);
		openEvents();
		Player.tap("PlayEventButton_discoparty");
		Assert.True(MenuController.panelIsShowing("ThreeStageEventBuyIn"));
		Player.tap("ThreeStageEventBuyIn/Frame/BuyButton");
		Assert.True(MenuController.panelIsShowing("MiniShopPanel"));
		Player.tap("CloseButton/CloseButton");
		// The first buy tap without enough coins opens the mini shop. After 100 coins are awarded
		// the buy-in goes through and the balance ends at exactly 0.
		PlaytimeOverseer.instance.awardCoins(100, false, "test");
		Player.tap("ThreeStageEventBuyIn/Frame/BuyButton");
		Assert.True(MenuController.panelIsShowing("ThreeStageEventStart"));
		Assert.Equal(0, PlaytimeOverseer.instance.coinCount);

		for (int stage = 1; stage <= 3; stage++)
		{
			// Stages 1, 2 and 3 are played with seeds 1, 3 and 3.
			UnityEngine.Random.InitState(new[] { 1, 3, 3 }[stage - 1]);
			Assert.Equal("Stage " + stage, Player.textAt("ThreeStageEventStart/Frame/Title"));
			Player.tap("ThreeStageEventStart/Frame/PlayButton");
			Assert.True(EventsController.isThreeStageLevel(PlaytimeOverseer.instance.currentLevel()));
			Player.play(Player.lowest, levelEnded);
			Assert.Equal(stage, EventsController.threeStageProgress());
			if (stage < 3)
			{
				Assert.True(MenuController.panelIsShowing("ThreeStageEventProgress"));
				Player.tap("Stage" + stage + "Claim/OpenButton");
				Player.tap("Stage" + stage + "Claim/ContinueButton");
				FrameLoop.Run(1f);
				// Each claimed stage adds one reward item, so after stage n there are n items.
				Assert.Equal(stage, EventsController.threeStageRewardItems().Count);
				Player.tap("ThreeStageEventProgress/Frame/ContinueButton");
			}
		}
		Assert.True(MenuController.panelIsShowing("ThreeStageEventSuccess"));
		int coins = PlaytimeOverseer.instance.coinCount;
		Player.tap("ThreeStageEventSuccess/Frame/ContinueButton");
		Assert.True(MenuController.panelIsShowing("ChestOpenPanel"));
		Player.openChest();
		// The final chest adds at least 200 coins, and the event no longer shows in the list.
		Assert.True(PlaytimeOverseer.instance.coinCount >= coins + 200);
		Assert.False(EventsController.instance.timedEventMetaWithId("discoparty").isEventVisibleInList());
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void aLostThreeStageLevelLosesTheEventProgressAndStartsOverFromStageOne()
	{
		bootToMap(20);
		// The fee is marked paid, then progress is set to stage 1 with one 25-coin reward, so
		// reopening shows the progress panel and then Stage 2.
		EventsController.instance.timedEventMetaWithId("discoparty").playerDidPayEntryFee();
		openEvents();
		Player.tap("PlayEventButton_discoparty");
		EventsController.instance.setThreeStageProgress(1);
		EventsController.addThreeStageReward("coins:25");
		Player.tap("CloseButton/CloseButton");
		Player.tap("BottomBar/NavButtons/MapButton");
		openEvents();
		Player.tap("PlayEventButton_discoparty");
		Assert.True(MenuController.panelIsShowing("ThreeStageEventProgress"));
		Player.tap("ThreeStageEventProgress/Frame/ContinueButton");
		Assert.Equal("Stage 2", Player.textAt("ThreeStageEventStart/Frame/Title"));

		Player.tap("ThreeStageEventStart/Frame/PlayButton");
		// Aims at the top-most block each turn, and the test expects this play to lose.
		Player.play(blocks => blocks.OrderByDescending(b => b.transform.position.y).First().transform.position, levelEnded);
		// A continue offer, if one appears, is declined so the loss goes through.
		if (MenuController.panelIsShowing("ContinuePanel"))
		{
			Player.tap("ContinuePanel/Frame/CancelButton");
		}
		Assert.True(MenuController.panelIsShowing("ThreeStageEventLostProgress"));
		FrameLoop.Run(2f);
		// Losing clears both the stage progress and the collected rewards.
		Assert.Equal(0, EventsController.threeStageProgress());
		Assert.Empty(EventsController.threeStageRewardItems());
		Player.tap("ThreeStageEventLostProgress/Frame/ContinueButton");
		Assert.True(MenuController.panelIsShowing("ThreeStageEventStart"));
		Assert.Equal("Stage 1", Player.textAt("ThreeStageEventStart/Frame/Title"));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void aLevelThreeStarredFromTheHeroesJourneyInAFullyThreeStarredWorldEarnsAHeroStar()
	{
		boot();
		GameStateController.unlockItem(GameStateLocks.firstLevelTutorialComplete);
		for (int level = 1; level <= 20; level++)
		{
			LevelMeta meta = LevelController.instance.levelWithNumber(level);
			// Levels 1 to 10 get a three-star score and levels 11 to 20 score 0, so level 1 shows
			// a hero star slot and level 11 does not.
			LevelController.instance.levelWasCompleted(meta, level <= 10 ? meta.scoreNeededForStar(3) : 0);
		}
		restart();
		boot();
		UnityEngine.Random.InitState(1);
		openEvents();
		Player.tap("HeroesJourneyButton");
		Assert.True(MenuController.panelIsShowing("HeroesJourneyPanel"));
		Assert.False(Player.shows("HeroesJourney-LevelButton-[1]"));
		// Drags the scroll from y 800 to 1000 so level button 1 comes into view.
		Assert.True(Taps.drag("HeroesJourneyPanel/Scroll", new Vector2(540f, 800f), new Vector2(540f, 1000f)));
		FrameLoop.Run(1f);
		Assert.True(Player.shows("HeroesJourney-LevelButton-[1]/HeroStar"));
		Assert.False(Player.shows("HeroesJourney-LevelButton-[11]/HeroStar"));

		Player.tap("HeroesJourney-LevelButton-[1]");
		Player.tap("playButton");
		Player.play(Player.lowest, levelEnded);
		Assert.True(MenuController.panelIsShowing("GameSuccessPanel"));
		Assert.True(HeroesJourneyController.instance.hasHeroStarForLevel(1));
		Player.tap("GameSuccessPanel/Frame/MapButton");
		Assert.True(MenuController.panelIsShowing("HeroesJourneyPanel"));
		// One hero star earned out of the world's 10.
		Assert.Equal("1/10", Player.textAt("HeroesJourneyPanel/Scroll/Content/WorldFrame(Clone)/HeroStars/Count"));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void theDailySeededLevelWonPostsItsScoreToTheUnreachableServerAndReturnsToTheLeaderboards()
	{
		bootToMap(20);
		UnityEngine.Random.InitState(1);
		openEvents();
		Player.tap("DailyLeaderboardItem/DailyLeaderboardButton");
		Assert.True(MenuController.panelIsShowing("ProgressPanel"));
		Assert.False(Player.shows("LeaderboardsTab/DailyLeaderboard"));
		Player.tap("LeaderboardsTab/PlayDailyButton");
		Player.tap("DailySeededInfoPanel/Frame/PlayButton");
		Assert.True(EventsController.isDailySeededLevel(PlaytimeOverseer.instance.currentLevel()));
		Player.play(Player.lowest, levelEnded);
		Assert.True(MenuController.panelIsShowing("DailySeededSuccessPanel"));
		Assert.Equal("panel_backdrop_event", Taps.find("DailySeededSuccessPanel/Backdrop").GetComponent<SVGImage>().vectorGraphics.name);
		Assert.True(EventsController.instance.isTodaysSeededPrizeComplete());

		Player.tap("DailySeededSuccessPanel/Frame/MapButton");
		Assert.True(MenuController.panelIsShowing("ProgressPanel"));
		// After the post, the leaderboard shows "No scores yet".
		Assert.Equal("No scores yet", Player.textAt("LeaderboardsTab/NoScores"));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void eventLevelsKeepTheirEventsMapInTheirIdsAndTheTimersReadDaysOrHours()
	{
		bootControllers();
		LevelMeta daily = LevelController.instance.levelWithNumber(1, null, "dailychallenge");
		// Event levels get mapId_number IDs and keep their map; a main map level is the plain
		// number.
		Assert.Equal("dailychallenge_1", daily.compoundLevelID());
		Assert.Equal("dailychallenge", daily.mapId);
		Assert.True(EventsController.isDailyChallengeLevel(daily));
		Assert.False(EventsController.isThreeStageLevel(daily));
		Assert.True(EventsController.isDailySeededLevel(LevelController.instance.levelWithNumber(1, null, "dailyseeded")));
		Assert.True(EventsController.isThreeStageLevel(LevelController.instance.levelWithNumber(3, null, "discoparty")));
		LevelMeta main = LevelController.instance.levelWithNumber(1);
		Assert.Equal("1", main.compoundLevelID());
		Assert.False(EventsController.instance.isInsideSpecialEvent(main));

		// With whole days, the timer shows days then hh:mm and drops the seconds, so 2d 3h 4m 5s
		// gives 2d 03:04. Otherwise it shows h:mm:ss, so 3h 4m 5s gives 3:04:05.
		Assert.Equal("2d 03:04", TimedEventMeta.getTimerString(new TimeSpan(2, 3, 4, 5)));
		Assert.Equal("3:04:05", TimedEventMeta.getTimerString(new TimeSpan(3, 4, 5)));
		Assert.Equal("2d 13:00", TimedEventMeta.getTimerString(new TimeSpan(2, 13, 0, 0)));
		Assert.Equal("1:40:00", TimedEventMeta.getTimerString(new TimeSpan(1, 40, 0)));
	}

	static int inventory()
	{
		// Sums the current counts of every available powerup and boost.
		return PowerupController.instance.currentlyAvailablePowerups().Sum(p => p.currentCount) + PowerupController.instance.currentlyAvailableBoosts().Sum(b => b.currentCount);
	}
}
