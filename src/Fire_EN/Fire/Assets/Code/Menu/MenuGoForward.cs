/*
 * Opens a named UI group through MenuController without a completion callback.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public sealed class MenuGoForward : MonoBehaviour {
	public void showUIGroup(string groupName) {
		MenuController.showUI(groupName, null);
	}
}
