/*
 * Plays soundKey once when the time crosses forwardTrigger while playing forward, or
 * reverseTrigger while playing in reverse, but only while the controlling animator is playing.
 */
using UnityEngine;

public sealed class SimpleAnimationSound : SimpleAnimation
{
	public string soundKey;

	public float forwardTrigger;

	public float reverseTrigger;

	public bool playsForward = true;

	public bool playsReverse;

	private bool direction = true;

	private float lastTime = -1f;

	public override void setDirection(bool forward)
	{
		direction = forward;
		// Starting at minus or plus infinity lets a trigger at the very first sampled time count
		// as crossed; for example, a forwardTrigger of 0 fires at time 0.
		lastTime = forward ? float.NegativeInfinity : float.PositiveInfinity;
	}

	public override void moveToTime(float time)
	{
		SimpleAnimator animator = controllingAnimator();
		bool isPlaying = animator != null && animator.animationIsPlaying();
		if (isPlaying && !string.IsNullOrEmpty(soundKey))
		{
			if (direction && playsForward && lastTime < forwardTrigger && time >= forwardTrigger)
			{
				SoundController.playSoundEvent(soundKey, transform);
			}
			if (!direction && playsReverse && lastTime > reverseTrigger && time <= reverseTrigger)
			{
				SoundController.playSoundEvent(soundKey, transform);
			}
		}
		lastTime = time;
	}
}
