/*
 * Sets a CanvasGroup's alpha from a curve at each animation time. It skips curves with fewer than
 * two keys, and caches the key count on first use.
 */
using UnityEngine;

public sealed class SimpleAnimationCanvasGroupAlpha : SimpleAnimation
{
	public CanvasGroup canvasGroup;

	public AnimationCurve alpha;

	private int alphaKeysLength = -1;

	public override void moveToTime(float time)
	{
		if (alphaKeysLength == -1)
		{
			CacheKeysLength();
		}
		if (alphaKeysLength > 1)
		{
			canvasGroup.alpha = alpha.Evaluate(time);
		}
	}

	public void CacheKeysLength()
	{
		alphaKeysLength = alpha.keys.Length;
	}
}
