/*
 * Tilts this object around its local z axis and back to fake inertia. Each method chains two
 * AnimationHelper.lerpMe runs on this component: it tilts over timeA, returns over timeB, then
 * snaps the rotation to zero.
 */
using UnityEngine;

public sealed class CharacterFakeInertia : MonoBehaviour
{
	public float maxZAngle = 10f;
	
	public void goRight(float timeA, float timeB)
	{
		Vector3 startOilers = Vector3.zero;
		Vector3 endOilers = Vector3.zero;
		startOilers.z = +0.001f;
		endOilers.z = +maxZAngle;
		
		AnimationHelper.lerpMe(this, timeA, delegate (float lerpValue)
		{
			transform.localEulerAngles = Vector3.Lerp(startOilers, endOilers, lerpValue);
		}, delegate ()
		{
			AnimationHelper.lerpMe(this, timeB, delegate (float lerpValue)
			{
				transform.localEulerAngles = Vector3.Lerp(endOilers, startOilers, lerpValue);
			}, delegate ()
			{
				transform.localEulerAngles = Vector3.zero;
			});
		});
	}

	public void goLeft(float timeA, float timeB)
	{
		Vector3 startOilers = Vector3.zero;
		Vector3 endOilers = Vector3.zero;
		// Left tilts are written in the 0–360 range. With maxZAngle 10 the angle moves from 359.99
		// to 350, a 10 degree tilt opposite to goRight's 0.001 to 10.
		startOilers.z = 359.99f;
		endOilers.z = 360f - maxZAngle;
		
		AnimationHelper.lerpMe(this, timeA, delegate (float lerpValue)
		{
			transform.localEulerAngles = Vector3.Lerp(startOilers, endOilers, lerpValue);
		}, delegate ()
		{
			AnimationHelper.lerpMe(this, timeB, delegate (float lerpValue)
			{
				transform.localEulerAngles = Vector3.Lerp(endOilers, startOilers, lerpValue);
			}, delegate ()
			{
				transform.localEulerAngles = Vector3.zero;
			});
		});
	}
	
}	
