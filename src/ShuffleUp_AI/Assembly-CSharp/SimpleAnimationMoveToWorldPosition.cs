/*
 * Moves a transform between two fixed world-space Vector3 points along movementCurve, with the
 * same direction gating and linear-reverse rule as the transform-based mover. Its fields are
 * protected so the XY subclass can reuse them.
 */
using UnityEngine;

public class SimpleAnimationMoveToWorldPosition : SimpleAnimation
{
	public Transform targetTransform;

	public Vector3 startPoint;

	public Vector3 endPoint;

	public AnimationCurve movementCurve;

	public bool playsForward = true;

	public bool playsReverse = true;

	public bool playsLinearInReverse = true;

	protected AnimationCurve animationCurveToUse;

	protected bool currentDirectionForward = true;

	protected AnimationCurve linearMovementCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	public override void setDirection(bool forward)
	{
		currentDirectionForward = forward;
	}

	public override void moveToTime(float time)
	{
		// The curve is chosen again on every call, so a direction change applies on the next step.
		animationCurveToUse = movementCurve;
		if (!currentDirectionForward && playsReverse && playsLinearInReverse)
		{
			animationCurveToUse = linearMovementCurve;
		}
		if (!(targetTransform == null) && ((currentDirectionForward && playsForward) || (!currentDirectionForward && playsReverse)))
		{
			targetTransform.position = AnimationHelper.lerpNoClamp(startPoint, endPoint, animationCurveToUse.Evaluate(time));
		}
	}
}
