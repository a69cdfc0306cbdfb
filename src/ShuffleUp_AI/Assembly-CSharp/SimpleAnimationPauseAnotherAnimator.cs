/*
 * Uses a curve as a switch on another animator: above 0.5 it keeps the target playing, restarting
 * it if stopped; otherwise it stops it and returns it to the front. It acts only when the state
 * differs.
 */
using UnityEngine;

public sealed class SimpleAnimationPauseAnotherAnimator : SimpleAnimation
{
	public SimpleAnimator targetAnimator;

	public AnimationCurve pauseCurve;

	public override void moveToTime(float time)
	{
		if (pauseCurve.Evaluate(time) > 0.5f)
		{
			if (!targetAnimator.animationIsPlaying())
			{
				targetAnimator.restartAnimation();
			}
		}
		else if (targetAnimator.animationIsPlaying())
		{
			targetAnimator.stopAndMoveToFront();
		}
	}
}
