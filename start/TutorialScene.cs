/*
 * Builds a TutorialController under the playfield and fills its tutorials list with a fixed entry
 * for each of thirteen block types. The tutorial helper supplies defaults, so most entries give
 * only the block, the trigger and the localisation key. Nothing here orders or filters the
 * entries; the list is handed over as written.
 */
using System.Collections.Generic;
using UnityEngine;

// The playfield's TutorialController with the block tutorials the game's scene held: a block type, when its tip shows
// (first on screen, still there after a throw at it, damaged, destroyed), the term of its tip and the frame around the block.
public static class TutorialScene
{
	public static TutorialController build(Transform playfield)
	{
		GameObject go = new GameObject("TutorialController");
		go.transform.SetParent(playfield, false);
		TutorialController controller = go.AddComponent<TutorialController>();
		// Frames are columns by rows: 2 x 2 for the square bomb, 1 x 3 for the vertical bomb, and
		// 3 x 1 for the horizontal bomb and the left-right ice, which alone do not lock to the
		// block's x. Ooze waits for survive and scatter for destroy; every other entry shows when
		// the block is on screen.
		controller.tutorials = new List<AnimatedTutorialEvent>
		{
			tutorial(BlockType.goldBallCrate, AnimatedTutorialTrigger.onscreen, "tutorial_block_goldballcrate"),
			tutorial(BlockType.bombSquare, AnimatedTutorialTrigger.onscreen, "tutorial_block_bombsquare", 2, 2),
			tutorial(BlockType.bombHorizontal, AnimatedTutorialTrigger.onscreen, "tutorial_block_bombhorizontal", 3, 1, false),
			tutorial(BlockType.bombVertical, AnimatedTutorialTrigger.onscreen, "tutorial_block_bombvertical", 1, 3),
			tutorial(BlockType.unbreakable, AnimatedTutorialTrigger.onscreen, "tutorial_block_unbreakable"),
			tutorial(BlockType.lockBlock, AnimatedTutorialTrigger.onscreen, "tutorial_block_lockblock"),
			tutorial(BlockType.armouredSquareOneSide, AnimatedTutorialTrigger.onscreen, "tutorial_block_armoured"),
			tutorial(BlockType.iceLeftRight, AnimatedTutorialTrigger.onscreen, "tutorial_block_iceleftright", 3, 1, false),
			tutorial(BlockType.jelly, AnimatedTutorialTrigger.onscreen, "tutorial_block_jelly"),
			tutorial(BlockType.randomizer, AnimatedTutorialTrigger.onscreen, "tutorial_block_randomizer"),
			tutorial(BlockType.sinkHole, AnimatedTutorialTrigger.onscreen, "tutorial_block_sinkhole"),
			tutorial(BlockType.ooze, AnimatedTutorialTrigger.survive, "tutorial_block_ooze"),
			tutorial(BlockType.scatter, AnimatedTutorialTrigger.destroy, "tutorial_block_scatter")
		};
		return controller;
	}

	/// <summary>
	/// By default the frame is one cell and follows the block's x position.
	/// </summary>
	static AnimatedTutorialEvent tutorial(BlockType block, AnimatedTutorialTrigger trigger, string infoLocKey, int columns = 1, int rows = 1, bool locksToBlockX = true)
	{
		return new AnimatedTutorialEvent
		{
			targetBlock = block,
			trigger = trigger,
			infoLocKey = infoLocKey,
			frameSizeColumns = columns,
			frameSizeRows = rows,
			frameLocksToBlockXPosition = locksToBlockX
		};
	}
}
