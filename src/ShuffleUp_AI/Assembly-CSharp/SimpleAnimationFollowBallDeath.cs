/*
 * Sets a transform's local x from AnimationHelper.lerpNoClamp between 0 and a random endPoint,
 * scaled by the x curve. Local y is taken directly from the y curve; each axis applies only when
 * its curve has at least two keys.
 */
using UnityEngine;

public sealed class SimpleAnimationFollowBallDeath : SimpleAnimation
{
	public Transform targetTransform;

	public AnimationCurve xOffset;

	public float endPointA;

	public float endPointB;

	private float endPoint;

	public AnimationCurve yOffset;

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
		}
		Vector3 localPosition = targetTransform.localPosition;
		if (xOffsetKeysLength > 1)
		{
			localPosition.x = AnimationHelper.lerpNoClamp(0f, endPoint, xOffset.Evaluate(time));
		}
		if (yOffsetKeysLength > 1)
		{
			localPosition.y = yOffset.Evaluate(time);
		}
		targetTransform.localPosition = localPosition;
	}

	public void SetUpEndPoint()
	{
		// Picks the endpoint for one playback; until this is called, endPoint is 0.
		endPoint = Random.Range(endPointA, endPointB);
	}

	public void CacheKeysLength()
	{
		xOffsetKeysLength = xOffset.keys.Length;
		yOffsetKeysLength = yOffset.keys.Length;
	}
}
