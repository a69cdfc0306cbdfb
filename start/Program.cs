using System;
using UnityEngine;

// The host: boots the game as the Unity player does, frame by frame, prints the log, then plays what is typed on standard input:
//   tap <object name or path>   a tap on that object on screen
//   wait <seconds>              let time run
//   panels                      print the panels showing, top first
public static class Program
{
	public static int Main(string[] args)
	{
		Bootstrapper bootstrapper = BootScene.build();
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
			string[] words = line.Trim().Split(new[] { ' ' }, 2);
			switch (words[0])
			{
				case "tap":
					Taps.tap(words[1]);
					FrameLoop.Run(0.5f);
					break;
				case "wait":
					FrameLoop.Run(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
					break;
				case "panels":
					foreach (PanelMover panel in MenuController.instance.currentPanels())
					{
						Console.WriteLine("[start] showing " + panel.name);
					}
					break;
				case "":
					break;
				default:
					Console.WriteLine("[start] unknown command " + words[0]);
					break;
			}
		}
		PlayerPrefs.Save();
		return FrameLoop.exceptionCount == 0 ? 0 : 1;
	}
}
