/*
 * Connects the boot sequence to the AchievementController singleton. It forwards bootstrap and
 * bootstrapDidComplete to the singleton and runs each completion.
 */
using System;

// ----------------------------------------------
// AchievementControllerBooter.cs
//
// AchievementController Booter
// ----------------------------------------------

public sealed class AchievementControllerBooter : BootableMonoBehaviour
{
  private AchievementController itemToBoot;

  // Only override this function for interaction on boot:
  public override void bootstrap(Action completion)
  {
    itemToBoot = SingletonMono<AchievementController>.instance;
    if (itemToBoot == null)
    {
      MDebug.LogError("[AchievementControllerBooter] Cannot find AchievementController to boot it.");
      // With no controller found it returns without running completion, and bootstrapDidComplete
      // then skips the controller.
      return;
    }
    needsCompletion = true;
    
    itemToBoot.bootstrap();

    completion.Invoke();
  }
  
  public override void bootstrapDidComplete(Action completion)
  {
    if (itemToBoot != null)
    {
      itemToBoot.bootstrapDidComplete();
    }
    
    completion.Invoke();
  }
}
