/*
 * Switches a ball's visual effects on and off: the trail, two capture bubbles, a row of electric
 * charge objects and several particle systems that reset turns off. Turning the trail off stops
 * its particles and, when a fade is allowed, hides it after trailFadeTime through a delayed
 * callback whose handle is kept in trailFade so a later trail call or reset can cancel it. The
 * electric charge count lights that many of the charge objects in order and reset sets it back to
 * zero.
 */
using UnityEngine;

public sealed class PiffleBallEffects : MonoBehaviour
{
	public ParticleSystem theTrail;

	public ParticleSystem heroParticlesEffects;

	public ParticleSystem speedParticlesEffects;

	public ParticleSystem randomizerParticleEffect;

	public GameObject captureBubble;

	public GameObject oozeCaptureBubble;

	public GameObject[] electricChargeEffects;

	public float trailFadeTime = 0.25f;

	private int electricCharge;

	private Coroutine trailFade;

	public void activateTrail(bool isActive, bool immediate)
	{
		if (theTrail == null)
		{
			return;
		}
		// Any pending hide is cancelled first, so turning the trail back on during a fade keeps it
		// visible.
		stopTrailFade();
		if (isActive)
		{
			theTrail.gameObject.SetActive(true);
			theTrail.Play(true);
			return;
		}
		if (!theTrail.gameObject.activeSelf)
		{
			return;
		}
		theTrail.Stop(true);
		// Hides at once when asked to, when the fade time is zero or less, or when this object is
		// inactive in the hierarchy.
		if (immediate || trailFadeTime <= 0f || !gameObject.activeInHierarchy)
		{
			theTrail.gameObject.SetActive(false);
			return;
		}
		trailFade = AnimationHelper.playAfterDelay(this, trailFadeTime, delegate
		{
			trailFade = null;
			theTrail.gameObject.SetActive(false);
		});
	}

	public void activateCaptureBubble(bool isOoze)
	{
		if (captureBubble != null)
		{
			captureBubble.SetActive(!isOoze);
		}
		if (oozeCaptureBubble != null)
		{
			oozeCaptureBubble.SetActive(isOoze);
		}
	}

	public void incrementElectricChargeEffects()
	{
		if (electricChargeEffects == null || electricChargeEffects.Length == 0)
		{
			return;
		}
		// Capped at the array length; e.g. with 3 charge objects, a fourth call leaves the charge
		// at 3.
		electricCharge = Mathf.Min(electricCharge + 1, electricChargeEffects.Length);
		showElectricCharge();
	}

	public void reset()
	{
		stopTrailFade();
		deactivate(theTrail);
		deactivate(heroParticlesEffects);
		deactivate(speedParticlesEffects);
		deactivate(randomizerParticleEffect);
		if (captureBubble != null)
		{
			captureBubble.SetActive(false);
		}
		if (oozeCaptureBubble != null)
		{
			oozeCaptureBubble.SetActive(false);
		}
		electricCharge = 0;
		showElectricCharge();
	}

	private void showElectricCharge()
	{
		if (electricChargeEffects == null)
		{
			return;
		}
		for (int i = 0; i < electricChargeEffects.Length; i++)
		{
			if (electricChargeEffects[i] != null)
			{
				electricChargeEffects[i].SetActive(i < electricCharge);
			}
		}
	}

	private void deactivate(ParticleSystem effect)
	{
		if (effect == null)
		{
			return;
		}
		effect.Stop(true);
		effect.gameObject.SetActive(false);
	}

	private void stopTrailFade()
	{
		if (trailFade != null)
		{
			StopCoroutine(trailFade);
			trailFade = null;
		}
	}
}
