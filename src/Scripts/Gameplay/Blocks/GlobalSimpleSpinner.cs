/*
 * Keeps one shared rotation angle that advances by speed degrees per second, for other objects to
 * read through GetCurrentRotation. It pauses while the last "GameplayShouldPause" notification
 * carried true.
 */
using UnityEngine;

public sealed class GlobalSimpleSpinner : SingletonMono<GlobalSimpleSpinner>
{
	public float speed = -10f;

	private float currentRotation;

	private bool isSpinning = true;

	public float GetCurrentRotation()
	{
		return currentRotation;
	}

	private void OnEnable()
	{
		NotificationServer.instance.addObserver(gameObject, "GameplayShouldPause", pauseSpinning);
	}

	private void OnDisable()
	{
		NotificationServer.instance.removeObserver(gameObject, "GameplayShouldPause");
	}

	private void pauseSpinning(object note)
	{
		// Only a boxed true pauses; false or a value that is not a bool resumes spinning.
		isSpinning = !(note is bool && (bool)note);
	}

	private void Update()
	{
		if (!isSpinning)
		{
			return;
		}
		// Repeat wraps the angle into [0, 360): with speed -10, an angle of 0 becomes 350 after
		// one second.
		currentRotation = Mathf.Repeat(currentRotation + speed * Time.deltaTime, 360f);
	}
}
