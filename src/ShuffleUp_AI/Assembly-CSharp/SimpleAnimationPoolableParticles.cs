/*
 * Fires pooled particle effects by key through the ParticleController singleton, using the same
 * threshold-crossing rule as the plain particle animation. It remembers the returned ID, so a new
 * play or a disable stops the previous looping effect. An empty key turns off triggering in that
 * direction.
 */
using UnityEngine;

public sealed class SimpleAnimationPoolableParticles : SimpleAnimation
{
	public Transform source;

	public string forwardTriggerParticleKey;

	public string reverseTriggerParticleKey;

	public float forwardTrigger = 0.5f;

	public float reverseTrigger = 0.5f;

	private bool direction = true;

	private bool applicationIsQuitting;

	private string particleID;

	private bool firstPass;

	private float lastTime;

	private void Awake()
	{
		Application.quitting += ApplicationQuitting;
	}

	private void OnDisable()
	{
		// Nothing is stopped during shutdown or once the controller is gone.
		if (!applicationIsQuitting && !(SingletonMono<ParticleController>.instance == null))
		{
			disableParticle();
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
		if (Application.isPlaying)
		{
			if (!firstPass)
			{
				// With forwardTrigger 0.5, moving from 0.4 to 0.5 fires; a first pass after
				// setDirection never fires.
				if (direction && !string.IsNullOrEmpty(forwardTriggerParticleKey) && lastTime < forwardTrigger && time >= forwardTrigger)
				{
					playParticle(forwardTriggerParticleKey);
				}
				if (!direction && !string.IsNullOrEmpty(reverseTriggerParticleKey) && lastTime > reverseTrigger && time <= reverseTrigger)
				{
					playParticle(reverseTriggerParticleKey);
				}
			}
			firstPass = false;
			lastTime = time;
		}
	}

	private void playParticle(string particleKey)
	{
		// Stopping the previous effect first means this component tracks at most one looping
		// effect at a time.
		if (!string.IsNullOrEmpty(particleID))
		{
			SingletonMono<ParticleController>.instance.stopLoopingParticles(particleID);
		}
		particleID = SingletonMono<ParticleController>.instance.playParticleEventAtSource(particleKey, source);
	}

	private void disableParticle()
	{
		if (!string.IsNullOrEmpty(particleID))
		{
			SingletonMono<ParticleController>.instance.stopLoopingParticles(particleID);
		}
		// Clearing the ID keeps a later disable from stopping the same effect twice.
		particleID = null;
	}
}
