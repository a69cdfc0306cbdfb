/*
 * Scales the x and y of a transform as multiples of its starting scale, using the curves at the
 * current time; z keeps its starting value.
 */
using UnityEngine;

public sealed class SimpleAnimationScaleXYRelative : SimpleAnimation
{
	public Transform targetTransform;

	public AnimationCurve xScale;

	public AnimationCurve yScale;

	private Vector3 initialScale = Vector3.one;

	private bool initialScaleSet;

	private int xScaleKeysLength = -1;

	private int yScaleKeysLength = -1;

	public void SetInitialScale(Vector3 scale)
	{
		initialScale = scale;
		initialScaleSet = true;
	}

	public override void moveToTime(float time)
	{
		if (!Application.isPlaying || xScaleKeysLength == -1)
		{
			CacheKeysLength();
		}
		if (targetTransform == null)
		{
			return;
		}
		// The first scale seen becomes the base unless SetInitialScale was called earlier. For
		// example, a base x of 2 and a curve value of 0.5 give an x of 1.
		if (!initialScaleSet)
		{
			SetInitialScale(targetTransform.localScale);
		}
		Vector3 localScale = initialScale;
		if (xScaleKeysLength > 0)
		{
			localScale.x = initialScale.x * xScale.Evaluate(time);
		}
		if (yScaleKeysLength > 0)
		{
			localScale.y = initialScale.y * yScale.Evaluate(time);
		}
		targetTransform.localScale = localScale;
	}

	public void CacheKeysLength()
	{
		xScaleKeysLength = xScale != null ? xScale.keys.Length : 0;
		yScaleKeysLength = yScale != null ? yScale.keys.Length : 0;
	}
}
