/*
 * Scales its object up and down in a sine wave around the scale it had when first started, by
 * amount either way and at speed cycles per second, leaving the z scale alone. The base scale is
 * captured only once and is put back on stop, on restart and on disable.
 */
using UnityEngine;

public sealed class Pulsate : MonoBehaviour
{
	public float speed = 1f;

	public float amount = 0.1f;

	public bool playOnEnable = true;

	private Vector3 baseScale = Vector3.one;

	private bool hasBaseScale;

	private bool isAnimating;

	private float phase;

	private void OnEnable()
	{
		if (playOnEnable)
		{
			startAnimation();
		}
	}

	private void OnDisable()
	{
		if (hasBaseScale)
		{
			transform.localScale = baseScale;
		}
	}

	public void startAnimation()
	{
		cacheBaseScale();
		isAnimating = true;
	}

	public void restartAnimation()
	{
		cacheBaseScale();
		phase = 0f;
		transform.localScale = baseScale;
		isAnimating = true;
	}

	public void stopAnimation()
	{
		isAnimating = false;
		phase = 0f;
		if (hasBaseScale)
		{
			transform.localScale = baseScale;
		}
	}

	private void cacheBaseScale()
	{
		if (!hasBaseScale)
		{
			baseScale = transform.localScale;
			hasBaseScale = true;
		}
	}

	private void Update()
	{
		if (!isAnimating)
		{
			return;
		}
		phase += Time.deltaTime * speed;
		// Wraps phase back into the 0 to 1 range; e.g. 1.3 becomes about 0.3.
		if (phase > 1f)
		{
			phase -= Mathf.Floor(phase);
		}
		float scale = 1f + amount * Mathf.Sin(phase * 2f * Mathf.PI);
		transform.localScale = new Vector3(baseScale.x * scale, baseScale.y * scale, baseScale.z);
	}
}
