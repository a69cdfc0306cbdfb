/*
 * Pairs a looping background SoundEvent with random one-shot SoundEvents played at random
 * intervals. Callers start or stop the loop and feed frame time into countdownToEvent. Each time
 * the countdown runs out, it plays a random event and rerolls the countdown between the minimum
 * and maximum delays.
 */
using System;
using System.Linq;
using UnityEngine;


[Serializable]
public sealed class CompoundSoundEvent
{
	public string eventKey = "NewCompoundEvent";
	
	// The background loop event
	public SoundEvent backgroundLoop;
	

	// The random events
	public SoundEvent randomEvents;

	public float minimumTimeDelay = 0.5f;
	public float maximumTimeDelay = 1.5f;

	
	public CompoundSoundEvent()
	{
		backgroundLoop = new SoundEvent();		
		backgroundLoop.eventKey = "NewCompoundEvent_BackgroundLoop";
		
		randomEvents = new SoundEvent();
		randomEvents.eventKey = "NewCompoundEvent_RandomSounds";
	}
	
	public bool hasBackgroundLoop()
	{
		if (backgroundLoop == null || backgroundLoop.clipList == null || backgroundLoop.clipList.Count <= 0) {
			return false;
		}
			
		return true;
	}
	
	public bool hasRandomEvents()
	{
		if (randomEvents == null || randomEvents.clipList == null || randomEvents.clipList.Count <= 0) {
			return false;
		}
		return true;
	}
	
	public void startBackgroundLoop()
	{
		if (!hasBackgroundLoop()) {
			return; 
		}
		
		SoundController.playLoopingEvent(backgroundLoop.eventKey, backgroundLoop.eventKey, null);
	}
	
	public void stopBackgroundLoop()
	{
		SoundController.stopLoopingEvent(backgroundLoop.eventKey);
	}
	
	/// <summary>
	/// Starts at zero, so the first countdownToEvent call fires at once unless resetCountdown ran
	/// first.
	/// </summary>
	private float eventCountdown = 0.0f;
	
	public void resetCountdown()
	{
		eventCountdown = UnityEngine.Random.Range(minimumTimeDelay, maximumTimeDelay);
	}
	
	public void countdownToEvent(float timeDelta)
	{
		eventCountdown -= timeDelta;

		// With delays 0.5–1.5 rolling 1.0, an event plays after frames totalling 1.0 seconds;
		// leftover time is dropped, and the countdown rerolls even with no random events.
		if (eventCountdown <= 0f) {
			if (hasRandomEvents()) {
				SoundController.playSoundEvent(randomEvents, (Transform)null);
			}
			resetCountdown();
		}
	}
}
