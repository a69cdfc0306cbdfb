/*
 * Tracks which animated tutorials the player still has to see and hands each one out once.
 * prepareTutorials builds the pending list for a level from the configured tutorials, skipping
 * those whose seen flag is already in player state. findTutorial then takes the first pending one
 * that matches a block's type and trigger, attaches the block to highlight and stores the seen
 * flag. The flag is keyed by target block, trigger and info key, so it holds across levels.
 */
using System.Collections.Generic;

public sealed class TutorialController : SingletonMono<TutorialController>
{
	private const string seenKeyPrefix = "atut_";

	public List<AnimatedTutorialEvent> tutorials = new List<AnimatedTutorialEvent>();

	private List<AnimatedTutorialEvent> pendingTutorials = new List<AnimatedTutorialEvent>();

	public List<AnimatedTutorialEvent> allTutorials()
	{
		return tutorials;
	}

	public void prepareTutorials(LevelMeta theLevel)
	{
		// Cleared first so that a null level leaves nothing pending, instead of the previous
		// level's tutorials.
		pendingTutorials.Clear();
		if (theLevel == null)
		{
			return;
		}
		for (int i = 0; i < tutorials.Count; i++)
		{
			AnimatedTutorialEvent tutorial = tutorials[i];
			if (tutorial == null)
			{
				continue;
			}
			tutorial.blockToHighlight = null;
			if (!tutorialHasBeenSeen(tutorial))
			{
				pendingTutorials.Add(tutorial);
			}
		}
		MDebug.Log(string.Format("[TutorialController] {0} of {1} tutorials still to show for level {2}", pendingTutorials.Count, tutorials.Count, theLevel.levelNumber));
	}

	public bool hasTutorials()
	{
		return pendingTutorials.Count > 0;
	}

	public AnimatedTutorialEvent findTutorial(BlockController theBlock, AnimatedTutorialTrigger trigger)
	{
		if (theBlock == null)
		{
			return null;
		}
		for (int i = 0; i < pendingTutorials.Count; i++)
		{
			AnimatedTutorialEvent tutorial = pendingTutorials[i];
			if (tutorial.trigger == trigger && tutorial.targetBlock == theBlock.blockType)
			{
				// Removing the tutorial before returning stops the same one being returned twice
				// within this level.
				pendingTutorials.RemoveAt(i);
				tutorial.blockToHighlight = theBlock;
				GameStateController.setPlayerBoolForKey(seenKey(tutorial), true);
				MDebug.Log("[TutorialController] showing tutorial " + tutorial.infoLocKey + " for " + theBlock.blockType + " (" + trigger + ")");
				return tutorial;
			}
		}
		return null;
	}

	private static string seenKey(AnimatedTutorialEvent tutorial)
	{
		return seenKeyPrefix + tutorial.targetBlock + "_" + tutorial.trigger + "_" + tutorial.infoLocKey;
	}

	private static bool tutorialHasBeenSeen(AnimatedTutorialEvent tutorial)
	{
		return GameStateController.playerBoolForKey(seenKey(tutorial), false);
	}
}
