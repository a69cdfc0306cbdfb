/*
 * Switches an SVGRenderer to swapSVGImage while swapCurve is above 0.5 at the current time, and to
 * defaultSVGImage otherwise, including when the curve has no keys.
 */
using SVGImporter;
using UnityEngine;

public sealed class SimpleAnimationSVGSwap : SimpleAnimation
{
	public SVGRenderer targetRenderer;

	public SVGAsset defaultSVGImage;

	public SVGAsset swapSVGImage;

	public AnimationCurve swapCurve;

	public override void moveToTime(float time)
	{
		if (targetRenderer == null)
		{
			return;
		}
		if (swapCurve != null && swapCurve.keys.Length > 0 && swapCurve.Evaluate(time) > 0.5f)
		{
			targetRenderer.vectorGraphics = swapSVGImage;
		}
		else
		{
			targetRenderer.vectorGraphics = defaultSVGImage;
		}
	}
}
