using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public sealed class MenuTests : Scene
{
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
		Assert.Equal("Yes", textOf(shown.gameObject, "Frame/YesButton/Label"));

		Assert.True(Taps.tap("AreYouSure/Frame/YesButton"));
		FrameLoop.Run(1f);
		Assert.True(saidYes);
		Assert.False(MenuController.panelIsShowing("AreYouSure"));
		Assert.False(shown.gameObject.activeSelf);
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void localizedTextFollowsALanguageSwitchAndTheChoiceIsRemembered()
	{
		boot();
		AreYouSurePopup.showAreYouSure("menu_ok");
		FrameLoop.Run(1f);
		GameObject panel = MenuController.instance.panelWithName("AreYouSure").gameObject;
		Assert.Equal("No", textOf(panel, "Frame/NoButton/Label"));

		LocalizationController.instance.userRequestLanguageChange(SystemLanguage.French);
		FrameLoop.Run(0.1f);
		Assert.Equal("Non", textOf(panel, "Frame/NoButton/Label"));

		restart();
		BootScene.build();
		FrameLoop.Run(0.1f);
		Assert.Equal(SystemLanguage.French, LocalizationController.instance.currentLanguage);
	}
}
