/*
 * Plays a squash animation on scaleTransform and shuffles all active blocks once partway through,
 * when the time reaches shuffleTrigger. initializeAndRun restarts the animator. On completion, it
 * rewinds the animator and calls finishShuffle, which shuffles if the trigger was never reached
 * and then re-enables drag input.
 */
using UnityEngine;

public sealed class SimpleAnimationShuffleAnimation : SimpleAnimation
{
	public SimpleAnimator shuffleAnimator;

	public Transform scaleTransform;

	public AnimationCurve xScale;

	public AnimationCurve yScale;

	public float shuffleTrigger = 0.5f;

	public BlockShuffleConfig blockShuffleConfig = new BlockShuffleConfig();

	private bool isRunning;

	private bool hasShuffled;

	private int xScaleKeysLength = -1;

	private int yScaleKeysLength = -1;

	public override void moveToTime(float time)
	{
		if (xScaleKeysLength == -1)
		{
			CacheKeysLength();
		}
		if (scaleTransform != null)
		{
			Vector3 localScale = scaleTransform.localScale;
			if (xScaleKeysLength > 0)
			{
				localScale.x = xScale.Evaluate(time);
			}
			if (yScaleKeysLength > 0)
			{
				localScale.y = yScale.Evaluate(time);
			}
			scaleTransform.localScale = localScale;
		}
		// hasShuffled keeps this to one shuffle per run, and isRunning ignores times applied when
		// no run is active, such as the rewind after completion.
		if (isRunning && !hasShuffled && time >= shuffleTrigger)
		{
			shuffleBlocks();
		}
	}

	public void initializeAndRun()
	{
		if (xScaleKeysLength == -1)
		{
			CacheKeysLength();
		}
		if (shuffleAnimator == null)
		{
			shuffleAnimator = controllingAnimator();
		}
		hasShuffled = false;
		isRunning = true;
		// Without an animator the shuffle happens at once, so drag input is still re-enabled.
		if (shuffleAnimator == null)
		{
			MDebug.LogError("[SimpleAnimationShuffleAnimation] no SimpleAnimator to run the shuffle animation; shuffling at once");
			finishShuffle();
			return;
		}
		shuffleAnimator.restartAnimation(true, delegate
		{
			shuffleAnimator.moveToFront();
			finishShuffle();
		});
	}

	private void finishShuffle()
	{
		if (!hasShuffled)
		{
			shuffleBlocks();
		}
		isRunning = false;
		DragInput.tryEnableDragInput(true);
	}

	private void shuffleBlocks()
	{
		hasShuffled = true;
		SingletonMono<PlaytimeOverseer>.instance.levelBuilder.shuffleAllActiveBlocks(true, blockShuffleConfig);
	}

	public void CacheKeysLength()
	{
		xScaleKeysLength = xScale != null ? xScale.keys.Length : 0;
		yScaleKeysLength = yScale != null ? yScale.keys.Length : 0;
	}
}
