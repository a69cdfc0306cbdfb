/*
 * Poses a hopping ball from curves sampled at the animator's time. Height comes from yOffset;
 * squash comes from xScale and yScale, unless isSuperPiffle pins the scale to 1. When playing
 * forward, it restarts its controlling animator once the time reaches that animator's duration, so
 * the hop loops.
 */
using UnityEngine;

public sealed class SimpleAnimationBallHopper : SimpleAnimation
{
	public Transform targetTransform;

	public AnimationCurve yOffset;

	public AnimationCurve xScale;

	public AnimationCurve yScale;

	public bool isSuperPiffle;

	private bool currentDirectionForward = true;

	private bool isRestarting;

	public override void setDirection(bool forward)
	{
		currentDirectionForward = forward;
	}

	public override void moveToTime(float time)
	{
		if (targetTransform == null)
		{
			return;
		}
		Vector3 localPosition = targetTransform.localPosition;
		// A curve with no keys is skipped, which leaves that axis unchanged.
		if (yOffset != null && yOffset.keys.Length > 0)
		{
			localPosition.y = yOffset.Evaluate(time);
		}
		targetTransform.localPosition = localPosition;
		Vector3 localScale = targetTransform.localScale;
		if (isSuperPiffle)
		{
			localScale.x = 1f;
			localScale.y = 1f;
		}
		else
		{
			if (xScale != null && xScale.keys.Length > 0)
			{
				localScale.x = xScale.Evaluate(time);
			}
			if (yScale != null && yScale.keys.Length > 0)
			{
				localScale.y = yScale.Evaluate(time);
			}
		}
		targetTransform.localScale = localScale;
		hopAgainAtEnd(time);
	}

	private void hopAgainAtEnd(float time)
	{
		if (!Application.isPlaying || isRestarting || !currentDirectionForward)
		{
			return;
		}
		SimpleAnimator hopAnimator = controllingAnimator();
		if (hopAnimator == null || hopAnimator.duration <= 0f || time < hopAnimator.duration || !hopAnimator.animationIsPlaying())
		{
			return;
		}
		// Guarded against re-entry, because restartAnimation calls back into moveToTime on this
		// component.
		isRestarting = true;
		hopAnimator.restartAnimation();
		isRestarting = false;
	}
}
