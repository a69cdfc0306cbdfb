/// <summary>
/// Mirrors the crafting controller's unlocked pattern count into the counter. It syncs once when
/// started and again after every "PatternUpdated" notification.
/// </summary>
public sealed class AchievementHandlerCountPatterns : AchievementHandler
{
  public override string behaviourKey()
  {
    return "CountPatterns";
  }
  
  protected override void startCheckingForProgress()
  {
    NotificationServer.instance.addObserver(gameObject, "PatternUpdated", updateCount);
    updateCount();
  }

  protected override void stopCheckingForProgress()
  {
    NotificationServer.instance.removeObserver(this.gameObject, "PatternUpdated");
  }
  
  private void updateCount()
  {
    setSpecificCount(SingletonMono<CraftingController>.instance.unlockedPatternCount());
  }
}
