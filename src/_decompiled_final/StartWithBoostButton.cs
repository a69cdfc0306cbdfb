/*
 * Drives a boost toggle button. It shows how many of one boost type the player owns, toggles the
 * boost on or off when the count is above zero, and opens a purchase panel when the count is zero.
 * boostrap must run first, because boot fills myBoost and the child references that the other
 * methods use. When updateOnPanelReshow sees the count rise after a purchase panel opened from
 * this button, it presses the button again after a short delay, so the bought boost is toggled on.
 * Recommendation markers depend on two environment flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class StartWithBoostButton : MonoBehaviour
{
	public bool isToggledOn { get; private set; }

	public GameObject activationParent;

	public BoostType boostType;

	public SVGImporter.SVGImage icon;

	public Text countLabel;

	public GameObject toggledOnTick;

	public Pulsate pulser;

	public GameObject plusIcon;

	public GameObject glow;

	public AnimationCurveType toggleTickOnCurve;

	public AnimationCurveType toggleTickOffCurve;

	public AnimationCurveType iconPopCurve;

	public GameObject recommendedParent;

	public GameObject recommendedIconParent;

	public float toggleAnimationTime = 0.35f;

	private bool didBoot;

	private bool hasTriggeredAPurchasePanel;

	private Button myButton;

	/// <summary>
	/// -1 means no count has been recorded yet, so the first updateDisplay never treats the
	/// starting count as an increase.
	/// </summary>
	private int lastItemCount = -1;

	public BoostMeta myBoost { get; private set; }

	/// <summary>
	/// Runs once only because of didBoot. The child lookups fill only the references left unset in
	/// the inspector.
	/// </summary>
	private void boot()
	{
		if (didBoot)
		{
			return;
		}
		didBoot = true;
		this.myBoost = SingletonMono<PowerupController>.instance.boostWithType(boostType);
		icon.vectorGraphics = this.myBoost.buttonSvg;
		if (countLabel == null)
		{
			countLabel = GetComponentInChildren<Text>(true);
		}
		if (pulser == null)
		{
			pulser = GetComponentInChildren<Pulsate>(true);
		}
		if (myButton == null)
		{
			myButton = GetComponentInChildren<Button>(true);
		}
		if ((UnityEngine.Object)recommendedParent != null)
		{
			recommendedParent.SetActive(false);
		}
		if ((UnityEngine.Object)recommendedIconParent != null)
		{
			recommendedIconParent.SetActive(false);
		}
	}

	/// <summary>
	/// Does nothing unless "show boost recommendations" is on. When this boost is in the list,
	/// exactly one marker is shown, and the second flag chooses the icon form.
	/// </summary>
	public void setRecommended(List<BoostType> theTypes)
	{
		if (!EnvironmentController.boolForKey("show boost recommendations", false))
		{
			return;
		}
		if (theTypes.Contains(boostType))
		{
			bool showAsIcon = EnvironmentController.boolForKey("boost recommendations are icons", false);
			if ((UnityEngine.Object)recommendedParent != null)
			{
				recommendedParent.SetActive(!showAsIcon);
			}
			if ((UnityEngine.Object)recommendedIconParent != null)
			{
				recommendedIconParent.SetActive(showAsIcon);
			}
		}
		else
		{
			if ((UnityEngine.Object)recommendedParent != null)
			{
				recommendedParent.SetActive(false);
			}
			if ((UnityEngine.Object)recommendedIconParent != null)
			{
				recommendedIconParent.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Clearing the flag when the panel leaves stops a later count increase from toggling the boost
	/// on automatically.
	/// </summary>
	private void panelWillMoveOut()
	{
		hasTriggeredAPurchasePanel = false;
	}

	/// <summary>
	/// Returns whether the boost is unlocked. Recommendations are applied only when a level is
	/// passed and the boost is unlocked.
	/// </summary>
	public bool boostrap(LevelMeta theLevel = null)
	{
		boot();
		if (this.myBoost.IsUnlocked)
		{
			updateDisplay();
			if (theLevel != null)
			{
				setRecommended(SingletonMono<LevelController>.instance.levelBoostRecommendations(theLevel));
			}
		}
		else
		{
			hideDisplay();
		}
		return this.myBoost.IsUnlocked;
	}

	/// <summary>
	/// Passes false so the current toggle state survives the reshow, unlike boostrap, which resets
	/// the toggle to off.
	/// </summary>
	public void updateOnPanelReshow()
	{
		if (this.myBoost.IsUnlocked)
		{
			updateDisplay(false);
		}
		else
		{
			hideDisplay();
		}
	}

	private void updateDisplay(bool resetToggle = true)
	{
		activationParent.SetActive(true);
		myButton.interactable = true;
		int currentCount = this.myBoost.currentCount;
		// A rise since the last display, for example from 0 to 3 after buying, plays the given
		// sound and may press the button again.
		if (lastItemCount >= 0 && currentCount > lastItemCount)
		{
			checkToToggleOnAgain();
			SoundController.playSoundEvent("UI_BoostPowerup_Given");
		}
		lastItemCount = currentCount;
		// Without a plusIcon, the label always shows the count, including "x0", and setToggle
		// skips all toggle visuals.
		if ((UnityEngine.Object)plusIcon != null)
		{
			if (currentCount == 0)
			{
				plusIcon.SetActive(true);
				countLabel.gameObject.SetActive(false);
			}
			else
			{
				plusIcon.SetActive(false);
				countLabel.gameObject.SetActive(!isToggledOn);
				countLabel.text = "x" + currentCount;
				toggledOnTick.gameObject.SetActive(isToggledOn);
				if ((UnityEngine.Object)glow != null)
				{
					glow.gameObject.SetActive(isToggledOn);
				}
			}
		}
		else
		{
			countLabel.gameObject.SetActive(true);
			countLabel.text = "x" + currentCount;
		}
		if (resetToggle)
		{
			setToggle(false);
		}
	}

	/// <summary>
	/// The property changes even when no visuals follow. The tick animations run only when plusIcon
	/// exists and the count is above zero.
	/// </summary>
	private void setToggle(bool isToggledOn)
	{
		this.isToggledOn = isToggledOn;
		int currentCount = this.myBoost.currentCount;
		if ((UnityEngine.Object)plusIcon != null)
		{
			if (currentCount == 0)
			{
				plusIcon.SetActive(true);
				countLabel.gameObject.SetActive(false);
				toggledOnTick.gameObject.SetActive(false);
				if ((UnityEngine.Object)glow != null)
				{
					glow.gameObject.SetActive(false);
				}
				pulser.stopAnimation();
			}
			else
			{
				plusIcon.SetActive(false);
				if (isToggledOn)
				{
					animateTickOn();
				}
				else
				{
					animateTickOff(currentCount);
				}
			}
		}
	}

	/// <summary>
	/// The flag is cleared before scheduling, so each purchase leads to at most one automatic
	/// press, which comes 0.125 seconds later.
	/// </summary>
	private void checkToToggleOnAgain()
	{
		if (hasTriggeredAPurchasePanel && myBoost.currentCount > 0)
		{
			hasTriggeredAPurchasePanel = false;
			AnimationHelper.playAfterDelay(this, 0.125f, delegate
			{
				powerupButtonWasPressed();
			});
		}
	}

	private void animateTickOn()
	{
		toggledOnTick.gameObject.SetActive(true);
		if ((UnityEngine.Object)glow != null)
		{
			glow.gameObject.SetActive(true);
		}
		countLabel.gameObject.SetActive(false);
		AnimationHelper.lerpMe(this, toggleAnimationTime, delegate(float lerpValue)
		{
			Vector3 tickScale = Vector3.one;
			tickScale *= SingletonMono<AnimationHelper>.instance.curveWithType(toggleTickOnCurve).Evaluate(lerpValue);
			toggledOnTick.transform.localScale = tickScale;
			if ((UnityEngine.Object)glow != null)
			{
				glow.transform.localScale = tickScale;
			}
			Vector3 iconScale = Vector3.one;
			iconScale *= SingletonMono<AnimationHelper>.instance.curveWithType(iconPopCurve).Evaluate(lerpValue);
			icon.transform.localScale = iconScale;
		}, delegate
		{
			// Checked again at the end because the toggle may have been switched off while the
			// tick was animating.
			if (isToggledOn)
			{
				pulser.restartAnimation();
			}
			toggledOnTick.transform.localScale = Vector3.one;
			icon.transform.localScale = Vector3.one;
		});
	}

	/// <summary>
	/// Returns early when the tick is not visible, so turning off an untoggled button leaves the
	/// display alone. The tick shrinks over a quarter of toggleAnimationTime, and then the label
	/// shows the captured powerupCount.
	/// </summary>
	private void animateTickOff(int powerupCount)
	{
		if (!toggledOnTick.gameObject.activeInHierarchy)
		{
			return;
		}
		toggledOnTick.gameObject.SetActive(true);
		if ((UnityEngine.Object)glow != null)
		{
			glow.gameObject.SetActive(false);
		}
		countLabel.gameObject.SetActive(false);
		pulser.stopAnimation();
		icon.transform.localScale = Vector3.one;
		AnimationHelper.lerpMe(this, toggleAnimationTime * 0.25f, delegate(float lerpValue)
		{
			Vector3 tickScale = Vector3.one;
			tickScale *= SingletonMono<AnimationHelper>.instance.curveWithType(toggleTickOffCurve).Evaluate(lerpValue);
			toggledOnTick.transform.localScale = tickScale;
		}, delegate
		{
			countLabel.gameObject.SetActive(true);
			countLabel.text = "x" + powerupCount;
			toggledOnTick.transform.localScale = Vector3.zero;
			toggledOnTick.gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// Clears the toggle without any animation and hides the whole button.
	/// </summary>
	private void hideDisplay()
	{
		isToggledOn = false;
		activationParent.SetActive(false);
	}

	public void powerupButtonWasPressed()
	{
		// Before boot has run, myBoost is null, so the press is posted as a notification carrying
		// boostType instead.
		if (myBoost == null)
		{
			NotificationServer.instance.postNotification("PowerupButtonWasPressedNotification", boostType);
			return;
		}
		hasTriggeredAPurchasePanel = false;
		SingletonMono<MenuController>.instance.hideButtonMask();
		if (myBoost.currentCount > 0)
		{
			setToggle(!isToggledOn);
			return;
		}
		// Set so that a later count increase makes checkToToggleOnAgain press this button again.
		hasTriggeredAPurchasePanel = true;
		BuyPowerupPanel.showBuyBoostPanel(myBoost.boostType);
	}
}
