using UnityEngine;
using UnityEngine.SceneManagement;
#if UNITY_IOS
#endif

public sealed class MenuGoSideways : MonoBehaviour {
	public void showUIGroup(string groupName) {
		MenuController.showUI(groupName, null);
	}
}
