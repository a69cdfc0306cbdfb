using UnityEngine;
using UnityEngine.SceneManagement;
#if UNITY_IOS
#endif

public sealed class MenuGoBack : MonoBehaviour {
	public void goBackWasPressed() {
		SoundController.playSoundEvent("UI_Button_Press_Close");
		MenuController.clearToMain();
	}

	public void goBackNoAd() {
		// assumes not showing an ad
		SoundController.playSoundEvent("UI_Button_Press_Close");
		MenuController.clearToMain();
	}

	public void closeButtonWasPressed() {
		SingletonMono<CloseButton>.instance.closeButtonWasPressed();
	}
}
