/*
 * Tints an SVGImage between two colours by the curve value at the given time. A curve with fewer
 * than two keys leaves the colour untouched; the key count is cached once.
 */
using SVGImporter;
using UnityEngine;

public sealed class SimpleAnimationColorLerp : SimpleAnimation
{
	public SVGImage targetImage;

	public AnimationCurve lerpCurve;

	public Color color01;

	public Color color02;

	private int lerpCurveKeysLength = -1;

	public override void moveToTime(float time)
	{
		if (lerpCurveKeysLength == -1)
		{
			CacheKeysLength();
		}
		if (targetImage == null)
		{
			return;
		}
		if (lerpCurveKeysLength > 1)
		{
			// Color.Lerp clamps its third argument, so curve values outside 0–1 hold at color01 or
			// color02.
			targetImage.color = Color.Lerp(color01, color02, lerpCurve.Evaluate(time));
		}
	}

	public void CacheKeysLength()
	{
		lerpCurveKeysLength = lerpCurve.keys.Length;
	}
}
