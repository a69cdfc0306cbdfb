/*
 * Button handlers for the rating prompt: they record the answer, open the rating site on yes, and
 * return to the main menu.
 */
using UnityEngine;

public sealed class RateOurGamePanel : MonoBehaviour
{
	public void yesButtonWasPressed()
	{
		SingletonMono<RateMeController>.instance.userAgreedToRate();
		RateMeController.showRateMeSite();
		MenuController.clearToMain();
	}

	public void noButtonWasPressed()
	{
		SingletonMono<RateMeController>.instance.userDeclined();
		MenuController.clearToMain();
	}
}
