/*
 * Extends the world-position mover: x follows movementCurve, y follows additionalAxisCurve, and z
 * is kept. In linear reverse both axes use the identity curve, so the return path is a straight
 * line.
 */
using UnityEngine;

public sealed class SimpleAnimationMoveToWorldPositionXY : SimpleAnimationMoveToWorldPosition
{
	public AnimationCurve additionalAxisCurve;

	private AnimationCurve additionalAxisCurveToUse;

	public override void moveToTime(float time)
	{
		animationCurveToUse = movementCurve;
		additionalAxisCurveToUse = additionalAxisCurve;
		if (!currentDirectionForward && playsReverse && playsLinearInReverse)
		{
			animationCurveToUse = linearMovementCurve;
			additionalAxisCurveToUse = linearMovementCurve;
		}
		if (!(targetTransform == null))
		{
			Vector3 position = targetTransform.position;
			if ((currentDirectionForward && playsForward) || (!currentDirectionForward && playsReverse))
			{
				position.x = AnimationHelper.lerpNoClamp(startPoint.x, endPoint.x, animationCurveToUse.Evaluate(time));
				position.y = AnimationHelper.lerpNoClamp(startPoint.y, endPoint.y, additionalAxisCurveToUse.Evaluate(time));
			}
			// When the direction is switched off, this writes back the unchanged position.
			targetTransform.position = position;
		}
	}
}
