/*
 * Autotest task that only queues two long waits, automatically or as the manual action.
 */
using UnityEngine;

public sealed class AutotestJustWait : AutotestTask
{
	public override void queueTasks()
	{
		AutotestController.instance.queueLongWait();
		AutotestController.instance.queueLongWait();
	}

	public override void fillActionList()
	{
		actions.Add(new AutotestAction("wait...", queueTasks));
	}
}
