/*
 * Level-editor panel with two level-map scrollers side by side, each switched by its own dropdown
 * between the main map and the event maps. Tiny level displays are dragged onto one another. A
 * drop onto another map slot opens a popup offering replace, swap or add-as-revision, each
 * previewed with before and after displays. A drop among the level-select popup's four displays
 * (the base level and revisions a to c) swaps or copies at once, and each step is logged on
 * swapStack so that cancel can undo them in reverse. Each action reads its source and destination
 * from the LevelEditorTinyLevelDragIcon singleton and then calls its cleanup.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

sealed public class LevelDragMoverPanel : MonoBehaviour {
	public LevelDragScroller mainMapScroller;
	public LevelDragScroller secondaryMapScroller;
	/// <summary>
	/// A null value stands for the main map in the scroller and dropdown calls.
	/// </summary>
	string startMap;
	public Dropdown mainDropdown;
	public Dropdown secondaryDropdown;
	/// <summary>
	/// Set while code changes a dropdown's value, so the change callbacks return early and leave
	/// the maps alone.
	/// </summary>
	bool ignoreCallback = false;
	
	public GameObject dragCompletePopup;
	public LevelEditorTinyLevelDisplay replaceBeforeA;
	public LevelEditorTinyLevelDisplay replaceBeforeB;
	public LevelEditorTinyLevelDisplay replaceAfterA;
	public LevelEditorTinyLevelDisplay replaceAfterB;
	public Text replaceLabel;
	public LevelEditorTinyLevelDisplay swapBeforeA;
	public LevelEditorTinyLevelDisplay swapBeforeB;
	public LevelEditorTinyLevelDisplay swapAfterA;
	public LevelEditorTinyLevelDisplay swapAfterB;
	public Text swapLabel;
	public LevelEditorTinyLevelDisplay revBeforeA;
	public LevelEditorTinyLevelDisplay revBeforeB;
	public LevelEditorTinyLevelDisplay revAfterA;
	public LevelEditorTinyLevelDisplay revAfterB;
	public LevelEditorTinyLevelDisplay revAfterC;
	public Text revLabel;

	public GameObject levelSelectPopup;
	public LevelEditorTinyLevelDisplay level;
	public LevelEditorTinyLevelDisplay levelRevA;
	public LevelEditorTinyLevelDisplay levelRevB;
	public LevelEditorTinyLevelDisplay levelRevC;
	LevelEditorTinyLevelDisplay selectedLevel;
	public Text levelLabel;
	/// <summary>
	/// Dropdown options in the same order as the dropdowns show them, with "Main Map" at index 0.
	/// The callbacks use the dropdown value as an index into this list.
	/// </summary>
	List<string> eventIDList = new List<string>();
	/// <summary>
	/// Undo log for the level-select popup. Entries read "A&lt;-&gt;B" for a swap and "A--&gt;B"
	/// for a copy into B.
	/// </summary>
	Stack<string> swapStack = new Stack<string>();

	/// <summary>
	/// A context that is not a string, or any casing of "main map", leaves startMap null, which
	/// means the main map.
	/// </summary>
	public void setPanelContext(object context) {
		startMap = context as string;


		if (String.Equals(startMap, "main map", StringComparison.OrdinalIgnoreCase)) {
			startMap = null;
		}
	}

	/// <summary>
	/// The dropdowns are rebuilt first, which resets both to Main Map. Only after that are they
	/// moved to the starting event map, so that the rebuild does not undo the selection.
	/// </summary>
	public void panelWillMoveIn() {
		mainMapScroller.showLevelMap(startMap);
		secondaryMapScroller.showLevelMap(startMap);
		dragCompletePopup.SetActive(false);
		levelSelectPopup.SetActive(false);

		popuplateEventDropdowns();

		if (startMap != null) {
			setEventIDOnDropdown(startMap, mainDropdown);
			setEventIDOnDropdown(startMap, secondaryDropdown);
		}
		
	}

	/// <summary>
	/// The listeners are removed before the value is set and added back afterwards, so repeated
	/// rebuilds never stack duplicate listeners and the reset to Main Map does not reload the maps.
	/// </summary>
	void popuplateEventDropdowns() {
		MDebug.LogWhite("THIS IS HAPPENING");
		mainDropdown.ClearOptions();
		secondaryDropdown.ClearOptions();
		eventIDList.Clear();
		eventIDList.Add("Main Map");
		eventIDList.AddRange(SingletonMono<EventsController>.instance.allEventIdsForLevelConfig());
		mainDropdown.AddOptions(eventIDList);
		secondaryDropdown.AddOptions(eventIDList);

		mainDropdown.onValueChanged.RemoveAllListeners();
		secondaryDropdown.onValueChanged.RemoveAllListeners();

		setEventIDOnDropdown("Main Map", mainDropdown);
		setEventIDOnDropdown("Main Map", secondaryDropdown);

		mainDropdown.onValueChanged.AddListener(mainDropdownValueDidChangeCallback);
		secondaryDropdown.onValueChanged.AddListener(secondaryDropdownValueDidChangeCallback);

	}

	/// <summary>
	/// Both scrollers are told about the change, because the same level may be shown in either one.
	/// </summary>
	public void updateLevelDisplay(string levelID) {
		mainMapScroller.levelWithIDDidUpdate(levelID);
		secondaryMapScroller.levelWithIDDidUpdate(levelID);
	}

	/// <summary>
	/// The value is assigned only when it differs from the current one, and the callbacks are muted
	/// while it is assigned.
	/// </summary>
	void setEventIDOnDropdown(string eventID, Dropdown theDropdown) {
		ignoreCallback = true;
		
		int valueToSet = eventIDList.IndexOf(eventID);
		if (valueToSet != theDropdown.value) {
			theDropdown.value = valueToSet;
		}

		ignoreCallback = false;
	}

	void mainDropdownValueDidChangeCallback(int value) {
		if (ignoreCallback) {
			return;
		}
		MDebug.LogOrange("MAIN CHANGED: " + eventIDList[value]);
		changeMap(mainMapScroller, eventIDList[value]);
		
	}

	void secondaryDropdownValueDidChangeCallback(int value) {
		if (ignoreCallback) {
			return;
		}
		MDebug.LogOrange("SECONDARY CHANGED: " + eventIDList[value]);
		changeMap(secondaryMapScroller, eventIDList[value]);
	}

	/// <summary>
	/// The "Main Map" entry is matched without regard to case and turned into a null map id.
	/// </summary>
	void changeMap(LevelDragScroller scroller, string mapID) {
		if (mapID.Equals("main map", StringComparison.OrdinalIgnoreCase)) {
			scroller.showLevelMap(null);
		} else {
			scroller.showLevelMap(mapID);
		}
	}

	public void panelWillMoveOut() {
		
	}

	public void panelDidMoveIn() {
		
	}



	/// <summary>
	/// A drag that starts from one of the level-select popup's four displays is applied immediately
	/// as a popup swap. Any other drag goes through the replace/swap/revision popup.
	/// </summary>
	public void tinyDisplayDragDidComplete() {
		var source = SingletonMono<LevelEditorTinyLevelDragIcon>.instance.dragSource;
		if (source == level || source == levelRevA || source == levelRevB || source == levelRevC) {
			levelSelectDidSwap();
		} else {
			showDragCompletePopup();
		}
		
	}

	/// <summary>
	/// An empty destination skips the popup and is replaced straight away. Otherwise the three
	/// option previews are filled, with raycasts turned off so the preview displays cannot start
	/// drags of their own.
	/// </summary>
	public void showDragCompletePopup() {
		var dragSource = SingletonMono<LevelEditorTinyLevelDragIcon>.instance.dragSource;
		var dragDestination = SingletonMono<LevelEditorTinyLevelDragIcon>.instance.dragDestination;

		string source = dragSource.levelID();
		string destination = dragDestination.levelID();

		if (dragDestination.isEmpty()) {
			MDebug.LogWhite("GOTCHA!");
			dragCompleteReplaceWasPressed();

		} else {
			// Replace Label
			replaceLabel.text = string.Format("REPLACE {0} with {1}; completely overwrite {0} to be identical to {1} including revisions.", destination, source);

			replaceBeforeA.setRaycastTarget(false);
			replaceBeforeB.setRaycastTarget(false);
			replaceAfterA.setRaycastTarget(false);
			replaceAfterB.setRaycastTarget(false);

			replaceBeforeA.setLevelImmediate(source, true);
			replaceBeforeB.setLevelImmediate(destination, true);
			replaceAfterA.setLevelImmediate(source, true);

			replaceAfterB.setLevelImmediate(source, false);
			replaceAfterB.fakeLevelRev(source, destination);

			// Swap Label
			swapLabel.text = string.Format("SWAP {0} and {1}; both will stay intact including revisions, but be moved to the other's location", destination, source);
			
			swapBeforeA.setRaycastTarget(false);
			swapBeforeB.setRaycastTarget(false);
			swapAfterA.setRaycastTarget(false);
			swapAfterB.setRaycastTarget(false);
			
			swapBeforeA.setLevelImmediate(source, true);
			swapBeforeB.setLevelImmediate(destination, true);

			swapAfterA.setLevelImmediate(destination, false);
			swapAfterA.fakeLevelRev(destination, source);
			swapAfterB.setLevelImmediate(source, false);
			swapAfterB.fakeLevelRev(source, destination);


			// Rev label
			string nextAvail = LevelController.nextAvailableRevision(destination);
			// When the destination has no free revision letter, revision c is shown as the one to
			// be overwritten. dragCompleteAddRevWasPressed uses the same fallback, so the action
			// matches the label.
			if (nextAvail != null) {
				revLabel.text = string.Format("ADD the contents of {0} as revision {1} of {2}", source, nextAvail, destination);
			} else {
				revLabel.text = string.Format("REPLACE the contents of revision {0}{1} with the contents {2}", destination, "c", source);
				nextAvail = "c";
			}
			revBeforeA.setRaycastTarget(false);
			revBeforeB.setRaycastTarget(false);
			revAfterA.setRaycastTarget(false);
			revAfterB.setRaycastTarget(false);
			revAfterC.setRaycastTarget(false);

			revBeforeA.showAs(dragSource, null);
			revBeforeB.showAs(dragDestination, null);
			revAfterA.showAs(dragSource, null);
			revAfterB.showAs(dragDestination, null);
			revAfterC.showAs(dragSource, destination + nextAvail);

			dragCompletePopup.SetActive(true);
		}
	}

	/// <summary>
	/// Copies the source, including its alternate revisions, over the destination. Only the
	/// destination's displays are refreshed, because the source is unchanged.
	/// </summary>
	public void dragCompleteReplaceWasPressed() {
		dragCompletePopup.SetActive(false);

		var dragSource = SingletonMono<LevelEditorTinyLevelDragIcon>.instance.dragSource;
		var dragDestination = SingletonMono<LevelEditorTinyLevelDragIcon>.instance.dragDestination;

		string source = dragSource.levelID();
		string destination = dragDestination.levelID();

		LevelEditorBuildPanel.copyLevelWithAlts(source, destination);
		updateLevelDisplay(destination);

		SingletonMono<LevelEditorTinyLevelDragIcon>.instance.cleanup();
	}

	/// <summary>
	/// Shows the loading panel and defers the swap to the next frame through playOnNextFrame, so
	/// the panel can appear before the work runs. The ids are read into locals before the deferred
	/// call.
	/// </summary>
	public void dragCompleteSwapWasPressed() {
		dragCompletePopup.SetActive(false);
		MenuController.showUI("editorLoadingPanel");

		var dragSource = SingletonMono<LevelEditorTinyLevelDragIcon>.instance.dragSource;
		var dragDestination = SingletonMono<LevelEditorTinyLevelDragIcon>.instance.dragDestination;

		string sourceID = dragSource.levelID();
		string destID = dragDestination.levelID();
		AnimationHelper.playOnNextFrame(this, () => {
			LevelEditorBuildPanel.swapLevelsWithAlts(sourceID, destID, true);
			updateLevelDisplay(destID);
			updateLevelDisplay(sourceID);
			SingletonMono<LevelEditorTinyLevelDragIcon>.instance.cleanup();
			MenuController.hideUI("editorLoadingPanel");
		});
	}

	/// <summary>
	/// Copies only the source's base level into the destination's next free revision, or into
	/// revision c when none is free.
	/// </summary>
	public void dragCompleteAddRevWasPressed() {
		dragCompletePopup.SetActive(false);

		var dragSource = SingletonMono<LevelEditorTinyLevelDragIcon>.instance.dragSource;
		var dragDestination = SingletonMono<LevelEditorTinyLevelDragIcon>.instance.dragDestination;

		string source = dragSource.levelID();
		string destination = dragDestination.levelID();

		string nextAvail = LevelController.nextAvailableRevision(destination);
		if (nextAvail == null) {
			nextAvail = "c";
		}

		LevelEditorBuildPanel.copyLevel(source, destination + nextAvail);

		updateLevelDisplay(destination);

		SingletonMono<LevelEditorTinyLevelDragIcon>.instance.cleanup();
	}

	public void dragCompleteCancelWasPressed() {
		dragCompletePopup.SetActive(false);

		SingletonMono<LevelEditorTinyLevelDragIcon>.instance.cleanup();
	}

	/// <summary>
	/// An empty slot is filled at once with default_level and its revisions. For any other slot,
	/// the popup shows the base level and revisions a, b and c, and the undo log is cleared so that
	/// cancel only reverts steps from this opening.
	/// </summary>
	public void showLevelSelectPopup() {
		MDebug.LogCarnation("WHEE");
		var dragSource = SingletonMono<LevelEditorTinyLevelDragIcon>.instance.dragSource;
		selectedLevel = dragSource;

		if (selectedLevel.isEmpty()) {
			addImmediate(selectedLevel);
		} else {
			
			swapStack.Clear();
			string main = selectedLevel.levelID();
			levelLabel.text = "LEVEL: " + main;
			level.setLevelImmediate(main, false);
			levelRevA.setLevelImmediate(main+"a", false);
			levelRevB.setLevelImmediate(main+"b", false);
			levelRevC.setLevelImmediate(main+"c", false);

			levelSelectPopup.SetActive(true);
		}
	}

	private void addImmediate(LevelEditorTinyLevelDisplay destination) {
		string src = "default_level";
		string dest = destination.levelID();

		LevelEditorBuildPanel.copyLevelWithAlts(src, dest);
		updateLevelDisplay(dest);

		SingletonMono<LevelEditorTinyLevelDragIcon>.instance.cleanup();
	}

	/// <summary>
	/// Saving keeps the swaps and copies already applied and refreshes the main displays for the
	/// selected level.
	/// </summary>
	public void levelSelectSaveWasPressed() {
		levelSelectPopup.SetActive(false);

		string destination = selectedLevel.levelID();
		updateLevelDisplay(destination);

		SingletonMono<LevelEditorTinyLevelDragIcon>.instance.cleanup();
	}

	/// <summary>
	/// Reverses one logged step. The marker is replaced with '%' and the string split on it, so ids
	/// must not contain '%'. A swap is undone by swapping the same pair again, and a copy by
	/// deleting its destination.
	/// </summary>
	void unprocessSwap(string rawSwap) {
		MDebug.LogSeaFoam(rawSwap);
		if (rawSwap.Contains("<->")) {
			string[] split = rawSwap.Replace("<->", "%").Split('%');
			LevelEditorBuildPanel.swapLevels(split[0], split[1], true);
		} else if (rawSwap.Contains("-->")) {
			string[] split = rawSwap.Replace("-->", "%").Split('%');
			LevelEditorBuildPanel.deleteLevel(split[1], true);
		}
	}

	/// <summary>
	/// Entries are popped newest first, so the steps are undone in the reverse of the order they
	/// were made.
	/// </summary>
	public void levelSelectCancelWasPressed() {
		levelSelectPopup.SetActive(false);
		SingletonMono<LevelEditorTinyLevelDragIcon>.instance.cleanup();
		while (swapStack.Count > 0) {
			unprocessSwap(swapStack.Pop());
		}
	}

	public void levelSelectDidSwap() {
		var dragSource = SingletonMono<LevelEditorTinyLevelDragIcon>.instance.dragSource;
		var dragDestination = SingletonMono<LevelEditorTinyLevelDragIcon>.instance.dragDestination;
		

		// The source and destination are read into locals before cleanup, so they stay usable
		// after the drag state is cleared.
		SingletonMono<LevelEditorTinyLevelDragIcon>.instance.cleanup();
		if (dragSource.isEmpty()) {
			return;
		}
		string source = dragSource.levelID();
		string destination = dragDestination.levelID();

		// A drop onto an empty slot copies the source into the first empty revision among a, b and
		// c, whichever empty slot was targeted. The new id is built from the source's base
		// components plus that letter.
		if (dragDestination.isEmpty()) {
			string nextAvail = null;
			if (levelRevA.isEmpty()) {
				nextAvail = "a";
				dragDestination = levelRevA;
			} else if (levelRevB.isEmpty()) {
				nextAvail = "b";
				dragDestination = levelRevB;
			} else if (levelRevC.isEmpty()) {
				nextAvail = "c";
				dragDestination = levelRevC;
			}

			string comp = LevelController.baseComponentsOfID(dragSource.levelID());
			destination = comp + nextAvail;
			swapStack.Push(source + "-->"  + destination);
			MDebug.LogGreen("COPY " + source + " to " + destination);

			LevelEditorBuildPanel.copyLevel(source, destination);
			dragDestination.setLevelImmediate(destination, false);
			dragDestination.overrideID(destination);
		} else {
			// After the swap, the two displays exchange their ids and regenerate, so each one
			// shows the level that now sits in its slot.
			swapStack.Push(source + "<->"  + destination);
			MDebug.LogGreen("SWAP " + source + " with " + destination);
			LevelEditorBuildPanel.swapLevels(source, destination, true);

			dragSource.setLevel(destination, false);
			dragSource.overrideID(destination);
			dragSource.generateLevelDisplay();

			dragDestination.setLevel(source, false);
			dragDestination.overrideID(source);
			dragDestination.generateLevelDisplay();
		}
	}

	public void fillSecondaryMapLevelsWasPressed() {
	}
}
