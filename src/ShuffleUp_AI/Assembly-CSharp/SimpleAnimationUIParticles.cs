/*
 * Plays a UI particle event into renderImage when forward playback crosses forwardTrigger.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class SimpleAnimationUIParticles : SimpleAnimation
{
	public RawImage renderImage;

	public string forwardTriggerParticleKey;

	public float forwardTrigger = 0.5f;

	private bool direction = true;

	private float lastTime = -1f;

	public override void setDirection(bool forward)
	{
		direction = forward;
		// Resetting to -1 re-arms the trigger for each play. A forwardTrigger of 0 fires on the
		// first applied time of 0 after a forward restart.
		lastTime = -1f;
	}

	public override void moveToTime(float time)
	{
		if (!Application.isPlaying)
		{
			return;
		}
		if (direction && lastTime < forwardTrigger && time >= forwardTrigger)
		{
			playParticles();
		}
		lastTime = time;
	}

	private void playParticles()
	{
		if (renderImage == null || string.IsNullOrEmpty(forwardTriggerParticleKey))
		{
			return;
		}
		renderImage.gameObject.SetActive(true);
		ParticleController.playEventInUI(forwardTriggerParticleKey, renderImage);
	}
}
