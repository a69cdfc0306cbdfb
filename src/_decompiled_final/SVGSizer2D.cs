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
		Vector3 eulerAngles = myTransform.eulerAngles;
		myTransform.eulerAngles = Vector3.zero;
		Vector3 one = Vector3.one;
		myTransform.localScale = one;
		Bounds bounds = theSVG.meshRenderer.bounds;
		float num = height / bounds.size.y;
		float num2 = width / bounds.size.x;
		if (preserveAspect)
		{
			if (bounds.size.x <= bounds.size.y)
			{
				one *= num;
			}
			else
			{
				one *= num2;
			}
		}
		else
		{
			one.x *= num2;
			one.y *= num;
		}
		myTransform.localScale = one;
		myTransform.eulerAngles = eulerAngles;
	}
}
