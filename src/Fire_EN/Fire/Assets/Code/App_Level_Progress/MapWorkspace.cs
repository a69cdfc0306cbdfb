using UnityEngine;

// this class lays out the map sections at runtime
public sealed class MapWorkspace : MonoBehaviour {
	#region member variables
	public GameObject levelButtonPrefab;
	public GameObject narrativeButtonPrefab;
	public GameObject mapChestButtonPrefab;
	public GameObject eventMapChestButtonPrefab;

	public bool isEventWorkspace;
	#endregion

	#region public methods
	// this is called by the bootstrap and when the maps are dirty (like unlocking bonus levels)
	public void placeMaps() {
		// Children are chained in hierarchy order. The first child keeps its position, and each
		// later child is snapped to the right of the one before it. Every child must carry a
		// MapSection.
		if (!isEventWorkspace) {
			// layout the main map first
			MapSection previousMainMap = null;
			foreach (Transform t in transform) {
				var map = t.GetComponent<MapSection>();
				if (previousMainMap != null) {
					map.moveToTheRightOf(previousMainMap);
				}
				previousMainMap = map;
			}
		} else {
			MDebug.LogWarning("[MapWorkspace] map workspace placeMaps feature not enabled for event workspace!");
		}
	}
	#endregion
}
