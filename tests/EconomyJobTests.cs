/*
 * Walks the coin and item economy through the UI: free gifts, the star chest, crafting a pattern,
 * shop purchases and restoring purchases. Each test builds saved state with bootToMapAfter, then
 * compares holdings() snapshots taken before and after an action, so a grant shows up as a change
 * in the matching map entry. forgetStore clears UnityIAPWrapper's static store fields by
 * reflection so that a test starts with no store. The paid-store test switches the platform to
 * Android and opens the test store, and puts both back in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public sealed class EconomyJobTests : Scene
{
	static readonly string[] powerups = { "mallet", "bomb", "freeze", "shuffler" };
	static readonly string[] boosts = { "bouncevision", "canofpiffles", "superpiffle" };

	/// <summary>
	/// Boots, marks the first tutorial done, completes levels 1 to levelsCompleted with score 0,
	/// and runs setup. It then restarts and boots again so the map is reached from saved state; for
	/// example, 8 completes levels 1 through 8.
	/// </summary>
	static void bootToMapAfter(int levelsCompleted, Action setup)
	{
		boot();
		GameStateController.unlockItem(GameStateLocks.firstLevelTutorialComplete);
		for (int level = 1; level <= levelsCompleted; level++)
		{
			LevelController.instance.levelWasCompleted(LevelController.instance.levelWithNumber(level), 0);
		}
		setup();
		restart();
		boot();
	}

	static int coins
	{
		get { return PlaytimeOverseer.instance.coinCount; }
	}

	/// <summary>
	/// Tries the ID as a powerup, then as a boost, and otherwise treats it as a crafting
	/// ingredient.
	/// </summary>
	static int count(string itemID)
	{
		if (PowerupController.instance.isPowerup(itemID))
		{
			return PowerupController.instance.getPowerup(itemID).currentCount;
		}
		if (PowerupController.instance.isBoost(itemID))
		{
			return PowerupController.instance.boostWithID(itemID).currentCount;
		}
		return CraftingController.instance.ingredientWithID(itemID).count();
	}

	static Dictionary<string, int> holdings()
	{
		// Holds one entry per powerup, boost and ingredient ID, plus coins and infinitelives as 1
		// or 0. ToDictionary throws if an ingredient ID repeats a powerup or boost ID.
		Dictionary<string, int> held = powerups.Concat(boosts).Concat(CraftingController.instance.allIngredientIDs()).ToDictionary(id => id, count);
		held["coins"] = coins;
		held["infinitelives"] = LifeController.instance.hasInfiniteLives() ? 1 : 0;
		return held;
	}

	static string kindOf(string itemID)
	{
		// Coins and infinitelives are their own kinds; any ID not listed as a powerup or boost
		// counts as an ingredient.
		return powerups.Contains(itemID) ? "powerup" : boosts.Contains(itemID) ? "boost" : itemID == "coins" || itemID == "infinitelives" ? itemID : "ingredient";
	}

	static void openAndClaimChest()
	{
		Assert.True(MenuController.panelIsShowing("ChestOpenPanel"));
		Player.tap("openButton");
		// Waits up to 10 s for the claim button, then requires every item holding content to have
		// its animator not at the front.
		FrameLoop.RunUntil(() => Player.shows("ChestOpenPanel/claimButton"), 10f);
		foreach (ChestOpenItem item in UnityEngine.Object.FindObjectsOfType<ChestOpenItem>().Where(i => i.hasItem()))
		{
			Assert.False(item.openChestAnimator.isAtFront());
		}
		Player.tap("ChestOpenPanel/claimButton");
		Assert.False(MenuController.panelIsShowing("ChestOpenPanel"));
	}

	static void forgetStore()
	{
		foreach (string field in new[] { "m_StoreController", "m_StoreExtensionProvider" })
		{
			// Both fields are private statics, so null is passed as the target object.
			typeof(UnityIAPWrapper).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}
	}

	[Fact]
	public void theFreeGiftShowsOnceADayAndGrantsWhatItsCrateShowsOfEveryKindItDraws()
	{
		bootToMapAfter(8, () => GameStateController.unlockItem(GameStateLocks.freeGifts));
		Player.tap("freeGiftButton");
		HashSet<string> kinds = new HashSet<string>();
		// Each seed fixes the crate's random draw. The kinds assertion at the end needs these five
		// draws to cover boost, coins, ingredient and powerup between them.
		foreach (int seed in new[] { 1, 2, 3, 4, 7 })
		{
			Assert.True(MenuController.panelIsShowing("FreeGiftPanel"));
			Dictionary<string, int> before = holdings();
			UnityEngine.Random.InitState(seed);
			Player.tap("CrateButton4");
			Dictionary<string, int> after = holdings();
			// Single requires exactly one holding to change for each crate opened.
			string granted = after.Keys.Single(id => after[id] != before[id]);
			FreeGiftCrateButton shown = Taps.find("ClaimCrateParent").GetComponentInChildren<FreeGiftCrateButton>();
			switch (kindOf(granted))
			{
				case "coins":
					// For coins, the label reads x plus the amount gained; for example, 25 coins
					// gives x25.
					Assert.Equal("x" + (after["coins"] - before["coins"]), shown.countLabel.text);
					break;
				case "powerup":
					Assert.Equal(PowerupController.instance.getPowerup(granted).buttonSvg, shown.itemIcon.vectorGraphics);
					break;
				case "boost":
					Assert.Equal(PowerupController.instance.boostWithID(granted).buttonSvg, shown.itemIcon.vectorGraphics);
					break;
				case "ingredient":
					Assert.Equal(CraftingController.instance.ingredientWithID(granted).svg(), shown.itemIcon.vectorGraphics);
					break;
			}
			// Any gift other than coins adds exactly one unit.
			if (granted != "coins")
			{
				Assert.Equal(1, after[granted] - before[granted]);
			}
			kinds.Add(kindOf(granted));

			Player.tap("ClaimButton");
			Assert.False(MenuController.panelIsShowing("FreeGiftPanel"));
			Assert.False(Player.shows("freeGiftButton"));
			// Shows the gift panel again so the next seed can draw; the half second of frames lets
			// it appear.
			FreeGiftPanel.showFreeGift();
			FrameLoop.Run(0.5f);
		}
		Assert.Equal(new[] { "boost", "coins", "ingredient", "powerup" }, kinds.OrderBy(k => k));
		Assert.DoesNotContain(errors, e => e.Contains("[FreeGiftCrateButton]"));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void theStarChestAtTwentyStarsOpensToItsEndAndGrantsEveryItem()
	{
		bootToMapAfter(8, () => PlaytimeOverseer.instance.awardStars(20, "test"));
		Dictionary<string, int> before = holdings();
		Player.tap("HasEnoughStarsDisplay");
		// Tapping the display spends all 20 stars at once.
		Assert.Equal(0, PlaytimeOverseer.instance.starCount);
		List<ChestOpenItem> items = UnityEngine.Object.FindObjectsOfType<ChestOpenItem>().Where(i => i.hasItem()).ToList();
		Assert.Equal(3, items.Count);
		Dictionary<string, int> after = holdings();
		foreach (ChestOpenItem item in items)
		{
			// Items are granted before the chest is opened, so every displayed count must equal
			// the change in holdings.
			Assert.Equal(item.count, after[item.itemID] - before[item.itemID]);
		}
		// The coin item must be 50, 75 or 100.
		Assert.Contains(items, i => i.itemID == "coins" && new[] { 50, 75, 100 }.Contains(i.count));
		Assert.Contains(items, i => kindOf(i.itemID) == "powerup" || kindOf(i.itemID) == "boost");
		Assert.Contains(items, i => i.itemID == CraftingController.instance.firstIngredient());

		openAndClaimChest();
		// Opening and claiming the chest grants nothing beyond what was already counted.
		Assert.Equal(after, holdings());
		Assert.Equal("0/20", Taps.find("StarChestText").GetComponent<UnityEngine.UI.Text>().text);
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void aPatternIsCraftedFromItsIngredientsAndOnceSelectedTheChestTheBallCountAndTheBallShowIt()
	{
		bootToMapAfter(8, () =>
		{
			AwardPanelController.awardItemNoFanfare("feather", 1, "test");
			PlaytimeOverseer.instance.awardStars(20, "test");
		});
		// The feather and 20 stars from setup lead to the crafting intro after the restart.
		Assert.True(MenuController.panelIsShowing("CraftingIntroPanel"));
		Player.tap("ContinueButton");
		Player.tap("CopyParent/CraftingButton(Clone)");
		Assert.True(MenuController.panelIsShowing("CraftingPatternUnlockPanel"));
		CraftingPattern stripes = CraftingController.instance.patternWithID("stripes");
		Assert.True(stripes.isUnlocked());
		// With the feather from setup, two feathers and one shell are now held, which is what
		// stripes uses.
		Assert.Equal(2, count("feather"));
		Assert.Equal(1, count("shell"));

		// Escape closes the unlock panel, and a second of frames lets it go away.
		Input.DeliverKeyUp(KeyCode.Escape);
		FrameLoop.Run(1f);
		Player.tap("BottomBar/NavButtons/CraftingButton");
		Player.tap("CopyParent/CreateButton(Clone)");
		Assert.True(MenuController.panelIsShowing("PatternCreatePanel"));
		Player.tap("YesButton");
		FrameLoop.RunUntil(() => !MenuController.panelIsShowing("PatternCreatePanel"), 5f);
		Assert.True(stripes.isCrafted());
		// Crafting used both feathers and the shell, and stripes becomes the active pattern.
		Assert.Equal(0, count("feather"));
		Assert.Equal(0, count("shell"));
		Assert.Same(stripes, CraftingController.instance.getCurrentActivePattern());
		Assert.True(Player.shows("PatternDisplay(Clone)/Crafted/CheckMark"));

		Player.tap("BottomBar/NavButtons/MapButton");
		Player.tap("HasEnoughStarsDisplay");
		Player.tap("openButton");
		FrameLoop.RunUntil(() => Player.shows("ChestOpenPanel/claimButton"), 10f);
		// After crafting, the chest's ball shows the selected pattern's graphic.
		Assert.Equal("piffle_stripes", Taps.find("ChestOpenPanel/Character/PiffleBall").GetComponent<SVGImporter.SVGImage>().vectorGraphics.name);
		Player.tap("ChestOpenPanel/claimButton");

		Player.startLevel(2);
		FrameLoop.RunUntil(DragInput.isActiveAndWaitingForDragInput, 10f);
		// The ball count icon, every idle follow ball and at least one fired ball must all use
		// piffle_stripes.
		Assert.Equal("piffle_stripes", UnityEngine.Object.FindObjectOfType<BallCountDisplay>().ballIcon.vectorGraphics.name);
		Assert.All(UnityEngine.Object.FindObjectsOfType<FollowBall>(), ball => Assert.Equal("piffle_stripes", ball.idleRenderer.vectorGraphics.name));
		Player.aimAt(Player.lowest(Player.blocks()));
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<Physics2DBall>(), ball => ball.geo.svgRenderer().vectorGraphics.name == "piffle_stripes");
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void aShopPurchaseIsRefusedUnpaidAndInATestsPaidStoreTheDueOfferIsGrantedThroughTheChest()
	{
		// With the store cleared before the first boot, both the shop and the mini-shop end in
		// PurchaseError and the coins stay the same.
		forgetStore();
		bootToMapAfter(10, () => { });
		int coinsBefore = coins;
		Player.tap("BottomBar/NavButtons/ShopButton");
		Assert.True(MenuController.panelIsShowing("ShopPanel"));
		Player.tap("ShopPanel/Scroll/Content/NormalButton(Clone)");
		Assert.True(MenuController.panelIsShowing("PurchaseError"));
		Assert.Equal(coinsBefore, coins);
		Assert.Equal(0, EconomyController.instance.economyItemPurchaseCount("bundle_powerups"));
		Player.tap("PurchaseError");
		MiniShopPanel.showMiniShop();
		Player.tap("MiniShopPanel/Scroll/Content/NormalButton(Clone)");
		Assert.True(MenuController.panelIsShowing("PurchaseError"));
		Player.tap("PurchaseError");
		Player.tap("CloseButton/CloseButton");
		Assert.False(MenuController.panelIsShowing("MiniShopPanel"));
		Assert.Equal(coinsBefore, coins);
		Assert.False(MenuController.panelIsShowing("SpecialOfferPanel"));

		// In the second half, the store is cleared again and the platform set to Android with the
		// test store open before booting, so the special offer panel appears.
		restart();
		forgetStore();
		Application.platform = RuntimePlatform.Android;
		UnityPurchasing.TestOpenStore();
		try
		{
			boot();
			FrameLoop.RunUntil(() => MenuController.panelIsShowing("SpecialOfferPanel"), 5f);
			Assert.True(MenuController.panelIsShowing("SpecialOfferPanel"));
			Dictionary<string, int> before = holdings();
			Player.tap("SpecialOfferPanel/Frame/OfferButton");
			// Completing the store purchase grants the pack; the differences below must be 1000
			// coins and 2 each of mallet, bomb and bouncevision.
			UnityPurchasing.TestCompletePurchase("starter_pack_1");
			FrameLoop.Run(1f);
			Assert.False(MenuController.panelIsShowing("SpecialOfferPanel"));
			Assert.Equal(1, EconomyController.instance.economyItemPurchaseCount("starter_pack_1"));
			Dictionary<string, int> after = holdings();
			Assert.Equal(1000, after["coins"] - before["coins"]);
			Assert.Equal(2, after["mallet"] - before["mallet"]);
			Assert.Equal(2, after["bomb"] - before["bomb"]);
			Assert.Equal(2, after["bouncevision"] - before["bouncevision"]);
			openAndClaimChest();
			Assert.Equal(0, FrameLoop.exceptionCount);
		}
		finally
		{
			// Closes the store, clears it and restores LinuxPlayer even when an assert failed, so
			// later tests start without a store.
			UnityPurchasing.TestCloseStore();
			forgetStore();
			Application.platform = RuntimePlatform.LinuxPlayer;
		}
	}

	[Fact]
	public void restoringPurchasesFromTheOptionsOnAnUnstartedStoreEndsAndSaysItFailed()
	{
		forgetStore();
		bootToMapAfter(1, () => { });
		// The store was cleared, so the biller is not ready before restore is tapped.
		Assert.False(EconomyController.instance.billerIsReady);
		Player.tap("MapPanel/OptionsButton");
		Player.tap("RestoreButton");
		// Restore must end at PurchaseError within 3 s, with the wait panel gone.
		FrameLoop.RunUntil(() => MenuController.panelIsShowing("PurchaseError"), 3f);
		Assert.True(MenuController.panelIsShowing("PurchaseError"));
		Assert.False(MenuController.panelIsShowing("PleaseWait"));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}
}
