/*
 * Base component tracking one achievement. Under the achievement's ID it saves flags, progress,
 * last reported progress and a counter. Progress is the counter over the goal; reaching the goal
 * completes the achievement through the controller, which stops listening. Subclasses supply
 * behaviourKey, subscribe to game notifications in startCheckingForProgress and feed
 * incrementCounter or setSpecificCount. Chains are walked by ID, and collecting one link starts
 * the next link named in its definition.
 */
using System;
using UnityEngine;
// ----------------------------------------------
// AchievementHandler
// This object is instanced from the achievementTable
// prefab for the managment of the state of a single Achievement
// Each type of Achievement overrides the methods within
// to manage specific types of counters.
// ----------------------------------------------

public class AchievementHandler : MonoBehaviour
{
  public AchievementDefinition info;
  public bool isCheckingForProgress;
  /// <summary>
  /// Invoked on every progress report, so a UI can refresh while the achievement is shown.
  /// </summary>
  public Action delegateListener;

  /// <summary>
  /// Saved as bits 0, 1 and 2 of one integer.
  /// </summary>
  public bool isCompleted;
  public bool isCollected;
  public bool isStarted;

  /// <summary>
  /// The progress value last accepted by the platform, used to skip reports that would not raise
  /// it.
  /// </summary>
  private float lastReportedProgress;
  protected GameStateList stateList;
  protected GameStateFlags stateFlags;
  protected int basicCounter;

  // Aggregate
  public void loadWithDefinition(AchievementDefinition definition)
  {
    info = definition;
    load();
  }

  // Identification
  public virtual string behaviourKey()
  {
    return "AbstractAchievementHandler";
  }

  public string achievementID()
  {
    return info.achievementID.ToLower();
  }

  // Setup
  private void load()
  {
    // Values are read in the same order save pushes them: flags, progress, last reported progress,
    // counter, then subclass state.
    stateList = new GameStateList(this.info.achievementID);
    stateFlags = new GameStateFlags(stateList.nextInt());
    float cachedFloat = stateList.nextFloat();
    
    // Keeps whichever is higher, the saved progress or the progress already in the definition.
    if (cachedFloat > info.progress)
    {
      info.progress = cachedFloat;
    }

    lastReportedProgress = stateList.nextInt();
    basicCounter = stateList.nextInt();

    isCompleted = stateFlags[0];
    isCollected = stateFlags[1];
    isStarted = stateFlags[2];

    loadState();
  }

  public bool isStartOfChain()
  {
    if (this.info.chainNumber == 1)
    {
      return true;
    }
    return false;
  }

  public virtual void recycleAchievement()
  {
    // Removes the saved entry and reloads the fields from the list afterwards.
    stateList.removeFromState();
    load();
  }
  
  public void wipeAchievement()
  {
    stateList.removeFromState();
    load();
    // Unlike recycleAchievement, a wipe also recalculates progress from the reloaded counter.
    calculateProgress();
  }
  
  protected virtual void loadState()
  {

  }

  private void save()
  {
    // Nothing is written while progress is exactly zero, so a start with no progress is not saved.
    if (info.progress == 0f)
    {
      return;
    }
    
    if (stateList == null)
    {
      return;
    }
    
    stateList.reset();

    // The push order must match the read order in load, or values land in the wrong fields next
    // launch.
    stateFlags.setFlag(0, isCompleted);
    stateFlags.setFlag(1, isCollected);
    stateFlags.setFlag(2, isStarted);

    stateList.pushState(stateFlags.intValue());
    stateList.pushState(info.progress);
    stateList.pushState(lastReportedProgress);
    stateList.pushState(basicCounter);

    saveState();

    stateList.save();
  }

  protected virtual void saveState()
  {
    
  }

  // Tracking
  protected virtual void startCheckingForProgress()
  {

  }

  protected virtual void stopCheckingForProgress()
  {

  }

  // Common Mutations
  public void incrementCounter(int increment = 1)
  {
    // checkProgress saves through reportProgress; decrementCounter saves directly without
    // recalculating progress.
    basicCounter += increment;
    checkProgress();
  }

  public void decrementCounter(int decrement = 1)
  {
    basicCounter -= decrement;
    save();
  }

  public void checkProgress()
  {
    // A completed achievement neither recalculates nor reports again from here.
    if (isCompleted)
    {
      return;
    }

    calculateProgress();
    reportProgress();
  }

  public virtual int count()
  {
    return basicCounter;
  }

  /// <summary>
  /// Used by handlers that mirror an outside total rather than counting events.
  /// </summary>
  protected void setSpecificCount(int newCount)
  {
    basicCounter = newCount;
    save();
    checkProgress();
  }

  protected virtual void calculateProgress()
  {
    // Reaching the goal sets 100 and completes through the controller. Below it, 7 of 20 gives 35;
    // a goal of 0 completes at once.
    if (basicCounter >= goalCount())
    {
      info.progress = 100f;
      AchievementController.achievementDidComplete(this);
      return;
    }

    float progress = (float)basicCounter / (float)goalCount() * 100f;
    info.progress = progress;
  }

  // Reporting
  protected void reportProgress()
  {
    // The platform is told first, then the listener, then the state is saved.
    reportProgressToPlatform();
    reportProgressToListeners();
    save();
  }

  private void reportProgressToListeners()
  {
    if (delegateListener != null)
    {
      delegateListener();
    }
  }

  public void reportProgressToPlatform()
  {
    //If there's no authenticated user, do nothing. AchievementController will call this function late when a user is authenticated.
    if (!SocialWrapper.localUser.authenticated)
    {
      return;
    }

    if (info.progress > 100f)
    {
      info.progress = 100f;
    }

    // Skips reports that do not raise progress above the last accepted value.
    if (info.progress <= lastReportedProgress)
    {
      return;
    }

    string cheevoID = null;
    
    // Google Play and Steam use their own IDs; any other marketplace uses the definition's ID.
    if (EnvironmentController.marketplace() == EnvironmentMarketplace.googlePlay)
    {
      cheevoID = info.gpgsID;
    }
    else if(EnvironmentController.marketplace() == EnvironmentMarketplace.steam)
    {
      cheevoID = info.steamID;
    }
    else
    {
      cheevoID = info.achievementID;
    }

    if (AchievementController.isSupportedPlatform())
    {
      SocialWrapper.ReportProgress(cheevoID, info.progress, handleProgressResult);
    }
    else
    {
      // Off Android and iOS the report is treated as accepted, so lastReportedProgress still
      // advances.
      handleProgressResult(true);
    }
  }

  private void handleProgressResult(bool success)
  {
    if (!success)
    {
      return;
    }

    // After a report of 100, the stored 100.01 stops every later report, since progress is clamped
    // to 100.
    lastReportedProgress = info.progress + 0.01f; // Always go just above 100f to store true completion.
    save();
  }

  // Queries
  public virtual string localizedTitle()
  {
    return LocalizationController.stringForKey(info.achievementID);
  }

  public virtual string localizedFlavor(bool includeProgress = false)
  {
    if (includeProgress)
    {
      // With includeProgress, "<1>" becomes the amount left: goal 1000 and count 250 give "750".
      // N0 adds the culture's group separators.
      return LocalizationController.stringForKey(info.flavorLocKey).Replace("<1>", (this.goalCount() - this.count()).ToString("N0"));
    }
    else
    {
      int goalCounter = this.goalCount();
      return LocalizationController.stringForKey(info.flavorLocKey).Replace("<1>", goalCounter.ToString("N0"));
    }
  }

  public virtual string localizedLevel()
  {
    return LocalizationController.stringForKey("achievement_level").Replace("<1>", info.chainNumber.ToString());
  }

  public float progress()
  {
    return info.progress;
  }

  public bool isComplete()
  {
    return isCompleted;
  }

  public bool isActive()
  {
    if (isStarted && !isCollected)
    {
      return true;
    }
    return false;
  }

  public bool hasStarted()
  {
    return isStarted;
  }

  public void startAchievementChain()
  {
    // A finished and collected link passes the start on to the next link, so this recursion
    // reaches the first unfinished link of the chain.
    if (isCompleteAndCollected())
    {
      startNextAchievementInChain();
    }
    else
    {
      startAchievement();
    }
  }

  private void startNextAchievementInChain()
  {
    if (info.hasChainedAchievement())
    {
      AchievementHandler chainHandler = nextAchievementInChain();
      if (chainHandler != null)
      {
        chainHandler.startAchievementChain();
      }
    }
  }

  public AchievementHandler nextAchievementInChain()
  {
    AchievementHandler handler = SingletonMono<AchievementController>.instance.handlerWithID(info.nextAchievementInChain);
    return handler;
  }

  private void startAchievement()
  {
    isStarted = true;

    // The flag prevents subscribing twice when a chain is started again.
    if (!isCheckingForProgress)
    {
      startCheckingForProgress();
      isCheckingForProgress = true;
    }

    save();
  }

  public bool isCompleteAndCollected()
  {
    return isCompleted && isCollected;
  }

  public virtual int goalCount()
  {
    if (info == null)
    {
      return 0;
    }
    return info.goalCount;
  }

  public string reward()
  {
    return info.reward;
  }

  // Actions
  public void achievementDidComplete()
  {
    isCompleted = true;
    // Listening stops as soon as the achievement completes; the flag is cleared so a later start
    // can subscribe again.
    stopCheckingForProgress();
    isCheckingForProgress = false;
    save();
  }

  public void uncollectAchievement()
  {
    isCollected = false;
    calculateProgress();
    save();
  }

  public void achievementWasCollected()
  {
    isCollected = true;
    calculateProgress();
    // The next link starts before this handler saves, and the whole game state is saved last.
    startNextAchievementInChain();
    save();
    GameStateController.save();
  }

  public bool needsToBeCollected()
  {
    if (isCompleted && !isCollected)
    {
      return true;
    }
    return false;
  }
}
