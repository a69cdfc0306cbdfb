/*
 * One gauge star that swaps between empty and filled art; FillStar acts only if not already
 * filled, applying the overlay material and the numbered star sound, while Reset restores both.
 */
using UnityEngine;
using UnityEngine.UI;
using SVGImporter;

public sealed class StarGaugeStar : MonoBehaviour
{
	public SVGImage star;
	public SVGAsset filledStar;
	public SVGAsset emptyStar;
	public Material defaultMat;
	public Material overlayMat;
	public AnimationCurve colourCurve;

	public void FillStar(int trackedStarCount)
	{
		if (star.vectorGraphics != filledStar)
		{
			star.material = overlayMat;
			star.vectorGraphics = filledStar;

			SoundController.playSoundEvent(string.Format("UI_LevelProgress_Star{0}", trackedStarCount));
		}
	}
	
	public void Reset()
	{
		star.vectorGraphics = emptyStar;
		star.material = defaultMat;
	}
}
