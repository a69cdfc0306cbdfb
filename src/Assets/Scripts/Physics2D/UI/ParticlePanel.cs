/*
 * Plays one particle event inside a UI image, stopping the previous loop first so at most one is
 * running. Disabling the panel stops it and hides the image.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class ParticlePanel : MonoBehaviour
{
	public RawImage renderImage;

	private string particleID;

	public void playEvent(string eventKey)
	{
		if (!string.IsNullOrEmpty(this.particleID))
		{
			SingletonMono<ParticleController>.instance.stopLoopingParticles(this.particleID);
		}
		// The image appears only if an id comes back; otherwise a previous image can stay visible.
		this.particleID = ParticleController.playEventInUI(eventKey, this.renderImage);
		if (!string.IsNullOrEmpty(this.particleID))
		{
			this.renderImage.gameObject.SetActive(true);
		}
	}

	private void OnDisable()
	{
		if (!string.IsNullOrEmpty(this.particleID))
		{
			SingletonMono<ParticleController>.instance.stopLoopingParticles(this.particleID);
		}
		this.particleID = null;
		this.renderImage.texture = null;
		this.renderImage.gameObject.SetActive(false);
	}
}
