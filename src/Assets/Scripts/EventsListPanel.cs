/*
 * Builds the events list panel: a pooled row for each visible timed event, plus fixed rows for
 * daily challenge, heroes journey, daily leaderboard and a login frame, each shown or hidden by
 * controller and environment checks. The whole refresh runs from updateEventListDisplay. That
 * happens when the panel is about to move in, when an "EventConfigUpdated" notification arrives
 * while the object is enabled, and after a login attempt reports back. Two animators share the
 * screen: panelWillMoveIn hides both, then panelDidMoveIn shows either the list or the locked
 * panel, depending on whether map events are unlocked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class EventsListPanel : MonoBehaviour
{
    [Header("Leaderboards")]
    public GameObject facebookLoginFrame;

    public SimpleAnimator eventsListPanelMover;
    
    public ScrollRect scrollRect;
    
    public EventsListItem eventListItemTemplate;
    /// <summary>
    /// Created lazily on the first refresh, sized to the event count at that moment, then reset and
    /// refilled on every refresh.
    /// </summary>
    private TypedObjectPool<EventsListItem> listItemPool;

    public SimpleAnimator lockedPanelMover;
    public LocalizedUIDynamicText eventLockedNote;

    [Header("Daily Challenge")]
    public EventsListDailyChallengeItem dailyChallengeListItem;

    [Header("Heroes Journey")]
    public EventsListHeroesJourneyItem heroesJourneyItem;

    [Header("Daily Leaderboard")]
    public EventsListDailyLeaderboardItem dailyLeaderboardListItem;

    void OnEnable()
    {
        // Registration follows the enabled state, so refreshes only arrive while the panel is
        // active; OnDisable removes it by the same object and name.
        NotificationServer.instance.addObserver(gameObject, "EventConfigUpdated", updateEventListDisplay);
    }

    void OnDisable()
    {
        NotificationServer.instance.removeObserver(gameObject, "EventConfigUpdated");
    }

    public void panelWillMoveIn()
    {
        // Both movers are rewound and hidden so that panelDidMoveIn can reveal only the one that
        // applies.
        eventsListPanelMover.moveToFront();
        eventsListPanelMover.gameObject.SetActive(false);

        lockedPanelMover.moveToFront();
        lockedPanelMover.gameObject.SetActive(false);

        updateEventListDisplay();
    }

    void updateEventListDisplay()
    {
        // The template is kept hidden so it does not appear as an extra row next to its pooled
        // copies.
        eventListItemTemplate.gameObject.SetActive(false);

        List<TimedEventMeta> events = EventsController.instance.allEvents();

        // initialize the object pool if necessary
        if (listItemPool == null)
        {
            listItemPool = new TypedObjectPool<EventsListItem>(eventListItemTemplate, events.Count);
        }

        // Resetting before refilling lets the pool hand out its items again from the start, so
        // rows are reused rather than added on each refresh.
        listItemPool.reset();

        for (int i = 0; i < events.Count; i++)
        {
            TimedEventMeta item = events[i];
            // Events that report themselves hidden take no pooled row, so there can be fewer rows
            // than events.
            if (item.isEventVisibleInList() == false) continue;

            EventsListItem itemInList = listItemPool.nextItem();
            itemInList.eventItem = item;
        }

        // These run after the pooled rows are filled; the heroes journey item and then the login
        // frame are moved to last sibling, so when they share a parent the frame ends up after the
        // heroes journey item.
        updateHeroesJourneyDisplay();
        updateFacebookDisplay();
        updateDailyChallengeDisplay();
        updateDailyLeaderboardDisplay();
    }

    void updateDailyChallengeDisplay()
    {
        if (!TimeController.shouldShowDailyChallengeMode())
        {
            dailyChallengeListItem.gameObject.SetActive(false);
            return;
        }

        dailyChallengeListItem.gameObject.SetActive(true);
    }

    private void updateHeroesJourneyDisplay()
    {
        bool heroesJourneyFeatureEnabled = HeroesJourneyController.isFeatureEnabled();
        bool heroesJourneyRunning = HeroesJourneyController.isHeroesJourneyOpen();

        heroesJourneyItem.gameObject.SetActive(heroesJourneyFeatureEnabled && heroesJourneyRunning);
        heroesJourneyItem.transform.SetAsLastSibling();
    }

    void updateDailyLeaderboardDisplay()
    {
        // Both the controller check and the environment flag must pass; otherwise the item is
        // hidden at the end.
        if (EventsController.canShowDailySeeded() && EnvironmentController.boolForKey("enable daily seeded leaderboard"))
        {
            int levelBlocks = EventsController.instance.getDailySeededTier();

            // A tier of 4 or more hides the item even when both checks pass; tier 3, for example,
            // shows it.
            if (levelBlocks >= 4)
            {
                dailyLeaderboardListItem.gameObject.SetActive(false);
                return;
            }

            dailyLeaderboardListItem.gameObject.SetActive(true);
            return;
        }

        dailyLeaderboardListItem.gameObject.SetActive(false);
    }

    void updateFacebookDisplay()
    {
        // The environment key depends on the build type; if that flag is off, the frame is hidden
        // before the service checks run.
        if (PlaytimeOverseer.isReleaseBuild())
        {
            if (!EnvironmentController.boolForKey("enable disco party leaderboards in release"))
            {
                facebookLoginFrame.SetActive(false);
                return;
            }
        }
        else if (!EnvironmentController.boolForKey("enable disco party leaderboards in dev"))
        {
            facebookLoginFrame.SetActive(false);
            return;
        }

        if (!GameSparksController.IsGameSparksEnabled())
        {
            facebookLoginFrame.SetActive(false);
            return;
        }
        
        // The frame is shown only when the service is enabled and the player is not yet logged in.
        if (GameSparksController.IsLoggedIn())
        {
            facebookLoginFrame.SetActive(false);
            return;
        }

        facebookLoginFrame.SetActive(true);
        facebookLoginFrame.transform.SetAsLastSibling();
    }
    
    public void panelDidMoveIn()
    {
        if(EventsController.areMapEventsUnlocked())
        {
            eventsListPanelMover.gameObject.SetActive(true);
            eventsListPanelMover.goForward();

            // A normalized position of 1 scrolls the list back to its top each time it appears.
            scrollRect.verticalNormalizedPosition = 1f;
        }
        else
        {
            lockedPanelMover.gameObject.SetActive(true);
            lockedPanelMover.goForward();

            // The unlock level from the environment fills the first replacement slot; the other
            // two are passed empty.
            eventLockedNote.updateReplacements(EnvironmentController.intForKey("unlock map events at level").ToString(), string.Empty, string.Empty);
        }
    }
    
    public void panelWillMoveOut()
    {
        eventsListPanelMover.goReverse();
        lockedPanelMover.goReverse();
    }

    public void facebookLoginButtonWasPressed()
    {
        // The list refreshes when the connection call reports back, whatever its success value, so
        // the login frame reflects the new login state.
        GameSparksController.ConnectToGameSparksWithFacebook(true, (bool success) => { updateEventListDisplay(); });
    }
}
