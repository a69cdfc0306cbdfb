/*
 * Tests the menu panel stack and localization through MenuController, AreYouSurePopup and
 * LocalizationController. Panels are shown with showUI or the popup helper, and FrameLoop.Run then
 * advances time so show and hide animations finish before the test checks the stack, panel
 * activity or label text. Language choices are checked live on labels that are already shown, and
 * after a restart to confirm the choice is kept.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public sealed class MenuTests : Scene
{
	/// <summary>
	/// Counts panelWillReShow calls on the panel it is added to. The counts asserted below show
	/// that the menu calls it each time the panel is uncovered.
	/// </summary>
	sealed class ReShows : MonoBehaviour
	{
		public int count;

		void panelWillReShow()
		{
			count++;
		}
	}

	/// <summary>
	/// Returns panel names from the top of the stack down, as the expected arrays list PleaseWait
	/// before ShopPanel.
	/// </summary>
	static string[] stack()
	{
		return MenuController.instance.currentPanels().Select(p => p.name).ToArray();
	}

	/// <summary>
	/// transform.Find returns null for a wrong path, so a bad path fails the test here with a null
	/// reference.
	/// </summary>
	static string textOf(GameObject panel, string path)
	{
		return panel.transform.Find(path).GetComponent<Text>().text;
	}

	[Fact]
	public void areYouSurePanelIsShownWithItsContextAndPoppedByItsButton()
	{
		boot();
		bool saidYes = false;

		AreYouSurePopup.showAreYouSure("menu_ok", yesAction: () => saidYes = true);
		FrameLoop.Run(1f);
		PanelMover shown = MenuController.instance.currentPanels().First();
		Assert.Equal("AreYouSure", shown.name);
		Assert.Equal("OK", textOf(shown.gameObject, "Frame/Content"));
		Assert.Equal("Yes", textOf(shown.gameObject, "Frame/yes/Label"));

		// Taps.tap reports whether the tap reached its target. The yes button both runs the action
		// and closes the popup.
		Assert.True(Taps.tap("AreYouSure/Frame/yes"));
		FrameLoop.Run(1f);
		Assert.True(saidYes);
		Assert.False(MenuController.panelIsShowing("AreYouSure"));
		Assert.False(shown.gameObject.activeSelf);
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void aTapOnAnObjectUnderACoveringPanelChangesNothing()
	{
		bootToMap(1);
		AreYouSurePopup.showAreYouSure("menu_ok");
		FrameLoop.Run(1f);
		// The level button lies under the popup, so the tap reports false, opens no detail panel
		// and only logs that the button was covered.
		Assert.False(Taps.tap("Level2/LevelButton-[2]"));
		FrameLoop.Run(1f);
		Assert.Equal("AreYouSure", Player.topPanel());
		Assert.False(MenuController.panelIsShowing("LevelDetailPanel"));
		Assert.Contains("[start] LevelButton-[2] is covered by AreYouSure", log);
	}

	[Fact]
	public void localizedTextFollowsALanguageSwitchAndTheChoiceIsRemembered()
	{
		boot();
		AreYouSurePopup.showAreYouSure("menu_ok");
		FrameLoop.Run(1f);
		GameObject panel = MenuController.instance.panelWithName("AreYouSure").gameObject;
		Assert.Equal("No", textOf(panel, "Frame/no/Label"));

		LocalizationController.instance.userRequestLanguageChange(SystemLanguage.French);
		FrameLoop.Run(0.1f);
		// The label that was already shown changes after a short run, so text is refreshed on a
		// switch without reopening the panel.
		Assert.Equal("Non", textOf(panel, "Frame/no/Label"));

		restart();
		// After the restart only BootScene.build runs, so the French choice must come from saved
		// state.
		BootScene.build();
		FrameLoop.Run(0.1f);
		Assert.Equal(SystemLanguage.French, LocalizationController.instance.currentLanguage);
	}

	[Fact]
	public void poppingOrClearingToMainReShowsThePanelBelowAndAPanelWithoutAViewLeavesTheStack()
	{
		bootToMap();
		MenuController.switchMainGroup("ShopPanel");
		MenuController.showUI("PurchaseError");
		FrameLoop.Run(1f);
		PanelMover error = MenuController.instance.panelWithName("PurchaseError");
		ReShows shop = MenuController.instance.panelWithName("ShopPanel").gameObject.AddComponent<ReShows>();

		// An unknown panel name logs an error that names it and leaves the stack unchanged.
		MenuController.showUI("NoSuchPanel");
		Assert.Contains(errors, e => e.Contains("'NoSuchPanel'"));
		Assert.Equal(new[] { "PurchaseError", "ShopPanel" }, stack());

		// Popping the top panel re-shows ShopPanel once and deactivates the error panel after its
		// animation. A second pop leaves the main panel in place.
		MenuController.popUI();
		FrameLoop.Run(1f);
		Assert.Equal(new[] { "ShopPanel" }, stack());
		Assert.Equal(1, shop.count);
		Assert.False(error.gameObject.activeSelf);
		MenuController.popUI();
		Assert.Equal(new[] { "ShopPanel" }, stack());

		MenuController.showUI("PurchaseError");
		MenuController.showUI("PleaseWait");
		FrameLoop.Run(1f);
		Assert.Equal(new[] { "PleaseWait", "PurchaseError", "ShopPanel" }, stack());
		// clearToMain removes both panels above the main group in one call yet re-shows ShopPanel
		// only once, taking the count from 1 to 2.
		MenuController.clearToMain();
		FrameLoop.Run(1f);
		Assert.Equal(new[] { "ShopPanel" }, stack());
		Assert.Equal(2, shop.count);
		Assert.False(error.gameObject.activeSelf);
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void aMissingTermShowsItsKeyAndAMissingLanguageFallsBackToEnglish()
	{
		boot();
		AreYouSurePopup.showAreYouSure("no_such_term");
		FrameLoop.Run(1f);
		GameObject panel = MenuController.instance.panelWithName("AreYouSure").gameObject;
		// A term with no translation renders as a NOT FOUND marker followed by its key. An item
		// with no Japanese description falls back to the English one.
		Assert.Equal("NOT FOUND: no_such_term", textOf(panel, "Frame/Content"));
		EconomyItem coins = EconomyController.instance.economyItemWithID("coins_small");
		Assert.Equal("250 pièces", coins.localizedAppStoreDescription(SystemLanguage.French));
		Assert.Equal("250 coins", coins.localizedAppStoreDescription(SystemLanguage.Japanese));

		LocalizationController.instance.userRequestLanguageChange(SystemLanguage.French);
		FrameLoop.Run(0.1f);
		Assert.Equal("Non", textOf(panel, "Frame/no/Label"));
		// Requesting a language with no translation settles on English rather than keeping French,
		// and the shown label follows.
		LocalizationController.instance.userRequestLanguageChange(SystemLanguage.Japanese);
		FrameLoop.Run(0.1f);
		Assert.Equal(SystemLanguage.English, LocalizationController.instance.currentLanguage);
		Assert.Equal("No", textOf(panel, "Frame/no/Label"));
	}
}
