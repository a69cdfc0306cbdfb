using UnityEngine;
using UnityEngine.SceneManagement;
#if UNITY_IOS
#endif

public sealed class MenuFakeInterstitial : MonoBehaviour {
	public void wasPressed() {
		AdNetworkController.instance.interstitialDidComplete(true);
	}
}
