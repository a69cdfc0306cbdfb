/*
 * Counts activations of the single boost type set in trackedBoost. The inspector key lets one
 * class serve several definitions, each tracking a different boost.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

// ----------------------------------------------
// Achievement for counting specific types of boosts used in game
// ----------------------------------------------

public sealed class AchievementHandlerCountBoosts : AchievementHandler
{
  // What archivement behaviour key?
  [Header("Configuration")]
  public string boostBehaviourKey;

  public BoostType trackedBoost;
  
  public override string behaviourKey()
  {
    if (string.IsNullOrEmpty(boostBehaviourKey))
    {
      UnityEngine.Debug.LogError("[AchievementHandlerCountBoosts] undefined behaviour key on boost counter achievement!");
    }
    
    return boostBehaviourKey;
  }

  protected override void startCheckingForProgress()
  {
    NotificationServer.instance.addObserver(this.gameObject, "BoostWasActivated", boostWasActivated);
  }

  protected override void stopCheckingForProgress()
  {
    NotificationServer.instance.removeObserver(this.gameObject, "BoostWasActivated");
  }

  private void boostWasActivated(object note)
  {
    // The payload must be a boxed BoostType; any other payload makes this unboxing cast throw.
    BoostType updateBoostType = (BoostType)note;

    if (updateBoostType == trackedBoost)
    {
      incrementCounter();
    }
  }
}
