/*
 * Moves a transform between two points using curves looked up by type from the AnimationHelper
 * singleton. setDirection picks the forward curve, or the reverse curve when going backward with
 * playsReverse set. If setDirection never ran, moveToTime falls back to the forward curve. A
 * positive timeOffset is applied once to whichever curve is in use. When reversing,
 * reverseStartPoint, if set, replaces startPoint.
 */
using UnityEngine;

public sealed class SimpleAnimationMoveToPositionWithCurveType : SimpleAnimation
{
	public Transform targetTransform;

	public Transform startPoint;

	public Transform endPoint;

	public Transform reverseStartPoint;

	public AnimationCurveType forwardMovementCurve = AnimationCurveType.Linear;

	public AnimationCurveType reverseMovementCurve = AnimationCurveType.EaseInOutMedium;

	public bool playsForward = true;

	public bool playsReverse = true;

	public float timeOffset;

	private AnimationCurve animationCurveToUse;

	private Transform startPointToUse;

	private bool currentDirectionForward = true;

	private bool offsetCached;

	public override void setDirection(bool forward)
	{
		if (SingletonMono<AnimationHelper>.instance == null)
		{
			MDebug.LogError($"[SimpleAnimationMoveToPositionWithCurveType] AnimationHelper.instance is null. What? How? Was called on GameObject named '{base.gameObject.name}'", base.gameObject);
			return;
		}
		currentDirectionForward = forward;
		animationCurveToUse = SingletonMono<AnimationHelper>.instance.curveWithType(forwardMovementCurve);
		// The flag is cleared because a fresh curve was just fetched, so the next moveToTime
		// shifts it again.
		offsetCached = false;
		if (!forward && playsReverse)
		{
			animationCurveToUse = SingletonMono<AnimationHelper>.instance.curveWithType(reverseMovementCurve);
			offsetCached = false;
		}
	}

	public override void moveToTime(float time)
	{
		if (SingletonMono<AnimationHelper>.instance == null)
		{
			MDebug.LogError($"[SimpleAnimationMoveToPositionWithCurveType] AnimationHelper.instance is null. What? How? Was called on GameObject named '{base.gameObject.name}'", base.gameObject);
			return;
		}
		startPointToUse = startPoint;
		if (animationCurveToUse == null)
		{
			animationCurveToUse = SingletonMono<AnimationHelper>.instance.curveWithType(forwardMovementCurve);
		}
		// A timeOffset of zero or less never shifts the curve.
		if (timeOffset > 0f && !offsetCached)
		{
			offsetKeyTime();
		}
		if (!currentDirectionForward && playsReverse && reverseStartPoint != null)
		{
			startPointToUse = reverseStartPoint;
		}
		if (!(targetTransform == null) && ((currentDirectionForward && playsForward) || (!currentDirectionForward && playsReverse)))
		{
			targetTransform.position = AnimationHelper.lerpNoClamp(startPointToUse.position, endPoint.position, animationCurveToUse.Evaluate(time));
		}
	}

	private void offsetKeyTime()
	{
		// AnimationCurve.keys returns a copy, so the helper's shared curve stays unshifted. With
		// timeOffset 0.2, a key at 0 moves to 0.2, which delays the motion by 0.2.
		Keyframe[] keys = animationCurveToUse.keys;
		for (int i = 0; i < keys.Length; i++)
		{
			keys[i].time += timeOffset;
		}
		animationCurveToUse = new AnimationCurve(keys);
		offsetCached = true;
	}
}
