/*
 * Runs PowerupController's two boot phases for the boot sequence, registering handlers and then
 * finishing setup. Each phase signals completion afterwards, but the first does not when the
 * instance is missing.
 */
using UnityEngine;
using System;

public sealed class PowerupControllerBooter : BootableMonoBehaviour
{
	private PowerupController itemToBoot;

	public override void bootstrap(System.Action completion)
	{
		// Setup references.
		itemToBoot = PowerupController.instance;

		// Sanity checks.
		if (itemToBoot == null) {
			MDebug.LogError("[PowerupControllerBooter] Cannot find PowerupController to boot it.");
			return;
		}

		itemToBoot.bootstrap();
        completion();
    }

    public override void bootstrapDidComplete(System.Action completion)
    {
		itemToBoot.bootstrapDidComplete();
        completion();
    }
}
