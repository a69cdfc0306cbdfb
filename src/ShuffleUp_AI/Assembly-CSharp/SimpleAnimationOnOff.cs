/*
 * On every step it sets targetObject's active state to state, whatever the time.
 */
using UnityEngine;

public sealed class SimpleAnimationOnOff : SimpleAnimation
{
	public bool state;

	public GameObject targetObject;

	public override void moveToTime(float time)
	{
		targetObject.SetActive(state);
	}
}
