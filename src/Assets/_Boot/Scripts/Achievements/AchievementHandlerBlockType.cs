/*
 * Counts every destroyed block, of any kind. While started and incomplete it observes
 * "BlockWasDestroyed" and adds one per notification.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

// ----------------------------------------------
// Achievement for counting destroyed blocks
// ----------------------------------------------

public sealed class AchievementHandlerCountBlocks : AchievementHandler
{
  public override string behaviourKey()
  {
    return "CountBlocks";
  }

  protected override void startCheckingForProgress()
  {
    NotificationServer.instance.addObserver(this.gameObject, "BlockWasDestroyed", blockWasDestroyed);
  }

  protected override void stopCheckingForProgress()
  {
    // Removed on completion, so finished achievements stop counting.
    NotificationServer.instance.removeObserver(this.gameObject, "BlockWasDestroyed");
  }

  private void blockWasDestroyed(object note)
  {
    incrementCounter(1);
  }
}
