/*
 * Drives the daily seeded event info panel. Each show prepares the start-with-boost buttons, shows
 * the player's current tier badge and points the shared close button at its cancel handler. Play
 * replaces the starting boosts with those toggled on and starts level 1 of the configured daily
 * seeded map.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class DailySeededInfoPanel : MonoBehaviour
{
    public DailySeededBadgeDisplay tierBadge;
    
    [Header("Start With Boost")]
    public List<StartWithBoostButton> boostButtons;

    public void panelWillMoveIn()
    {
        for(int i =0; i < boostButtons.Count; i ++)
        {
            boostButtons[i].boostrap(null);
        }

        showPrizeDisplay();
        SingletonMono<CloseButton>.instance.closeButtonHandler = cancelWasPressed;
    }

    public void panelWillReShow()
    {
        for(int i = 0; i < boostButtons.Count; i ++)
        {
            boostButtons[i].updateOnPanelReshow();
        }

        showPrizeDisplay();
        SingletonMono<CloseButton>.instance.closeButtonHandler = cancelWasPressed;
    }

    public void panelWillMoveOut()
    {
        SingletonMono<CloseButton>.instance.closeButtonHandler = null;
    }

    void cancelWasPressed()
    {
        // The handler is cleared before the event is unloaded and the panel popped, so the close
        // button no longer points at this panel.
        SingletonMono<CloseButton>.instance.closeButtonHandler = null;
        SingletonMono<EventsController>.instance.unloadActiveEvent();
        MenuController.popUI();
    }

    public void playDidPress()
    {
        var playtimeOverseer = SingletonMono<PlaytimeOverseer>.instance;
        playtimeOverseer.clearStartingBoosts();

        for(int i = 0; i < boostButtons.Count; i ++)
        {
            if(boostButtons[i].isToggledOn)
            {
                playtimeOverseer.addStartBoost(boostButtons[i].myBoost.boostType);
            }
        }

        string existingDailySeededMapId = EnvironmentController.stringForKey("daily seeded map");
        int level = 1;
        MapPanel.tryStartLevel(level, null, existingDailySeededMapId);
        NotificationServer.instance.postNotification("turnOnGalacticEffects");
    }

    void showPrizeDisplay()
    {
        // DailySeededLeaderboardDisplay sets this tier in EventsController when its leaderboard
        // data arrives.
        tierBadge.setBadgeDisplay(SingletonMono<EventsController>.instance.getDailySeededTier());
    }
}
