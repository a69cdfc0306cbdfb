/*
 * Shows a short on-screen message through the scene's single ScreenClearMessage, hides it again
 * after showTime seconds, and recolours it by key. The static entry points look up the instance
 * and log an error if there is none. show sets the text, restarts the optional animator and
 * schedules hide through AnimationHelper; hide plays the animator in reverse before it deactivates
 * the label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class ScreenClearMessage : SingletonMono<ScreenClearMessage>
{
	/// <summary>
	/// Pairs a lookup key with a label colour; colorWithKey matches keys case-insensitively.
	/// </summary>
	[Serializable]
	public sealed class KeyedColor
	{
		public string key;

		public Color color = Color.white;
	}

	public Text messageLabel;

	public SimpleAnimator messageAnimator;

	public float showTime = 1.5f;

	public Color defaultColor = Color.white;

	public List<KeyedColor> colors = new List<KeyedColor>();

	public List<string> randomMessageKeys = new List<string>();

	private Coroutine hideRoutine;

	public static void setColorWithKey(string colorKey)
	{
		ScreenClearMessage message = SingletonMono<ScreenClearMessage>.instance;
		if (message == null)
		{
			MDebug.LogError("[ScreenClearMessage] There is no ScreenClearMessage in the scene");
			return;
		}
		message.applyColor(message.colorWithKey(colorKey));
	}

	public static void showClearMessage(string content, string score = null)
	{
		ScreenClearMessage message = SingletonMono<ScreenClearMessage>.instance;
		if (message == null)
		{
			MDebug.LogError("[ScreenClearMessage] There is no ScreenClearMessage in the scene");
			return;
		}
		// A null score appends nothing, and content and score are joined with no separator.
		message.show(content + (score ?? string.Empty));
	}

	public static void showRandomClearMessage(string content, string score)
	{
		ScreenClearMessage message = SingletonMono<ScreenClearMessage>.instance;
		if (message == null)
		{
			MDebug.LogError("[ScreenClearMessage] There is no ScreenClearMessage in the scene");
			return;
		}
		// With no random keys configured, the headline stays empty and only the content and score
		// are shown.
		string headline = string.Empty;
		if (message.randomMessageKeys.Count > 0)
		{
			string key = message.randomMessageKeys[UnityEngine.Random.Range(0, message.randomMessageKeys.Count)];
			headline = LocalizationController.stringForKey(key);
		}
		string text = headline + content;
		if (!string.IsNullOrEmpty(score))
		{
			// The score goes on its own line, and only when it is non-empty.
			text += "\n" + score;
		}
		message.show(text);
	}

	private Color colorWithKey(string colorKey)
	{
		for (int i = 0; i < colors.Count; i++)
		{
			if (colors[i] != null && string.Equals(colors[i].key, colorKey, StringComparison.OrdinalIgnoreCase))
			{
				return colors[i].color;
			}
		}
		// An unknown or null key falls back to defaultColor and logs a warning.
		MDebug.LogWarning("[ScreenClearMessage] No colour for key '" + colorKey + "', using the default");
		return defaultColor;
	}

	private void applyColor(Color color)
	{
		if (messageLabel != null)
		{
			messageLabel.color = color;
		}
	}

	private void show(string text)
	{
		if (messageLabel == null)
		{
			MDebug.LogError("[ScreenClearMessage] messageLabel is not set");
			return;
		}
		MDebug.Log("[ScreenClearMessage] " + text.Replace("\n", " ").Trim());
		messageLabel.text = text;
		messageLabel.gameObject.SetActive(true);
		// Cancelling the pending hide lets a new message run for the full showTime instead of
		// being hidden by the earlier timer.
		if (hideRoutine != null)
		{
			StopCoroutine(hideRoutine);
			hideRoutine = null;
		}
		if (messageAnimator != null)
		{
			messageAnimator.restartAnimation(true, null);
		}
		hideRoutine = AnimationHelper.playAfterDelay(this, showTime, hide);
	}

	private void hide()
	{
		hideRoutine = null;
		if (messageAnimator != null)
		{
			messageAnimator.goReverse(() =>
			{
				messageLabel.gameObject.SetActive(false);
			});
		}
		else
		{
			messageLabel.gameObject.SetActive(false);
		}
	}
}
