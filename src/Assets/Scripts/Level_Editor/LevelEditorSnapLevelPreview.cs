/*
 * Builds and lays out the editor's vertical stack of level set snapshots and handles the actions
 * on them. addLevelSet adds entries from a pool until the row limit set by setTotalRows is used
 * up, and marks rows past it. layout stacks the entries by their snapHeight and animates them into
 * place. Entries report selection through SendMessageUpwards to LevelSetWasSelected, which opens a
 * gap and the options panel. The insert, load, remove and duplicate actions then edit activeSets
 * relative to selectedSet and send levelSetsDidChange upward. currentLevelSets turns the stack
 * back into comma-joined ID groups.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public sealed class LevelEditorSnapLevelPreview: MonoBehaviour {

  /// <summary>
  /// List order drives both layout and currentLevelSets; index 0 is laid out lowest.
  /// </summary>
  List<LevelEditorSetSnapPreview> activeSets = new List<LevelEditorSetSnapPreview>();
  /// <summary>
  /// addLevelSet compares the rows added so far (currentRowCount) against this limit.
  /// </summary>
  int maxLevelRows = 30;
  int currentRowCount = 0;
  public LevelEditorSetSnapPreview snapTemplate;
  public LevelEditorRowNumbers rowNumbers;
  public RectTransform levelSetOptions;
  public RectTransform scrollContainer;
  /// <summary>
  /// Sum of snapHeight over the active entries. Every add, remove and reload adjusts it, so layout
  /// can size the container.
  /// </summary>
  float totalSnapHeight = 0.0f;
  /// <summary>
  /// Inactive entries waiting to be reused by nextSetSnap.
  /// </summary>
  Queue<LevelEditorSetSnapPreview> poolQueue = new Queue<LevelEditorSetSnapPreview>();
  public float containerPadding = 150.0f;
  public float spacing = 3.0f;
  public float expandedSpacing = 0.0f;
  RectTransform myRect;
  LevelEditorSetSnapPreview selectedSet;


  /// <summary>
  /// True when the controller reports any active set's ID as dirty.
  /// </summary>
  public bool hasDirtySets() {
    for (int i = 0; i < this.activeSets.Count; i++) {
      string setID = this.activeSets[i].levelSetID;
      if (LevelEditorController.instance.isSetDirty(setID)) return true;
    }
    return false;
  }

  public void clearDirtySets() {
    for (int i = 0; i < this.activeSets.Count; i++) {
      string setID = this.activeSets[i].levelSetID;
      LevelEditorController.instance.markSetDirty(setID, false);
    }
  }

  /// <summary>
  /// Empty IDs act as separators, and the entries between them are joined by commas. For example,
  /// IDs A, B, empty, C give ["A,B", "C"]. The last group is always added, so an empty list yields
  /// one empty string.
  /// </summary>
  public List<string> currentLevelSets() {
    List<string> returnIDs = new List<string>();
    string row = string.Empty;
    for (int i = 0; i < this.activeSets.Count; i++) {
      string setID = this.activeSets[i].levelSetID;

      if (string.IsNullOrEmpty(setID)) {
        returnIDs.Add(row);
        row = string.Empty;
      }
      else {
        if (row.Length > 0) row += ",";
        row += setID;
      }
      
    }
    returnIDs.Add(row);
    return returnIDs;
  }

  /// <summary>
  /// Returns every entry to the pool and zeroes the row count and height, so the next addLevelSet
  /// starts fresh.
  /// </summary>
  public void reset() {
    this.snapTemplate.gameObject.SetActive(false);
    for (int i = 0; i < this.activeSets.Count; i++) {
      this.returnToPool(this.activeSets[i]);
    }
    this.currentRowCount = 0;
    this.activeSets.Clear();
    this.rowNumbers.reset();
    this.totalSnapHeight = 0.0f;
    this.showLevelSetOptions(false);
  }

  void returnToPool(LevelEditorSetSnapPreview set) {
    set.gameObject.SetActive(false);
    this.poolQueue.Enqueue(set);
  }

  /// <summary>
  /// Positions are centered on zero. Starting at minus half the total height, each entry is placed
  /// at its center, then the cursor advances by its height plus spacing. A selected entry gets
  /// expandedSpacing both below and above it, which is why the total includes it twice. For
  /// example, two entries 50 high with spacing 3 give a total of 106, a start of -53 and centers at
  /// -28 and 25. Row numbers stay hidden until `time` has passed, when the completion runs.
  /// </summary>
  public void layout(float time, System.Action completion = null) {
    if (this.myRect == null) this.myRect = GetComponent<RectTransform>();

    this.rowNumbers.gameObject.SetActive(false);

    float widthOfContainer = this.myRect.rect.height;

    float totalHeight = this.totalSnapHeight + (this.spacing * this.activeSets.Count) + (this.expandedSpacing*2.0f);

    // containerPadding extends the scroll area beyond the stack itself.
    this.scrollContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight + this.containerPadding);

    Vector3 currentPosition = Vector3.zero;
    currentPosition.y -= totalHeight / 2.0f;

    float extraSpace = 0.0f;
    for (int i = 0; i < this.activeSets.Count; i++) {
      if (this.activeSets[i].selected) extraSpace = this.expandedSpacing;

      float setHeight = this.activeSets[i].snapHeight;

      currentPosition.y += setHeight / 2.0f + extraSpace;

      this.activeSets[i].layout(currentPosition, time);

      currentPosition.y += (setHeight / 2.0f) + this.spacing + extraSpace;

      extraSpace = 0.0f;
    }

    AnimationHelper.playAfterDelay(this, time, () => {
      this.rowNumbers.gameObject.SetActive(true);
      if (completion != null) completion();
    });


  }

  /// <summary>
  /// Also sets the row limit that addLevelSet enforces.
  /// </summary>
  public void setTotalRows(int rowCount, int rowAdvance) {
    this.maxLevelRows = rowCount;
    this.rowNumbers.showRows(this.maxLevelRows, rowAdvance);
  }

  /// <summary>
  /// Once the row count reaches the limit, further sets are ignored. The set that crosses the limit
  /// is still added, and its excess rows are marked. For example, with a limit of 30, a count of 28
  /// and a 4-row set, the count becomes 32 and 2 rows are shown as out of range. Each new entry
  /// becomes first sibling, so later entries render behind earlier ones.
  /// </summary>
  public void addLevelSet(string setName, int setRows, bool setHasProcContent) {
    if (this.currentRowCount >= maxLevelRows) return;

    this.currentRowCount += setRows;
    LevelEditorSetSnapPreview newSet = this.nextSetSnap();
    newSet.setLevelSet(setName, setRows, setHasProcContent);
    newSet.transform.SetAsFirstSibling();
    this.activeSets.Add(newSet);

    totalSnapHeight += newSet.snapHeight;

    // Time 0 places every entry immediately, without animation.
    this.layout(0.0f);
     
    if (this.currentRowCount > this.maxLevelRows) {
      //add the rows and make them red!
      this.rowNumbers.addOutOfRangeRows(this.currentRowCount - this.maxLevelRows);
      newSet.showBadRows(setRows, this.currentRowCount - this.maxLevelRows);
    }

  }

  /// <summary>
  /// Pooled entries are reactivated; otherwise the hidden template is cloned under the same parent.
  /// </summary>
  LevelEditorSetSnapPreview nextSetSnap() {
    if (this.poolQueue.Count > 0) {
      LevelEditorSetSnapPreview set = this.poolQueue.Dequeue();
      set.gameObject.SetActive(true);
      return set;
    }

    GameObject go = Instantiate(this.snapTemplate.gameObject, this.snapTemplate.transform.parent, false);
    go.SetActive(true);

    LevelEditorSetSnapPreview snap = go.GetComponent<LevelEditorSetSnapPreview>();
    return snap;
  }

  #region Set Operations
  /// <summary>
  /// Animates the gap closed; the highlights are cleared only after the move finishes.
  /// </summary>
  public void LevelSetWasDeselected() {
    this.selectedSet = null;
    this.showLevelSetOptions(false);
    this.layout(0.25f, () => {
      for (int i = 0; i < this.activeSets.Count; i++) {
        this.activeSets[i].setSelected(false);
      }
    });
  }

  /// <summary>
  /// Subtracts the entry's height before removing it, keeping totalSnapHeight in step with
  /// activeSets.
  /// </summary>
  public void removeSelectedSetWasPressed() {
    this.totalSnapHeight -= this.selectedSet.snapHeight;
    this.returnToPool(this.selectedSet);
    this.activeSets.Remove(this.selectedSet);
    this.LevelSetWasDeselected();
    this.SendMessageUpwards("levelSetsDidChange");
  }


  /// <summary>
  /// Opens the load panel with insertAbove as its callback and hides the options while the panel is
  /// open.
  /// </summary>
  public void insertAboveWasPressed() {
    System.Action<string> completion = new System.Action<string>(this.insertAbove);
    MenuController.showUI("LevelEditorLoadPanel", completion);
    this.showLevelSetOptions(false);
  }

  /// <summary>
  /// A null ID means no set was chosen, so the options come back. The new set goes right after the
  /// selected one in list order, which layout places above it on screen. If selectedSet is not in
  /// the list, IndexOf gives -1 and the set goes first.
  /// </summary>
  void insertAbove(string levelSetID) {
    MDebug.LogGreen("LOAD IT!" + levelSetID);

    if (levelSetID == null) {
      this.showLevelSetOptions(true);
      return;
    }

    LevelEditorSetSnapPreview newSet = this.nextSetSnap();
    newSet.setLevelSet(levelSetID, 1, false);
    this.totalSnapHeight += newSet.snapHeight;
    int setIndex = this.activeSets.IndexOf(this.selectedSet);
    if (setIndex + 1 >= this.activeSets.Count) {
      //add to the end
      this.activeSets.Add(newSet);
    } else {
      //insert in the middle of the array
      this.activeSets.Insert(setIndex + 1, newSet);
    }

    this.LevelSetWasDeselected();
    this.SendMessageUpwards("levelSetsDidChange");
  }

  /// <summary>
  /// Adds another entry with the same ID below the selected one, without opening the load panel.
  /// </summary>
  public void duplicateWasPressed() {
    this.insertBelow(this.selectedSet.levelSetID);
  }

  public void insertBelowWasPressed() {
    System.Action<string> completion = new System.Action<string>(this.insertBelow);
    MenuController.showUI("LevelEditorLoadPanel", completion);
    this.showLevelSetOptions(false);
  }

  /// <summary>
  /// Inserting at the selected index pushes the selected entry up by one. The new set therefore
  /// sits before it in list order and below it on screen.
  /// </summary>
  void insertBelow(string levelSetID) {
    MDebug.LogGreen("LOAD IT!" + levelSetID);

    if (levelSetID == null) {
      this.showLevelSetOptions(true);
      return;
    }

    LevelEditorSetSnapPreview newSet = this.nextSetSnap();
    newSet.setLevelSet(levelSetID, 1, false);
    this.totalSnapHeight += newSet.snapHeight;
    int setIndex = this.activeSets.IndexOf(this.selectedSet);

    this.activeSets.Insert(setIndex, newSet);

    this.LevelSetWasDeselected();
    this.SendMessageUpwards("levelSetsDidChange");
  }

  public void loadSelectedSetWasPressed() {
    System.Action<string> completion = new System.Action<string>(this.levelSetWasLoaded);
    MenuController.showUI("LevelEditorLoadPanel", completion);
    this.showLevelSetOptions(false);
  }
  /// <summary>
  /// Replaces the selected entry's set in place. The height is subtracted and added back around
  /// setLevelSet because the new snapshot can have a different height.
  /// </summary>
  void levelSetWasLoaded(string levelSetID) {
    MDebug.LogGreen("LOAD IT!" + levelSetID);

    if (levelSetID == null) {
      this.showLevelSetOptions(true);
      return;
    }

    this.totalSnapHeight -= this.selectedSet.snapHeight;
    this.selectedSet.setLevelSet(levelSetID, 1, false);
    this.totalSnapHeight += this.selectedSet.snapHeight;

    this.LevelSetWasDeselected();
    this.SendMessageUpwards("levelSetsDidChange");
  }

  /// <summary>
  /// Highlights only the matching entry and sizes the options panel to its height. expandedSpacing
  /// is 65 just for this layout, opening a gap around the entry. After 0.1 s the panel is shown at
  /// the entry's position and the spacing returns to 0, so the next layout closes the gap.
  /// </summary>
  public void LevelSetWasSelected(LevelEditorSetSnapPreview theSnap) {
    this.selectedSet = null;
    this.showLevelSetOptions(false);
    //move the whole group down - add space to the bottom when one level is selected or remove space
    for (int i = 0; i < this.activeSets.Count; i++) {
      if (theSnap == this.activeSets[i]) {
        this.selectedSet = theSnap;
        this.levelSetOptions.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.activeSets[i].snapHeight);
        this.activeSets[i].setSelected(true);
      } else {
        this.activeSets[i].setSelected(false);
      }
    }

    this.expandedSpacing = 65.0f;
    this.layout(0.1f, () => {
      this.showLevelSetOptions(true);
      this.levelSetOptions.position = this.selectedSet.transform.position;
      this.expandedSpacing = 0.0f;
    });
  }

  /// <summary>
  /// The options panel and the row numbers are shown alternately, never together.
  /// </summary>
  void showLevelSetOptions(bool doShow) {
    this.levelSetOptions.gameObject.SetActive(doShow);
    this.rowNumbers.gameObject.SetActive(!doShow);
  }
  #endregion

  #region Edit Level Section?
  /// <summary>
  /// Opens the edit panel with the selected set's ID, or with null when nothing is selected.
  /// </summary>
  public void editSelectedButtonWasPressed() {
    
    if (this.selectedSet == null) {
      MenuController.showUI("LevelEditPanel", null);
    }
    else {
      MenuController.showUI("LevelEditPanel", this.selectedSet.levelSetID);
    }

    //bring up the edit panel
  }
  #endregion


}
