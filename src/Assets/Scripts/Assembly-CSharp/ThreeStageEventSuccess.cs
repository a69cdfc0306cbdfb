/*
 * Success panel: it shows the bar's state without animating, and on continue closes the event
 * passing true, where the cancel paths pass false.
 */
using UnityEngine;

public sealed class ThreeStageEventSuccess : MonoBehaviour
{
	public ThreeStageProgressBar progressBar;

	public void panelWillMoveIn()
	{
		progressBar.updateDisplay();
	}

	public void continueDidPress()
	{
		SingletonMono<EventsController>.instance.closeThreeStageEvent(true);
	}
}
