/*
 * Writes a text snapshot of the running game to standard output, each line starting with "[look]".
 * print goes from the menu's panel list to the two bars, then to map() only while the map panel
 * shows, and last to the playfield. The playfield step needs both a PlaytimeOverseer carrying a
 * ProceduralBlockPool and the GameViewDelegate panel showing. texts serves the panel and bar steps
 * and names each label by Taps.pathOf, so a printed path is one that Taps.find matches.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// What the screen shows: the panels, each active text under the top panel and the bars, on the map its level buttons, chests and narrative buttons, and on the playfield Piffle and the blocks with their numbers.
public static class Look
{
	public static void print()
	{
		var panels = MenuController.instance.currentPanels();
		Console.WriteLine("[look] panels: " + string.Join(", ", panels.Select(p => p.name)));
		if (panels.Count > 0)
		{
			// Only panels[0], the top of the list, has its texts printed; the panels beneath it
			// are named but not read.
			texts(panels[0].transform);
		}
		foreach (MonoBehaviour bar in new MonoBehaviour[] { UnityEngine.Object.FindObjectOfType<TopBar>(), UnityEngine.Object.FindObjectOfType<BottomBar>() })
		{
			if (bar != null)
			{
				texts(bar.transform);
			}
		}
		if (MenuController.panelIsShowing("MapPanel"))
		{
			map();
		}
		PlaytimeOverseer overseer = UnityEngine.Object.FindObjectOfType<PlaytimeOverseer>();
		ProceduralBlockPool pool = overseer == null ? null : overseer.GetComponent<ProceduralBlockPool>();
		// Without a pool or outside the game view, print ends after the map step.
		if (pool == null || !MenuController.panelIsShowing("GameViewDelegate"))
		{
			return;
		}
		Vector3 piffle = overseer.characterBallLauncher.transform.position;
		Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[look] piffle at ({0:0.##}, {1:0.##})", piffle.x, piffle.y));
		// Blocks print in rows from the top down and left to right within a row: blocks at (100,
		// 800), (300, 800) and (100, 600) print in that order. Null and inactive entries are
		// skipped.
		foreach (BlockLayout block in pool.activeBlocks.Where(b => b != null && b.gameObject.activeInHierarchy).OrderByDescending(b => b.transform.position.y).ThenBy(b => b.transform.position.x))
		{
			Vector3 p = block.transform.position;
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[look] block {0} at ({1:0.##}, {2:0.##}): {3}", block.blockType, p.x, p.y, block.controller.currentHitPoints));
		}
	}

	static void map()
	{
		foreach (LevelButton level in UnityEngine.Object.FindObjectsOfType<LevelButton>().Where(b => b.gameObject.activeInHierarchy).OrderBy(b => b.levelNumber))
		{
			// A level is locked while its disabled overlay is active; otherwise the stars with an
			// active starOn are counted, so two lit stars print "open, 2 stars".
			Console.WriteLine("[look] " + level.theButton.name + ": " + (level.levelButtonDisabled.activeSelf ? "locked" : "open, " + level.stars.Count(s => s.starOn.activeSelf) + " stars"));
		}
		foreach (NarrativeMapButton button in UnityEngine.Object.FindObjectsOfType<NarrativeMapButton>().Where(b => b.gameObject.activeInHierarchy).OrderBy(b => b.unlockAfterLevel))
		{
			MapChestButton chest = button as MapChestButton;
			// For chests, opened is tested before ready, so a chest with both objects active
			// prints "opened". Other narrative buttons are open when their icon shows.
			string state = chest == null ? (button.buttonIcon.activeSelf ? "open" : "locked") : chest.openChest.activeSelf ? "opened" : chest.readyChest.activeSelf ? "ready" : "locked";
			Console.WriteLine("[look] " + button.name + ": " + state);
		}
	}

	static void texts(Transform root)
	{
		foreach (Text text in root.GetComponentsInChildren<Text>())
		{
			// Inactive and empty labels are skipped, and line breaks become spaces so each label
			// stays on one output line.
			if (text.isActiveAndEnabled && text.text.Length > 0)
			{
				Console.WriteLine("[look] " + Taps.pathOf(text.transform) + ": " + text.text.Replace("\n", " "));
			}
		}
	}
}
