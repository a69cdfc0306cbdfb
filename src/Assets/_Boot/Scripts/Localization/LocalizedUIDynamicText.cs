/*
 * Fills the Text on its object with the localized string for key, swapping the placeholders <1>,
 * <2> and <3> for any replacements set, and applies the current language font. It refreshes on
 * enable, on the language update notification and whenever replacements change, and does nothing
 * until a language has been set or while key is empty. A missing string shows NOT FOUND: followed
 * by the key.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class LocalizedUIDynamicText : MonoBehaviour
{
	public string key;

	private Text myText;

	private string replacement1;

	private string replacement2;

	private string replacement3;

	private void Start()
	{
		NotificationServer.instance.addObserver(gameObject, "LanguageDidUpdateNotification", updateText);
	}

	private void OnEnable()
	{
		updateText();
	}

	private void OnDestroy()
	{
		NotificationServer.instance.removeObserver(gameObject, "LanguageDidUpdateNotification");
	}

	public void updateReplacements(string replacement1, string replacement2, string replacement3)
	{
		this.replacement1 = replacement1;
		this.replacement2 = replacement2;
		this.replacement3 = replacement3;
		updateText();
	}

	private void updateText()
	{
		if (LocalizationController.instance == null || !LocalizationController.instance.languageHasBeenSet || string.IsNullOrEmpty(key))
		{
			return;
		}
		if (myText == null)
		{
			myText = GetComponent<Text>();
			if (myText == null)
			{
				MDebug.LogError("[LocalizedUIDynamicText] No Text on '" + gameObject.name + "'");
				return;
			}
		}
		string content = LocalizationController.stringForKey(key);
		if (content == null)
		{
			myText.text = "NOT FOUND: " + key;
			return;
		}
		// A null replacement leaves its placeholder in the text, while an empty string removes it.
		if (replacement1 != null)
		{
			content = content.Replace("<1>", replacement1);
		}
		if (replacement2 != null)
		{
			content = content.Replace("<2>", replacement2);
		}
		if (replacement3 != null)
		{
			content = content.Replace("<3>", replacement3);
		}
		myText.text = content;
		Font font = LocalizationController.currentFont();
		if (font != null)
		{
			myText.font = font;
		}
	}
}
