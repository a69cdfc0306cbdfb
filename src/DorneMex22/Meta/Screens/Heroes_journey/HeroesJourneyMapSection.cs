/*
 * Shows the Heroes Journey map tab only when the feature is enabled. Its button goes to the info
 * panel until the mode is open and its callout has been viewed, and to the journey panel after
 * that.
 */
using UnityEngine;

public sealed class HeroesJourneyMapSection : MonoBehaviour
{
    public GameObject heroesJourneyTabParent;

    private void OnEnable()
    {
        bool isFeatureEnabled = HeroesJourneyController.isFeatureEnabled();
        heroesJourneyTabParent.SetActive(isFeatureEnabled);
    }

    public void heroesJourneyMapButtonWasPressed()
    {
        if (HeroesJourneyController.isHeroesJourneyOpen())
        {
            if (HeroesJourneyController.hasCalledOutHeroesJourney) {
                SingletonMono<MenuController>.instance.showPanel("HeroesJourneyPanel");
            }
            else {
                SingletonMono<MenuController>.instance.showPanel("HeroesJourneyInfoPanel");
            }
        }
        else
        {
            SingletonMono<MenuController>.instance.showPanel("HeroesJourneyInfoPanel");
        }
    }
}
