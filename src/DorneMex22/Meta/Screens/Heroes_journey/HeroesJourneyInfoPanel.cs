/*
 * Shows either the callout panel or the not-open info panel for Heroes Journey on entry, and its
 * play button records the callout as seen before opening the main journey panel.
 */
using UnityEngine;

public class HeroesJourneyInfoPanel : MonoBehaviour
{
    public GameObject notOpenInfoPanel;
    public GameObject calloutInfoPanel;

    public void panelWillMoveIn()
    {
        if (HeroesJourneyController.isHeroesJourneyOpen())
        {
            updatePanelState(true);
        }
        else
        {
            updatePanelState(false);
        }
    }

    private void updatePanelState(bool isCallout)
    {
        calloutInfoPanel.SetActive(isCallout);
        notOpenInfoPanel.SetActive(!isCallout);
    }

    public void playModeButtonWasPressed()
    {
        // Recording the callout first means the map button goes straight to HeroesJourneyPanel on
        // later presses.
        HeroesJourneyController.modeCalloutHasBeenViewed();
        SingletonMono<MenuController>.instance.showPanel("HeroesJourneyPanel");
    }
}
