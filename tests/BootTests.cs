/*
 * Checks the boot sequence from the outside. A listener records every progress notification,
 * frames run until the Bootstrapper reports it has booted, and the tests then compare log lines,
 * the progress values and the panel that ends up showing. The first test drives a freshly built
 * boot scene, and the second boots twice with saved progress in between. The third puts two extra
 * booters at the front of the list: boot waits for one that sets needsCompletion and moves on past
 * one that never calls its completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class BootTests : Scene
{
	[Fact]
	public void bootRunsGameFlowAndTheBootersInOrderFillsTheLoadingPanelAndAsksForTheFirstPanel()
	{
		var progress = new List<float>();
		var listener = new GameObject("listener");
		// Each payload is cast to float and kept in arrival order, so the later asserts can check
		// that the sequence never goes down and ends at 1.
		NotificationServer.instance.addObserver(listener, "BootstrapProgressUpdateNotification", note => progress.Add((float)note));

		Bootstrapper bootstrapper = BootScene.build();
		RectTransform zipperTop = UnityEngine.Object.FindObjectOfType<BootLoadingPanel>().zipperTop;

		Assert.True(FrameLoop.RunUntil(() => bootstrapper.hasBooted, 10f));
		string[] booters = bootstrapper.booters.Select(b => b.GetType().Name).ToArray();
		// Every booter's class name is expected over two full passes in booter order; for booters
		// A and B the log must read A, B, A, B. The name is the last space-separated word of each
		// matching line.
		Assert.Equal(booters.Concat(booters), log.Where(l => l.StartsWith("[Bootstrapper] bootstrap")).Select(l => l.Split(' ').Last()));
		// GameFlowController's pre-boot step must be logged before the GameStateController booter
		// starts.
		Assert.True(log.IndexOf("[GameFlowController] Pre boot") < log.IndexOf("[Bootstrapper] bootstrap GameStateController"));
		// Sorting and comparing against the original fails if any progress value ever decreased.
		Assert.Equal(progress.OrderBy(p => p), progress);
		Assert.Equal(1f, progress.Last());
		Assert.Equal(-1340f, zipperTop.anchoredPosition.y, 3);

		// Two more seconds let the boot UI be removed and the game flow's final step run.
		FrameLoop.Run(2f);
		Assert.Null(GameObject.Find("BootUI"));
		Assert.Contains("[GameFlowController] finalBootStep", log);
		Assert.True(PlaytimeOverseer.gameHasBooted());
		// On a fresh save the first panel asked for is onboarding.
		Assert.True(MenuController.panelIsShowing("OnboardingV3Panel"));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void bootAfterTheFirstPlaythroughAsksForTheMapWithTheSavedCoins()
	{
		// The tutorial lock and 200 coins are set during the first boot, and restart then boots
		// again so the second boot has to read them back from saved state.
		boot();
		GameStateController.unlockItem(GameStateLocks.firstLevelTutorialComplete);
		PlaytimeOverseer.instance.awardCoins(200, false, "test");
		restart();
		boot();
		Assert.False(MenuController.panelIsShowing("OnboardingV3Panel"));
		Assert.Equal("MapPanel", MenuController.instance.currentPanels().Single().name);
		Assert.Equal("200", Player.textAt("CoinCountDisplay/Coins"));
	}

	sealed class SlowBooter : BootableMonoBehaviour
	{
		public bool completed;

		public override void bootstrap(Action completion)
		{
			// Setting needsCompletion before returning makes the Bootstrapper wait for the
			// callback, which fires 0.5 s later.
			needsCompletion = true;
			AnimationHelper.playAfterDelay(this, 0.5f, () =>
			{
				completed = true;
				completion();
			});
		}
	}

	/// <summary>
	/// Never calls completion and does not set needsCompletion, so boot must carry on past it.
	/// </summary>
	sealed class SilentBooter : BootableMonoBehaviour
	{
		public override void bootstrap(Action completion)
		{
		}
	}

	[Fact]
	public void bootWaitsForABooterThatNeedsCompletionButNotForOneThatNeverCompletes()
	{
		Bootstrapper bootstrapper = BootScene.build();
		SlowBooter slow = new GameObject("SlowBooter").AddComponent<SlowBooter>();
		bootstrapper.booters.Insert(0, slow);
		bootstrapper.booters.Insert(1, new GameObject("SilentBooter").AddComponent<SilentBooter>());
		// booters[2] is the first of the scene's own booters after the two inserted ones, so its
		// log line shows that the slow booter has been passed.
		string next = "[Bootstrapper] bootstrap " + bootstrapper.booters[2].GetType().Name;

		// At 0.25 s the 0.5 s delay has not elapsed, so the next booter must not have started yet.
		FrameLoop.Run(0.25f);
		Assert.False(slow.completed);
		Assert.DoesNotContain(next, log);

		Assert.True(FrameLoop.RunUntil(() => bootstrapper.hasBooted, 10f));
		Assert.True(slow.completed);
		Assert.Contains(next, log);
	}
}
