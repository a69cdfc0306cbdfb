/*
 * Sets a uniform scale taken from scaleCurve at the given time.
 */
using UnityEngine;

public sealed class SimpleAnimationScale : SimpleAnimation
{
	public Transform targetTransform;

	public AnimationCurve scaleCurve;

	private int scaleKeysLength = -1;

	public override void moveToTime(float time)
	{
		// Outside play mode, the key count is re-read on every call; in play mode it is cached
		// once.
		if (!Application.isPlaying || scaleKeysLength == -1)
		{
			CacheKeysLength();
		}
		if (targetTransform == null || scaleKeysLength < 1)
		{
			return;
		}
		float scale = scaleCurve.Evaluate(time);
		targetTransform.localScale = new Vector3(scale, scale, scale);
	}

	public void CacheKeysLength()
	{
		scaleKeysLength = scaleCurve != null ? scaleCurve.keys.Length : 0;
	}
}
