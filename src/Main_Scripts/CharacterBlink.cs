/*
 * Makes a character blink by switching between open-eye and closed-eye objects on a timer. The
 * timer alternates between a random wait with the eyes open and blinkDuration with the eyes
 * closed. Enabling the component or calling pauseBlinking resets to open eyes with a fresh wait,
 * and while paused Update does nothing.
 */
using UnityEngine;

public sealed class CharacterBlink : MonoBehaviour
{
	public GameObject eyesOpen;

	public GameObject eyesClosed;

	public float minTimeBetweenBlinks = 2f;

	public float maxTimeBetweenBlinks = 5f;

	public float blinkDuration = 0.12f;

	private bool isPaused;

	private bool isBlinking;

	private float timer;

	private void OnEnable()
	{
		showEyes(true);
		isBlinking = false;
		timer = nextBlinkDelay();
	}

	public void pauseBlinking(bool pause)
	{
		isPaused = pause;
		isBlinking = false;
		showEyes(true);
		timer = nextBlinkDelay();
	}

	private void Update()
	{
		if (isPaused)
		{
			return;
		}
		timer -= Time.deltaTime;
		if (timer > 0f)
		{
			return;
		}
		if (isBlinking)
		{
			isBlinking = false;
			showEyes(true);
			timer = nextBlinkDelay();
		}
		else
		{
			isBlinking = true;
			showEyes(false);
			timer = blinkDuration;
		}
	}

	private float nextBlinkDelay()
	{
		// A max below the min collapses the range to the min.
		return Random.Range(minTimeBetweenBlinks, Mathf.Max(minTimeBetweenBlinks, maxTimeBetweenBlinks));
	}

	private void showEyes(bool open)
	{
		if (eyesOpen != null)
		{
			eyesOpen.SetActive(open);
		}
		if (eyesClosed != null)
		{
			eyesClosed.SetActive(!open);
		}
	}
}
