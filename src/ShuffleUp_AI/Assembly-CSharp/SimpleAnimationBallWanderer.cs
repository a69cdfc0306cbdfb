/*
 * Drifts a ball sideways in world x at a random speed that is picked on each direction change, and
 * bounces it off plus or minus maxXExtent.
 */
using UnityEngine;

public sealed class SimpleAnimationBallWanderer : SimpleAnimation
{
	public Transform targetTransform;

	public float xMoveSpeedMax;

	public float maxXExtent = 8f;

	private float xMoveSpeed;

	private int lastMovedFrame = -1;

	public override void setDirection(bool forward)
	{
		xMoveSpeed = xMoveSpeedMax > 0f ? Random.Range(0f - xMoveSpeedMax, xMoveSpeedMax) : 0f;
	}

	public override void moveToTime(float time)
	{
		if (!Application.isPlaying || targetTransform == null)
		{
			return;
		}
		// lastMovedFrame limits movement to once per frame. moveToTime can run several times in
		// one frame, for example from moveToFront, applyTime and Update.
		if (xMoveSpeedMax <= 0f || xMoveSpeed == 0f || lastMovedFrame == Time.frameCount)
		{
			return;
		}
		lastMovedFrame = Time.frameCount;
		Vector3 position = targetTransform.position;
		position.x += xMoveSpeed * Time.deltaTime;
		if (position.x > maxXExtent)
		{
			position.x = maxXExtent;
			// Forcing the sign negative turns the ball back inward.
			xMoveSpeed = 0f - Mathf.Abs(xMoveSpeed);
		}
		else if (position.x < 0f - maxXExtent)
		{
			position.x = 0f - maxXExtent;
			xMoveSpeed = Mathf.Abs(xMoveSpeed);
		}
		targetTransform.position = position;
	}
}
