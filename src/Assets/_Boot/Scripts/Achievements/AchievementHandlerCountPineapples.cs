/*
 * Counts objective count changes, but only while the current level's objective mode is pineapples.
 */
using UnityEngine;

public sealed class AchievementHandlerCountPineapples : AchievementHandler
{
  public override string behaviourKey()
  {
    return "CountPineapples";
  }
  
  protected override void startCheckingForProgress()
  {
    NotificationServer.instance.addObserver(this.gameObject, "ObjectiveCurrentCountChanged", itemWasCollected);
  }

  protected override void stopCheckingForProgress()
  {
    NotificationServer.instance.removeObserver(this.gameObject, "ObjectiveCurrentCountChanged");
  }

  private void itemWasCollected(object note)
  {
    // With no overseer instance or no current level, the notification is ignored.
    LevelMeta levelMeta = PlaytimeOverseer.instance?.currentLevel();
    if (levelMeta != null && (levelMeta.objectiveMode == LevelObjectiveMode.pineapples))
    {
      incrementCounter();
    }
  }
}
