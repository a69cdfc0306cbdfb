/*
 * On every step it copies targetTransform's world position onto followTransform, ignoring time.
 */
using UnityEngine;

public sealed class SimpleAnimationFollowPosition : SimpleAnimation
{
	public Transform followTransform;

	public Transform targetTransform;

	public override void moveToTime(float time)
	{
		followTransform.position = targetTransform.position;
	}
}
