/*
 * Drives the game's UI as a test player would: each tap waits for its target to appear, taps it
 * and lets half a second of frames run. startLevel and play call followTips first, so tutorial
 * overlays are cleared before the level's buttons or its throws. play is the throwing loop: when
 * drag input is waiting under the game view, it asks the caller's aim function for a target among
 * the visible blocks and drags toward it. The loop ends when the caller's condition, the turn
 * limit or the time budget is reached.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// A player for the tests: taps and drags through the start's input as a player would, reading the tips and aiming each throw at the lowest block.
static class Player
{
	public static void tap(string path)
	{
		// The wait's result is ignored, so a target that never appears within 5 seconds fails at
		// the assert below, with the path in the message.
		FrameLoop.RunUntil(() => shows(path), 5f);
		Assert.True(Taps.tap(path), "nothing to tap at " + path);
		// Half a second of frames lets the tap's panel changes settle before the caller's next
		// step.
		FrameLoop.Run(0.5f);
	}

	public static void tap(string path, Vector2 screenPoint)
	{
		FrameLoop.RunUntil(() => shows(path), 5f);
		Assert.True(Taps.tap(path, screenPoint), "nothing to tap at " + path);
		FrameLoop.Run(0.5f);
	}

	public static string textAt(string path)
	{
		return Taps.find(path).GetComponent<UnityEngine.UI.Text>().text;
	}

	public static string topPanel()
	{
		// First throws when no panel is showing, so this only suits moments when some panel is up.
		return MenuController.instance.currentPanels().First().name;
	}

	public static bool levelEnded()
	{
		return MenuController.panelIsShowing("GameSuccessPanel") || MenuController.panelIsShowing("GameFailPanel");
	}

	public static bool shows(string path)
	{
		return Taps.find(path) != null;
	}

	public static void startLevel(int level)
	{
		// For example, level 3 gives the path "Level3/LevelButton-[3]".
		tap("Level" + level + "/LevelButton-[" + level + "]");
		Assert.True(MenuController.panelIsShowing("LevelDetailPanel"));
		// Keeps tapping tip buttons until followTips finds none, so no overlay covers the play
		// button.
		while (followTips())
		{
		}
		tap("playButton");
	}

	public static void openChest()
	{
		tap("openButton");
		FrameLoop.Run(3f);
		tap("claimButton");
	}

	public static BlockLayout[] blocks()
	{
		// Skips null entries and blocks whose objects are inactive in the hierarchy, leaving only
		// blocks on the field.
		return PlaytimeOverseer.instance.GetComponent<ProceduralBlockPool>().activeBlocks.Where(b => b != null && b.gameObject.activeInHierarchy).ToArray();
	}

	public static void aimAt(Vector3 target)
	{
		// Unit direction from the launcher to the target; the z difference is dropped by the cast
		// to Vector2.
		Vector2 direction = ((Vector2)(target - PlaytimeOverseer.instance.characterBallLauncher.transform.position)).normalized;
		Vector2 from = new Vector2(540f, 900f);
		// Drags from a fixed point against the direction, slingshot style; a target straight above
		// gives direction (0,1) and a drag from (540,900) to (540,500).
		Assert.True(Taps.drag("DragInput", from, from - direction * 400f));
	}

	public static bool followTips()
	{
		if (shows("TryItButton"))
		{
			tap("TryItButton");
			return true;
		}
		if (!MenuController.panelIsShowing("PlayfieldHighlightPanel"))
		{
			return false;
		}
		// Joins every text under the highlight panel so the tip's wording can be matched.
		string tip = Taps.find("PlayfieldHighlightPanel").GetComponentsInChildren<UnityEngine.UI.Text>().Aggregate("", (all, t) => all + t.text);
		// Priority order: a tip mentioning "faster" taps the magnet button, otherwise the bottom
		// continue button, otherwise AnywhereButton, otherwise nothing.
		string button = tip.Contains("faster") ? "CopyParent/MagnetButton(Clone)" : shows("BottomClickToContinue/continue") ? "BottomClickToContinue/continue" : shows("AnywhereButton") ? "AnywhereButton" : null;
		if (button == null)
		{
			return false;
		}
		tap(button);
		return true;
	}

	public static int play(Func<BlockLayout[], Vector3> aim, Func<bool> done, int maxTurns = 60)
	{
		int turns = 0;
		// Time budget of 30 seconds of game time per allowed turn; the default 60 turns gives 1800
		// seconds.
		float end = Time.time + maxTurns * 30f;
		while (!done() && turns < maxTurns && Time.time < end)
		{
			if (followTips())
			{
				// A tip was tapped, so the conditions are checked again before any throw.
				continue;
			}
			// Throws only while input waits for a drag and the game view or onboarding panel is on
			// top, so no throw lands on a popup.
			if (DragInput.isActiveAndWaitingForDragInput() && (topPanel() == "GameViewDelegate" || topPanel() == "OnboardingV3Panel"))
			{
				aimAt(aim(blocks()));
				turns++;
			}
			FrameLoop.Run(0.25f);
		}
		// One more second lets the last throw's outcome play out before the turn count is
		// returned.
		FrameLoop.Run(1f);
		return turns;
	}

	public static Vector3 lowest(BlockLayout[] blocks)
	{
		// With no blocks it aims at (0,10,0); otherwise it aims at the block with the smallest y
		// position.
		return blocks.Length == 0 ? Vector3.up * 10f : blocks.OrderBy(b => b.transform.position.y).First().transform.position;
	}
}
