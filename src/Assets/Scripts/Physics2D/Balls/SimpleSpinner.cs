/*
 * Spins its object about the z axis at speed degrees per second. svgRenderer finds an SVGRenderer
 * on this object or, failing that, on a child including inactive ones, and caches it once found;
 * while none is found, each call searches again.
 */
using SVGImporter;
using UnityEngine;

public sealed class SimpleSpinner : MonoBehaviour
{
	public float speed = 90f;

	private SVGRenderer mySVGRenderer;

	public SVGRenderer svgRenderer()
	{
		if (mySVGRenderer == null)
		{
			mySVGRenderer = GetComponent<SVGRenderer>();
			if (mySVGRenderer == null)
			{
				mySVGRenderer = GetComponentInChildren<SVGRenderer>(true);
			}
		}
		return mySVGRenderer;
	}

	private void Update()
	{
		if (speed == 0f)
		{
			return;
		}
		transform.Rotate(0f, 0f, speed * Time.deltaTime);
	}
}
