using System;
using System.Globalization;
using UnityEngine;

// The host: boots the game as the Unity player does on a phone, frame by frame, prints the log, then plays what is typed on standard input:
//   tap <object> [x y]             a tap on that object, at a screen point (pixels of a 1080 x 1920 screen, origin bottom-left)
//   drag <object> x1 y1 x2 y2      a drag on that object from one screen point to another, over several frames
//   key <KeyCode>                  a key pressed and released (Escape is the phone's back button)
//   pause, resume                  the phone sends the game to the background and back
//   open <url>                     the game is opened by a link, as the phone's native side hands it over, then resumed
//   wait <seconds>                 let time run
//   panels                         the panels showing, top first
//   look                           what the screen shows: panels, texts of the top panel and the bars, the map's buttons, the blocks on the playfield
// The start ends at the end of the input, or when the game quits (Application.Quit).
// With the argument "editor" it loads the level editor's scene instead, which also reads:
//   choose <dropdown> <entry>      pick a dropdown's entry;  type <input field> <text>   type text into an input field
//   dragonto <object> <target>     drag an object onto another;  export   print the level in the baked format
public static class Program
{
	public static int Main(string[] args)
	{
		Application.platform = RuntimePlatform.Android;
		string seed = Environment.GetEnvironmentVariable("RANDOM_SEED");
		if (seed != null)
		{
			UnityEngine.Random.InitState(int.Parse(seed));
		}
		Bootstrapper bootstrapper = args.Length > 0 && args[0] == "editor" ? EditorScene.build() : BootScene.build();
		if (!FrameLoop.RunUntil(() => bootstrapper.hasBooted, 30f))
		{
			Console.WriteLine("[start] the boot did not complete");
			return 1;
		}
		FrameLoop.Run(1f);
		Console.WriteLine("[start] booted at frame " + Time.frameCount + (GameObject.Find("BootUI") == null ? ", boot UI closed" : ", boot UI still open"));

		string line;
		while ((line = Console.In.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
			{
				continue;
			}
			Console.WriteLine("[start] > " + line.Trim());
			switch (words[0])
			{
				case "tap":
					float x, y;
					if (words.Length >= 4 && isNumber(words[words.Length - 2], out x) && isNumber(words[words.Length - 1], out y))
					{
						Taps.tap(string.Join(" ", words, 1, words.Length - 3), new Vector2(x, y));
					}
					else
					{
						Taps.tap(string.Join(" ", words, 1, words.Length - 1));
					}
					FrameLoop.Run(0.5f);
					break;
				case "drag":
					Taps.drag(words[1], new Vector2(number(words[2]), number(words[3])), new Vector2(number(words[4]), number(words[5])));
					FrameLoop.Run(0.5f);
					break;
				case "key":
					KeyCode key;
					if (!Enum.TryParse(words[1], out key) || !Enum.IsDefined(typeof(KeyCode), key))
					{
						Console.WriteLine("[start] unknown key " + words[1]);
						break;
					}
					Input.DeliverKeyUp(key);
					FrameLoop.Run(0.5f);
					break;
				case "pause":
					Application.DeliverPause(true);
					FrameLoop.Run(0.5f);
					break;
				case "resume":
					Application.DeliverPause(false);
					FrameLoop.Run(0.5f);
					break;
				case "open":
					PlayerPrefs.SetString("mightyurl", words[1]);
					PlayerPrefs.Save();
					Application.DeliverPause(false);
					FrameLoop.Run(0.5f);
					break;
				case "wait":
					FrameLoop.Run(number(words[1]));
					break;
				case "panels":
					foreach (PanelMover panel in MenuController.instance.currentPanels())
					{
						Console.WriteLine("[start] showing " + panel.name);
					}
					break;
				case "look":
					Look.print();
					break;
				case "choose":
					EditorInput.choose(words[1], string.Join(" ", words, 2, words.Length - 2));
					FrameLoop.Run(0.5f);
					break;
				case "type":
					EditorInput.type(words[1], string.Join(" ", words, 2, words.Length - 2));
					FrameLoop.Run(0.5f);
					break;
				case "dragonto":
					EditorInput.dragOnto(words[1], words[2]);
					FrameLoop.Run(0.5f);
					break;
				case "export":
					EditorInput.export();
					break;
				default:
					Console.WriteLine("[start] unknown command " + words[0]);
					break;
			}
			if (Application.isQuitting)
			{
				Console.WriteLine("[start] the app quit");
				break;
			}
		}
		PlayerPrefs.Save();
		return FrameLoop.exceptionCount == 0 ? 0 : 1;
	}

	static float number(string word)
	{
		return float.Parse(word, CultureInfo.InvariantCulture);
	}

	static bool isNumber(string word, out float value)
	{
		return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}
}
