/*
 * Shows a panel with a localized message and an optional item icon, which closes on a tap after a
 * short delay and logs tutorial start and completion analytics. showRedeemPanel packs the content
 * key, the completion callback and the item id "none" into a dictionary for MenuController.showUI,
 * and setPanelContext reads those same three keys. panelDidMoveOut runs the completion once the
 * panel has left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class SupportRedeemPanel : MonoBehaviour
{
	public float delayUntilTappable = 0.8f;

	private string currentTutorial;

	private float timeWhenPanelMovedIn;

	public Text content;

	public Text itemName;

	public GameObject tuteIcons;

	public GameObject bombIcon;

	public TapToContinue tapToContinue;

	private bool debounce;

	private Action completion;

	public static void showRedeemPanel(string contentKey, Action completion = null)
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["action"] = completion;
		dictionary["key"] = contentKey;
		dictionary["item"] = "none";
		MenuController.showUI("SupportRedeemPanel", dictionary);
	}

	public void setPanelContext(object context)
	{
		// Reads "action", "key" and "item" by indexer, so the context must be a dictionary
		// containing all three.
		Dictionary<string, object> dictionary = context as Dictionary<string, object>;
		completion = (dictionary["action"] as Action);
		content.text = LocalizationController.stringForKey(dictionary["key"] as string);
		tapToContinue.setVisible(true);
		string text = dictionary["item"] as string;
		// "lootpickup_bomb" shows the separate bomb icon and hides the tutorial icon group; any
		// other id shows the group instead.
		bombIcon.SetActive(text == "lootpickup_bomb");
		tuteIcons.gameObject.SetActive(text != "lootpickup_bomb");
		itemName.text = LocalizationController.stringForKey(text);
		if (text == "none")
		{
			itemName.text = string.Empty;
		}
		activateItem(text);
		if (dictionary.ContainsKey("key"))
		{
			currentTutorial = (dictionary["key"] as string);
		}
	}

	/// <summary>
	/// Matches child names against the item id without regard to case and hides every other child,
	/// so "none" hides them all unless a child is named "none".
	/// </summary>
	private void activateItem(string itemID)
	{
		string itemName = itemID.ToLower();
		for (int i = 0; i < tuteIcons.transform.childCount; i++)
		{
			Transform child = tuteIcons.transform.GetChild(i);
			child.gameObject.SetActive((child.name.ToLower() == itemName));
		}
	}

	public void panelWillMoveIn()
	{
		debounce = false;
	}

	public void panelDidMoveIn()
	{
		timeWhenPanelMovedIn = Time.time;
		PiffleAnalyticsController.instance.logEventTutorialStart(currentTutorial);
	}

	/// <summary>
	/// Ignores taps within delayUntilTappable seconds of move-in, which is 0.8 by default. debounce
	/// lets only one tap pop the panel until panelWillMoveIn clears it, and clearing
	/// currentTutorial makes the completion event log only once.
	/// </summary>
	public void panelDidTap()
	{
		if (Time.time - timeWhenPanelMovedIn < delayUntilTappable || debounce)
		{
			return;
		}
		debounce = true;
		MenuController.popUI();
		if (!(currentTutorial == string.Empty))
		{
			PiffleAnalyticsController.instance.logEventTutorialComplete(currentTutorial, Time.time - timeWhenPanelMovedIn);
			currentTutorial = string.Empty;
		}
	}

	/// <summary>
	/// Uses the same tap delay but not debounce. It also dismisses the finger pointer and posts
	/// "LoadoutCountDidChange".
	/// </summary>
	private void buttonDidPress()
	{
		if (!(Time.time - timeWhenPanelMovedIn < delayUntilTappable))
		{
			FingerPointer fingerPointer = UnityEngine.Object.FindObjectOfType<FingerPointer>();
			fingerPointer.goAway();
			MenuController.popUI();
			if (currentTutorial != string.Empty)
			{
				PiffleAnalyticsController.instance.logEventTutorialComplete(currentTutorial, Time.time - timeWhenPanelMovedIn);
				currentTutorial = string.Empty;
			}
			NotificationServer.instance.postNotification("LoadoutCountDidChange");
		}
	}

	public void panelDidMoveOut()
	{
		if (completion != null)
		{
			completion();
		}
	}
}
