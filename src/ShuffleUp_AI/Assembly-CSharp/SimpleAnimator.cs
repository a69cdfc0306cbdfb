/*
 * Runs a timeline from 0 to duration, forward or in reverse, and pushes the current time to every
 * SimpleAnimation on the same GameObject. The start calls set the direction and completion
 * callback, then apply the time at once. Update advances the time by speed times delta time,
 * clamps it at the ends and fires the callback once. playCount works as a generation counter, so a
 * stopped or replaced play never fires its callback.
 */
using System;
using UnityEngine;

public sealed class SimpleAnimator : MonoBehaviour
{
	public float duration = 1f;

	public float forwardSpeed = 1f;

	public float reverseSpeed = 1f;

	private float currentTime;

	private bool isPlaying;

	private bool playingForward = true;

	private Action onCompletion;

	private int playCount;

	public void go(bool forward)
	{
		startPlaying(forward, null);
	}

	public void goForward(Action onComplete = null)
	{
		// A finished forward play is rewound first; otherwise it would complete again on its next
		// Update.
		if (currentTime >= duration)
		{
			moveToFront();
		}
		startPlaying(true, onComplete);
	}

	public void goReverse(Action onComplete = null)
	{
		startPlaying(false, onComplete);
	}

	public void playForward()
	{
		restartAnimation(true, null);
	}

	public void restartAnimation(bool forward = true, Action completion = null)
	{
		if (forward)
		{
			moveToFront();
		}
		else
		{
			moveToEnd();
		}
		startPlaying(forward, completion);
	}

	public void moveToFront()
	{
		currentTime = 0f;
		// Rewinds through each SimpleAnimation's own moveToFront, which by default applies time 0.
		SimpleAnimation[] animations = GetComponents<SimpleAnimation>();
		for (int i = 0; i < animations.Length; i++)
		{
			animations[i].moveToFront();
		}
	}

	public void moveToEnd()
	{
		currentTime = Mathf.Max(duration, 0f);
		applyTime();
	}

	public void stop()
	{
		isPlaying = false;
		onCompletion = null;
		playCount++;
	}

	public void stopAndMoveToFront()
	{
		stop();
		moveToFront();
	}

	public bool isAtFront()
	{
		return currentTime <= 0f;
	}

	public bool animationIsPlaying()
	{
		return isPlaying;
	}

	private void startPlaying(bool forward, Action completion)
	{
		playingForward = forward;
		onCompletion = completion;
		isPlaying = true;
		playCount++;
		SimpleAnimation[] animations = GetComponents<SimpleAnimation>();
		for (int i = 0; i < animations.Length; i++)
		{
			animations[i].setDirection(forward);
		}
		applyTime();
	}

	private void applyTime()
	{
		SimpleAnimation[] animations = GetComponents<SimpleAnimation>();
		for (int i = 0; i < animations.Length; i++)
		{
			animations[i].moveToTime(currentTime);
		}
	}

	private void Update()
	{
		if (!isPlaying)
		{
			return;
		}
		int thisPlay = playCount;
		float end = Mathf.Max(duration, 0f);
		bool reachedEnd;
		if (playingForward)
		{
			currentTime += forwardSpeed * Time.deltaTime;
			reachedEnd = currentTime >= end;
		}
		else
		{
			currentTime -= reverseSpeed * Time.deltaTime;
			reachedEnd = currentTime <= 0f;
		}
		if (reachedEnd)
		{
			currentTime = playingForward ? end : 0f;
		}
		applyTime();
		// The check thisPlay == playCount skips the callback when applyTime started or stopped
		// another play during this frame, for example a hopper restarting itself.
		if (reachedEnd && isPlaying && thisPlay == playCount)
		{
			Action completion = onCompletion;
			onCompletion = null;
			isPlaying = false;
			if (completion != null)
			{
				completion();
			}
		}
	}
}
