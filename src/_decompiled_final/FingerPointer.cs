/*
 * Animates a pointing finger that bobs repeatedly along pointDirection and, on goAway, shrinks to
 * nothing and deactivates. OnEnable captures the rest position and scale, and OnDisable restores
 * them, so each activation starts from the same pose.
 */
using UnityEngine;

public sealed class FingerPointer : MonoBehaviour
{
	public Vector3 pointDirection = Vector3.down;

	public float pokeDistance = 20f;

	public float pokeSpeed = 2f;

	public float goAwayTime = 0.2f;

	private Vector3 restingPosition;

	private Vector3 restingScale;

	private float pokeTime;

	private bool isGoingAway;

	private void OnEnable()
	{
		restingPosition = transform.localPosition;
		restingScale = transform.localScale;
		pokeTime = 0f;
		isGoingAway = false;
	}

	private void OnDisable()
	{
		transform.localPosition = restingPosition;
		transform.localScale = restingScale;
	}

	private void Update()
	{
		if (isGoingAway)
		{
			return;
		}
		// Unscaled time keeps the poke moving while the time scale is zero. |sin(πt)| peaks once
		// per unit of pokeTime, so pokeSpeed 2 gives two pokes a second, each reaching
		// pokeDistance 20.
		pokeTime += Time.unscaledDeltaTime * pokeSpeed;
		float poke = Mathf.Abs(Mathf.Sin(pokeTime * Mathf.PI));
		transform.localPosition = restingPosition + pointDirection.normalized * (poke * pokeDistance);
	}

	public void goAway()
	{
		if (isGoingAway || !gameObject.activeInHierarchy)
		{
			return;
		}
		isGoingAway = true;
		Vector3 startScale = transform.localScale;
		AnimationHelper.lerpMe(this, goAwayTime, delegate(float lerpValue)
		{
			transform.localScale = Vector3.Lerp(startScale, Vector3.zero, lerpValue);
		}, delegate
		{
			gameObject.SetActive(false);
		});
	}
}
