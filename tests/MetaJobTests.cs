/*
 * Tests for the non-gameplay parts of the game, each run with the platform set to Android. Each
 * test boots the game through the Scene helpers and drives it with Player taps and FrameLoop time
 * steps. It then checks the top panel, coins, controller state, PlayerPrefs and the captured log.
 * Several tests call restart and boot again to show what survives a relaunch. Every test ends by
 * asserting that no frame threw.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The meta jobs on a phone: achievements, the narrative, the language, support codes and deep links, the rate prompt, notifications and analytics.
public sealed class MetaJobTests : Scene
{
	/// <summary>
	/// Android is set before any boot, so code gated on the platform (notifications, the rate
	/// prompt) runs in these tests.
	/// </summary>
	public MetaJobTests()
	{
		Application.platform = RuntimePlatform.Android;
	}

	public override void Dispose()
	{
		// The platform is a shared static, so it is put back to LinuxPlayer here; otherwise later
		// test classes would inherit Android.
		Application.platform = RuntimePlatform.LinuxPlayer;
		base.Dispose();
	}

	static int messagesShown()
	{
		// Only messages active in the hierarchy count, so message objects that exist but are
		// hidden are not counted.
		return Object.FindObjectsOfType<NarrativeChatMessage>().Count(m => m.gameObject.activeInHierarchy);
	}

	[Fact]
	public void anAchievementCompletedInPlayIsCollectedFromTheProgressPanelAndStartsTheNextTier()
	{
		// A fixed seed makes the lowest-block aiming in level 2 end the same way every run, which
		// the success-panel assertion relies on.
		UnityEngine.Random.InitState(3);
		bootToMap(1);
		AchievementHandler blocks = AchievementController.instance.handlerWithID("piffle_achievement_blocks_1");
		// The counter is pushed up while the badge is still off, so the handler is finished by the
		// blocks broken in level 2 rather than here.
		blocks.incrementCounter(99);
		GameObject badge = SingletonMono<BottomBar>.instance.progressBadge;
		Assert.False(badge.activeSelf);

		Player.startLevel(2);
		Player.play(Player.lowest, Player.levelEnded);
		Assert.True(MenuController.panelIsShowing("GameSuccessPanel"));
		Assert.True(blocks.needsToBeCollected());
		Player.tap("GameSuccessPanel/Frame/MapButton");
		FrameLoop.Run(2f);
		// Taps every tip until none is left, so the map panel is on top for the next assertions.
		while (Player.followTips())
		{
		}
		Assert.Equal("MapPanel", Player.topPanel());
		Assert.True(badge.activeSelf);

		int coins = PlaytimeOverseer.instance.coinCount;
		Player.tap("ProgressButton");
		Assert.Equal("ProgressPanel", Player.topPanel());
		Assert.Equal("Block Breaker", Player.textAt("piffle_achievement_blocks_1/Title"));
		Player.tap("piffle_achievement_blocks_1/CollectButtonParent/collect_piffle_achievement_blocks_1");
		Assert.Equal("ChestOpenPanel", Player.topPanel());
		Player.openChest();

		Assert.Equal("ProgressPanel", Player.topPanel());
		// Collecting the first blocks tier pays exactly 50 coins through the chest panel.
		Assert.Equal(coins + 50, PlaytimeOverseer.instance.coinCount);
		Assert.True(blocks.isCompleteAndCollected());
		Assert.True(AchievementController.instance.handlerWithID("piffle_achievement_blocks_2").isActive());
		Assert.Equal("Block Smasher", Player.textAt("piffle_achievement_blocks_2/Title"));
		Assert.Equal("of 1000", Player.textAt("piffle_achievement_blocks_2/Count/OfTotal"));
		Assert.False(badge.activeSelf);

		// rows cleared at once count as many as were cleared
		AchievementHandler rows = AchievementController.instance.handlerWithID("piffle_achievement_rows_1");
		int rowsCleared = rows.count();
		// One notification carrying 3 must raise the rows counter by 3, not by 1.
		NotificationServer.instance.postNotification("ClearedSolidRowCountChanged", 3);
		Assert.Equal(rowsCleared + 3, rows.count());
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void aNarrativeOnTheMapShowsItsMessagesOneByOneAndATapClosesIt()
	{
		bootToMap(3);
		Player.tap("MapNarrativeButton-[3]");
		Assert.Equal("narrativeChatPanel", Player.topPanel());
		Assert.Equal("Waffles", Player.textAt("narrativeChatPanel/Chat/Top/Title"));
		Assert.Equal(0, messagesShown());
		// Messages appear on a timer: after 1 s one is shown, after 3 s in total two, and after 7
		// s all four.
		FrameLoop.Run(1f);
		Assert.Equal(1, messagesShown());
		FrameLoop.Run(2f);
		Assert.Equal(2, messagesShown());
		FrameLoop.Run(4f);
		Assert.Equal(4, messagesShown());
		Assert.True(NarrativeController.hasNarrativeBeenSeen(3));

		Player.tap("narrativeChatPanel");
		Assert.False(MenuController.panelIsShowing("narrativeChatPanel"));
		// Closing the narrative leads straight to the notification permission prompt.
		Assert.Equal("LocalNotificationPermission", Player.topPanel());
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void theLanguageChosenInTheOptionsIsTheOneThatAnalyticsReadsBack()
	{
		bootToMap();
		// The second boot on an existing save is where the options and language menu are used.
		restart();
		boot();
		Player.tap("OptionsButton");
		Player.tap("LanguageButton");
		Player.tap("French");
		Assert.Equal("Langue : français", Player.textAt("OptionsLanguageMenu/Frame/CurrentLanguage"));
		Assert.Contains(log, line => line.StartsWith("[Analytics] EVENT_LANGUAGE_UPDATED") && line.Contains("language=French"));

		restart();
		// The log is cleared before booting again, so the app-open event checked below comes from
		// this boot and carries the saved language.
		log.Clear();
		boot();
		Assert.Equal(SystemLanguage.French, LocalizationController.instance.currentLanguage);
		Assert.Contains(log, line => line.StartsWith("[Analytics] EVENT_APP_OPEN") && line.Contains("language=French"));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void aSupportCodeIsRedeemedOnceAgainstTheLocalServerThenRefusedAndAnUnknownOneIsNotFound()
	{
		// The local server is disposed at the end of the block, so every redeem call must finish
		// inside it.
		using (RedeemServer server = new RedeemServer())
		{
			bootToMap(3);
			CodeRedeemController redeemer = Object.FindObjectOfType<CodeRedeemController>();
			// Points the redeemer at the local server; a fresh redeemer is found and pointed again
			// after each boot.
			redeemer.customerSupportURL = server.url;
			int coins = PlaytimeOverseer.instance.coinCount;
			var statuses = new List<SupportCodeStatus>();

			redeemer.redeemCustomerSupportCode("PIFFLE-COINS", statuses.Add);
			FrameLoop.RunUntil(() => MenuController.panelIsShowing("ChestOpenPanel"), 20f);
			Player.openChest();
			Assert.Equal(new[] { SupportCodeStatus.success }, statuses);
			Assert.Equal(coins + 250, PlaytimeOverseer.instance.coinCount);

			redeemer.redeemCustomerSupportCode("PIFFLE-COINS", statuses.Add);
			FrameLoop.Run(3f);
			// The second claim is refused without a chest, so a few seconds of frames are enough
			// to get the status.
			Assert.Equal(SupportCodeStatus.alreadyClaimed, statuses.Last());

			restart();
			// PlayerPrefs are wiped, so the refusal that follows can only come from the server,
			// which still remembers the claim.
			PlayerPrefs.DeleteAll();
			bootToMap(3);
			redeemer = Object.FindObjectOfType<CodeRedeemController>();
			redeemer.customerSupportURL = server.url;
			redeemer.redeemCustomerSupportCode("PIFFLE-COINS", statuses.Add);
			// Statuses pile up in one list, so waiting for the count to reach 3 (then 4) means the
			// newest reply has arrived.
			FrameLoop.RunUntil(() => statuses.Count == 3, 20f);
			Assert.Equal(SupportCodeStatus.alreadyClaimed, statuses.Last());
			redeemer.redeemCustomerSupportCode("NO-SUCH-CODE", statuses.Add);
			FrameLoop.RunUntil(() => statuses.Count == 4, 20f);
			Assert.Equal(SupportCodeStatus.noCode, statuses.Last());
			// The wiped save holds no coins and neither failed code granted any.
			Assert.Equal(0, PlaytimeOverseer.instance.coinCount);
			Assert.False(MenuController.panelIsShowing("ChestOpenPanel"));
		}
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void aDeepLinkWaitsForLevelThreeThenHandsItsCodeToTheRedeemAndShowsTheGift()
	{
		bootToMap(1);
		// A pending link is kept under this key; at level 1 the following boot must leave it
		// untouched.
		PlayerPrefs.SetString("mightyurl", "piffle://redeem?code=PIFFLE-SORRY");
		restart();
		boot();
		FrameLoop.Run(2f);
		Assert.Equal("MapPanel", Player.topPanel());
		Assert.DoesNotContain(log, line => line.StartsWith("[DeepLinkController] GUID extracted"));

		// Completing level 2 unlocks level 3, which is the progress the next boot needs before the
		// link's code is extracted and redeemed.
		LevelController.instance.levelWasCompleted(LevelController.instance.levelWithNumber(2), 0);
		restart();
		boot();
		Assert.Contains("[DeepLinkController] GUID extracted: PIFFLE-SORRY", log);
		FrameLoop.RunUntil(() => MenuController.panelIsShowing("ChestOpenPanel"), 20f);
		Player.openChest();
		Assert.Equal("SupportRedeemPanel", Player.topPanel());
		Assert.Equal("Your gift has arrived!", Player.textAt("SupportRedeemPanel/Frame/Content"));
		// The gift brings the coin count to 500, and the stored link is removed once handled.
		Assert.Equal(500, PlaytimeOverseer.instance.coinCount);
		Assert.False(PlayerPrefs.HasKey("mightyurl"));
		FrameLoop.Run(1f);
		Player.tap("SupportRedeemPanel");
		Assert.Equal("MapPanel", Player.topPanel());
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void theRatePromptComesAfterAThreeStarWinFromLevelFifteenAndItsAnswerIsRecordedWithTheRewardOnResume()
	{
		bootToMap(14);
		RateMeController rateMe = RateMeController.instance;
		LevelController levels = LevelController.instance;
		LevelMeta fifteen = levels.levelWithNumber(15);
		// The rules checked in turn: level 14 is too early, a two-star win on 15 is not enough,
		// and a three-star win on 15 is.
		Assert.False(rateMe.canShowRatePanelAfterLevelWin(14));
		levels.levelWasCompleted(fifteen, fifteen.scoreNeededForStar(2));
		Assert.False(rateMe.canShowRatePanelAfterLevelWin(15));
		levels.levelWasCompleted(fifteen, fifteen.scoreNeededForStar(3));
		Assert.True(rateMe.canShowRatePanelAfterLevelWin(15));

		rateMe.showRateMe(15);
		FrameLoop.Run(1f);
		Assert.Equal("RateOurGamePanel", Player.topPanel());
		// Once the prompt has been shown, it cannot be offered again.
		Assert.False(rateMe.canShowRatePanelAfterLevelWin(15));
		Player.tap("RateOurGamePanel/Frame/YesButton");
		Assert.Contains("[Application] OpenURL https://www.example.com/piffle/review", log);
		Assert.Equal("MapPanel", Player.topPanel());
		// Answering yes opens the review page and leaves a pending reward, which is granted on the
		// next resume.
		Assert.True(rateMe.shouldRewardUser());

		Application.DeliverPause(true);
		Application.DeliverPause(false);
		FrameLoop.Run(1f);
		Assert.Equal("ChestOpenPanel", Player.topPanel());
		// The chest came from the resume and the pending reward is now spent.
		Assert.False(rateMe.shouldRewardUser());

		restart();
		boot();
		Assert.False(RateMeController.instance.shouldRewardUser());
		// After a relaunch nothing is owed and, once answered, the prompt is not offered even at a
		// later level.
		Assert.False(RateMeController.instance.canShowRatePanelAfterLevelWin(20));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void aPlayerWhoDeclinesToRateIsNotAskedAgainForThisVersionAndGetsNoReward()
	{
		bootToMap(14);
		LevelMeta fifteen = LevelController.instance.levelWithNumber(15);
		LevelController.instance.levelWasCompleted(fifteen, fifteen.scoreNeededForStar(3));
		RateMeController.instance.showRateMe(15);
		Player.tap("RateOurGamePanel/Frame/NoButton");
		Assert.Equal("MapPanel", Player.topPanel());
		// Declining opens no page, and the resume that follows brings no chest.
		Assert.DoesNotContain(log, line => line.StartsWith("[Application] OpenURL"));

		Application.DeliverPause(true);
		Application.DeliverPause(false);
		FrameLoop.Run(1f);
		Assert.Equal("MapPanel", Player.topPanel());
		restart();
		boot();
		Assert.False(RateMeController.instance.canShowRatePanelAfterLevelWin(15));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void afterThePlayerAllowsNotificationsPausingSchedulesThemThroughTheAndroidStandIn()
	{
		bootToMap(5);
		Application.DeliverPause(true);
		Application.DeliverPause(false);
		FrameLoop.Run(0.5f);
		// Before permission is given, a pause schedules nothing.
		Assert.DoesNotContain(log, line => line.StartsWith("[NotificationManager] Scheduled"));

		// Opening the level-5 map chest is what brings up the permission prompt.
		Player.tap("MapChestButton-[5]");
		Player.openChest();
		Assert.Equal("LocalNotificationPermission", Player.topPanel());
		Player.tap("LocalNotificationPermission/Frame/YesButton");
		Assert.Equal("MapPanel", Player.topPanel());

		Application.DeliverPause(true);
		FrameLoop.Run(0.5f);
		string[] scheduled = log.Where(line => line.StartsWith("[NotificationManager] Scheduled 'Piffle': ")).ToArray();
		Assert.True(scheduled.Length >= 5);
		// The chest unlocked level 6, so one reminder names that level.
		Assert.Contains(scheduled, line => line.Contains("level 6"));
		Application.DeliverPause(false);

		LevelController.instance.levelWasCompleted(LevelController.instance.levelWithNumber(19), 0);
		Application.DeliverPause(true);
		FrameLoop.Run(0.5f);
		// Only lines after the last cancel are searched, i.e. the batch scheduled by this pause,
		// which at level 19 progress includes the event-ending notice.
		Assert.Contains(log.Skip(log.FindLastIndex(line => line.StartsWith("[NotificationManager] Cancelled"))), line => line.Contains("The event ends soon"));
		Application.DeliverPause(false);
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void analyticsIsGivenTheStartAndTheEndOfALevel()
	{
		// Seed 2 fixes the outcome of level 2; the result tag below is read from whichever panel
		// ended up showing (W on success, L otherwise).
		UnityEngine.Random.InitState(2);
		bootToMap(1);
		// The restart makes the controller log its boot line on a save that already exists.
		restart();
		boot();
		Assert.Contains(log, line => line.StartsWith("[AnalyticsController] Booted, sending analytics: True"));
		Player.startLevel(2);
		Assert.Contains(log, line => line.StartsWith("[Analytics] EVENT_LEVEL_START") && line.Contains("level_id=2"));
		Player.play(Player.lowest, Player.levelEnded);
		Assert.Contains(log, line => line.StartsWith("[Analytics] EVENT_LEVEL_CONCLUDE") && line.Contains("level_id=2") && line.Contains("result=" + (MenuController.panelIsShowing("GameSuccessPanel") ? "W" : "L")));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}
}
