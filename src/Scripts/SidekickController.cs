/*
 * Drives an Animator by cross-fading to the state named after the chosen SidekickMode, and looks
 * the Animator up among the children (including inactive ones) the first time one is needed.
 */
using UnityEngine;

public sealed class SidekickController : MonoBehaviour
{
	public Animator animator;

	public float modeTransitionTime = 0.1f;

	private SidekickMode currentMode = SidekickMode.idle;

	public void switchMode(SidekickMode newMode)
	{
		currentMode = newMode;
		if (animator == null)
		{
			animator = GetComponentInChildren<Animator>(true);
		}
		if (animator != null && animator.gameObject.activeInHierarchy)
		{
			animator.CrossFade(currentMode.ToString(), modeTransitionTime);
		}
	}
}
