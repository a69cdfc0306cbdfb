/*
 * Close button that plays the close sound, clears menus to main, then posts CloseButtonWasPressed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public sealed class MenuCloseToMain : MonoBehaviour {
	public void closeWasPressed() {
		SoundController.playSoundEvent("UI_Button_Press_Close");

		MenuController.clearToMain();

		NotificationServer.instance.postNotification("CloseButtonWasPressed");
	}
}
