/*
 * Base component for one narrative entry. Its seen state is a player key named by localizationKey:
 * marking stores the current time under that key and unmarking removes it. startAnimations starts
 * each non-null panel animation, and localizedNarration looks up text for the same key.
 */
using UnityEngine;

public class NarrativeHolder : MonoBehaviour
{
    public int levelNumber;
    public string localizationKey;
    public NarrativePanelAnimation[] startingAnimations;
    public NarrativeHolder nextNarrative;

    /// <summary>
    /// Runs each time the editor draws gizmos, so any key typed in the Inspector is replaced by the
    /// GameObject name.
    /// </summary>
    public void OnDrawGizmos()
    {
        //keep this match the go name :)
        localizationKey = gameObject.name;
    }

    public virtual bool narrativeHasBeenSeen()
    {
        return GameStateController.playerKeyExists(localizationKey);
    }

    public void clearState()
    {
        unmarkNarrative();
    }

    public virtual void unmarkNarrative()
    {
        GameStateController.removePlayerKey(localizationKey);
    }

    public virtual void markNarrativeAsSeen()
    {
        GameStateController.setPlayerDateTimeForKey(localizationKey, TimeController.timeNow());
    }

    public virtual void startAnimations()
    {
        for (int i = 0; i < startingAnimations.Length; i++)
        {
            if (startingAnimations[i] != null)
            {
                startingAnimations[i].startPanelAnimation();
            }
        }
    }

    public string localizedNarration()
    {
        return LocalizationController.stringForKey(localizationKey);
    }
}
