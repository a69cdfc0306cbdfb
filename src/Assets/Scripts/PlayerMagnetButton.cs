/*
 * Posts a pull-back notification first, then tells the character's ball launcher to recall every
 * ball.
 */
using UnityEngine;

public sealed class PlayerMagnetButton: MonoBehaviour
{
	public void pullBackBalls()
	{
		NotificationServer.instance.postNotification("PullBackPiffleButtonWasPressed");

		PlaytimeOverseer.instance.characterBallLauncher.pullBackAllBalls();
	}
}
