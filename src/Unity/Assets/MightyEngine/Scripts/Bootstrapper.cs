/*
 * Boots the game in two passes over the booters, first bootstrap and then bootstrapDidComplete,
 * with CommandDispatch scripts set up between the passes. It posts progress after each step and
 * starts the game at the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class Bootstrapper : MonoBehaviour
{
	public GameFlowController gameFlowController;

	public List<BootableMonoBehaviour> booters = new List<BootableMonoBehaviour>();

	public bool hasBooted { get; private set; }

	void Start()
	{
		StartCoroutine(boot());
	}

	IEnumerator boot()
	{
		int totalSteps = booters.Count * 2;
		int stepsDone = 0;
		postProgress(0, totalSteps);
		gameFlowController.preBoot();

		for (int phase = 0; phase < 2; phase++)
		{
			if (phase == 1)
			{
				CommandDispatch.bootstrapScripts();
			}
			for (int i = 0; i < booters.Count; i++)
			{
				BootableMonoBehaviour booter = booters[i];
				bool didComplete = false;
				// A fresh flag is made for each step. For a needsCompletion step, the coroutine
				// waits until the booter calls completion, either later or already inside the
				// call.
				System.Action completion = () => didComplete = true;
				if (phase == 0)
				{
					MDebug.Log("[Bootstrapper] bootstrap " + booter.GetType().Name);
					booter.bootstrap(completion);
				}
				else
				{
					MDebug.Log("[Bootstrapper] bootstrapDidComplete " + booter.GetType().Name);
					booter.bootstrapDidComplete(completion);
				}
				if (booter.needsCompletion && !didComplete)
				{
					yield return new WaitUntil(() => didComplete);
				}
				postProgress(++stepsDone, totalSteps);
				yield return null;
			}
		}

		MDebug.LogGreen("[Bootstrapper] boot complete");
		hasBooted = true;
		gameFlowController.gameStartAfterLoad();
	}

	void postProgress(int stepsDone, int totalSteps)
	{
		// Four booters give 8 steps, so the third step posts 0.375; with no booters, progress is
		// 1.
		float progress = totalSteps == 0 ? 1f : (float)stepsDone / totalSteps;
		MDebug.Log("[Bootstrapper] progress " + progress.ToString("0.00"));
		NotificationServer.instance.postNotification("BootstrapProgressUpdateNotification", progress);
	}
}
