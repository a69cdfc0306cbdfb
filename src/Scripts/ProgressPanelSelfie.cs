/*
 * Shows one world's selfie image and localized title, covered while the world is not completed.
 * theWorld must be set before updateDisplay is called.
 */
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

public sealed class ProgressPanelSelfie : MonoBehaviour
{
	public SVGImage selfieImage;
	public Text worldLabel;
	public GameObject lockedCover;

	public WorldMeta theWorld;

	public void updateDisplay()
	{
		if (theWorld == null)
		{
			MDebug.LogOrange("[ProgressPanelSelfie] no world to show on " + name);
			return;
		}

		bool earned = SingletonMono<LevelController>.instance.worldIsCompleted(theWorld.worldID);
		worldLabel.text = theWorld.localizedTitle();
		selfieImage.vectorGraphics = SvgLibrary.svgWithName(theWorld.selfieSvgName);
		lockedCover.SetActive(!earned);
	}
}
