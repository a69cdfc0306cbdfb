/*
 * Ties a narrative holder to a chest's metadata. setChestInfo copies the chest's level number and
 * ID into the inherited fields, so the chest's ID becomes the player key that records when it was
 * seen.
 */
using UnityEngine;

public sealed class NarrativeChestHolder : NarrativeHolder
{
    public MapChestMeta chestInfo;

    public int coinCount()
    {
        return chestInfo.coinsToAward;
    }

    /// <summary>
    /// Must run before any seen-state call, because those calls read localizationKey.
    /// </summary>
    public void setChestInfo(MapChestMeta theMeta)
    {
        chestInfo = theMeta;
        levelNumber = chestInfo.levelNumber;
        localizationKey = chestInfo.chestID;
    }

    public override bool narrativeHasBeenSeen()
    {
        return GameStateController.playerKeyExists(localizationKey);
    }

    public override void unmarkNarrative()
    {
        GameStateController.removePlayerKey(localizationKey);
    }

    public override void markNarrativeAsSeen()
    {
        GameStateController.setPlayerDateTimeForKey(localizationKey, TimeController.timeNow());
    }

    public override void startAnimations()
    {
        //nothing here
    }
}
