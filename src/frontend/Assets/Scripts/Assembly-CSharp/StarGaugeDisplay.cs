/*
 * Drives the in-level star gauge: each "ScoreCountDidChange" note turns the score into a target
 * fill using the current level's per-star score thresholds, and Update eases the image fill toward
 * that target every frame. Fill is not linear in stars: the alpha fields mark where each star
 * sits, and progress between two thresholds is lerped between the matching markers. As the eased
 * fill passes a marker, the matching StarGaugeStar fills, and the increment animation plays the
 * first time each higher star is reached. A null note, a zero score, no current level or a special
 * level resets the gauge.
 */
using UnityEngine;
using UnityEngine.UI;
using SVGImporter;

public sealed class StarGaugeDisplay : MonoBehaviour
{
	private const int MaxStarCount = 3;

	#region Public Variables

	public Image starGaugeFill;
	[Header("Animation")]
	public float minEaseVelocity;
	public float maxEaseVelocity;

	[Header("Gauge Stars")]
	public StarGaugeStar star1;
	public StarGaugeStar star2;
	public StarGaugeStar star3;

	[Header("Star Animators")]
	public SimpleAnimator starIncrementAnimator;
	public SimpleAnimationScale starScaleAnimation;
	public SimpleAnimationSVGImageMaterialFloatLerp starSVGMaterialAnimation;
	public SimpleAnimationUIParticles particleAnimator;

	#endregion

	#region Private Variables

	private int highestStarReached = 0;
	private float targetFill = 0;
	private int previousTrackedStarCount = 0;

	#endregion

	#region Fill Alpha Markers

	[Header("Fill Alphas")]
	public float start0Alpha = 0.044f;
	public float star1Alpha = 0.241f;
	public float star2Alpha = 0.6f;
	public float star3Alpha = 0.91f;
	
	#endregion

	void Start()
	{
		// Subscribed here and removed in OnDestroy.
		NotificationServer.instance.addObserver(gameObject, "ScoreCountDidChange", UpdateDisplay);
		ResetDisplay();
	}

	// reset and update the display if needed on show
	void OnEnable()
	{
		var currentLevel = PlaytimeOverseer.instance.currentLevel();

		// Only main-map levels update appearance; hero-path levels hide the first two stars.
		if (currentLevel != null && currentLevel.isMainMap())
		{
			UpdateDisplayAppearance(currentLevel.levelNumber);
		}
	}

	void OnDestroy()
	{
		NotificationServer.instance.removeObserver(gameObject, "ScoreCountDidChange");
	}

	void Update()
	{
		if (starGaugeFill.fillAmount != targetFill)
		{
			// Speed grows with the remaining gap, from minEaseVelocity at no gap to
			// maxEaseVelocity at a gap of 1; MoveTowards never passes the target.
			float velocityToUse = Mathf.Lerp(minEaseVelocity, maxEaseVelocity, Mathf.Abs(targetFill - starGaugeFill.fillAmount));
			float newFill = Mathf.MoveTowards(starGaugeFill.fillAmount, targetFill, velocityToUse * Time.deltaTime);
			starGaugeFill.fillAmount = newFill;

			// check if the gauge filling has reached a new star
			CheckForStarFills(newFill);
		}
	}

	private void UpdateDisplay(object note)
	{
		// Reset display if nothing is sent
		if (note == null)
		{
			ResetDisplay();
			return;
		}

		LevelMeta level = PlaytimeOverseer.instance.currentLevel();
		// The note is unboxed as an int score.
		int score = (int)note;

		if (level == null || score == 0 || PlaytimeOverseer.instance.isPlayingSpecialLevel())
		{
			ResetDisplay();
			return;
		}

		UpdateDisplayAppearance(level.levelNumber);

		// Calculate progress towards next level up
		int lastStarUnlocked = 0;
		
		for (int starNumberLoop = 1; starNumberLoop <= StarGaugeDisplay.MaxStarCount; ++starNumberLoop)
		{
			int scoreNeededForStar = level.scoreNeededForStar(starNumberLoop);
			if (score >= scoreNeededForStar)
			{
				lastStarUnlocked ++;
				
				
				if (lastStarUnlocked > highestStarReached)
				{
					// we've reached a new highest star.
					highestStarReached = lastStarUnlocked;
				}
			}
			else
			{
				int previousStarScoreNeeded = (starNumberLoop == 1) ? 0 : level.scoreNeededForStar(starNumberLoop - 1);
				// Example: thresholds 1000 and 2500 with score 1600 give 0.4 toward star 2, so the
				// target is 0.241 + 0.4 × 0.359 ≈ 0.385.
				float percentTowardsNextStar = (float) ( score - previousStarScoreNeeded ) / ( scoreNeededForStar - previousStarScoreNeeded );
				
				// any remaining stars don't get unlocked.
                UpdateGaugeFill(lastStarUnlocked + 1, percentTowardsNextStar);
				
				
				
				break;
			}
			
			// the user has hit the highest star for any level.
			if (starNumberLoop >= StarGaugeDisplay.MaxStarCount) 
			{
				UpdateGaugeFill(StarGaugeDisplay.MaxStarCount, 1);
			}
		}
	}

	private void UpdateDisplayAppearance(int levelNumber)
	{
		bool isInHeroPath = HeroesJourneyController.instance.isPlayingForAHeroStar(levelNumber);
		star1.gameObject.SetActive(!isInHeroPath);
		star2.gameObject.SetActive(!isInHeroPath);
	}

	private void UpdateGaugeFill(int nextStarToFill, float percentTowardsNextStar)
	{
		float startFill = GetAlphaForStarCount(nextStarToFill - 1);
		float endFill = GetAlphaForStarCount(nextStarToFill);
		targetFill = Mathf.Lerp(startFill, endFill, percentTowardsNextStar);
	}

	private void CheckForStarFills(float fillAmount)
	{
		// The checks are independent, so a large jump fills every star passed in the same frame.
		if (fillAmount >= star1Alpha)
		{
			UpdateStarFills(star1, 1);
		}
		if (fillAmount >= star2Alpha)
		{
			UpdateStarFills(star2, 2);
		}
		if (fillAmount >= star3Alpha)
		{
			UpdateStarFills(star3, 3);
		}
	}

	private void UpdateStarFills(StarGaugeStar star, int trackedStarCount)
	{
		// Stars hidden for hero paths are skipped, so they neither fill nor animate.
		if (star.gameObject.activeSelf)
		{
			star.FillStar(1);
			
			starScaleAnimation.targetTransform = star.transform;
			starSVGMaterialAnimation.theSVGImage = star.star;

			if (starScaleAnimation.targetTransform == null || starSVGMaterialAnimation.theSVGImage == null)
			{
				return;
			}

			// Fires the increment animation once per star, in rising order; lower stars checked
			// again each frame do not retrigger it.
			if (trackedStarCount > previousTrackedStarCount)
			{
				particleAnimator.forwardTriggerParticleKey = "UI_AwardStar_HUD";
				
				// The third star uses the bonus particle key.
				if (trackedStarCount > 2)
				{
					particleAnimator.forwardTriggerParticleKey = "UI_AwardStar_HUD_Bonus";
				}
				
				starIncrementAnimator.goForward(() =>
				{
					star.star.material = star.defaultMat;
				});

				previousTrackedStarCount = trackedStarCount;
			}
		}
	}

	/// <summary>
	/// Counts above 3 map to star3Alpha, and zero or negative to start0Alpha.
	/// </summary>
	private float GetAlphaForStarCount(int starCount)
	{
		if (starCount <= 0)
		{
			return start0Alpha;
		}
		if (starCount == 1)
		{
			return star1Alpha;
		}
		if (starCount == 2)
		{
			return star2Alpha;
		}
		if (starCount == 3)
		{
			return star3Alpha;
		}
		return star3Alpha;
	}

	private void ResetDisplay()
	{
		// Fill and target are both snapped so Update does not ease anywhere after a reset.
		starGaugeFill.fillAmount = GetAlphaForStarCount(0);
		targetFill = starGaugeFill.fillAmount;
		highestStarReached = 0;
		previousTrackedStarCount = 0;
		
		star1.Reset();
		star2.Reset();
		star3.Reset();
	}

	// force set un-filled stars to filled
	private void FillStar(int starNumber)
	{
		// Grab the appropriate star to fill
		StarGaugeStar starToFill = null;
		if (starNumber == 1)
		{
			starToFill = star1;
		}
		else if (starNumber == 2)
		{
			starToFill = star2;
		}
		else if (starNumber == 3)
		{
			starToFill = star3;
		}

		if (starToFill != null)
		{
			starToFill.FillStar(starNumber);
		}
	}
}
