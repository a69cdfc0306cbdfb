/*
 * Plays a particle system when the animation time crosses a threshold: forwardTrigger going up
 * while playing forward, reverseTrigger going down in reverse. setDirection resets tracking, and
 * the step after it only records the time. Starting a run beyond the trigger therefore fires
 * nothing.
 */
using UnityEngine;

public sealed class SimpleAnimationParticles : SimpleAnimation
{
	public ParticleSystem theParticleSystem;

	public float forwardTrigger = 0.5f;

	public float reverseTrigger = 0.5f;

	private bool direction = true;

	private bool applicationIsQuitting;

	private bool firstPass;

	private float lastTime;

	private void Awake()
	{
		// The quitting flag lets OnDisable skip the particle system during shutdown.
		Application.quitting += ApplicationQuitting;
	}

	private void OnDisable()
	{
		// Only looping systems are stopped; one-shot bursts finish on their own.
		if (!applicationIsQuitting && theParticleSystem.main.loop)
		{
			theParticleSystem.Stop(withChildren: true);
		}
	}

	private void OnDestroy()
	{
		Application.quitting -= ApplicationQuitting;
	}

	private void ApplicationQuitting()
	{
		applicationIsQuitting = true;
	}

	public override void setDirection(bool forward)
	{
		lastTime = -1f;
		direction = forward;
		firstPass = true;
	}

	public override void moveToTime(float time)
	{
		if (!Application.isPlaying || theParticleSystem == null)
		{
			return;
		}
		// Firing needs a previous time from this run; the first pass only records one.
		if (!firstPass)
		{
			// With forwardTrigger 0.5, a step from 0.4 to 0.6 fires, and so does one landing
			// exactly on 0.5.
			if (direction && lastTime < forwardTrigger && time >= forwardTrigger)
			{
				theParticleSystem.Play(withChildren: true);
			}
			if (!direction && lastTime > reverseTrigger && time <= reverseTrigger)
			{
				theParticleSystem.Play(withChildren: true);
			}
		}
		firstPass = false;
		lastTime = time;
	}
}
