/*
 * Renders a camera into a square RenderTexture shown on a UI RawImage; prepareForParticles sets
 * this up and prepareForPool tears the link down. Missing camera and center references fall back
 * to this object. The texture is created once and kept, so textureSize only matters before the
 * first call.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class UIParticleCamera : MonoBehaviour
{
	public Camera particleCamera;

	public Transform centerSource;

	public int textureSize = 256;

	private RenderTexture renderTexture;

	private RawImage destinationImage;

	public void prepareForParticles(RawImage destination)
	{
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
		if (particleCamera == null)
		{
			particleCamera = GetComponent<Camera>();
		}
		if (centerSource == null)
		{
			centerSource = transform;
		}
		if (renderTexture == null)
		{
			renderTexture = new RenderTexture(textureSize, textureSize, 16);
			renderTexture.name = "UI Particle RenderTexture";
			renderTexture.Create();
		}
		if (particleCamera != null)
		{
			particleCamera.targetTexture = renderTexture;
			particleCamera.enabled = true;
		}
		destinationImage = destination;
		if (destinationImage != null)
		{
			destinationImage.texture = renderTexture;
		}
	}

	public void prepareForPool()
	{
		// The image is cleared only if it still shows this texture, which leaves alone an image
		// already given another texture.
		if (destinationImage != null && destinationImage.texture == renderTexture)
		{
			destinationImage.texture = null;
		}
		destinationImage = null;
		if (particleCamera != null)
		{
			particleCamera.enabled = false;
		}
		gameObject.SetActive(false);
	}
}
