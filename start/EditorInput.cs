using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// The level editor's input beyond the game's taps and drags, typed on standard input:
//   choose <dropdown> <entry>      an entry picked from a dropdown (its onValueChanged runs)
//   type <input field> <text>      text typed into an input field
//   dragonto <object> <object>     a drag from one object that ends on another (the stand-in finds no object under a screen point,
//                                  so the object the pointer enters on the way is named)
//   export                         the level shown in the build panel, as LevelEditorLevelExporter.levelExport writes it for Resources/baked
public static class EditorInput
{
	public static bool choose(string dropdownPath, string entry)
	{
		GameObject target = Taps.find(dropdownPath);
		Dropdown dropdown = target == null ? null : target.GetComponent<Dropdown>();
		if (dropdown == null)
		{
			Debug.Log("[start] no dropdown at " + dropdownPath);
			return false;
		}
		int index = dropdown.options.FindIndex(o => string.Equals(o.text, entry, StringComparison.OrdinalIgnoreCase));
		if (index < 0)
		{
			Debug.Log("[start] " + dropdownPath + " has no entry " + entry + ": " + string.Join(", ", dropdown.options.Select(o => o.text)));
			return false;
		}
		dropdown.value = index;
		return true;
	}

	public static bool type(string inputPath, string text)
	{
		GameObject target = Taps.find(inputPath);
		InputField input = target == null ? null : target.GetComponent<InputField>();
		if (input == null)
		{
			Debug.Log("[start] no input field at " + inputPath);
			return false;
		}
		input.text = text;
		return true;
	}

	public static bool dragOnto(string fromPath, string ontoPath)
	{
		GameObject from = Taps.find(fromPath);
		GameObject onto = Taps.find(ontoPath);
		if (from == null || onto == null)
		{
			Debug.Log("[start] nothing to drag at " + (from == null ? fromPath : ontoPath));
			return false;
		}
		Taps.drag(from, from.transform.position, onto.transform.position, 2, onto);
		return true;
	}

	public static void export()
	{
		LevelEditorBuildPanel panel = UnityEngine.Object.FindObjectOfType<LevelEditorBuildPanel>();
		if (panel == null || panel.currentLevelMeta() == null)
		{
			Console.WriteLine("[start] no level in the editor to export");
			return;
		}
		LevelMeta level = panel.currentLevelMeta();
		Console.Write(LevelEditorLevelExporter.levelExport(level, level.itemID, true));
	}
}
