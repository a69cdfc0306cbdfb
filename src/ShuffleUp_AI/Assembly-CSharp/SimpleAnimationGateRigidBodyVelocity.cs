/*
 * Multiplies a 2D rigidbody's velocity by the curve value on every step, so the effect compounds:
 * 0.5 applied three times leaves one eighth of the speed.
 */
using UnityEngine;

public sealed class SimpleAnimationGateRigidBodyVelocity : SimpleAnimation
{
	public Rigidbody2D targetRigidbody;

	public AnimationCurve lerpCurve;

	public override void moveToTime(float time)
	{
		if (targetRigidbody != null)
		{
			targetRigidbody.velocity *= lerpCurve.Evaluate(time);
		}
		else
		{
			// Logs instead of throwing when the rigidbody is unassigned.
			MDebug.LogError($"[SimpleAnimationGateRigidBodyVelocity] unassigned rigidbody on animation for object: {base.name}");
		}
	}
}
