/*
 * A single on-screen copy of a level set snapshot that follows the pointer while a set is dragged.
 * It also holds the shared drag state the set entries read and write: whether a drag is active,
 * which entry it started on and which entry it is over. showLevelSet sizes it, moveTo positions
 * it, and cleanup moves it away and clears that state.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class LevelEditorSetDragIcon : SingletonMono<LevelEditorSetDragIcon> {
  RawImage snapshot;
  public bool levelSetIsDragging;
  public LevelEditorSetSnapPreview levelSetDragSource;
  public LevelEditorSetSnapPreview levelSetDragDestination;
  RectTransform parentRect;
  RectTransform myRect;
  public void showLevelSet(string levelSetID, Rect uvRect) {
    if (this.snapshot == null) this.snapshot = GetComponent<RawImage>();
    if (this.myRect == null) this.myRect = GetComponent<RectTransform>();

    // The width is fixed by the rect; the library returns the matching snapshot height, which the
    // rect adopts below.
    float height = LevelEditorSnapTextureLibrary.setTextureOnImage(this.snapshot, levelSetID, (int)this.myRect.rect.width);

    this.snapshot.uvRect = uvRect;
    this.myRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
  }

  public void moveTo(Vector2 screenPoint) {
    if (this.parentRect == null) this.parentRect = this.transform.parent.GetComponent<RectTransform>();
    Vector2 localPoint;
    // Converts the screen point through the snapshot camera into the parent's local space.
    RectTransformUtility.ScreenPointToLocalPointInRectangle(this.parentRect, screenPoint, LevelEditorController.snapCam(), out localPoint);
    this.transform.localPosition = localPoint;
    
  }

  public void cleanup() {
    // Moves the icon 5000 units below the world origin instead of deactivating it.
    this.transform.position = Vector3.down * 5000.0f;
    this.levelSetIsDragging = false;
    this.levelSetDragSource = null;
    this.levelSetDragDestination = null;
  } 

}
