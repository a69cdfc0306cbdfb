/*
 * Shows swapSVGImage on an SVGImage from swapTime onward and defaultSVGImage before it; with
 * swapTime 0.3, it swaps at time 0.3.
 */
using SVGImporter;
using UnityEngine;

public sealed class SimpleAnimationSVGUISwap : SimpleAnimation
{
	public SVGImage targetImage;

	public SVGAsset defaultSVGImage;

	public SVGAsset swapSVGImage;

	public float swapTime;

	public override void moveToTime(float time)
	{
		if (targetImage == null)
		{
			return;
		}
		targetImage.vectorGraphics = time >= swapTime ? swapSVGImage : defaultSVGImage;
	}
}
