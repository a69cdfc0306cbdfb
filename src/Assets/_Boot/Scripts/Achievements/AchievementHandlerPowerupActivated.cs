/*
 * Adds one to the counter for every "piffleBallPoweredUp" notification received while the
 * achievement is started and incomplete.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

public sealed class AchievementHandlerPowerupActivated : AchievementHandler
{
  public override string behaviourKey()
  {
    return "CountPowerupActivated";
  }
  
  protected override void startCheckingForProgress()
  {
    NotificationServer.instance.addObserver(this.gameObject, "piffleBallPoweredUp", piffleBallPoweredup);
  }

  protected override void stopCheckingForProgress()
  {
    NotificationServer.instance.removeObserver(this.gameObject, "piffleBallPoweredUp");
  }

  private void piffleBallPoweredup()
  {
    // Each call is one event; the handler takes no payload.
    incrementCounter();
  }
}
