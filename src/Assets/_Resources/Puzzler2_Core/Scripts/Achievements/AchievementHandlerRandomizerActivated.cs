/// <summary>
/// Adds one to the counter each time a "randomizerBlockWasHit" notification arrives, while the
/// achievement is started and not yet complete.
/// </summary>
public sealed class AchievementHandlerRandomizerActivated : AchievementHandler
{
  public override string behaviourKey()
  {
    return "CountRandomizerActivated";
  }
  
  protected override void startCheckingForProgress()
  {
    NotificationServer.instance.addObserver(this.gameObject, "randomizerBlockWasHit", randomizerWasActivated);
  }

  protected override void stopCheckingForProgress()
  {
    NotificationServer.instance.removeObserver(this.gameObject, "randomizerBlockWasHit");
  }

  private void randomizerWasActivated()
  {
    incrementCounter();
  }
}
