/*
 * Plays a celebration voice clip picked by how many of three star thresholds the current score
 * meets, but only within a time window. The first PlaySuccessSound call starts a timer of
 * soundsPlayingDuration, after which calls stay silent; enabling or disabling the component resets
 * the flags and cached level.
 */
using UnityEngine;

public class GameSuccessPiffleSounds : MonoBehaviour {
	LevelMeta theLevel;
	
	[Header("Timing")]
	public float soundsPlayingDuration = 7.0f;
	bool isAllowedToPlaySound;
	bool hasStartedCountdown = false;
	
	void OnEnable () {
		Reset ();
	}
	
	void OnDisable () {
		Reset ();
	}
	
	void Reset() {
		isAllowedToPlaySound = true;
		hasStartedCountdown = false;
		theLevel = null;
		StopAllCoroutines ();
	}
	
	public void PlaySuccessSound() {
		if (theLevel == null) {
			theLevel = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
		}
		if (theLevel == null) {
			return;
		}
		
		if (isAllowedToPlaySound) {
			int theScore = SingletonMono<PlaytimeOverseer>.instance.scoreThisLevel;
			int maxStars = 3;
			int starsEarned = 0;
			// Always checks three stars; thresholds 100/200/300 and score 150 play "…Star1", and a
			// score below all plays "…Star0".
			for (int s = 1; s <= maxStars; s++) {
				int starScore = theLevel.scoreNeededForStar(s);
				if (theScore >= starScore) {
					starsEarned += 1;
				}
			}
			
			string starsString = string.Format ("UI_Character_Celebrate_Piffle_Star{0}", starsEarned);
			SoundController.playSoundEvent (starsString);
			
			if (!hasStartedCountdown) {
				hasStartedCountdown = true;
				AnimationHelper.playAfterDelay (this, soundsPlayingDuration, () => {
					isAllowedToPlaySound = false;
				});
			}
		}
	}
}
