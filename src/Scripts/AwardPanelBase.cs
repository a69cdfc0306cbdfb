/*
 * Base award panel whose methods run through a show-and-close cycle. setPanelContext reads the
 * completion action, the amount and an optional localized banner from a dictionary. The move-in
 * methods animate the panel and allow closing only after the forward animation ends. A tap while
 * the panel is closable reverses the animation and pops the UI. After move-out, the completion
 * runs on a later frame and the award loop sound stops.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AwardPanelBase : MonoBehaviour 
{
	public SimpleAnimator moveInAnimation;
	public Text bannerLabel;
	protected System.Action completion;
	protected bool canClose;
	protected int amount;

	public virtual void setPanelContext(object context)
	{
		Dictionary<string, object> dict = context as Dictionary<string, object>;
		this.completion = dict ["action"] as System.Action;

		amount = 0;
		if (bannerLabel != null)
		{
			// The amount is read only when a banner label exists; otherwise it stays 0, which also
			// selects the smallest appear sound.
			amount = (int)dict ["amount"];
			string bannerLocKey = dict.ContainsKey ("bannerLocKey") ? dict ["bannerLocKey"] as string : null;
			if (string.IsNullOrEmpty (bannerLocKey))
			{
				bannerLabel.text = amount.ToString();	
			}
			else
			{
				// The amount is placed into the localized text wherever the <1> placeholder
				// appears.
				bannerLabel.text = LocalizationController.stringForKey(bannerLocKey).Replace("<1>", amount.ToString());
			}
		}
	}

	public virtual void panelWillMoveIn()
	{
		moveInAnimation.moveToFront();
		canClose = false;

		Button button = this.GetComponent<Button>();
		if (button == null)
		{
			// All award panels should have a button to close, if this wasnt clickable,
			// players might get confused
			MDebug.LogError("[AwardPanelBase] Could not find a Button component on GameObject named: " + this.gameObject.name, this.gameObject);
		}
		else
		{
			button.Select();
		}
	}

	public virtual void panelDidMoveIn()
	{
		moveInAnimation.goForward(delegate 
				                  {
					canClose = true;
				});
	}

	public virtual void panelDidMoveOut()
	{
		if (this.completion != null)
		{
			AnimationHelper.playOnNextFrame(SingletonMono<AnimationHelper>.instance, delegate 
					                                {
						completion();
					});
		}

		soundEventTrigger(false);
	}

	public virtual string panelName()
	{
		return string.Empty;
	}

	public virtual void panelDidTap()
	{
		if (!canClose)
		{
			return;
		}

		// Cleared before reversing so that repeated taps during the close animation cannot pop the
		// UI twice.
		canClose = false;
		moveInAnimation.goReverse(delegate 
		                          {
			MenuController.popUI();
		});
	}

	public void soundEventTrigger(bool forward)
	{
		if (forward)
		{
			if (amount >= 20)
			{
				SoundController.playSoundEvent("UI_Award_Panel_Appear_x20");
			}
			else if (amount >= 10)
			{
				SoundController.playSoundEvent("UI_Award_Panel_Appear_x10");
			}
			else
			{
				SoundController.playSoundEvent("UI_Award_Panel_Appear_x1");
			}

			SoundController.playLoopingEvent("UI_Award_Panel_Loop", "UI_Award_Panel_Loop");
		}
		else
		{
			SoundController.stopLoopingEvent("UI_Award_Panel_Loop");
		}
	}
	
}
