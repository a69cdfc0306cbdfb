/*
 * Boots the autotest controller singleton and the scene's GIF and screen capture components, then
 * calls completion; the second phase forwards bootstrapDidComplete to the same three objects. If
 * any of the three is missing, bootstrap logs an error and returns before booting any of them or
 * calling completion.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public sealed class AutotestControllerBooter : BootableMonoBehaviour
{
		private AutotestController controller;
		private AutotestGifCapture gifCapture;
		private AutotestScreenCapture screenCapture;

		public override void bootstrap(Action completion)
		{
				controller = SingletonMono<AutotestController>.instance;
				gifCapture = FindObjectOfType<AutotestGifCapture>();
				screenCapture = FindObjectOfType<AutotestScreenCapture>();
				// All three lookups are checked before any bootstrap call, so a missing component
				// leaves every one of them unbooted.
				if (controller == null)
				{
						MDebug.LogError("[AutotestControllerBooter] Cannot find AutotestController to boot it.");
						return;
				}
				if (gifCapture == null)
				{
						MDebug.LogError("[AutotestControllerBooter] Cannot find AutotestGifCapture to boot it.");
						return;
				}
				if (screenCapture == null)
				{
						MDebug.LogError("[AutotestControllerBooter] Cannot find AutotestScreenCapture to boot it.");
						return;
				}
				controller.bootstrap();
				gifCapture.bootstrap();
				screenCapture.bootstrap();
				completion();
		}

		public override void bootstrapDidComplete(Action completion)
		{
				// Relies on the fields set in bootstrap, so it must follow a bootstrap that found
				// all three objects.
				controller.bootstrapDidComplete();
				gifCapture.bootstrapDidComplete();
				screenCapture.bootstrapDidComplete();
				completion();
		}
}
