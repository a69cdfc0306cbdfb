/*
 * Moves the waffles marker between narrative map buttons in response to notifications. A button
 * announcing itself as the waffles target gets the marker, with an idle animation, behind or in
 * front of its siblings. Later notes naming that same button either play the kidnap animation or
 * hide the marker when the avatar arrives.
 */
using UnityEngine;

public sealed class NarrativeMapWaffles : MonoBehaviour {
	#region member variables
	[Header("Waffles")]
	public Transform wafflesParent;
	public Transform wafflesVisual;
	public Vector3 buttonOffset;

	[Header("Animators")]
	public SimpleAnimator idleAnim;
	public SimpleAnimator kidnapAnim;
	public SimpleAnimator fadeAnim;

	[Header("Positioning")]
	public bool isBehindButtons = true;
	#endregion

	#region public methods
	/// <summary>
	/// Each enable resets the visual, fades it in and subscribes to the three notifications;
	/// OnDisable removes the same three.
	/// </summary>
	private void OnEnable() {
		wafflesVisual.localPosition = Vector3.zero;

		fadeAnim.playForward();

		NotificationServer.instance.addObserver(this.gameObject, "WafflesTargetUpdated", moveWafflesToButton);
		NotificationServer.instance.addObserver(this.gameObject, "MoveTowardsLevelButton", rekidnapWaffles);
		NotificationServer.instance.addObserver(this.gameObject, "AvatarAtLevelButton", updateWaffles);
	}

	private void OnDisable() {
		NotificationServer.instance.removeObserver(this.gameObject, "WafflesTargetUpdated");
		NotificationServer.instance.removeObserver(this.gameObject, "MoveTowardsLevelButton");
		NotificationServer.instance.removeObserver(this.gameObject, "AvatarAtLevelButton");
	}

	void rekidnapWaffles(object note) {
		var button = note as GameObject;
		// Acts only when the note names the button currently holding the marker and the marker is
		// visible.
		if(button.transform == wafflesParent.parent && wafflesParent.gameObject.activeInHierarchy) {
			idleAnim.stop();
			wafflesVisual.localPosition = Vector3.zero;
			kidnapAnim.playForward();
			SoundController.playSoundEvent("EVENT_Doc_ExtendClaw");
		}
	}

	void moveWafflesToButton(object note) {
		// Here the note is the button component itself, whereas the other two handlers expect a
		// GameObject.
		var button = note as NarrativeMapButton;
		// Reparenting only on a change of button means repeated notes for the same button do not
		// restart the idle animation.
		if(wafflesParent.parent != button.transform) {
			wafflesParent.SetParent(button.transform);
			
			if(isBehindButtons) {
				wafflesParent.SetAsFirstSibling();
			} else {
				wafflesParent.SetAsLastSibling();
			}
			wafflesParent.localPosition = buttonOffset;
			wafflesParent.gameObject.SetActive(true);
			
			wafflesVisual.SetParent(wafflesParent);
			wafflesVisual.localPosition = Vector3.zero;
			
			idleAnim.playForward();
		}
	}

	void updateWaffles(object note) {
		var button = note as GameObject;
		if (wafflesParent.parent == button.transform) {
			// When the avatar reaches the holding button, the marker is hidden and the visual is
			// re-anchored at the marker's origin.
			if (wafflesParent.gameObject.activeInHierarchy) {
				idleAnim.stop();
				
				wafflesParent.gameObject.SetActive(false);
				wafflesVisual.SetParent(wafflesParent);
				wafflesVisual.localPosition = Vector3.zero;
			}
		}
	}
	#endregion
}
