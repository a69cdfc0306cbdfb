/*
 * Entry screen for a timed three-stage event. It shows the coin entry fee and a countdown
 * refreshed every second, and tries to spend the fee when buy is pressed. If the player is short
 * of coins, it opens the mini shop and stores a one-shot retry, which panelWillReShow runs when
 * the panel is shown again; the retry never opens the shop a second time. Paying pops this panel,
 * records the fee on the event and opens the event.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public sealed class ThreeStageEventBuyInPanel : MonoBehaviour
{
	public Text coinCost;

	public Text eventTitle;

	public Text finishesInTimerText;

	public ThreeStageProgressBar progressBar;

	private TimedEventMeta myEvent;

	private System.Action returnFromShopAction;

	public void setPanelContext(object context)
	{
		myEvent = (context as TimedEventMeta);
	}

	public void panelWillMoveIn()
	{
		int entryCoinCost = EnvironmentController.intForKey("three stage event entry coin cost");
		coinCost.text = entryCoinCost.ToString();
		StartCoroutine(updateDisplay());
		progressBar.updateDisplay(false, null, null);
	}

	public void panelWillReShow()
	{
		// The retry passes true, so a second failure stores nothing and the field ends up null.
		System.Action action = returnFromShopAction;
		if (action != null)
		{
			action();
			returnFromShopAction = null;
		}
	}

	public void panelWillMoveOut()
	{
		// Stops the countdown started in panelWillMoveIn and drops any pending retry, so leaving
		// the panel never leads to a later purchase.
		StopAllCoroutines();
		returnFromShopAction = null;
	}

	public void buyButtonWasPressed()
	{
		trySpendCoins();
	}

	private void trySpendCoins(bool isReturningFromShop = false)
	{
		int entryCoinCost = EnvironmentController.intForKey("three stage event entry coin cost");
		if (SingletonMono<PlaytimeOverseer>.instance.useCoins(entryCoinCost))
		{
			MenuController.popUI();
			myEvent.playerDidPayEntryFee();
			SingletonMono<EventsController>.instance.showThreeStageEvent(myEvent.eventId);
		}
		else if (!isReturningFromShop)
		{
			returnFromShopAction = delegate
			{
				trySpendCoins(true);
			};
			MiniShopPanel.showMiniShop();
		}
	}

	/// <summary>
	/// TotalHours lets countdowns longer than a day show as hours; for example, 1 day 2 h 5 min 9 s
	/// fills &lt;1&gt;, &lt;2&gt; and &lt;3&gt; with "26", "05" and "09". The loop runs until the
	/// coroutines are stopped.
	/// </summary>
	private IEnumerator updateDisplay()
	{
		WaitForSeconds wait = new WaitForSeconds(1f);
		while (true)
		{
			if (myEvent.isEventAvailableToPlay() && finishesInTimerText != null)
			{
				TimeSpan timeSpan = myEvent.timeTillEnd();
				finishesInTimerText.text = LocalizationController.stringForKey("events_timer_format").Replace("<1>", ((int)timeSpan.TotalHours).ToString("00")).Replace("<2>", timeSpan.Minutes.ToString("00"))
					.Replace("<3>", timeSpan.Seconds.ToString("00"));
			}
			yield return wait;
		}
	}
}
