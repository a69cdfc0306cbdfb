/*
 * Drives the daily challenge info panel. On entry or reshow it prepares the start-with-boost
 * buttons and points the shared close button at its cancel handler. On play it turns the toggled
 * boosts into starting boosts and launches the configured daily challenge level.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class DailyChallengeInfoPanel : MonoBehaviour
{
    [Header("Start With Boost")]
    public List<StartWithBoostButton> boostButtons;

    public void panelWillMoveIn()
    {
        for(int i =0; i < boostButtons.Count; i ++)
        {
            boostButtons[i].boostrap(null);
        }

        // The close button is a shared singleton, so each show re-registers this handler and
        // panelWillMoveOut clears it.
        SingletonMono<CloseButton>.instance.closeButtonHandler = cancelWasPressed;
    }

    public void panelWillReShow()
    {
        for(int i = 0; i < boostButtons.Count; i ++)
        {
            boostButtons[i].updateOnPanelReshow();
        }

        SingletonMono<CloseButton>.instance.closeButtonHandler = cancelWasPressed;
    }

    public void panelWillMoveOut()
    {
        SingletonMono<CloseButton>.instance.closeButtonHandler = null;
    }

    void cancelWasPressed()
    {
        SingletonMono<CloseButton>.instance.closeButtonHandler = null;
        SingletonMono<EventsController>.instance.unloadActiveEvent();
        MenuController.popUI();
    }

    public void playDidPress()
    {
        var playtimeOverseer = SingletonMono<PlaytimeOverseer>.instance;
        // Clearing first keeps boosts chosen on an earlier attempt from carrying into this run.
        playtimeOverseer.clearStartingBoosts();

        for(int i =0; i < boostButtons.Count; i ++)
        {
            if(boostButtons[i].isToggledOn)
            {
                playtimeOverseer.addStartBoost(boostButtons[i].myBoost.boostType);
            }
        }

        string existingOrTomorrowsMapId = EnvironmentController.stringForKey("daily challenge map");
        int level = EnvironmentController.intForKey("daily challenge level");
        MapPanel.tryStartLevel(level, null, existingOrTomorrowsMapId);
        TimeController.hasEngagedWithTodaysDailyChallenge = true;
    }
}
