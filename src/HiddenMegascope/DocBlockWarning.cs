/*
 * Pops Doc in from one side of the screen as a warning that he visits soon, with a laugh and a
 * scared player reaction, then hides him again when the pop-in animation finishes.
 */
using UnityEngine;

public sealed class DocBlockWarning : MonoBehaviour 
{
	[Header("Animators")]
	public SimpleAnimator popInAnimatorLeft;
	public SimpleAnimator popInAnimatorRight;
	public SimpleAnimator laughAnimator;

	[Header("Parents")]
	public GameObject docParent;

	private void OnEnable()
	{
		reset();
	}

	public void showWarning()
	{
		StopAllCoroutines();

		docParent.SetActive(true);

		laughAnimator.goForward();

        var playerTransform = SingletonMono<PlaytimeOverseer>.instance.characterAnimator.transform;
		var playerLeft = playerTransform.position.x < 0;

		ShowFromSideOfScreen(playerLeft);

		SingletonMono<PlaytimeOverseer>.instance.characterAnimator.showScared();
	}

	private void ShowFromSideOfScreen(bool isPlayerLeft)
	{
		var parentScale = docParent.transform.localScale;
		// A player left of x = 0 gets Doc mirrored (negative x scale) popping in from the right,
		// away from the player; Abs keeps repeated calls from flipping the sign back.
		var xScale = Mathf.Abs(parentScale.x) * (isPlayerLeft ? -1f : 1f);

		parentScale.x = xScale;

		docParent.transform.localScale = parentScale;

		if(isPlayerLeft)
		{
			popInAnimatorRight.goForward(reset);
		}
		else
		{
			popInAnimatorLeft.goForward(reset);
		}
	}

	private void reset()
	{
		popInAnimatorLeft.stop();
		popInAnimatorRight.stop();
        laughAnimator.stop();

		docParent.SetActive(false);
	}
}
