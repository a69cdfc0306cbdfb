/*
 * While the pointer is held on this object, moves target along its local y axis by scrollSpeed
 * units per second every frame; releasing stops it, and a negative speed moves the other way.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public sealed class LevelEditorSimpleScrollButton: MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

  bool shouldScroll;
  public Transform target;
  public float scrollSpeed = 1.0f;
  public void OnPointerDown(PointerEventData eventData) {
    this.shouldScroll = true;
  }

  public void OnPointerUp(PointerEventData eventData) {
    this.shouldScroll = false;
  }

  void Update() {
    if (!this.shouldScroll) return;

    this.target.Translate(0.0f, Time.deltaTime * this.scrollSpeed, 0.0f);
    
  }

}
