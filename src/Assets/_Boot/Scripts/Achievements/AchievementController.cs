/*
 * Turns "defineAchievement" commands into achievement handlers and drives their lifecycle.
 * bootstrap registers the command, loads saved state and joins the pause controller.
 * bootstrapDidComplete creates one handler per definition, in definition order, from the prefab
 * whose behaviour key matches. It then starts every chain from its first link and authenticates
 * with the social platform, after which every handler reports its progress. Collecting a completed
 * achievement marks it collected, turns its reward string into chest contents and posts a
 * notification. The only state this class saves itself is the daily quest string, written on
 * pause.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

// ----------------------------------------------
// AchievementController
// ----------------------------------------------

public sealed class AchievementController : SingletonMono<AchievementController>, IPauseable
{
  /// <summary>
  /// Set once boot finishes; processLoadedAchievements does nothing until both this and
  /// achievementsDidTryLoad are true.
  /// </summary>
  private bool bootDidComplete;
  private bool achievementsDidTryLoad;
  private GameStateList stateList;
  private string dailyQuestID;

  /// <summary>
  /// Keeps the order of the definition commands, so activeHandlers is built and shown in that same
  /// order.
  /// </summary>
  private List<AchievementDefinition> achievementsInOrder = new List<AchievementDefinition>();
  /// <summary>
  /// A duplicate ID replaces the earlier map entry, but both definitions stay in
  /// achievementsInOrder.
  /// </summary>
  private Dictionary<string, AchievementDefinition> achievementMap = new Dictionary<string, AchievementDefinition>();
  private List<IAchievementDescription> loadedAchievements = new List<IAchievementDescription>();
  public List<AchievementHandler> handlerPrefabs = new List<AchievementHandler>();

  public List<AchievementHandler> activeHandlers = new List<AchievementHandler>();
  /// <summary>
  /// First links are gathered while handlers are created and started only after all exist, because
  /// starting a chain can look up a later link by ID.
  /// </summary>
  private List<AchievementHandler> chainStartAchievements = new List<AchievementHandler>();

  // Command Dispatcher

  private void defineAchievement(Command theCommand)
  {
    AchievementDefinition definition = new AchievementDefinition(theCommand);
    achievementsInOrder.Add(definition);
    achievementMap[definition.achievementID] = definition;
  }

  public AchievementDefinition achievementDefinitionWithID(string achievementID)
  {
    AchievementDefinition result = null;
    // Only the query is lowercased, so an entry stored with capitals can never be found; a null ID
    // throws on ToLower.
    if (achievementMap.TryGetValue(achievementID.ToLower(), out result))
    {
      return result;
    }
    return null;
  }
  
  // Init

  public void bootstrap()
  {
    // Definition commands are only collected after this registration, so it has to come before
    // they are dispatched.
    CommandDispatch.dispatcher.registerFunction("defineAchievement", defineAchievement);
    loadState();
    loadedAchievements.Clear();
    
    // Once registered, prepareForPause saves the daily quest ID whenever the app pauses.
    ApplicationPauseController.registerForPauses(this);
  }

  public void bootstrapDidComplete()
  {
    bootDidComplete = true;
    
    // Handlers must exist before authentication, because the authentication callback reports
    // progress through activeHandlers.
    startAchievements();
    
    if (isSupportedPlatform())
    {
      // Authenticate and register a ProcessAuthentication callback
      // This call needs to be made before we can proceed to other calls in the Social API
      if (SocialWrapper.localUser.authenticated)
      {
        // An already authenticated user skips the platform call and runs the same callback
        // directly.
        authenticationDidComplete(true);
      }
      else
      {
        SocialWrapper.localUser.Authenticate(authenticationDidComplete);
      }
    }
  }
  
  public void prepareForPause()
  {
    saveState();
  }
  
  public void appDidReturnFromPause()
  {
  }

  // State
  private void loadState()
  {
    stateList = new GameStateList("achCon");
    // The daily quest ID is the first and only value in this list, matching what saveState pushes.
    dailyQuestID = stateList.nextString();
  }

  public void clearState()
  {
    dailyQuestID = string.Empty;
    saveState();
    
    // For each definition, the handler's saved state is removed and reloaded and progress
    // recalculated; first links are restarted so each chain becomes active again from the start.
    for (int i = 0; i < achievementsInOrder.Count; i++)
    {
      AchievementHandler handler = handlerWithID(achievementsInOrder[i].achievementID);
      handler.wipeAchievement();

      if (handler.isStartOfChain())
      {
        handler.startAchievementChain();
      }
    }
  }

  private void saveState()
  {
    // Guards against saving before bootstrap has created the list.
    if (stateList == null)
    {
      return;
    }
    
    stateList.reset();
    stateList.pushState(dailyQuestID);
    stateList.save();
  }

  // Handlers

  private AchievementHandler handlerPrefabWithBehaviour(string behaviourKey)
  {
    for (int i = 0; i < handlerPrefabs.Count; i++)
    {
      // Matching ignores case and returns the first prefab found, so two prefabs with the same key
      // leave the later one unused.
      if (string.Equals(behaviourKey, handlerPrefabs[i].behaviourKey(), System.StringComparison.OrdinalIgnoreCase))
      {
        return handlerPrefabs[i];
      }
    }

    return null;
  }

  public static void achievementDidComplete(AchievementHandler handler)
  {
    // The handler marks itself complete and stops listening before observers of the notification
    // run.
    handler.achievementDidComplete();
    NotificationServer.instance.postNotification("AchievementDidComplete", handler);
  }

  public static void achievementWasCollected(AchievementHandler handler)
  {
    handler.achievementWasCollected();
  }

  public bool hasUncollectedAchievements()
  {
    for (int i = 0; i < activeHandlers.Count; i++)
    {
      if (activeHandlers[i].needsToBeCollected())
      {
        return true;
      }
    }
    return false;
  }

  private void startAchievements()
  {
    chainStartAchievements.Clear();
    
    for (int i = 0; i < achievementsInOrder.Count; i++)
    {
      // Initialize handler from key of same name
      loadAchievementHandlers(achievementsInOrder[i]);
    }

    // Runs only after the first loop has created every handler, so next-link lookups can succeed.
    for (int i = 0; i < chainStartAchievements.Count; i++)
    {
      chainStartAchievements[i].startAchievementChain();
    }
  }

  public AchievementHandler handlerWithID(string achievementID)
  {
    // A linear scan comparing against each handler's lowercased ID, so lookups ignore case on both
    // sides.
    string nameToCheck = achievementID.ToLower();
    for (int i = 0; i < activeHandlers.Count; i++)
    {
      if (nameToCheck == activeHandlers[i].achievementID())
      {
        return activeHandlers[i];
      }
    }

    return null;
  }

  public List<AchievementHandler> orderedAchievements()
  {
    // Returns the live list itself, so callers that change it change the controller's handlers.
    return activeHandlers;
  }

  // Private Helpers

  private void loadAchievementHandlers(AchievementDefinition definition)
  {
    AchievementHandler prefab = handlerPrefabWithBehaviour(definition.behaviourKey);
    if (prefab == null)
    {
      MDebug.LogError("[AchievementController] CANNOT FIND HANDLER PREFAB: " + definition.behaviourKey);
      return;
    }
    
    // Each handler is parented under this controller, keeping local rather than world placement.
    GameObject theGameObject = Instantiate(prefab.gameObject, transform,
      false);

    AchievementHandler newHandler = theGameObject.GetComponent<AchievementHandler>();
    newHandler.loadWithDefinition(definition);
    
    if (newHandler.isStartOfChain())
    {
      chainStartAchievements.Add(newHandler);
    }

    activeHandlers.Add(newHandler);
  }

  public static void processCompletedAchievement(AchievementHandler handler)
  {
    // Does nothing for an achievement that is already collected or not yet complete, so a second
    // press cannot grant the reward twice.
    if (handler.isCompleteAndCollected())
    {
      return;
    }

    if (!handler.isComplete())
    {
      return;
    }
    // The reward is read before collecting, which also starts the next link in the chain.
    string reward = handler.reward();
    achievementWasCollected(handler);
    processReward(reward);

    NotificationServer.instance.postNotification("AchievementWasCollected", handler);
  }

  public static void processReward(string raw)
  {
    // Expects space-separated "type:amount" tokens; for example "a:5  b:2" yields chest contents
    // "a:5" and "b:2", with the empty token from the double space skipped.
    string[] components = raw.Split(' ');

    List<string> chestContents = new List<string>();
    for (int i = 0; i < components.Length; i++)
    {
      string item = components[i];
      if (string.IsNullOrEmpty(item) == false)
      {
        string[] subComponents = components[i].Split(':');
        
        // One malformed token aborts the whole reward, so no chest is shown for any part of it.
        if (subComponents.Length != 2)
        {
          MDebug.LogError($"[AchievementController] processAward() was given an award string of an invalid format: {components[i]}");
          return;
        }
        
        string type = subComponents[0];
        int amount = subComponents[1].parseInt();

        // The amount is parsed and written back, so the chest always receives the parsed number.
        chestContents.Add($"{type}:{amount}");
      }
    }

    ChestOpenPanel.showChestOpen(chestContents, "earned");
  }

  // Social

  private void authenticationDidComplete(bool success)
  {
    if (success)
    {
      MDebug.LogPink("[AchievementController] Authenticated. Sweet");
      
      //Report achievement progress that was made before we were authenticated
      for (int i = 0; i < activeHandlers.Count; i++)
      {
        // Sends progress made before sign-in; each handler skips values it has already reported.
        activeHandlers[i].reportProgressToPlatform();
      }
    }
    else
    {
      MDebug.LogPink("[AchievementController] Failed to authenticate");
    }
  }

  private bool userIsAuthenticated()
  {
    return SocialWrapper.localUser.authenticated;
  }

  private void loadAchievementsFromSocial()
  {
    // Only Android and iOS query the platform for descriptions.
    if (!isSupportedPlatform())
    {
      return;
    }
    
    SocialWrapper.LoadAchievementDescriptions(achievementDescriptionsLoadedFromPlatform);
  }

  private void achievementDescriptionsLoadedFromPlatform(IAchievementDescription[] achievements)
  {
    // Marked as tried even when the platform returns nothing, so processing can still proceed
    // later.
    achievementsDidTryLoad = true;

    if (achievements.Length == 0)
    {
      MDebug.LogError("[AchievementController] No achievements found");
    }
    else
    {
      loadedAchievements.AddRange(achievements);
      processLoadedAchievements();
    }
  }

  public void processLoadedAchievements()
  {
    MDebug.LogYellow("[AchievementController] PROCESS LOADED CHEEVOS " + bootDidComplete + " " + achievementsDidTryLoad);
    
    // Both boot and the description load must have finished; otherwise the call returns without
    // doing anything.
    if (!bootDidComplete)
    {
      return;
    }
    
    if (!achievementsDidTryLoad)
    {
      return;
    }
    
    for (int i = 0; i < loadedAchievements.Count; i++)
    {
      processLoadedAchievement(loadedAchievements[i]);
    }
    startAchievements();
  }

  private void processLoadedAchievement(IAchievementDescription loadedAchievement)
  {
    // Platform descriptions are matched to local definitions by ID; one without a definition is
    // only logged.
    string loadedAchievementID = loadedAchievement.id;
    AchievementDefinition definition = achievementDefinitionWithID(loadedAchievementID);

    if (definition == null)
    {
      MDebug.LogError($"[AchievementController] CANNOT FIND DEFINITION FOR ACHIEVEMENT: {loadedAchievementID}");
      return;
    }
  }
  
  /// <summary>
  /// Only Android and iPhone players count as supported; every other platform returns false.
  /// </summary>
  public static bool isSupportedPlatform()
  {
    if (Application.platform == RuntimePlatform.Android)
    {
      return true;
    }

    if (Application.platform == RuntimePlatform.IPhonePlayer)
    {
      return true;
    }

    return false;
  }
}
