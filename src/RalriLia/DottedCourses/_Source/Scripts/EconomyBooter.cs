/*
 * Bootstraps the economy controller and reports completion at once; the later completion hook
 * starts the biller without waiting for its load callback, which only logs.
 */
using System;
using UnityEngine;

public sealed class EconomyBooter : BootableMonoBehaviour
{
	public override void bootstrap(Action complete)
	{
		SingletonMono<EconomyController>.instance.bootstrap();
		base.needsCompletion = true;
		complete();
	}

	public override void bootstrapDidComplete(Action completion)
	{
		SingletonMono<EconomyController>.instance.startBiller(delegate
		{
			MDebug.LogLtBlue("[ECONOMY BOOTER] biller load complete");
		});
		completion();
	}
}
