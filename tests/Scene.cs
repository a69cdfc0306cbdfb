/*
 * Base class for the tests that gives each test a fresh clock, a random seed of 1, its own
 * temporary data folder and a record of every logged message. The boot helpers build the boot
 * scene and run frames until it is ready, and restart saves and reloads player prefs over a reset
 * clock, as an app restart would. Dispose unhooks the log and removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// Each test starts from an empty scene, a new clock and a player with no saved state, and keeps what the game logs.
public abstract class Scene : IDisposable
{
	/// <summary>
	/// A new GUID per instance keeps each test's saved files apart.
	/// </summary>
	readonly string dataPath = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
	protected readonly List<string> log = new List<string>();
	protected readonly List<string> errors = new List<string>();

	protected Scene()
	{
		// Subscribed before any boot so every message is captured; Dispose removes the handler.
		Application.logMessageReceived += record;
		FrameLoop.Reset();
		UnityEngine.Random.InitState(1);
		Application.persistentDataPath = dataPath;
		PlayerPrefs.Reload();
	}

	protected static Bootstrapper boot()
	{
		Bootstrapper bootstrapper = BootScene.build();
		// Waits up to 20 seconds both for booting and for the BootUI object to be gone.
		FrameLoop.RunUntil(() => bootstrapper.hasBooted && GameObject.Find("BootUI") == null, 20f);
		return bootstrapper;
	}

	protected static Bootstrapper bootToMap(int levelsCompleted = 0)
	{
		boot();
		// Progress is recorded and then reloaded through restart, so the second boot opens the map
		// from saved state; for example, levelsCompleted 1 completes level 1 with a score of 0.
		GameStateController.unlockItem(GameStateLocks.firstLevelTutorialComplete);
		for (int level = 1; level <= levelsCompleted; level++)
		{
			LevelController.instance.levelWasCompleted(LevelController.instance.levelWithNumber(level), 0);
		}
		restart();
		return boot();
	}

	protected static Bootstrapper bootControllers()
	{
		Bootstrapper bootstrapper = BootScene.build();
		// Unlike boot, this does not wait for BootUI to disappear, only for the controllers.
		FrameLoop.RunUntil(() => bootstrapper.hasBooted, 20f);
		return bootstrapper;
	}

	protected static void restart()
	{
		// Saving before the reset keeps what was written, and Reload reads it back.
		PlayerPrefs.Save();
		FrameLoop.Reset();
		PlayerPrefs.Reload();
	}

	void record(string message, string stackTrace, LogType type)
	{
		log.Add(message);
		// Only the Error type goes to errors; warnings, asserts and exceptions reach only log.
		if (type == LogType.Error)
		{
			errors.Add(message);
		}
	}

	public virtual void Dispose()
	{
		Application.logMessageReceived -= record;
		FrameLoop.Reset();
		if (Directory.Exists(dataPath))
		{
			Directory.Delete(dataPath, true);
		}
	}
}
