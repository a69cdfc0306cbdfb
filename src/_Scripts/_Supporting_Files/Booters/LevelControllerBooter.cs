/*
 * A boot step that runs LevelController's two bootstrap phases and calls completion after each
 * one. If the singleton is missing, bootstrap only logs an error and does not call completion.
 */
using System;
using UnityEngine;

public sealed class LevelControllerBooter : BootableMonoBehaviour
{
	private LevelController itemToBoot;

	public override void bootstrap(Action completion)
	{
		itemToBoot = SingletonMono<LevelController>.instance;
		if (itemToBoot == null)
		{
			MDebug.LogError("[LevelControllerBooter] Cannot find LevelController to boot it.");
		}
		else
		{
			itemToBoot.bootstrap();
			completion();
		}
	}

	public override void bootstrapDidComplete(Action completion)
	{
		itemToBoot.bootstrapDidComplete();
		completion();
	}
}
