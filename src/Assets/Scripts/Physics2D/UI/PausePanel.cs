/*
 * Pauses gameplay when the panel first moves in and resumes it on resume or exit. It also offers a
 * control-style switch. hasBeenPaused keeps a repeated move-in from pausing again or changing the
 * buttons.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public sealed class PausePanel : MonoBehaviour
{
	public GameObject backToMainButton;

	public Button panelBackgroundButton;

	public Button controlButton;

	public Text controlLabel;

	private bool hasBeenPaused;

	public void panelWillMoveIn()
	{
		this.updateControlButton();
		if (this.hasBeenPaused)
		{
			return;
		}
		// The background button stays off until the move-in finishes, so a tap during the
		// animation cannot close the panel.
		this.panelBackgroundButton.enabled = false;
		this.pause(true);
		bool active = GameStateController.itemIsUnlocked(GameStateLocks.firstLevelTutorialComplete);
		// The main-menu button is shown only after the first-level tutorial is unlocked.
		this.backToMainButton.SetActive(active);
	}

	public void panelDidMoveIn()
	{
		this.panelBackgroundButton.enabled = true;
	}

	private void pause(bool isPaused)
	{
		this.hasBeenPaused = isPaused;
		SingletonMono<PlaytimeOverseer>.instance.pauseGamePlay(isPaused);
	}

	public void resumeButtonWasPressed()
	{
		this.pause(false);
		SingletonMono<CloseButton>.instance.closeButtonWasPressed();
	}

	public void mainMenuButtonWasPressed()
	{
		// Exiting runs only when the player confirms, and cancelling does nothing. The prompt text
		// depends on whether this is a three-stage event level or the player has infinite lives.
		Action action = delegate()
		{
			this.pause(false);
			SingletonMono<PlaytimeOverseer>.instance.forceLevelEnd();
		};
		Action action2 = delegate()
		{
		};
		if (SingletonMono<PlaytimeOverseer>.instance.isPlayingThreeStageEventLevel())
		{
			AreYouSurePopup.showAreYouSure("exit_session_three_stage_event_are_you_sure", null, null, null, action, action2);
		}
		else if (SingletonMono<LifeController>.instance.hasInfiniteLives())
		{
			AreYouSurePopup.showAreYouSure("exit_session_infinite_are_you_sure", null, null, null, action, action2);
		}
		else
		{
			AreYouSurePopup.showAreYouSure("exit_session_are_you_sure", null, null, null, action, action2);
		}
	}

	public void controlButtonWasPressed()
	{
		// The control style is a shared static flag, so it affects all input, not just this panel.
		DragInput.UseForwardControlStyle = !DragInput.UseForwardControlStyle;
		this.updateControlButton();
		PiffleAnalyticsController.instance.logNonCriticalEvent("OPTIONS_CONTROL");
	}

	private void updateControlButton()
	{
		// The button is shown only when the environment key is set, and defaults to hidden.
		this.controlButton.gameObject.SetActive(EnvironmentController.boolForKey("enable aiming style changing", false));
		if (DragInput.UseForwardControlStyle)
		{
			this.controlLabel.text = LocalizationController.stringForKey("menu_forward_control");
		}
		else
		{
			this.controlLabel.text = LocalizationController.stringForKey("menu_reverse_control");
		}
	}
}
