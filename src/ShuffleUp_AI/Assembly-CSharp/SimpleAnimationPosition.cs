/*
 * Sets local x and y to the curve values at each time, as absolute positions rather than offsets
 * from the start. Each axis applies only when its curve has at least two keys. Other components
 * come from a position captured on first use.
 */
using UnityEngine;

public sealed class SimpleAnimationPosition : SimpleAnimation
{
	public Transform targetTransform;

	public AnimationCurve xOffset;

	public AnimationCurve yOffset;

	private Vector3 pos;

	private int xOffsetKeysLength = -1;

	private int yOffsetKeysLength = -1;

	public override void moveToTime(float time)
	{
		// In edit mode the key counts are re-read on every call, so curve edits show at once.
		if (!Application.isPlaying)
		{
			CacheKeysLength();
		}
		if (xOffsetKeysLength == -1)
		{
			CacheKeysLength();
			// The position is captured once, so later outside moves of z or of an un-animated axis
			// are overwritten by this stored value.
			pos = targetTransform.localPosition;
		}
		if (xOffsetKeysLength > 1)
		{
			pos.x = xOffset.Evaluate(time);
		}
		if (yOffsetKeysLength > 1)
		{
			pos.y = yOffset.Evaluate(time);
		}
		targetTransform.localPosition = pos;
	}

	public void CacheKeysLength()
	{
		xOffsetKeysLength = xOffset.keys.Length;
		yOffsetKeysLength = yOffset.keys.Length;
	}
}
