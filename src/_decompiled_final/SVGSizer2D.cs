/*
 * Scales an object so that its SVG mesh fits a target width and height in world units. resize
 * zeroes the rotation and sets the scale to one, so that the renderer bounds reflect the plain
 * mesh. It then derives the scale factors from those bounds, applies them, and restores the
 * original rotation.
 */
using SVGImporter;
using UnityEngine;

public sealed class SVGSizer2D : MonoBehaviour
{
	public bool preserveAspect = true;

	public SVGRenderer theSVG;

	public float width;

	public float height;

	private Transform myTransform;

	public void resize()
	{
		if (myTransform == null)
		{
			myTransform = base.transform;
		}
		if (theSVG == null)
		{
			theSVG = GetComponent<SVGRenderer>();
			if (theSVG == null)
			{
				return;
			}
		}
		// World-space bounds are axis aligned, so a rotated mesh would report larger bounds; this
		// is why the rotation is cleared while measuring.
		Vector3 eulerAngles = myTransform.eulerAngles;
		myTransform.eulerAngles = Vector3.zero;
		Vector3 scale = Vector3.one;
		myTransform.localScale = scale;
		Bounds bounds = theSVG.meshRenderer.bounds;
		float heightScale = height / bounds.size.y;
		float widthScale = width / bounds.size.x;
		if (preserveAspect)
		{
			// The longer side decides the scale. Tall or square meshes fit the height, and wide
			// ones fit the width; for example, bounds of 2×4 with a height of 8 give a uniform
			// scale of 2, which also scales z.
			if (bounds.size.x <= bounds.size.y)
			{
				scale *= heightScale;
			}
			else
			{
				scale *= widthScale;
			}
		}
		else
		{
			// Each axis is stretched on its own, and z stays at 1.
			scale.x *= widthScale;
			scale.y *= heightScale;
		}
		myTransform.localScale = scale;
		myTransform.eulerAngles = eulerAngles;
	}
}
