/*
 * Counts destroyed blocks, but only those whose type is in validBlockTypes. The behaviour key
 * comes from the inspector, so one class can back several definitions with different block lists.
 */
using System.Collections.Generic;
using UnityEngine;
// ----------------------------------------------
// Achievement for counting specific types of blocks
// It is config based on blocks that are 'valid'
// for achivement completion
// ----------------------------------------------

public sealed class AchievementHandlerCountBlockTypes : AchievementHandler
{
  // What archivement behaviour key?
  [Header("Configuration")]
  public string blockTypeBehaviourKey;

  public List<BlockType> validBlockTypes;

  public override string behaviourKey()
  { 
    // An empty key is logged but still returned, and then no definition's key can match this
    // prefab.
    if (string.IsNullOrEmpty(blockTypeBehaviourKey))
    {
      UnityEngine.Debug.LogError("[AchievementHandlerCountBlockTypes] undefined behaviour key on block type counter achievement!");
    }
    
    return blockTypeBehaviourKey;
  }

  protected override void startCheckingForProgress()
  {
    NotificationServer.instance.addObserver(this.gameObject, "BlockWasDestroyed", blockWasDestroyed);
  }

  protected override void stopCheckingForProgress()
  {
    NotificationServer.instance.removeObserver(this.gameObject, "BlockWasDestroyed");
  }

  private void blockWasDestroyed(object note)
  {
    // Notifications without a BlockController payload are ignored.
    BlockController updatedBlock = note as BlockController;
    if (updatedBlock != null)
    {
      if (validBlockTypes.Contains(updatedBlock.blockType))
      {
        incrementCounter();
      }
    }
  }
}
