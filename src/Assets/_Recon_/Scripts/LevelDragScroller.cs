/*
 * Horizontal scroller that lays out one tiny display per level of a map, taken from a pool, and
 * draws their previews lazily. showLevelMap only assigns level ids. A short countdown after
 * showing or dragging triggers a scan that queues displays which are on screen and still need
 * generation, and Update generates at most one queued display per frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

sealed public class LevelDragScroller : MonoBehaviour {
	public ScrollRect visibleRect;
	public RectTransform contentRect;
	public HorizontalLayoutGroup scrollLayout;

	/// <summary>
	/// Created on the first showLevelMap call with room for 250 displays, and reset on each later
	/// call so the displays are reused.
	/// </summary>
	TypedObjectPool<LevelEditorTinyLevelDisplay> displayPool;
	public LevelEditorTinyLevelDisplay displayTemplate;
	float checkCountdown = 1.0f;
	bool shouldCheck = false;
	Camera theCam;
	Queue<LevelEditorTinyLevelDisplay> generateQueue = new Queue<LevelEditorTinyLevelDisplay>();


	public void levelWithIDDidUpdate(string levelID) {
		int count = displayPool.Count;
		for (int i = 0; i < count; i++) {
			displayPool[i].levelWithIDDidUpdate(levelID);
		}
	}

	public void showLevelMap(string mapID) {

		if (displayPool == null) {
			displayPool = new TypedObjectPool<LevelEditorTinyLevelDisplay>(displayTemplate, 250);
		}
		displayPool.reset();

		
		Vector2 size = displayPool.template().GetComponent<RectTransform>().rect.size;
		float singleWidth = size.x + scrollLayout.spacing;
		// The width starts with one extra slot. For example, 10 levels with a 100-wide display and
		// spacing of 10 give 11 * 110 = 1210.
		float count = singleWidth;

		int highest = SingletonMono<LevelController>.instance.highestAvailableLevel(mapID);
		for (int i = 1; i <= highest; i++) {
			var display = displayPool.nextItem();
			string levelID = LevelMeta.compoundLevelID(i, null, mapID);
			display.setLevel(levelID, true);
			display.transform.SetAsLastSibling();

			count += singleWidth;
		}
		contentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, count);

		var pos = contentRect.position;
		pos.x = count/2;
		contentRect.position = pos;

		// Schedules the on-screen scan shortly after layout instead of scanning in the same frame.
		checkCountdown = 0.05f;
		shouldCheck = true;
	}

	/// <summary>
	/// Each drag change restarts the 0.1 second countdown, so the scan runs only once dragging
	/// pauses.
	/// </summary>
	public void dragDidChange(Vector2 thing) {
		shouldCheck = true;
		checkCountdown = 0.1f;
	}

	/// <summary>
	/// The snapshot camera is looked up once and cached for the on-screen tests.
	/// </summary>
	public void checkDisplayDrag() {
		if (theCam == null) {
			theCam = LevelEditorController.snapCam();
		}
		int count = displayPool.Count;
		for (int i = 0; i < count; i++) {
			if (displayPool[i].needsGeneration && displayPool[i].isOnScreen(theCam)) {
				generateQueue.Enqueue(displayPool[i]);
			}
		}
	}

	/// <summary>
	/// Only one display is generated per frame, which spreads the generation cost over several
	/// frames.
	/// </summary>
	public void Update() {
		if (generateQueue.Count > 0) {
			generateQueue.Dequeue().generateLevelDisplay();
		}
		if (shouldCheck) {
			checkCountdown -= Time.deltaTime;
			if (checkCountdown <= 0) {
				checkDisplayDrag();
				shouldCheck = false;
			}
		}
	}
}
