/*
 * Tests the player-facing tools end to end through taps and key presses. They cover Escape
 * handling across the map and a running level, and the debug panel's unlock and run-all-tests
 * buttons, whose scripted bot must pass the onboarding. The level editor must load a level, report
 * and clear a row problem, and export it in the baked format. A level saved under a new name must
 * be listed after a restart. Most tests end by asserting no exception was raised during the frames
 * they ran.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public sealed class ToolsJobTests : Scene
{
	static void back()
	{
		// Sends an Escape key-up, then runs half a second so the panel change completes.
		Input.DeliverKeyUp(KeyCode.Escape);
		FrameLoop.Run(0.5f);
	}

	[Fact]
	public void theBackKeyClosesTheTopPanelAsksToQuitOnTheMapAndPausesALevel()
	{
		// One completed level makes level 2's button tappable.
		bootToMap(1);
		Player.tap("Level2/LevelButton-[2]");
		Assert.True(MenuController.panelIsShowing("LevelDetailPanel"));

		back();
		Assert.False(MenuController.panelIsShowing("LevelDetailPanel"));
		// Single also fails if any other panel is still showing.
		Assert.Equal("MapPanel", MenuController.instance.currentPanels().Single().name);

		back();
		Assert.True(MenuController.panelIsShowing("AreYouSure"));
		Assert.Equal("Are you sure you want to quit?", Player.textAt("AreYouSure/Frame/Content"));
		back();
		Assert.False(MenuController.panelIsShowing("AreYouSure"));

		Player.startLevel(2);
		FrameLoop.RunUntil(DragInput.isActiveAndWaitingForDragInput, 10f);
		back();
		Assert.True(MenuController.panelIsShowing("PausePanel"));
		// Back from the quit prompt opened by the main menu button closes only the prompt, leaving
		// the pause panel on top.
		Player.tap("PausePanel/Frame/MenuButton_mainmenu");
		back();
		Assert.False(MenuController.panelIsShowing("AreYouSure"));
		Assert.Equal("PausePanel", Player.topPanel());
		back();
		Assert.False(MenuController.panelIsShowing("PausePanel"));
		// Leaving pause resumes the level; drag input must be waiting again within 5 seconds.
		Assert.True(FrameLoop.RunUntil(DragInput.isActiveAndWaitingForDragInput, 5f));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void theDebugPanelsUnlockButtonGivesOneStarToEveryLevelUpToTheLast()
	{
		bootToMap(1);
		string map = MapController.instance.mapID();
		Assert.False(LevelController.instance.levelIsUnlocked(20, map));

		// This environment value makes the debug button appear under options.
		EnvironmentController.addEnvironmentValueForKey("YES", "showDebugButtons");
		Player.tap("OptionsButton");
		Player.tap("DebugButton");
		Player.tap("DebugPanel/Frame/UnlockLotsButton");

		Assert.True(LevelController.instance.levelIsUnlocked(20, map));
		// Star 1 only: level 19 gets its first star but not its second.
		Assert.True(LevelController.instance.starForLevel(19, map, 1));
		Assert.False(LevelController.instance.starForLevel(19, map, 2));
		Assert.Equal("one star up to level: 20", Player.textAt("DebugPanel/Frame/UnlockLotsButton/Label"));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void runAllTestsStartsTheTestbotWhichTapsThroughTheOnboardingWithItsAssistedAimToPassed()
	{
		bootToMap(1);
		// the bot's -betterAim argument: its random throws may lose the onboarding level, which the onboarding script does not retry
		EnvironmentController.addEnvironmentValueForKey("YES", "betterAim");
		EnvironmentController.addEnvironmentValueForKey("YES", "showDebugButtons");
		Player.tap("OptionsButton");
		Player.tap("DebugButton");
		Player.tap("DebugPanel/Frame/RunAllTestsButton");
		// Tapping run-all-tests switches the bot to scripted mode.
		Assert.Equal(AutotestMode.scripted, AutotestController.instance.mode);

		// Allows up to 300 seconds of game time for the bot to log that play_onboarding passed.
		Assert.True(FrameLoop.RunUntil(() => log.Any(m => m.StartsWith("[ScriptedTest] play_onboarding passed")), 300f));
		Assert.Contains("[ScriptedTest] start play_onboarding", log);
		Assert.Contains(log, m => m.StartsWith("TRYING ACTION:[tryItButton] on OnboardingV3PanelAutotest"));
		Assert.Contains(log, m => m.StartsWith("TRYING ACTION:Autoplay til panel Change on GameViewDelegate"));
		Assert.Contains(log, m => m.StartsWith("TRYING ACTION:[mapButton] on gameSuccessPanel"));
		Assert.True(GameStateController.itemIsUnlocked(GameStateLocks.firstLevelTutorialComplete));
		// Once the script has finished, the testbot check reports false.
		Assert.False(AutotestController.isTestbot());
		AchievementHandler mallets = AchievementController.instance.handlerWithID("piffle_achievement_mallets_1");
		// After the bot's run, a MalletWasUsed notification still adds exactly one to the mallet
		// achievement's count.
		int used = mallets.count();
		NotificationServer.instance.postNotification("MalletWasUsed");
		Assert.Equal(used + 1, mallets.count());
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void theEditorLoadsALevelFindsItsProblemsAndExportsItInTheBakedFormat()
	{
		bootControllers();
		// Level 1 is completed and saved before the editor scene is built; the editor then opens
		// on main_1.
		GameStateController.unlockItem(GameStateLocks.firstLevelTutorialComplete);
		LevelController.instance.levelWasCompleted(LevelController.instance.levelWithNumber(1), 0);
		restart();
		EditorScene.build();
		FrameLoop.RunUntil(() => MenuController.panelIsShowing("LevelEditorBuildPanel"), 20f);
		Assert.Equal("LEVEL NAME: [main_1]", Player.textAt("LevelEditorBuildPanel/LevelNameLabel"));

		Player.tap("LevelEditorBuildPanel/LoadButton");
		Assert.True(EditorInput.choose("LoadLevelPanel/Frame/LevelDropdown", "2"));
		Player.tap("LoadLevelPanel/Frame/YesButton");
		Assert.Equal("LEVEL NAME: [main_2]", Player.textAt("LevelEditorBuildPanel/LevelNameLabel"));
		Assert.Equal("[PR] l2_0", Player.textAt("LevelSets/Content/SetTemplate(Clone)/Label"));
		Assert.StartsWith("Score Min - Average: ", Player.textAt("LevelEditorBuildPanel/ScoreLabel"));
		Assert.Null(Taps.find("Problems/Problem(Clone)"));

		// Increasing the rows by one reports that the sets give one row too few; decreasing it
		// again clears the problem.
		Player.tap("Info/Details/ROWS [3] detail/Increase");
		Assert.Equal("ERROR: The level needs 12 rows but its sets give 11", Player.textAt("Problems/Problem(Clone)"));
		Player.tap("Info/Details/ROWS [3] detail/Decrease");
		Assert.Null(Taps.find("Problems/Problem(Clone)"));

		LevelMeta level = Object.FindObjectOfType<LevelEditorBuildPanel>().currentLevelMeta();
		// The trailing newline is trimmed so that splitting leaves no empty last line.
		string[] exported = LevelEditorLevelExporter.levelExport(level, "2", true).TrimEnd('\n').Split('\n');
		string[] baked = File.ReadAllLines(Path.Combine(Resources.rootPath, "baked", "levelBake_2.txt"));
		// All lines but the last must match the baked file's defineLevelRow lines in order; the
		// last line is the level line, whose first 17 tab fields must match the baked file's last
		// line and whose last field names the set l2_0.
		Assert.Equal(baked.Where(l => l.StartsWith("defineLevelRow\t")), exported.Take(exported.Length - 1));
		string[] levelLine = exported.Last().Split('\t');
		Assert.Equal(baked.Last().Split('\t').Take(17), levelLine.Take(17));
		Assert.Equal("l2_0", levelLine.Last());
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void aLevelSavedUnderANewNameIsListedAndLoadedAtTheEditorsNextStart()
	{
		// The editor is built without booting, and the name 7b is typed into the save dialog.
		EditorScene.build();
		Player.tap("LevelEditorBuildPanel/SaveAsButton");
		EditorInput.type("InputDialog/Frame/InputField", "7b");
		Player.tap("InputDialog/Frame/YesButton");
		restart();
		EditorScene.build();
		try
		{
			Player.tap("LevelEditorBuildPanel/LoadButton");
			Assert.True(EditorInput.choose("LoadLevelPanel/Frame/LevelDropdown", "7b"));
			Player.tap("LoadLevelPanel/Frame/YesButton");
			Assert.Equal("LEVEL NAME: [main_7b]", Player.textAt("LevelEditorBuildPanel/LevelNameLabel"));
		}
		finally
		{
			// Deletion runs even when an assert fails, so the saved level does not carry over into
			// other tests.
			LevelEditorBuildPanel.deleteLevel("7b");
		}
		// After deletion the level controller no longer finds a level named 7b.
		Assert.False(LevelController.instance.levelWithNameExists("7b"));
	}
}
