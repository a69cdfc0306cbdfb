/*
 * Holds one sound event's settings: its clips with their lengths at matching indexes, a group name
 * for mixing, a volume, a pitch range, a pan and whether playback starts at a random time.
 * nextClipIndex picks a clip at random but avoids repeating the previous pick when there is more
 * than one clip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public sealed class SoundEvent
{
	public string eventKey = "NewSoundEvent";

	public string groupName = "effects";

	public List<AudioClip> clipList = new List<AudioClip>();

	public List<float> clipLengths = new List<float>();

	public float volume = 1f;

	public float minPitch = 1f;

	public float maxPitch = 1f;

	public float pan;

	public bool startAtRandomTime;

	/// <summary>
	/// -1 until a clip has been picked.
	/// </summary>
	private int lastClipIndex = -1;

	public int nextClipIndex()
	{
		if (clipList == null || clipList.Count == 0)
		{
			return -1;
		}
		if (clipList.Count == 1)
		{
			lastClipIndex = 0;
			return 0;
		}
		// Draws from Count - 1 values, then steps past the last pick. For example, with 3 clips
		// and last 1: Range(0, 2) gives 0 or 1, and 1 becomes 2, so the result is 0 or 2.
		int index = UnityEngine.Random.Range(0, clipList.Count - 1);
		if (index >= lastClipIndex && lastClipIndex >= 0)
		{
			index++;
		}
		lastClipIndex = index;
		return index;
	}

	public float clipLength(int index)
	{
		if (clipLengths == null || index < 0 || index >= clipLengths.Count)
		{
			// An index with no stored length, including -1, gives 0.
			return 0f;
		}
		return clipLengths[index];
	}

	public float randomPitch()
	{
		// The float form of Random.Range can return either bound, so equal bounds give a fixed
		// pitch.
		return UnityEngine.Random.Range(minPitch, maxPitch);
	}
}
