using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class BootTests : Scene
{
	readonly List<string> log = new List<string>();

	public BootTests()
	{
		Application.logMessageReceived += record;
	}

	void record(string message, string stackTrace, LogType type)
	{
		log.Add(message);
	}

	[Fact]
	public void bootRunsTheBootersInOrderFillsTheLoadingPanelAndClosesTheBootUI()
	{
		var progress = new List<float>();
		var listener = new GameObject("listener");
		NotificationServer.instance.addObserver(listener, "BootstrapProgressUpdateNotification", note => progress.Add((float)note));

		Bootstrapper bootstrapper = BootScene.build();
		RectTransform zipperTop = UnityEngine.Object.FindObjectOfType<BootLoadingPanel>().zipperTop;

		Assert.True(FrameLoop.RunUntil(() => bootstrapper.hasBooted, 10f));
		string[] booters = bootstrapper.booters.Select(b => b.GetType().Name).ToArray();
		Assert.Equal(booters.Concat(booters), log.Where(l => l.StartsWith("[Bootstrapper] bootstrap")).Select(l => l.Split(' ').Last()));
		Assert.Equal(progress.OrderBy(p => p), progress);
		Assert.Equal(1f, progress.Last());
		Assert.Equal(-1340f, zipperTop.anchoredPosition.y, 3);
		Assert.NotNull(SingletonMono<ObjectFactory>.instance);

		FrameLoop.Run(1f);
		Assert.Null(GameObject.Find("BootUI"));
		Assert.Equal(0, FrameLoop.exceptionCount);
		Application.logMessageReceived -= record;
	}

	sealed class SlowBooter : BootableMonoBehaviour
	{
		public bool completed;

		public override void bootstrap(Action completion)
		{
			needsCompletion = true;
			AnimationHelper.playAfterDelay(this, 0.5f, () =>
			{
				completed = true;
				completion();
			});
		}
	}

	[Fact]
	public void bootWaitsForABooterThatNeedsCompletionButNotForOneThatNeverCompletes()
	{
		new GameObject("AnimationHelper").AddComponent<AnimationHelper>();
		var bootstrapper = new GameObject("Bootstrapper").AddComponent<Bootstrapper>();
		SlowBooter slow = new GameObject("SlowBooter").AddComponent<SlowBooter>();
		ObjectFactoryBooter withoutFactory = new GameObject("ObjectFactoryBooter").AddComponent<ObjectFactoryBooter>();
		bootstrapper.booters.Add(slow);
		bootstrapper.booters.Add(withoutFactory);

		FrameLoop.Run(0.25f);
		Assert.False(slow.completed);
		Assert.DoesNotContain("[Bootstrapper] bootstrap ObjectFactoryBooter", log);

		Assert.True(FrameLoop.RunUntil(() => bootstrapper.hasBooted, 2f));
		Assert.True(slow.completed);
		Assert.Contains("[ObjectFactoryBooter] Cannot find ObjectFactory to boot it.", log);
		Application.logMessageReceived -= record;
	}
}
