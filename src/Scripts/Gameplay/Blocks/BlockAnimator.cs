/*
 * Wraps a block's Animator and plays named states for reset, hits and effect events. playState
 * ignores a call when the animator is missing, disabled or inactive, so callers can fire these
 * without checks. reset is the only path that re-enables the animator.
 */
using UnityEngine;

public class BlockAnimator : MonoBehaviour
{
	public Animator blockAnimator;

	public bool rotatedAnimator;

	private void Awake()
	{
		// When no animator is assigned, the first Animator in the children is used, inactive ones
		// included.
		if (blockAnimator == null)
		{
			blockAnimator = GetComponentInChildren<Animator>(true);
		}
	}

	public bool IsRotatedAnimator()
	{
		return rotatedAnimator;
	}

	public void reset(float angle)
	{
		if (blockAnimator == null)
		{
			return;
		}
		// Re-enabling here lets a block whose animator was switched off animate again; playState
		// would otherwise skip it.
		blockAnimator.enabled = true;
		blockAnimator.Play("Block_Reset");
		if (rotatedAnimator)
		{
			// Only a rotated animator takes the angle, as a z rotation of the animator's own
			// transform.
			blockAnimator.transform.localEulerAngles = new Vector3(0f, 0f, angle);
		}
	}

	public void blockWasHit(bool playedFxSound, bool didPowerupBlock, bool isSuperPiffle)
	{
		// The checks run in priority order: super, powered, sound played, then no damage. For
		// example, a powered hit that also played a sound still plays Block_Hit_Powered.
		if (isSuperPiffle)
		{
			playState("Block_Hit_Super");
		}
		else if (didPowerupBlock)
		{
			playState("Block_Hit_Powered");
		}
		else if (playedFxSound)
		{
			playState("Block_Hit");
		}
		else
		{
			playState("Block_Hit_NoDamage");
		}
	}

	public void animateIdle()
	{
		playState("Block_Idle");
	}

	public void animateSecondLastRowBlock()
	{
		playState("Block_SecondLastRow");
	}

	public void animateLastRowBlock()
	{
		playState("Block_LastRow");
	}

	public void animateFreezeMove()
	{
		playState("Block_FreezeMove");
	}

	public void animatePolymorph()
	{
		playState("Block_Polymorph");
	}

	public void animatePowerUpHit()
	{
		playState("Block_PowerUpHit");
	}

	public void animateRandomizerSpin()
	{
		playState("Block_RandomizerSpin");
	}

	public void animateSplashDamage()
	{
		playState("Block_SplashDamage");
	}

	public void animateDocBlockHeal()
	{
		playState("Block_DocBlockHeal");
	}

	public void animateAddNewBlock()
	{
		playState("Block_AddNewBlock");
	}

	public void animateSpawnFromPinata()
	{
		playState("Block_SpawnFromPinata");
	}

	private void playState(string stateName)
	{
		if (blockAnimator == null || !blockAnimator.enabled || !blockAnimator.gameObject.activeInHierarchy)
		{
			return;
		}
		blockAnimator.Play(stateName);
	}
}
