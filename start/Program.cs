using System;
using UnityEngine;

// The host: boots the game as the Unity player does, frame by frame, and prints the log.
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
		PlayerPrefs.Save();
		return FrameLoop.exceptionCount == 0 ? 0 : 1;
	}
}
