/*
 * Draws the three-stage progress bar. A fill image shows the stages finished (stage1Fill,
 * stage2Fill, or 1 when complete), and a blinky image loops a pulse over the segment of the next
 * stage. updateDisplay reads progress from EventsController, and forceDisplayToIndex either sets
 * the fill directly or animates it from the previous stage's mark, then runs the stored completion
 * and starts the blink. Animations run on this component through AnimationHelper.lerpMe, so
 * StopAllCoroutines at each entry point cancels any pulse or fill in flight.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public sealed class ThreeStageProgressBar : MonoBehaviour
{
	public float stage1Fill = 0.19f;

	public float stage2Fill = 0.5f;

	public Image fillBar;

	public Image fillBarChild;

	public Image blinkyBar;

	public Image blinkyBarChild;

	/// <summary>
	/// Set by updateDisplay and invoked when animateBar's fill finishes.
	/// </summary>
	private Action completion;

	private Vector3 originalFillColorRGB;

	private void Start()
	{
		// Saved at start so the flash in updateColourAmount settles back on this colour.
		originalFillColorRGB = new Vector3(fillBar.color.r, fillBar.color.g, fillBar.color.b);
	}

	public void showBlinkBar(bool animate)
	{
		if (!(blinkyBar == null))
		{
			StopAllCoroutines();
			int stageProgress = EventsController.threeStageProgress();
			// Above 2 nothing is left to pulse. Stage 2 pulses stage2Fill to 1, stage 1 pulses
			// stage1Fill to stage2Fill, and 0 pulses from 0 to stage1Fill.
			if (stageProgress > 2)
			{
				updateBlinkyAmount(0f);
			}
			else if (stageProgress == 2)
			{
				animateBlinkyBar(stage2Fill, 1f, 0.65f);
			}
			else if (stageProgress == 1)
			{
				animateBlinkyBar(stage1Fill, stage2Fill, 0.65f);
			}
			else
			{
				animateBlinkyBar(0f, stage1Fill, 0.65f);
			}
		}
	}

	public void forceDisplayToIndex(int index, bool animate = false)
	{
		// Animated cases return early and leave the blink to animateBar's end; for example, index
		// 2 with the default values lerps the fill from 0.19 to 0.5 over 0.5 s.
		if (index > 2)
		{
			if (animate)
			{
				animateBar(stage2Fill, 1f, 0.5f);
				return;
			}
			updateFillAmount(1f);
			updateBlinkyAmount(0f);
		}
		else if (index == 2)
		{
			if (animate)
			{
				animateBar(stage1Fill, stage2Fill, 0.5f);
				return;
			}
			updateFillAmount(stage2Fill);
			updateBlinkyAmount(0f);
		}
		else if (index == 1)
		{
			if (animate)
			{
				animateBar(0f, stage1Fill, 0.5f);
				return;
			}
			updateFillAmount(stage1Fill);
			updateBlinkyAmount(0f);
		}
		else
		{
			// At 0 there is no fill to animate, so completion is not called.
			updateFillAmount(0f);
			showBlinkBar(animate: false);
		}
	}

	public void resetDisplay()
	{
		updateFillAmount(0f);
		updateBlinkyAmount(0f);
	}

	public void updateDisplay(bool animate = false, string eventID = null, Action complete = null)
	{
		completion = complete;
		int index = EventsController.threeStageProgress(eventID);
		forceDisplayToIndex(index, animate);
	}

	private void animateBar(float start, float end, float time)
	{
		StopAllCoroutines();
		updateBlinkyAmount(0f);
		// The fill grows while its colour eases back from a whitened flash; at the end it snaps to
		// end, runs completion, then starts the pulse.
		AnimationHelper.lerpMe(this, time, delegate(float lerpValue)
		{
			updateFillAmount(Mathf.Lerp(start, end, lerpValue));
			updateColourAmount(lerpValue);
		}, delegate
		{
			updateFillAmount(end);
			if (completion != null)
			{
				completion();
			}
			showBlinkBar(animate: true);
		});
	}

	private void animateBlinkyBar(float start, float end, float time)
	{
		// The colours are copied so only their alpha changes and the RGB is kept.
		Color startBlinky = blinkyBar.color;
		Color startBlinkyKid = blinkyBarChild.color;
		float maxAlpha = 0.75f;
		updateBlinkyAmount(0f);
		// One pulse grows the blinky fill from start to end while alpha rises from 0 to 0.75,
		// fades alpha back to 0 over 0.25 s, then calls itself again; it loops until
		// StopAllCoroutines runs.
		AnimationHelper.lerpMe(this, time, delegate(float lerpValue)
		{
			updateBlinkyAmount(Mathf.Lerp(start, end, lerpValue));
			startBlinky.a = lerpValue * maxAlpha;
			startBlinkyKid.a = lerpValue * maxAlpha;
			blinkyBar.color = startBlinky;
			blinkyBarChild.color = startBlinkyKid;
		}, delegate
		{
			AnimationHelper.lerpMe(this, 0.25f, delegate(float lerpValue)
			{
				startBlinky.a = maxAlpha - lerpValue * maxAlpha;
				startBlinkyKid.a = maxAlpha - lerpValue * maxAlpha;
				blinkyBar.color = startBlinky;
				blinkyBarChild.color = startBlinkyKid;
			}, delegate
			{
				animateBlinkyBar(start, end, time);
			});
		});
	}

	public void removeCurrentProgressFill(float duration, Action completion)
	{
		StopAllCoroutines();
		updateBlinkyAmount(0f);
		// Drains from whatever the fill currently is, with AnimationHelper's easeOut, and hands
		// the caller's completion straight through.
		float startFill = fillBar.fillAmount;
		float endFill = 0f;
		AnimationHelper.lerpMe(this, duration, SingletonMono<AnimationHelper>.instance.easeOut, delegate(float lerpValue)
		{
			updateFillAmount(Mathf.Lerp(startFill, endFill, lerpValue));
		}, completion);
	}

	private void updateFillAmount(float alpha)
	{
		fillBar.fillAmount = alpha;
		if (fillBarChild != null)
		{
			fillBarChild.fillAmount = alpha;
		}
	}

	private void updateBlinkyAmount(float alpha)
	{
		if (blinkyBar != null)
		{
			blinkyBar.fillAmount = alpha;
		}
		if (blinkyBarChild != null)
		{
			blinkyBarChild.fillAmount = alpha;
		}
	}

	private void updateColourAmount(float alpha)
	{
		// At alpha 0 the colour sits 75% of the way from the original to white and at 1 it is the
		// original; an original channel of 0.2 starts at 0.8. The three-argument Color sets alpha
		// to 1.
		Vector3 fillColorRGB = Vector3.Lerp(Vector3.Lerp(originalFillColorRGB, Vector3.one, 0.75f), originalFillColorRGB, alpha);
		fillBar.color = new Color(fillColorRGB.x, fillColorRGB.y, fillColorRGB.z);
	}
}
