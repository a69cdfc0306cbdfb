/*
 * Wobbles the object's local z angle in repeating cycles about the angles captured at start. Each
 * cycle is a fading sine swing for vibrateDuration, then stillness for restDuration. Starting
 * while running and stopping while stopped do nothing. Stopping or disabling puts the captured
 * angles back.
 */
using UnityEngine;

public class Vibrate : MonoBehaviour {
	public float angle = 8f;
	public float frequency = 12f;
	public float vibrateDuration = 0.5f;
	public float restDuration = 1.5f;

	private bool isVibrating = false;
	private float vibrateTime = 0f;
	private Vector3 restingAngles;

	public void StartAnimation() {
		if (isVibrating) {
			return;
		}

		restingAngles = transform.localEulerAngles;
		vibrateTime = 0f;
		isVibrating = true;
	}

	public void StopAnimation() {
		if (!isVibrating) {
			return;
		}

		isVibrating = false;
		transform.localEulerAngles = restingAngles;
	}

	void OnDisable() {
		if (isVibrating) {
			transform.localEulerAngles = restingAngles;
		}
	}

	void Update() {
		if (!isVibrating) {
			return;
		}

		vibrateTime += Time.deltaTime;
		float cycle = vibrateDuration + restDuration;
		// A zero-length cycle skips Repeat so that it is not asked to wrap by zero.
		float inCycle = cycle > 0f ? Mathf.Repeat(vibrateTime, cycle) : 0f;

		Vector3 angles = restingAngles;
		if (inCycle < vibrateDuration) {
			// Fade falls from 1 to 0 across the swing. Example: halfway through a 0.5 s swing the
			// default 8-degree amplitude is down to 4 degrees.
			float fade = 1f - inCycle / vibrateDuration;
			angles.z += Mathf.Sin(inCycle * frequency * 2f * Mathf.PI) * angle * fade;
		}
		transform.localEulerAngles = angles;
	}
}
