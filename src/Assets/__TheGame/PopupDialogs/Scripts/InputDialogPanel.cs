/*
 * Shows a text-entry dialog. The static entry point packs the prompt, both button labels and two
 * callbacks into a keyed dictionary and asks MenuController to show "InputDialog". setPanelContext
 * reads those same keys back. Each button runs its callback, the yes button passing the typed
 * text, and then closes the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public sealed class InputDialogPanel : MonoBehaviour
{
	public Text content;
	public Text yesButtonLabel;
	public Text noButtonLabel;

	public InputField inputField;

	private Action<string> completionAction;
	private Action failAction;

	public static void showInputDialog(string content, string yesButton, string noButton, Action<string> successAction, Action cancelAction)
	{
		Dictionary<string, object> context = new Dictionary<string, object>();
		context["content"] = content;
		context["yesButton"] = yesButton;
		context["noButton"] = noButton;
		context["successAction"] = successAction;
		context["cancelAction"] = cancelAction;
		MenuController.showUI("InputDialog", context);
	}

	/// <summary>
	/// The context must be a Dictionary&lt;string, object&gt; holding all five keys; a missing key
	/// makes the indexer throw.
	/// </summary>
	public void setPanelContext(System.Object context)
	{
		Dictionary<string, object> data = context as Dictionary<string, object>;
		content.text = data["content"] as string;
		yesButtonLabel.text = data["yesButton"] as string;
		noButtonLabel.text = data["noButton"] as string;
		// Clears text left from an earlier showing, so the yes callback never receives stale
		// input.
		inputField.text = string.Empty;
		completionAction = data["successAction"] as Action<string>;
		failAction = data["cancelAction"] as Action;
	}

	public void yesWasPressed()
	{
		if (completionAction != null) {
			completionAction(inputField.text);
		}
		LevelEditorCloseButton.close();
	}

	public void cancelWasPressed()
	{
		if (failAction != null) {
			failAction();
		}
		LevelEditorCloseButton.close();
	}
}
