/*
 * Animates one award coin in two phases. explodeCoinsAnimation sends it out from its parent's
 * origin along an angle. flashCoinsAnimation pulses its scale, then moves and spins it to the
 * point set by SetLerpMoveEndPoint, runs the callbacks and deactivates it. Coroutines run on the
 * AnimationHelper singleton when present, otherwise on the coin. Each start, and reset, stops the
 * running routine first.
 */
using System;
using UnityEngine;

public sealed class AwardCoin : MonoBehaviour
{
	public float explodeDistance = 250f;

	public float explodeTime = 0.35f;

	public float flashTime = 0.12f;

	public float flashScale = 1.3f;

	public float lerpTime = 0.45f;

	public float spinDegrees = 360f;

	private Transform lerpMoveEndPoint;

	private bool animationIsPlaying;

	private MonoBehaviour animationRunner;

	private Coroutine animationRoutine;

	public void SetLerpMoveEndPoint(Transform endPoint)
	{
		lerpMoveEndPoint = endPoint;
	}

	public bool IsAnimationPlaying()
	{
		return animationIsPlaying;
	}

	public void explodeCoinsAnimation(float angle)
	{
		stopAnimation();
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
		animationIsPlaying = true;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		// Rotates up around z: angle 0 sends the coin 250 units up, angle 90 sends it 250 units
		// along -x.
		Vector3 target = Quaternion.Euler(0f, 0f, angle) * Vector3.up * explodeDistance;
		AnimationCurve curve = SingletonMono<AnimationHelper>.instance != null ? SingletonMono<AnimationHelper>.instance.easeOut : null;
		animationRoutine = AnimationHelper.lerpMe(runner(), explodeTime, curve, (float t) =>
		{
			transform.localPosition = Vector3.LerpUnclamped(Vector3.zero, target, t);
		}, () =>
		{
			animationIsPlaying = false;
		});
	}

	public void flashCoinsAnimation(bool flipAnimation, Action lerpCoinCount = null, Action completion = null)
	{
		stopAnimation();
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
		animationIsPlaying = true;
		float spin = flipAnimation ? -spinDegrees : spinDegrees;
		animationRoutine = AnimationHelper.lerpMe(runner(), flashTime, (float t) =>
		{
			// sin(t·pi) rises 0→1→0, so with flashScale 1.3 the coin peaks at 1.3 at t = 0.5 and
			// returns to 1.
			float scale = Mathf.Lerp(1f, flashScale, Mathf.Sin(t * Mathf.PI));
			transform.localScale = new Vector3(scale, scale, 1f);
		}, () =>
		{
			transform.localScale = Vector3.one;
			// Starts from wherever the explode phase left the coin, in world space.
			Vector3 startPosition = transform.position;
			// Stored in animationRoutine so that stopAnimation also cancels this second phase.
			animationRoutine = AnimationHelper.lerpMe(runner(), lerpTime, (float t) =>
			{
				if (lerpMoveEndPoint != null)
				{
					transform.position = Vector3.Lerp(startPosition, lerpMoveEndPoint.position, t);
				}
				transform.localRotation = Quaternion.Euler(0f, 0f, spin * t);
			}, () =>
			{
				animationIsPlaying = false;
				// Order: the count callback first, then deactivation, then completion.
				if (lerpCoinCount != null)
				{
					lerpCoinCount();
				}
				gameObject.SetActive(false);
				if (completion != null)
				{
					completion();
				}
			});
		});
	}

	public void reset()
	{
		stopAnimation();
		animationIsPlaying = false;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		if (gameObject.activeSelf)
		{
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Cached, so stopAnimation stops the routine on the same object that started it; once the coin
	/// itself is cached, it stays the runner.
	/// </summary>
	private MonoBehaviour runner()
	{
		if (animationRunner == null)
		{
			animationRunner = SingletonMono<AnimationHelper>.instance;
			if (animationRunner == null)
			{
				animationRunner = this;
			}
		}
		return animationRunner;
	}

	private void stopAnimation()
	{
		if (animationRoutine != null && animationRunner != null)
		{
			animationRunner.StopCoroutine(animationRoutine);
		}
		animationRoutine = null;
	}
}
