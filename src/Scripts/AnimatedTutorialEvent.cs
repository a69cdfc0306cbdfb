/*
 * Serializable settings for one animated tutorial step: the block type, the trigger, the text key
 * and the frame size; blockToHighlight is set at runtime only.
 */
using System;

[Serializable]
public sealed class AnimatedTutorialEvent
{
	public BlockType targetBlock;

	public AnimatedTutorialTrigger trigger;

	public string infoLocKey;

	public int frameSizeColumns = 1;

	public int frameSizeRows = 1;

	public bool frameLocksToBlockXPosition = true;

	[NonSerialized]
	public BlockController blockToHighlight;
}
