/*
 * Plays a mallet strike. initializeAndRun must come first: it caches the curve key counts, stores
 * the target and start position, and sets the facing. It then stops the character animator's
 * playback and runs attackAnimator forward. attackAnimator drives moveToTime, which moves
 * moverTransform from startPos toward the target plus an offset, scales scaleTransform, flips it
 * back after flipBackTime, and fires hammerHit once past particleTrigger. On completion the mover
 * returns to its local origin at unit scale, the mallet is unequipped and the optional callback
 * runs.
 */
using System;
using UnityEngine;

public sealed class SimpleAnimationMalletBlock : SimpleAnimation
{
	public SimpleAnimator attackAnimator;

	public Transform moverTransform;

	public Transform scaleTransform;

	public float xOffset = 1.5f;

	public float yOffset = 1f;

	public AnimationCurve xMovementCurve;

	public AnimationCurve yMovementCurve;

	public float flipBackTime;

	public ParticleSystem hammerHit;

	public float particleTrigger;

	public AnimationCurve xScale;

	public AnimationCurve yScale;

	private Vector3 startPos;

	private Transform endPoint;

	private bool effectPlayed;

	private int xMovementKeysLength = -1;

	private int yMovementKeysLength = -1;

	private int xScaleKeysLength = -1;

	private int yScaleKeysLength = -1;

	private int flip = 1;

	public override void moveToTime(float time)
	{
		if (moverTransform == null)
		{
			return;
		}
		Vector3 position = moverTransform.position;
		// Here a curve needs only one key to apply; the other animations in this set require two.
		if (xMovementKeysLength > 0)
		{
			// The x offset is multiplied by flip, so a flipped strike lands on the opposite side
			// of the target.
			position.x = AnimationHelper.lerpNoClamp(startPos.x, endPoint.position.x + xOffset * (float)flip, xMovementCurve.Evaluate(time));
		}
		if (yMovementKeysLength > 0)
		{
			position.y = AnimationHelper.lerpNoClamp(startPos.y, endPoint.position.y + yOffset, yMovementCurve.Evaluate(time));
		}
		moverTransform.position = position;
		Vector3 localScale = scaleTransform.localScale;
		if (xScaleKeysLength > 0)
		{
			localScale.x = xScale.Evaluate(time);
		}
		if (yScaleKeysLength > 0)
		{
			localScale.y = yScale.Evaluate(time);
		}
		// A flipped strike reverses the scale x only after flipBackTime.
		if (flip < 0 && time > flipBackTime)
		{
			localScale.x *= -1f;
		}
		scaleTransform.localScale = localScale;
		// effectPlayed is cleared in initializeAndRun, so the particles fire once per strike.
		if (!effectPlayed && time > particleTrigger)
		{
			hammerHit.Play(withChildren: true);
			effectPlayed = true;
		}
	}

	public void initializeAndRun(Transform target, bool isFlipped, Action completionCallback = null)
	{
		// The key counts are cached on the first strike only.
		if (xScaleKeysLength == -1)
		{
			CacheKeysLength();
		}
		endPoint = target;
		startPos = moverTransform.transform.position;
		effectPlayed = false;
		flip = 1;
		if (isFlipped)
		{
			flip = -1;
			// A flipped strike starts 4 units further right.
			startPos.x += 4f;
		}
		Vector3 localScale = moverTransform.localScale;
		// The mover's scale x becomes +1 or -1 to mirror the mallet.
		localScale.x = flip;
		moverTransform.localScale = localScale;
		SingletonMono<PlaytimeOverseer>.instance.characterAnimator.animatorController.StopPlayback();
		attackAnimator.goForward(delegate
		{
			// This rewinds the attack animation so the next goForward starts from the beginning.
			attackAnimator.moveToFront();
			moverTransform.localScale = Vector3.one;
			moverTransform.transform.localPosition = Vector3.zero;
			SingletonMono<PlaytimeOverseer>.instance.characterAnimator.unequipMallet();
			if (completionCallback != null)
			{
				completionCallback();
			}
		});
	}

	public void CacheKeysLength()
	{
		xMovementKeysLength = xMovementCurve.keys.Length;
		yMovementKeysLength = yMovementCurve.keys.Length;
		xScaleKeysLength = xScale.keys.Length;
		yScaleKeysLength = yScale.keys.Length;
	}
}
