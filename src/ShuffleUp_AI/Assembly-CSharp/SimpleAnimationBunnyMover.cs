/*
 * Moves a transform sideways at a randomised speed each animation step, turns it around at random
 * moments, and mirrors a child graphic so it faces the way it travels. moveToFront must run before
 * playback: it puts the transform at startX, aims it toward the opposite side of zero and sets
 * effectiveSpeed and the first reversal time. Once past minPlayTime and outside the startX–endX
 * span, it stops its SimpleAnimator and sends bunnyDidFinish up the hierarchy. runAway reverses
 * it, speeds it up and holds off further random turns.
 */
using UnityEngine;

public sealed class SimpleAnimationBunnyMover : SimpleAnimation
{
	public Transform targetTransform;

	public Transform bunnySVG;

	public float speedFactor = 1f;

	public float direction = 1f;

	public float startX = 1100f;

	public float endX = -1100f;

	public float minPlayTime = 5f;

	private float effectiveSpeed;

	private float bunnyDirection = -1f;

	private float reverseCheckTime = 5f;

	public void setStartItems(float dir, float start, float end)
	{
		direction = dir;
		startX = start;
		endX = end;
	}

	public override void moveToFront()
	{
		Vector3 localPosition = targetTransform.localPosition;
		localPosition.x = startX;
		direction = 1f;
		if (startX > 0f)
		{
			direction = -1f;
		}
		targetTransform.localPosition = localPosition;
		// The first random reversal check falls 4 to 8 seconds into the animation.
		reverseCheckTime = Random.Range(4f, 8f);
		// The speed varies by up to ±20%, so a speedFactor of 100 gives 80 to 120 units per
		// second.
		effectiveSpeed = speedFactor + randomTweak(speedFactor);
	}

	private float randomTweak(float originalFactor, float tweakAmount = 0.2f)
	{
		return Random.Range((0f - originalFactor) * tweakAmount, originalFactor * tweakAmount);
	}

	public override void moveToTime(float time)
	{
		Vector3 localPosition = targetTransform.localPosition;
		// Distance comes from Time.deltaTime, not from the time argument; time only gates
		// finishing and reversals.
		localPosition.x += effectiveSpeed * direction * Time.deltaTime;
		targetTransform.localPosition = localPosition;
		if (time > minPlayTime && outOfBounds(localPosition))
		{
			SimpleAnimator component = GetComponent<SimpleAnimator>();
			component.stop();
			SendMessageUpwards("bunnyDidFinish", SendMessageOptions.DontRequireReceiver);
		}
		if (time > reverseCheckTime)
		{
			// Each check schedules the next one 1 to 4 seconds later and reverses with a 55%
			// chance.
			reverseCheckTime += Random.Range(1f, 4f);
			if (Random.value > 0.45f)
			{
				direction *= -1f;
			}
		}
		if (bunnyDirection != direction)
		{
			bunnyDirection = direction;
			// The scale x is the negated direction, so travel to the right (+1) gives a scale of
			// -1.
			bunnySVG.localScale = new Vector3(bunnyDirection * -1f, 1f, 1f);
		}
	}

	private bool outOfBounds(Vector3 pos)
	{
		// Either ordering of startX and endX works; equal values never count as out of bounds.
		if (startX > endX)
		{
			if (pos.x > startX || pos.x < endX)
			{
				return true;
			}
		}
		if (startX < endX && (pos.x > endX || pos.x < startX))
		{
			return true;
		}
		return false;
	}

	public void runAway()
	{
		// Pushing the check 100 seconds ahead stops random turns; the speed becomes ten times
		// effectiveSpeed.
		reverseCheckTime += 100f;
		effectiveSpeed *= 10f;
		direction *= -1f;
	}
}
