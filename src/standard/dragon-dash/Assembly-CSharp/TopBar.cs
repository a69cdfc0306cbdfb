/*
 * Static switches for the singleton top bar that show or hide the pause button, the score counter,
 * the backdrop and the navigation buttons, and enable or disable the pause button. Each one does
 * nothing while the singleton or its target is missing. Navigation visibility is tracked in
 * navIsShowing, so repeated requests are ignored, and it animates through navAnimator when one is
 * set.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class TopBar : SingletonMono<TopBar>
{
	public ScoreCounter scoreCounter;

	public Button pauseButton;

	public GameObject barBackdropMenu;

	public GameObject navButtons;

	public SimpleAnimator navAnimator;

	/// <summary>
	/// Starts false, so a first request to hide the navigation returns early even if the buttons
	/// are active in the scene.
	/// </summary>
	private bool navIsShowing;

	public static void setPauseInteractiveState(bool isInteractive)
	{
		TopBar instance = SingletonMono<TopBar>.instance;
		if (instance == null || instance.pauseButton == null)
		{
			return;
		}
		instance.pauseButton.interactable = isInteractive;
	}

	public static void showPause(bool isVisible)
	{
		TopBar instance = SingletonMono<TopBar>.instance;
		if (instance == null || instance.pauseButton == null)
		{
			return;
		}
		instance.pauseButton.gameObject.SetActive(isVisible);
	}

	public static void showScore(bool isVisible)
	{
		TopBar instance = SingletonMono<TopBar>.instance;
		if (instance == null || instance.scoreCounter == null)
		{
			return;
		}
		instance.scoreCounter.gameObject.SetActive(isVisible);
	}

	public static void showBarBackdropMenu(bool isVisible)
	{
		TopBar instance = SingletonMono<TopBar>.instance;
		if (instance == null || instance.barBackdropMenu == null)
		{
			return;
		}
		instance.barBackdropMenu.SetActive(isVisible);
	}

	public static void showNavButtons(bool isVisible)
	{
		TopBar instance = SingletonMono<TopBar>.instance;
		if (instance == null || instance.navIsShowing == isVisible)
		{
			return;
		}
		// The flag is updated before the animation runs, so the reverse callback below can see a
		// later show request.
		instance.navIsShowing = isVisible;
		if (instance.navAnimator != null)
		{
			if (isVisible)
			{
				if (instance.navButtons != null)
				{
					// The buttons are activated before the forward animation so the animation
					// plays on visible objects.
					instance.navButtons.SetActive(true);
				}
				instance.navAnimator.goForward(null);
			}
			else
			{
				// The reverse animation can finish after a new show request. The callback checks
				// navIsShowing so it doesn't deactivate buttons that should now be visible.
				instance.navAnimator.goReverse(() =>
				{
					if (instance.navButtons != null && !instance.navIsShowing)
					{
						instance.navButtons.SetActive(false);
					}
				});
			}
		}
		else if (instance.navButtons != null)
		{
			// With no animator, visibility switches at once.
			instance.navButtons.SetActive(isVisible);
		}
	}
}
