/*
 * Gives static access to one shared close button and a reference to the pause button, so back-key
 * and app-pause handling can press them without holding a reference. Each static call does nothing
 * while the singleton or its target object is missing. A panel can set closeButtonHandler to take
 * over the close action; while it is null, closing pops the current menu UI.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public sealed class CloseButton : SingletonMono<CloseButton>
{
	public GameObject closeButton;

	public GameObject pauseButton;

	public Action closeButtonHandler;

	public static void show(bool isShowing)
	{
		if (instance == null || instance.closeButton == null)
		{
			return;
		}
		instance.closeButton.SetActive(isShowing);
	}

	public static void shiftPositionInHierarchy()
	{
		if (instance == null || instance.closeButton == null)
		{
			return;
		}
		// The last sibling is drawn after the others under the same parent, which keeps the close
		// button above panels added later.
		instance.closeButton.transform.SetAsLastSibling();
	}

	public static bool canHandleBackButton()
	{
		if (instance == null || instance.closeButton == null || !instance.closeButton.activeInHierarchy)
		{
			return false;
		}
		// A close button with no Button component still counts as pressable, because only an
		// existing, non-interactable Button blocks it. The pause path below needs a Button.
		Button button = instance.closeButton.GetComponent<Button>();
		if (button != null && !button.interactable)
		{
			return false;
		}
		// A true result means the back key was used up by the close action.
		instance.closeButtonWasPressed();
		return true;
	}

	public static bool canHandlePauseButton()
	{
		if (instance == null || instance.pauseButton == null || !instance.pauseButton.activeInHierarchy)
		{
			return false;
		}
		Button button = instance.pauseButton.GetComponent<Button>();
		if (button == null || !button.interactable)
		{
			return false;
		}
		MDebug.Log("[CloseButton] pause button");
		button.onClick.Invoke();
		return true;
	}

	public static void androidAppPause()
	{
		// While the pause panel is already showing, pressing pause again is skipped.
		if (MenuController.panelIsShowing("PausePanel"))
		{
			return;
		}
		canHandlePauseButton();
	}

	public void closeButtonWasPressed()
	{
		SoundController.playSoundEvent("UI_Button_Press_Close");
		if (closeButtonHandler != null)
		{
			MDebug.Log("[CloseButton] close button: the panel's handler");
			closeButtonHandler();
			return;
		}
		MDebug.Log("[CloseButton] close button: popUI");
		MenuController.popUI();
	}
}
