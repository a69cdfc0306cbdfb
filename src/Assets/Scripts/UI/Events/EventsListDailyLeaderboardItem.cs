/*
 * Refreshes a daily leaderboard entry once a second while enabled. When a previous seeded event
 * prize is waiting, it shows the prize text and chest image; otherwise it shows the satellite
 * image and the end-of-day countdown. The play-now callout appears only while today's seeded prize
 * is unfinished and no previous prize is waiting.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using SVGImporter;

public sealed class EventsListDailyLeaderboardItem : MonoBehaviour
{
	[Header("Timer")]
	public GameObject timerTextParent;
	public Text nextDayTimerText;
	public Text finishesInLabelText;

	[Header("Prize")]
	public GameObject prizeTextParent;

	[Header("Image display")]
	public SVGImage displayTarget;
	public SVGAsset satelliteSVG;
	public SVGAsset chestSVG;

	[Header("Callout")]
	public GameObject playNowCallout;

	private void OnEnable()
	{
		finishesInLabelText.text = LocalizationController.stringForKey("events_finishes_in");
		StartCoroutine(updateDisplay());
	}

	private void OnDisable()
	{
		StopAllCoroutines();
	}

	public void playDailyLeaderboardButtonWasPressed()
	{
		BottomBar.instance.animationProgressButton();
		MenuController.showUI("ProgressPanel", "leaderboards");
	}

	private IEnumerator updateDisplay()
	{
		WaitForSeconds wait = new WaitForSeconds(1f);
		while (true)
		{
			updatePlayNowCallout();
			updatePanelState();

			yield return wait;
		}
	}

	private void updatePanelState()
	{
		bool showChest = EventsController.instance.isPreviousSeededEventPrizeAvailable();

		prizeTextParent.SetActive(showChest);
		timerTextParent.SetActive(!showChest);
		SVGAsset target = showChest ? chestSVG : satelliteSVG;
		// The graphic is assigned only when it changes, rather than on every one-second tick.
		if (displayTarget.vectorGraphics != target)
		{
			displayTarget.vectorGraphics = target;
		}

		if (!showChest)
		{
			nextDayTimerText.text = TimeController.instance.timeTillEndOfDayString();	
		}
		
	}

	private void updatePlayNowCallout()
	{
		bool isDailySeededActive = EventsController.instance.isTodaysSeededPrizeComplete() == true
			|| EventsController.instance.isPreviousSeededEventPrizeAvailable() == true;
		playNowCallout.SetActive(!isDailySeededActive);
	}
}
