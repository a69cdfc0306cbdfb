/*
 * Base for per-component animation steps that a SimpleAnimator on the same GameObject drives by
 * time and direction.
 */
using UnityEngine;

public class SimpleAnimation : MonoBehaviour
{
	public virtual void setDirection(bool forward)
	{
	}

	public virtual void moveToTime(float time)
	{
	}

	public virtual void moveToFront()
	{
		moveToTime(0f);
	}

	public SimpleAnimator controllingAnimator()
	{
		return GetComponent<SimpleAnimator>();
	}
}
