/*
 * Plays Doc's end-of-level scene: showLevelSuccess brings him in with the fly-across arms, and
 * showLevelFail shows him mocking the player with a head pair chosen by whether the current level
 * is a three-stage level. Both stop running coroutines first and call reset when their animation
 * completes, which hides everything again; reset also runs on enable.
 */
using UnityEngine;

public sealed class DocBlockEndOfLevel : MonoBehaviour
{
	[Header("Animators")]
	public SimpleAnimator levelSuccessAnimator;
	public SimpleAnimator levelFailAnimator;

	[Header("Animation Setup")]
	public SimpleAnimationSVGSwap mockingHeadSwapAnimation;

	[Header("Game Objects Sets")]
	public GameObject docParent;
	public GameObject flyAcrossArms;
	public GameObject mockPlayerArms;

	public SVGImporter.SVGAsset[] normalHeadPair = new SVGImporter.SVGAsset[2];
	public SVGImporter.SVGAsset[] discoHeadPair = new SVGImporter.SVGAsset[2];

	private void OnEnable()
	{
		reset();
	}

	public void showLevelSuccess()
	{
		StopAllCoroutines();
		docParent.SetActive(true);
		flyAcrossArms.SetActive(true);

		levelSuccessAnimator.goForward(onComplete: () =>
		{
			reset();
		});
	}

	public void showLevelFail()
	{
		StopAllCoroutines();

		var currentLevel = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
        var isDisco = EventsController.isThreeStageLevel(currentLevel);

		// Index 0 of each pair is the default head, and index 1 is the one swapped in during the
		// animation.
		mockingHeadSwapAnimation.defaultSVGImage = (isDisco ? discoHeadPair[0] : normalHeadPair[0]);
		mockingHeadSwapAnimation.swapSVGImage = (isDisco ? discoHeadPair[1] : normalHeadPair[1]);

        docParent.SetActive(true);
		mockPlayerArms.SetActive(true);

		levelFailAnimator.goForward(onComplete: () =>
		{
			levelFailAnimator.goReverse();
			reset();
		});
	}

	public void reset()
	{
		levelSuccessAnimator.stopAndMoveToFront();
		levelFailAnimator.stopAndMoveToFront();
		docParent.SetActive(false);
		flyAcrossArms.SetActive(false);
		mockPlayerArms.SetActive(false);
	}
}
