/*
 * Drives an automated aim for test play. It fakes a finger drag from this transform toward
 * aimPoint, then either sweeps the angle from rotStart to rotEnd (and back when doubleScan is set)
 * or turns to a random angle. While scanning, LateUpdate samples the launcher's predicted shot
 * each frame and recordShotPos keeps the highest-scoring one. moveToBest then turns to that shot's
 * angle, and endAim lifts the finger and invokes the completion passed to beginAim.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Finds the best shot in the known ball trajectories (left to right at max angles) if it's in range
/// Or opts to pick a random shot angle otherwise
/// </summary>
public sealed class AutotestAimHelper : MonoBehaviour
{
	public Transform aimPoint;
	public float rotStart = -85;
	public float rotEnd = 85;
	public float scanTime = 3;
	/// <summary>
	/// The point the fake finger drags to; LateUpdate resets it to aimPoint each frame while
	/// aiming.
	/// </summary>
	private Vector3 destinationPosition;
	/// <summary>
	/// Becomes true when the approach animation ends and false in endAim; LateUpdate does nothing
	/// while it is false.
	/// </summary>
	private bool isAiming;
	private bool scanning = true;
	public bool doubleScan;
	private System.Action complete;

	/// <summary>
	/// Written only by the sweeps, so moveToRandom and moveToBest turn from whatever angle the last
	/// sweep left (0 before any sweep).
	/// </summary>
	private float myAngle;
	private int highestPoints = 0;
	private AutotestDragInfo bestShot = null;
	private List<AutotestDragInfo> dragInfoList = new List<AutotestDragInfo>();

	public void beginAim(System.Action completion)
	{
        // Reset so that shots from an earlier run cannot win this one.
        highestPoints = 0;
        bestShot = null;
        dragInfoList.Clear();
		complete = completion;

		transform.rotation = Quaternion.identity;
		transform.Rotate(0.0f, 0.0f, rotStart);
		destinationPosition = transform.position;

		SingletonMono<DragInput>.instance.beginDragAtPosition(SingletonMono<MenuController>.instance.screenPositionForUIPosition(destinationPosition));

		SingletonMono<AutotestController>.instance.activateFinger(true);
		SingletonMono<AutotestController>.instance.moveFingerToPosition(destinationPosition);
		SingletonMono<AutotestController>.instance.downFinger();

		AnimationHelper.playAfterDelay(this, 0.1f, () =>
		{
			AnimationHelper.lerpMe(this, 0.55f, (float lerpVal) =>
			{
				destinationPosition = Vector3.Lerp(transform.position, aimPoint.position, lerpVal);
				SingletonMono<DragInput>.instance.dragAtPosition(SingletonMono<MenuController>.instance.screenPositionForUIPosition(destinationPosition));
				SingletonMono<AutotestController>.instance.moveFingerToPosition(destinationPosition);
				SingletonMono<AutotestController>.instance.downFinger();
			},
			() =>
			{
				isAiming = true;
				scanning = true;
			});
		});

		if (SingletonMono<AutotestController>.instance.useAssistedAiming)
		{
			// Scheduled 0.6 s after beginAim on its own timer, separately from the 0.1 s delay
			// plus 0.55 s approach above.
			AnimationHelper.playAfterDelay(this, 0.6f, spin);
		}
		else
		{
			AnimationHelper.playAfterDelay(this, 0.6f, moveToRandom);
		}
	}

	void endAim()
	{
		AnimationHelper.playAfterDelay(this, 0.15f, () =>
		{
			isAiming = false;
			SingletonMono<DragInput>.instance.dragDidEnd();
			SingletonMono<AutotestController>.instance.upFinger();
			SingletonMono<AutotestController>.instance.activateFinger(false);
			complete();
		});
	}

	void spin()
	{
		// A linear sweep: with -85 to 85 and a lerpValue of 0.5 the angle is 0. Resetting the
		// rotation first makes Rotate set an absolute angle instead of adding to the last one.
		AnimationHelper.lerpMe(this, scanTime, SingletonMono<AnimationHelper>.instance.linear, (float lerpValue) =>
			{
				transform.rotation = Quaternion.identity;
				myAngle = Mathf.Lerp(rotStart, rotEnd, lerpValue);
				transform.Rotate(0.0f, 0.0f, myAngle);
			},
			() =>
			{
				if(doubleScan)
				{
					spinBack();
				}
				else
				{
					scanning = false;
					moveToBest();
				}
			});
	}

	void spinBack()
	{
		// The return sweep lasts 0.37 s longer than scanTime and starts half a degree past rotEnd.
		AnimationHelper.lerpMe(this, scanTime + 0.37f, SingletonMono<AnimationHelper>.instance.linear, (float lerpValue) =>
			{
				transform.rotation = Quaternion.identity;
				myAngle = Mathf.Lerp(rotEnd + 0.5f, rotStart, lerpValue);
				transform.Rotate(0.0f, 0.0f, myAngle);
			},
			() =>
			{
				scanning = false;
				moveToBest();
			});
	}

	//pick a random shot
	float chooseRandom()
	{
		return UnityEngine.Random.Range(rotStart, rotEnd);
	}

	void moveToRandom()
	{
		float endAngle = chooseRandom();
		AnimationHelper.lerpMe(this, 0.35f, (float lerpVal) =>
		{
			SingletonMono<DragInput>.instance.reverseControl.setDragAngle(endAngle, false);

			transform.rotation = Quaternion.identity;
			transform.Rotate(0.0f, 0.0f, Mathf.Lerp(myAngle, endAngle, lerpVal));
		},
		() =>
		{
			SingletonMono<DragInput>.instance.reverseControl.setDragAngle(endAngle, true);
			endAim();
		});
	}

	/// <summary>
	/// if the best shot doesn't rate, choose randomly
	/// </summary>
	void moveToBest()
	{
		// The random angle is kept when no sampled shot scored above 0, because bestShot is only
		// set on a strictly higher score.
		float endAngle = chooseRandom();
		if (bestShot != null)
		{
			endAngle = bestShot.launchAngle;
		}

		AnimationHelper.lerpMe(this, 0.35f, (float lerpVal) =>
		{
			// The drag angle gets the final angle every frame, while only the visible rotation is
			// interpolated; the completion passes true once.
			SingletonMono<DragInput>.instance.reverseControl.setDragAngle(endAngle, false);

			transform.rotation = Quaternion.identity;
			transform.Rotate(0.0f, 0.0f, Mathf.Lerp(myAngle, endAngle, lerpVal));
		},
		() =>
		{
			SingletonMono<DragInput>.instance.reverseControl.setDragAngle(endAngle, true);
			if(SingletonMono<AutotestController>.instance.screenCapAimDown)
			{
				AutotestController.screenCapture(null);
			}
			endAim();
		});
	}

	// Update is called once per frame
	public void LateUpdate()
	{
		if (!isAiming)
		{
			return;
		}

		//update the finger position
		if (scanning)
		{
			//first record the shot
			recordShotPos(destinationPosition);

			//then stretch the drag a little bit
			destinationPosition = aimPoint.position;
			SingletonMono<DragInput>.instance.dragAtPosition(SingletonMono<MenuController>.instance.screenPositionForUIPosition(destinationPosition));
		}
		else
		{
			//(should be at end state already)
			destinationPosition = aimPoint.position;
		}

		SingletonMono<AutotestController>.instance.moveFingerToPosition(destinationPosition);
		SingletonMono<AutotestController>.instance.downFinger();
	}

	void recordShotPos(Vector3 dragPos)
	{
		AutotestDragInfo drag = SingletonMono<PlaytimeOverseer>.instance.characterBallLauncher.arrowPointer.dragInfoForShot();
		dragInfoList.Add(drag);
		// Ties keep the earlier shot: sweep scores of 3, 5, 5 keep the first 5.
		if(drag.points() > highestPoints)
		{
			highestPoints = drag.points();
			bestShot = drag;
		}
	}
}
