/*
 * Holds one hint: the lowest completed level at which it may appear and a localization key, built
 * directly or from a command's arguments 1 and 2.
 */
using UnityEngine;

public class GameHint {
	int minimumLevel;
	string contentLocKey;

	public GameHint (int level, string locKey) {
		minimumLevel = level;
		contentLocKey = locKey;
	}

	public GameHint (Command theCommand) {
    	int s = 1;
		minimumLevel = theCommand.intForArg(s++);
		contentLocKey = theCommand[s++];
	}

	public bool IsValid (int level) {
		return (minimumLevel <= level);
	}

	public string Content () {
		return LocalizationController.stringForKey(contentLocKey);
	}
}
