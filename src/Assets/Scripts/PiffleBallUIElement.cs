using UnityEngine;
using SVGImporter;

/// <summary>
/// These are simple ui elements that match the current ball in the barrel
/// </summary>
public sealed class PiffleBallUIElement : MonoBehaviour
{
	public SVGImage piffleBall = null;

	void OnEnable()
	{
		if(piffleBall == null)
		{
			piffleBall = GetComponent<SVGImage>();
		}

		if(piffleBall != null)
		{
			// Assigns null when no CraftingController instance exists yet.
			piffleBall.vectorGraphics = SingletonMono<CraftingController>.instance?.currentPiffleSVG();
		}
	}
}
