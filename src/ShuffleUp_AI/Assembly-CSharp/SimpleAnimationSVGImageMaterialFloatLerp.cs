/*
 * Animates one float property of an SVGImage's material from lerpCurve.
 */
using SVGImporter;
using UnityEngine;

public sealed class SimpleAnimationSVGImageMaterialFloatLerp : SimpleAnimation
{
	public SVGImage theSVGImage;

	public string matVariable;

	public AnimationCurve lerpCurve;

	private Material animatedMaterial;

	private int matVariableID;

	public override void moveToTime(float time)
	{
		if (theSVGImage == null || theSVGImage.material == null || string.IsNullOrEmpty(matVariable))
		{
			return;
		}
		// The image's material is copied once and the copy is assigned back, so later calls
		// recognise their own copy; the property ID is resolved at the same time.
		if (theSVGImage.material != animatedMaterial)
		{
			animatedMaterial = new Material(theSVGImage.material);
			theSVGImage.material = animatedMaterial;
			matVariableID = Shader.PropertyToID(matVariable);
		}
		animatedMaterial.SetFloat(matVariableID, lerpCurve.Evaluate(time));
	}
}
