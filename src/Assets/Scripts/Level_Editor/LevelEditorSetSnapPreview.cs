/*
 * One level set entry in the editor's stacked list of set snapshots. setLevelSet loads the set's
 * snapshot texture and sizes the entry to it, and layout slides the entry into place. Pointer
 * events separate clicks from drags. A press with no drag reports selection upward through
 * SendMessageUpwards. A drag moves the shared drag icon, and a drop on another entry copies this
 * set's ID into that entry and reports the change upward. During a drag, entries register
 * themselves as the drop target on pointer enter.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class LevelEditorSetSnapPreview : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler {

  public RawImage snapshot;
  public Text setIDLabel;
  public float maxSnapWidth;
  public float snapHeight;
  RectTransform snapRect;
  public GameObject clearScreen;
  public bool hasProceduralContent;
  public RectTransform highlightRect;
  public RectTransform badRowCover;
  public RectTransform topBorder;

  Vector3 destinationPosition;
  Vector3 startPosition;
  RectTransform myRect;
  public string levelSetID;
  public bool selected;
  /// <summary>
  /// Any running move is stopped first, so the newest layout always wins. Times under 0.01 seconds
  /// place the entry at once; otherwise it is lerped from its current spot and set exactly at the
  /// end.
  /// </summary>
  public void layout(Vector3 destination, float time) {
    this.StopAllCoroutines();

    if (this.myRect == null) this.myRect = GetComponent<RectTransform>();

    if (time < 0.01f) {
      this.myRect.localPosition = destination;
      return;
    }

    this.startPosition = this.transform.localPosition;
    this.destinationPosition = destination;

    AnimationHelper.lerpMe(this, time, (float lerpValue) => {
      this.transform.localPosition = Vector3.Lerp(this.startPosition, this.destinationPosition, lerpValue);
    }, () => {
      this.transform.localPosition = this.destinationPosition;
    });


  }

  /// <summary>
  /// Sizes the cover to the rows past the limit and offsets it by half the remaining height. For
  /// example, snapHeight 120, rowCount 4 and badRowCount 1 give a row height of 30, a cover 30
  /// tall, and an offset of 90 / 2 = 45.
  /// </summary>
  public void showBadRows(int rowCount, int badRowCount) {
    badRowCover.gameObject.SetActive(true);
    topBorder.gameObject.SetActive(false);

    float rowHeight = this.snapHeight / (float)rowCount;
    float bottomHeight = rowHeight * badRowCount;

    float topHeight = this.snapHeight - bottomHeight;

    badRowCover.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, bottomHeight);

    this.badRowCover.localPosition = Vector3.zero + new Vector3(0.0f, topHeight / 2.0f, 0.0f);

  }

  /// <summary>
  /// Clears the previous texture and cover state so pooled entries can be reused. A null or empty
  /// ID shows a red warning with a fixed height of 55 and no texture. Otherwise the snapshot
  /// library sets the texture and returns its height, which sizes the snapshot and highlight and
  /// becomes snapHeight for the list layout. The entry always ends unselected.
  /// </summary>
  public void setLevelSet(string setID, int setHasRows, bool hasProc) {
    this.levelSetID = setID;

    // Transparent and without a texture until the snapshot library fills it below; an empty ID
    // leaves it that way.
    this.snapshot.color = Color.clear;
    this.snapshot.texture = null;

    this.hasProceduralContent = hasProc;

    if (this.snapRect == null) this.snapRect = this.snapshot.GetComponent<RectTransform>();

    this.badRowCover.gameObject.SetActive(false);
    this.topBorder.gameObject.SetActive(true);

    this.clearScreen.SetActive(false);
    if (!string.IsNullOrEmpty(this.levelSetID)) {
      if (this.hasProceduralContent) {
        // Procedural sets get a "[PR] " prefix on their label.
        this.setIDLabel.text = "[PR] " + this.levelSetID;
      }
      else {
        this.setIDLabel.text = this.levelSetID;
      }
      
    } else {
      this.setIDLabel.text = "<color=red>MISSING LEVEL SET</color>";
      this.snapHeight = 55.0f;
      this.snapRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this.maxSnapWidth);
      this.snapRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.snapHeight);
      this.setSelected(false);
      return;
    }

    this.snapHeight = LevelEditorSnapTextureLibrary.setTextureOnImage(this.snapshot, this.levelSetID, (int)this.maxSnapWidth);
    this.snapRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this.maxSnapWidth);
    this.snapRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.snapHeight);
    this.highlightRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this.maxSnapWidth);
    this.highlightRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.snapHeight);

    this.setSelected(false);
  }

  public void setSelected(bool isSelected) {
    this.selected = isSelected;
    this.highlightRect.gameObject.SetActive(isSelected);
  }

  /// <summary>
  /// SendMessageUpwards calls LevelSetWasSelected on components of this object and its ancestors,
  /// passing this entry.
  /// </summary>
  public void buttonWasPressed() {
    this.SendMessageUpwards("LevelSetWasSelected", this);
  }

  #region Event System
  LevelEditorSetDragIcon dragIcon;
  /// <summary>
  /// Acts only while a drag is running, and the source entry never becomes its own target. The
  /// destination is not cleared on exit, so the last entry entered stays the destination.
  /// </summary>
  public void OnPointerEnter(PointerEventData eventData) {

    if (this.dragIcon == null) this.dragIcon = SingletonMono<LevelEditorSetDragIcon>.instance;
    if (!this.dragIcon.levelSetIsDragging) return;

    if (this.dragIcon.levelSetDragSource != this) {
      this.highlightRect.gameObject.SetActive(true);
      this.dragIcon.levelSetDragDestination = this;
    }
    
  }

  /// <summary>
  /// Hides the highlight even when this entry is the selected one.
  /// </summary>
  public void OnPointerExit(PointerEventData eventData) {
    this.highlightRect.gameObject.SetActive(false);
  }

  /// <summary>
  /// Passes the snapshot's UV rect so the icon shows the same crop. Setting didDrag stops the
  /// following pointer up from counting as a click.
  /// </summary>
  public void OnBeginDrag(PointerEventData eventData) {
    LevelEditorSetDragIcon.instance.levelSetDragSource = this;
    if (this.dragIcon == null) this.dragIcon = SingletonMono<LevelEditorSetDragIcon>.instance;
    this.dragIcon.showLevelSet(this.levelSetID, this.snapshot.uvRect);
    this.dragIcon.moveTo(eventData.position);
    this.didDrag = true;
    this.dragIcon.levelSetIsDragging = true;
  }

  /// <summary>
  /// Relies on OnBeginDrag having already fetched dragIcon.
  /// </summary>
  public void OnDrag(PointerEventData eventData) {
    this.dragIcon.moveTo(eventData.position);
  }

  /// <summary>
  /// A drop onto another entry overwrites it with this set's ID as a non-procedural set. This entry
  /// keeps its own set, so the drop copies rather than swaps. The parents are then told to clear
  /// the selection and that the sets changed. cleanup runs whether or not there was a target.
  /// </summary>
  public void OnEndDrag(PointerEventData eventData) {
    if (this.dragIcon.levelSetDragDestination != this && this.dragIcon.levelSetDragDestination != null) {
      this.dragIcon.levelSetDragDestination.setLevelSet(this.levelSetID, 1, false);
      this.SendMessageUpwards("LevelSetWasDeselected");
      this.SendMessageUpwards("levelSetsDidChange");
    }
    this.dragIcon.cleanup();
  }

  bool didDrag;
  /// <summary>
  /// Each press clears the drag flag so OnPointerUp can tell a plain click from a drag.
  /// </summary>
  public void OnPointerDown(PointerEventData eventData) {
    this.didDrag = false;
  }

  public void OnPointerUp(PointerEventData eventData) {
    if (!this.didDrag) {
      this.buttonWasPressed();
    }
  }
  #endregion
}
