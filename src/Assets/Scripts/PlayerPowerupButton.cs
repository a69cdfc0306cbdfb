/*
 * Runs a powerup button that finds its PowerupMeta by id and then shows its icon, locked or
 * unlocked details and count. boot is guarded by didBoot, and it returns false without setting
 * that flag when the powerup is not found, so later calls try again. updateDisplay does nothing
 * until boot has found the powerup; after that it reruns on each LoadoutCountDidChange
 * notification and on each show(true). A press tries to use the powerup; if that fails, the buy
 * panel opens and a retry action is stored, which the next show(true) runs once and
 * panelWillMoveOut throws away. The observers added in boot are removed in OnDestroy.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using SVGImporter;

public sealed class PlayerPowerupButton : MonoBehaviour
{
	public string powerupId = "";
	public SVGImage icon = null;
	public Text countLabel = null;
	public Pulsate pulser = null;
	public GameObject plusIcon = null;

	public GameObject unlockedDetails = null;
	public GameObject lockedDetails = null;
	public Text lockedText = null;

	public PowerupMeta myPowerup{ get; private set; }

	/// <summary>
	/// -1 means no count has been seen yet, so the first updateDisplay call never plays the
	/// count-up animation.
	/// </summary>
	private int lastItemCount = -1;
	private bool didBoot = false;

	private Button myButton = null;

	/// <summary>
	/// Set when the buy panel opens; it calls tryActivatePowerup(true), whose flag stops a second
	/// failure from opening the panel again.
	/// </summary>
	private Action returnFromShopAction = null;

	public bool boot()
	{
		if(didBoot)
		{
			return true;
		}

		myPowerup = SingletonMono<PowerupController>.instance?.getPowerup(powerupId);

		// didBoot stays false here, so icon, text and observers are left unset and the next call
		// looks the powerup up again.
		if(myPowerup == null)
		{
			return false;
		}

		icon.vectorGraphics = myPowerup.buttonSvg;
		lockedText.text = LocalizationController.stringForKey("powerup_unlocks_at_level").Replace("<1>", myPowerup.levelUnlocked.ToString());

		if(countLabel == null)
		{
			countLabel = GetComponentInChildren<Text>();
		}

		if(pulser == null)
		{
			pulser = GetComponentInChildren <Pulsate>();
		}

		if(myButton == null)
		{
			myButton = GetComponent<Button>();
		}

		// These observers are added only once, because a second call stops at the didBoot check.
		NotificationServer.instance.addObserver(gameObject, "LoadoutCountDidChange", ()=>{updateDisplay();});
		NotificationServer.instance.addObserver(gameObject, "IsHiding", characterIsHiding);

		didBoot = true;

		return true;
	}

	void OnDestroy()
	{
		NotificationServer.instance.removeObserver(gameObject, "LoadoutCountDidChange");
		NotificationServer.instance.removeObserver(gameObject, "IsHiding");
	}

	#region panel will move handlers

	public void panelWillMoveIn()
	{
		boot();
		updateDisplay();
	}

	public void panelWillMoveOut()
	{
		returnFromShopAction = null;
	}

	public void show(bool isVisible)
	{
		gameObject.SetActive(isVisible);

		if(isVisible)
		{
			boot();
			updateDisplay();

			if(pulser != null)
			{
				pulser.stopAnimation();
			}

			if(returnFromShopAction != null)
			{
				// The field is cleared before the action runs, so a stored retry runs at most once
				// per shop visit.
				Action action = returnFromShopAction;
				returnFromShopAction = null;

				action();
			}
		}
	}
	#endregion

	public void updateDisplayForHighlight()
	{
		// Buttons that have already booted are left untouched here, including their interactable
		// state.
		if(didBoot == false)
		{
			boot();
			enableButton(true);
			updateDisplay();
		}
	}

	/// <summary>
	/// Pass in a bool to show whether you'd like these to be clickable
	/// </summary>
	/// <param name="doEnable">If set to <c>true</c> do enable.</param>
	public void enableButton(bool doEnable)
	{
		if(myButton == null)
		{
			myButton = GetComponent<Button>();
			if(myButton == null)
				return;
		}

		// The button is clickable only if doEnable is true, the powerup exists and is unlocked,
		// and PowerupController allows it; if any of these fails, it is disabled.
		myButton.interactable = doEnable && myPowerup != null && myPowerup.IsUnlocked && PowerupController.instance.isPowerupAllowed(myPowerup);
	}

	#region events

	public void powerupButtonWasPressed()
	{
		MenuController.instance.hideButtonMask();

		tryActivatePowerup(false);
	}
	#endregion

	#region private methods

	private void tryActivatePowerup(bool isReturningFromShop)
	{
		if(!PowerupController.instance.canActivatePowerups())
		{
			return;
		}

		// If usePowerup fails while returning from the shop, nothing happens, so a buyer who
		// leaves without buying is not sent back to the panel.
		if(PowerupController.instance.usePowerup(myPowerup))
		{
			BottomBar.bottomButtonWasPressed();
		}
		else if(!isReturningFromShop)
		{
			BuyPowerupPanel.showBuyPowerupPanel(myPowerup);
			returnFromShopAction = ()=>
			{
				tryActivatePowerup(true);
			};
		}
	}

	private void updateDisplay()
	{
		if(myPowerup == null)
		{
			return;
		}

		unlockedDetails.SetActive(myPowerup.IsUnlocked);
		lockedDetails.SetActive(!myPowerup.IsUnlocked);

		int myCount = myPowerup.currentCount;

		///Boing animation if the count goes up
		if(lastItemCount >= 0 && myCount > lastItemCount)
		{
			AnimationHelper.playAfterDelay(AnimationHelper.instance, 0.5f, ()=>
			{
				BoingPopper.boingPop(icon.GetComponent<RectTransform>());
				SoundController.playSoundEvent("UI_BoostPowerup_Given");
			});
		}
		lastItemCount = myCount;

		//On Bomb shuffle when not available "+" must be displayed
		if(plusIcon != null)
		{
			// The plus icon stands in for the count label only when the count is zero and a
			// plusIcon is assigned.
			if(myCount == 0)
			{
				plusIcon.SetActive(true);
				countLabel.gameObject.SetActive(false);
			}
			else
			{
				plusIcon.SetActive(false);
				countLabel.gameObject.SetActive(true);

				countLabel.text = "x"+myCount;
			}
		}
		else
		{
			countLabel.gameObject.SetActive(true);
			countLabel.text = "x"+myCount;
		}
	}
		

	private void characterIsHiding(object note)
	{
		if(pulser != null)
		{
			// The note must be a bool; any other payload makes this cast throw.
			bool isHiding = (bool)note;

			if(isHiding)
			{
				pulser.startAnimation();
			}
			else
			{
				pulser.stopAnimation();
			}
		}
	}
	#endregion
}
