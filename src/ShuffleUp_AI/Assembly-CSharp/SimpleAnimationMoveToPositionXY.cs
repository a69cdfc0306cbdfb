/*
 * Moves a transform between two transforms' world positions, with separate curves for x and y, so
 * the path can bend; z is left unchanged.
 */
using UnityEngine;

public sealed class SimpleAnimationMoveToPositionXY : SimpleAnimation
{
	public Transform targetTransform;

	public Transform startPoint;

	public Transform endPoint;

	public AnimationCurve xMovementCurve;

	public AnimationCurve yMovementCurve;

	public override void moveToTime(float time)
	{
		if (!(targetTransform == null))
		{
			// Starting from the current position is what preserves z.
			Vector3 position = targetTransform.position;
			position.x = AnimationHelper.lerpNoClamp(startPoint.position.x, endPoint.position.x, xMovementCurve.Evaluate(time));
			position.y = AnimationHelper.lerpNoClamp(startPoint.position.y, endPoint.position.y, yMovementCurve.Evaluate(time));
			targetTransform.position = position;
		}
	}
}
