/*
 * Shows the one "continue" prompt that matches the last input type (controller, keyboard or mouse)
 * and falls back to the tap prompt for any other type. All four prompts are hidden first, so false
 * hides them all and true leaves exactly one visible.
 */
using UnityEngine;

public sealed class TapToContinue : MonoBehaviour
{
	public GameObject tapToContinue;

	public GameObject clickToContinue;

	public GameObject pressKeyToContinue;

	public GameObject pressButtonToContinue;

	public void setVisible(bool isActive)
	{
		tapToContinue.SetActive(false);
		clickToContinue.SetActive(false);
		pressKeyToContinue.SetActive(false);
		pressButtonToContinue.SetActive(false);
		if (isActive)
		{
			if (SingletonMono<ControllerSupportManager>.instance.LastInputType == ControllerSupportManager.InputType.Controller)
			{
				pressButtonToContinue.SetActive(isActive);
			}
			else if (SingletonMono<ControllerSupportManager>.instance.LastInputType == ControllerSupportManager.InputType.Keyboard)
			{
				pressKeyToContinue.SetActive(isActive);
			}
			else if (SingletonMono<ControllerSupportManager>.instance.LastInputType == ControllerSupportManager.InputType.Mouse)
			{
				clickToContinue.SetActive(isActive);
			}
			else
			{
				tapToContinue.SetActive(isActive);
			}
		}
	}
}
