/*
 * Shows the character launcher's ball count and the current piffle icon, polling the count every
 * frame but rewriting the label only when the count changes.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class BallCountDisplay : MonoBehaviour
{
	public void boingPop()
	{
		popper.goForward();
	}

	private void OnEnable()
	{
		UpdatePiffleBallIcon();
		UpdateDisplay();
	}

	private void UpdatePiffleBallIcon()
	{
		ballIcon.vectorGraphics = SingletonMono<CraftingController>.instance.currentPiffleSVG();
	}

	private void Update()
	{
		UpdateDisplay();
	}

	private void UpdateDisplay()
	{
		// The first call only caches the launcher and shows 1; real counts are read from the next
		// frame, so a differing count appears one frame later.
		if (characterLauncher == null)
		{
			characterLauncher = SingletonMono<PlaytimeOverseer>.instance.characterBallLauncher;
			label.text = "1";
			lastBallCount = 1;
		}
		else
		{
			int ballCount = this.characterLauncher.currentBallCount();
			if (ballCount != this.lastBallCount)
			{
				label.text = ballCount.ToString();
				lastBallCount = ballCount;
			}
		}
	}

	public Text label;
	public SVGImporter.SVGImage ballIcon;
	private BallLauncher characterLauncher;
	public SimpleAnimator popper;
	private int lastBallCount = 1;
}
