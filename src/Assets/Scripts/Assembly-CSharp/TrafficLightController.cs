/*
 * Runs the traffic-light freeze power-up. moveTrafficLightsIn brings the lights in with drag input
 * blocked. The next updateProgress drops a boom gate at the character's height, and the one after
 * lifts it, moves the lights out and replays the held row count through deployRows.
 * hasActivationStoppedARowAdvance records which of those two steps comes next, and
 * rowAdvanceCountPrevented, set from outside, holds the count. isAnimationRunning is registered
 * with DragInput so dragging stays blocked while the light body or gate animates, and OnEnable
 * resets everything.
 */
using UnityEngine;

public sealed class TrafficLightController : MonoBehaviour
{
	public SimpleAnimator lightBodyMoverAnimation;

	[Header("Boomgate")]
	public SimpleAnimator boomGateAnimator;

	public Transform boomgate;

	[Header("Red Light")]
	public GameObject redLight;

	public SimpleAnimator redLightAnimation;

	[Header("Orange Light")]
	public GameObject orangeLight;

	public SimpleAnimator orangeLightAnimation;

	[Header("Green Light")]
	public GameObject greenLight;

	public SimpleAnimator greenLightAnimation;

	private int rowAdvanceCountPrevented;

	private bool hasActivationStoppedARowAdvance;

	public bool isPowerupActive
	{
		get;
		private set;
	}

	private void Awake()
	{
		// Registered here and removed in OnDestroy so DragInput never calls into a destroyed
		// controller.
		DragInput.addStopDragEnableFunction(isAnimationRunning);
	}

	private void OnDestroy()
	{
		DragInput.removeStopDragEnableFunction(isAnimationRunning);
	}

	private void OnEnable()
	{
		reset();
	}

	public void updateRowCountAdvancePrevented(int rowCountPrevented)
	{
		rowAdvanceCountPrevented = rowCountPrevented;
	}

	public void updateProgress()
	{
		// Second report after the gate dropped: release the freeze.
		if (hasActivationStoppedARowAdvance)
		{
			allowRowsToAdvance();
			return;
		}
		// With no solid blocks left the freeze ends at once, and zeroing the count means no rows
		// are replayed.
		if (SingletonMono<PlaytimeOverseer>.instance.allSolidBlocksOnScreenDestroyed())
		{
			deactivateFreezeEffect();
			return;
		}
		// First report: red light, gate placed at the character's height and played forward.
		hasActivationStoppedARowAdvance = true;
		updateLights(isGreenOn: false, isOrangeOn: false, isRedOn: true);
		setBoomGateYPos(SingletonMono<PlaytimeOverseer>.instance.characterAnimator.transform.position.y);
		boomGateAnimator.goForward(boomGateAnimationComplete);
	}

	public void deactivateFreezeEffect()
	{
		rowAdvanceCountPrevented = 0;
		hasActivationStoppedARowAdvance = true;
		allowRowsToAdvance();
	}

	public void moveTrafficLightsIn()
	{
		isPowerupActive = true;
		hasActivationStoppedARowAdvance = false;
		// Drag stays off until 0.2 s after the lights arrive, when green gives way to orange
		// alone.
		DragInput.tryEnableDragInput(try_enable: false);
		updateLights(isGreenOn: true, isOrangeOn: false, isRedOn: false);
		lightBodyMoverAnimation.goForward(trafficLightsDidMoveIn);
	}

	private void trafficLightsDidMoveIn()
	{
		updateLights(isGreenOn: true, isOrangeOn: true, isRedOn: false);
		AnimationHelper.playAfterDelay(this, 0.2f, delegate
		{
			updateLights(isGreenOn: false, isOrangeOn: true, isRedOn: false);
			DragInput.tryEnableDragInput(try_enable: true);
		});
		// The looping sound is stopped in boomGateIsNowHiding.
		SoundController.playLoopingEvent("EVENT_Powerup_Freeze_Loop", "EVENT_Powerup_Freeze_Loop", null);
	}

	private void boomGateAnimationComplete()
	{
		SingletonMono<PlaytimeOverseer>.instance.characterAnimator.affectTrafficStop();
		AnimationHelper.playAfterDelay(this, 0.2f, delegate
		{
			NotificationServer.instance.postNotification("AnimateFreezeMove");
			DragInput.tryEnableDragInput(try_enable: true);
		});
	}

	private void allowRowsToAdvance()
	{
		isPowerupActive = false;
		SingletonMono<PlaytimeOverseer>.instance.characterAnimator.equipTrafficOutfitAnimation(false);
		if (!boomGateAnimator.isAtFront())
		{
			boomGateAnimator.goReverse();
		}
		// Waits for the full reverse time even if the gate is already at the front; a duration of
		// 1 with reverseSpeed 2 gives 0.5 s.
		float time = boomGateAnimator.duration / boomGateAnimator.reverseSpeed;
		AnimationHelper.playAfterDelay(this, time, boomGateIsNowHiding);
	}

	private void boomGateIsNowHiding()
	{
		updateLights(isGreenOn: true, isOrangeOn: false, isRedOn: false);
		lightBodyMoverAnimation.goReverse(delegate
		{
			DragInput.tryEnableDragInput(try_enable: true);
		});
		// A finished level drops the held rows instead of deploying them.
		if (SingletonMono<PlaytimeOverseer>.instance.levelIsComplete)
		{
			rowAdvanceCountPrevented = 0;
		}
		if (rowAdvanceCountPrevented != 0)
		{
			// The count is read inside the delayed delegate, so it is the value 0.2 s later, then
			// zeroed.
			AnimationHelper.playAfterDelay(this, 0.2f, delegate
			{
				SingletonMono<PlaytimeOverseer>.instance.deployRows(rowAdvanceCountPrevented);
				rowAdvanceCountPrevented = 0;
			});
		}
		NotificationServer.instance.postNotification("UnfreezeBoard");
		SoundController.stopLoopingEvent("EVENT_Powerup_Freeze_Loop");
	}

	public void reset()
	{
		StopAllCoroutines();
		isPowerupActive = false;
		hasActivationStoppedARowAdvance = false;
		// The gate returns to y 0, every animator snaps to its front, and all lights go off.
		setBoomGateYPos(0f);
		redLightAnimation.stopAndMoveToFront();
		orangeLightAnimation.stopAndMoveToFront();
		greenLightAnimation.stopAndMoveToFront();
		lightBodyMoverAnimation.stopAndMoveToFront();
		boomGateAnimator.stopAndMoveToFront();
		updateLights(isGreenOn: false, isOrangeOn: false, isRedOn: false);
	}

	private bool isAnimationRunning()
	{
		// True when either the light body or the boom gate is animating.
		if (!lightBodyMoverAnimation.animationIsPlaying())
		{
			return boomGateAnimator.animationIsPlaying();
		}
		return true;
	}

	private void updateLights(bool isGreenOn, bool isOrangeOn, bool isRedOn)
	{
		greenLight.SetActive(isGreenOn);
		orangeLight.SetActive(isOrangeOn);
		redLight.SetActive(isRedOn);
	}

	private void setBoomGateYPos(float yPos)
	{
		boomgate.position = new Vector3(boomgate.position.x, yPos, boomgate.position.z);
	}
}
