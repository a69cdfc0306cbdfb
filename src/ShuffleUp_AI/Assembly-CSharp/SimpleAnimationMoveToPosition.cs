/*
 * Moves a transform along a curve between two transforms' world positions. setDirection records
 * the play direction. playsForward and playsReverse choose which directions move anything. When
 * reversing with playsLinearInReverse set, a straight 0-to-1 curve replaces movementCurve.
 */
using UnityEngine;

public sealed class SimpleAnimationMoveToPosition : SimpleAnimation
{
	public Transform targetTransform;

	public Transform startPoint;

	public Transform endPoint;

	public AnimationCurve movementCurve;

	public bool playsForward = true;

	public bool playsReverse = true;

	public bool playsLinearInReverse = true;

	private AnimationCurve animationCurveToUse;

	private bool currentDirectionForward = true;

	/// <summary>
	/// This curve is an identity mapping: time 0.3 evaluates to 0.3.
	/// </summary>
	private AnimationCurve linearMovementCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	public override void setDirection(bool forward)
	{
		currentDirectionForward = forward;
	}

	public override void moveToTime(float time)
	{
		animationCurveToUse = movementCurve;
		if (!currentDirectionForward && playsReverse && playsLinearInReverse)
		{
			animationCurveToUse = linearMovementCurve;
		}
		// A direction that is switched off leaves the position untouched.
		if (!(targetTransform == null) && ((currentDirectionForward && playsForward) || (!currentDirectionForward && playsReverse)))
		{
			targetTransform.position = AnimationHelper.lerpNoClamp(startPoint.position, endPoint.position, animationCurveToUse.Evaluate(time));
		}
	}
}
