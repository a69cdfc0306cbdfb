/*
 * Wraps one AudioSource with playback setup and volume tweens. playClip sets pitch, pan, clip,
 * loop, volume, mixer group and position, records a lowercased event key, and plays only when
 * SoundIsOn is true. duckToVolume, unDuck and fadeTo each stop coroutines on this component, tween
 * the volume with AnimationHelper.lerpMe, and set the exact target when done. VolumeAtFull is the
 * level that ducking starts from and that unDuck and fadeToFullVolume return to.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;

public sealed class AudioSourceController : MonoBehaviour
{
	public AudioSource mySource;
    public string CurrentKey { get; private set; } = string.Empty;
    public float StartTime { get; private set; } = -1f;

	private void Awake()
	{
		// attempt to find the audio source if it was not set
		if (mySource == null)
		{
			// Falls back to the AudioSource on the same GameObject; every other method
			// dereferences mySource.
			mySource = GetComponent<AudioSource>();
			// if it still didn't find an audio source, log an error
			if (mySource == null)
			{
				MDebug.LogError(string.Format("[AudioSourceController] Failed to find AudioSource on GameObject named: '{0}'", gameObject.name));
			}
		}
	}

	public bool SoundIsOn
	{
		get;
		set;
	}

	public float VolumeAtFull
	{
		get;
		
		set;
	}
	
	public void duckToVolume(float finalVolume, float time = 0.2f, Action duckComplete = null)
	{
		// Ignored unless playing, in which case duckComplete never runs.
		if (mySource.isPlaying)
		{
			StopAllCoroutines();
			AnimationHelper.lerpMe(this, time, (lerpValue) =>
			{
				// Tweens from VolumeAtFull, not the current volume: with VolumeAtFull 1 and
				// finalVolume 0.3, halfway gives 0.65.
				mySource.volume = Mathf.Lerp(VolumeAtFull, finalVolume, lerpValue);
				
			}, () =>
			{
				mySource.volume = finalVolume;
				
				if (duckComplete != null)
				{
					duckComplete();
				}
			});			
		}
	}
	
	public void unDuck(float time = 0.1f, Action unDuckComplete = null)
	{
		if (mySource.isPlaying)
		{
			StopAllCoroutines();
			// add a little wind down time to the duck
			float startVolume = mySource.volume;
			AnimationHelper.lerpMe(this, time, (lerpValue) =>
			{
				mySource.volume = Mathf.Lerp(startVolume, VolumeAtFull, lerpValue);
				
			}, () =>
			{
				mySource.volume = VolumeAtFull;
				
				if (unDuckComplete != null)
				{
					unDuckComplete();
				}
			});
		}
	}
	
	
	public void fadeToFullVolume(float time, Action fadeComplete = null)
	{
		fadeTo(VolumeAtFull, time, fadeComplete);
	}
	
	public void fadeTo(float finalVolume, float time, Action fadeComplete = null)
	{
		
		// Unlike ducking, this runs whether or not the source is playing.
		StopAllCoroutines();
		float startVolume = mySource.volume;
		AnimationHelper.lerpMe(this, time, (lerpValue) =>
		{
			mySource.volume = Mathf.Lerp(startVolume, finalVolume, lerpValue);
			
		}, () =>
		{
			mySource.volume = finalVolume;
			
			if (fadeComplete != null)
			{
				fadeComplete();
			}
		});
	}
	
	// Convenience methods
	public bool isPlaying()
	{
		return mySource.isPlaying;
	}
	
	public void stopSource()
	{
		mySource.Stop();
	}
	
	public void restartSource()
	{
		mySource.Play();		
	}
	
	public float clipLength()
	{
		return mySource.clip.length;
	}

    public void setCurrentKey(String key, bool keyIsAlreadyToLowered = false)
    {
        if (key == null) {
            CurrentKey = string.Empty;
            return;
        }

        // "Explosion" becomes "explosion"; passing true skips ToLower for keys that are already
        // lowered.
        CurrentKey = keyIsAlreadyToLowered ? key : key.ToLower();
    }
	
	public void playClip(AudioClip theClip, float volume, float pitch, float pan, bool loops, bool startAtRandomTime, AudioMixerGroup mixerGroup = null, String eventKey = "", bool eventKeyIsAlreadyToLowered = false, Transform location = null)
	{				
		// moving to a specific location
		if (location != null) {
			mySource.transform.position = location.position;
		} else {
			// With no location the source returns to its parent's position, so it needs a parent.
			mySource.transform.position = mySource.transform.parent.position;
		}
		
		
        mySource.Stop();
        mySource.pitch = pitch;
        mySource.panStereo = pan;
        mySource.clip = theClip;
        mySource.loop = loops;
        mySource.volume = volume;
		
		// mixer group set?
		mySource.outputAudioMixerGroup = mixerGroup;
		
        mySource.time = 0f;

        setCurrentKey(eventKey, eventKeyIsAlreadyToLowered);

        // With sound off, the source is fully set up and keyed but not played, and StartTime keeps
        // its old value.
        if (SoundIsOn == false) {
            return;
        }
        
        mySource.Play();
		
        if (startAtRandomTime) {
            // The random offset, anywhere from 0 to the clip length, is applied after Play starts.
            mySource.time = UnityEngine.Random.Range(0, theClip.length);
        }

        StartTime = Time.time;
	}
}
