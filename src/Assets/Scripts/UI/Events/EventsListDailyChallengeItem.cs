/*
 * Keeps a daily challenge entry in sync once a second while enabled. A coroutine checks whether
 * today's challenge is complete, switches the entry between its playable and waiting looks, and
 * refreshes the end-of-day countdown. Disabling stops the loop.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using SVGImporter;

public sealed class EventsListDailyChallengeItem : MonoBehaviour
{
	[Header("Timer")]
	public Text nextDayTimerText;
	public Text finishesInLabelText;
	public LayoutElement timerFrameLayoutElement;
	public float frameAloneHeight;
	public float frameSharedHeight;


	[Header("Buttons")]
	public GameObject playButton;

	[Header("Preview Image")]
	public SVGImage previewImage;
	public Material comingSoonMaterial;

	[Header("Callout")]
	public GameObject playNowCallout;

	private void OnEnable()
	{
		StartCoroutine(updateDisplay());
	}

	private void OnDisable()
	{
		StopAllCoroutines();
	}

	public void playDailyChallengeButtonWasPressed()
	{
		EventsController.instance.showDailyChallengeEvent();
	}

	private IEnumerator updateDisplay()
	{
		WaitForSeconds wait = new WaitForSeconds(1f);
		while (true)
		{
			if (TimeController.isTodaysDailyChallengeComplete())
			{
				setActiveState(false);
			}
			else
			{
				setActiveState(true);
			}

			nextDayTimerText.text = TimeController.instance.timeTillEndOfDayString();

			yield return wait;
		}
	}

	private void setActiveState(bool isActive)
	{
		finishesInLabelText.text = LocalizationController.stringForKey(isActive ? "events_finishes_in" : "events_starts_in");
		// A null material returns the image to its default rendering, while the coming-soon
		// material marks the waiting state.
		previewImage.material = isActive ? null : comingSoonMaterial;
		timerFrameLayoutElement.preferredHeight = isActive ? frameSharedHeight : frameAloneHeight;
		playButton.SetActive(isActive);
		playNowCallout.SetActive(isActive);
	}
}
