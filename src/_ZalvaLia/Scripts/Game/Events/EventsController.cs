/*
 * Keeps the game's timed events, event definitions, stickers and daily-seeded prize tiers, tracks
 * the single active event, and saves a small state record. bootstrap registers handlers for the
 * config commands that define and schedule these objects, and starts async loading of the preview
 * and sticker SVG libraries. bootstrapComplete then reads the saved record, in the same order
 * saveState writes it, and may restore the last map event. Map, daily challenge, daily seeded and
 * three-stage events are all kept in one sorted list. Feature flags from EnvironmentController
 * gate each event family, and most per-level queries only answer for the event in currentEvent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameSparks.Api.Responses;
using MightyAttributes;
using SVGImporter;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public sealed class EventsController : SingletonMono<EventsController>
{
    public const string dailySeededLeaderboardType = "seeded";
    public List<TimedEventMeta> allEvents()
    {
        return timedEvents.Clone();
    }
    /// <summary>
    /// The one active event, or null when none is active. It is assigned only by setActiveEvent and
    /// cleared only by unloadActiveEvent.
    /// </summary>
    public TimedEventMeta currentEvent { get; private set; }
    public string currentEventId()
    {
        // Returns null when no event is active.
        return currentEvent?.eventId;
    }
    /// <summary>
    /// Id of the last event made active, of any type. It is saved even when currentEvent is not a
    /// map event, and saveState stores an empty value as "none".
    /// </summary>
    public string lastLoadedEventId { get; private set; }
    /// <summary>
    /// Day number from TimeController.GetTodayInt on which today's daily seeded event was marked
    /// complete. -1 means no completion is pending; awarding the prize sets it back to -1.
    /// </summary>
    public int dayIntForDailyLeaderboardCompleted { get; private set; } = -1;
    

    /// <summary>
    /// Filled only when the async library load in bootstrap calls back, so image lookups return
    /// null until then.
    /// </summary>
    private List<SVGAsset> eventPreviewImages = new List<SVGAsset>();
    private List<SVGAsset> stickerImages = new List<SVGAsset>();
    /// <summary>
    /// Matched case-insensitively by GetName against an event's mapPrefabName.
    /// </summary>
    [AssetProxy(typeof(MapSection))]
    public AssetProxy[] eventMapSections;
    [AssetProxyList(typeof(AssetProxyListSvgs))]
    public AssetProxy eventPreviewImageLibrary;
    [AssetProxyList(typeof(AssetProxyListSvgs))]
    public AssetProxy stickerImageLibrary;

    /// <summary>
    /// Holds only the events visible in the current build type, kept sorted by TimedEventMeta's own
    /// ordering after each add.
    /// </summary>
    private List<TimedEventMeta> timedEvents = new List<TimedEventMeta>(16);
    /// <summary>
    /// Keyed by each definition's configID; scheduled events look their definition up by
    /// eventIdForLevelConfig.
    /// </summary>
    private MappedList<EventMeta> eventDefinitions = new MappedList<EventMeta>(8);
    private List<StickerMeta> stickers = new List<StickerMeta>(16);
    private List<string> unlockedStickers = new List<string>(16);

    /// <summary>
    /// This list and dailySeededEvents are type-filtered subsets of timedEvents, kept in step by
    /// addNewEvent. They are in insertion order, not sorted order.
    /// </summary>
    private List<TimedEventMeta> dailyChallengeEvents = new List<TimedEventMeta>();
    private List<TimedEventMeta> dailySeededEvents = new List<TimedEventMeta>();

    /// <summary>
    /// Created in bootstrapComplete, so saveState and every method that calls it expect
    /// bootstrapComplete to have run first.
    /// </summary>
    private GameStateList stateList;

    /// <summary>
    /// Keyed by tier as a string; awardDailySeededEventPrize looks up tier.ToString(), so tier 2
    /// uses key "2".
    /// </summary>
    private MappedList<DailySeededTieredPrizeMeta> dailySeedPrizeTiers = new MappedList<DailySeededTieredPrizeMeta>(5);

    /// <summary>
    /// Lookups ignore case, so "ThreeStage" and "threestage" both give threeStage; "none" and
    /// "unknown" both give unknown.
    /// </summary>
    private static Dictionary<string, TimedEventType> tiemdEventTypeMap = new Dictionary<string, TimedEventType>(5, StringComparer.OrdinalIgnoreCase)
    {
        { "none", TimedEventType.unknown },
        { "unknown", TimedEventType.unknown },
        { "map", TimedEventType.map },
        { "threestage", TimedEventType.threeStage },
        { "dailychallenge", TimedEventType.dailyChallenge },
        { "dailyseeded", TimedEventType.dailySeeded },
    };
    
    
    #region EventReading
    /// <summary>
    /// Registers handlers for the four config command names, so those commands must be dispatched
    /// after this runs. Both SVG libraries load asynchronously and append their items only when the
    /// loaded asset is non-null.
    /// </summary>
    public void bootstrap()
    {
        CommandDispatch.dispatcher.registerFunction("defineEvent", defineEvent);
        CommandDispatch.dispatcher.registerFunction("scheduleEvent", scheduleEvent);

        CommandDispatch.dispatcher.registerFunction("defineSticker", defineSticker);

        CommandDispatch.dispatcher.registerFunction("defineLeaderboardPrizeTier", defineLeaderboardPrizeTier);

        eventPreviewImageLibrary.LoadAssetAsync<AssetProxyListSvgs>(true,asset =>
        {
            if (asset != null)
            {
                eventPreviewImages.AddRange(asset.Items);
            }
        });
        
        stickerImageLibrary.LoadAssetAsync<AssetProxyListSvgs>(true,asset =>
        {
            if (asset != null)
            {
                stickerImages.AddRange(asset.Items);
            }
        });
    }

    /// <summary>
    /// Reads values in the exact order saveState pushes them: active map event id, last loaded id,
    /// sticker count, that many sticker ids, then the daily seeded completion day. Changing either
    /// method alone shifts every later value.
    /// </summary>
    public void bootstrapComplete()
    {
        stateList = new GameStateList("evco");
        // This first slot holds an id only if a map event was active at save time; otherwise it
        // holds "none".
        var lastLoadedEvent = stateList.nextString("none");
        lastLoadedEventId = stateList.nextString("none");
        var numStickers = stateList.nextInt(0);

        for (var i = 0; i < numStickers; i++)
        {
            // Empty ids are skipped, so the unlocked list can end up shorter than numStickers.
            var newSticker = stateList.nextString(null);
            if(!string.IsNullOrEmpty(newSticker))
            {
                unlockedStickers.Add(newSticker);
            }
        }
        
        dayIntForDailyLeaderboardCompleted = stateList.nextInt(-1);

        // Restores the event with loadMap false, so state is set but no map is loaded.
        // loadMapEvent still rechecks availability and saves again.
        if (!string.IsNullOrEmpty(lastLoadedEvent) && lastLoadedEvent != "none" && areAnyMapEventsVisibleInList())
        {
            loadMapEvent(lastLoadedEvent, false);
        }
    }

    /// <summary>
    /// Calls activate and then clearEventState on every timed event. currentEvent and
    /// lastLoadedEventId are left unchanged.
    /// </summary>
    public void clearEventState()
    {
        var len = timedEvents.Count;
        for(var i = 0; i < len; i++)
        {
            timedEvents[i].activate();
            timedEvents[i].clearEventState();
        }
    }
    
    /// <summary>
    /// The push order here is the read order in bootstrapComplete. The sticker count goes before
    /// the ids so the reader knows how many strings follow.
    /// </summary>
    public void saveState()
    {
        stateList.reset();

        if (currentEvent != null && currentEvent.eventType == TimedEventType.map)
        {
            stateList.pushState(currentEvent.eventId);
        }
        else
        {
            stateList.pushState("none"); //put something in for event type if we did not load it this time
        }

        // Normalizes the field itself, not only the saved value, so lastLoadedEventId reads "none"
        // afterwards.
        if (string.IsNullOrEmpty(lastLoadedEventId))
        {
            lastLoadedEventId = "none";
        }
        
        stateList.pushState(lastLoadedEventId);

        var len = unlockedStickers.Count;
        stateList.pushState(len);
        for (var i = 0; i < len; i++)
        {
            stateList.pushState(unlockedStickers[i]);
        }
        
        stateList.pushState(dayIntForDailyLeaderboardCompleted);
        stateList.save();
    }
    
    /// <summary>
    /// Every definition is stored by configID. A definition of unknown type also becomes a timed
    /// event straight away, through attachTestEventDefintion. Scheduled events already referencing
    /// this configID are then re-attached, so a redefinition updates them.
    /// </summary>
    private void defineEvent(Command theCommand)
    {
        var eventDefinition = new EventMeta(theCommand);
        eventDefinitions.Add(eventDefinition,eventDefinition.configID);

        if (eventDefinition.eventType == TimedEventType.unknown)
        {
            var metaToAdd = new TimedEventMeta();
            metaToAdd.attachTestEventDefintion(eventDefinition);
            addNewEvent(metaToAdd);
        }

        checkToUpdateScheduledEvents(eventDefinition);
    }

    /// <summary>
    /// The definition named by eventIdForLevelConfig must already have been defined. Otherwise the
    /// schedule is logged and dropped.
    /// </summary>
    private void scheduleEvent(Command theCommand)
    {
        var scheduledEvent = new TimedEventMeta(theCommand);
        var eventDefinition = eventDefinitions.itemWithKey(scheduledEvent.eventIdForLevelConfig);
        if (eventDefinition == null)
        {
            MDebug.LogError($"CANNOT FIND EVENT WITH ID {scheduledEvent.eventIdForLevelConfig}, be sure that the event definition is before the schedule event in the config file");
            
            return;
        }
        scheduledEvent.attachEventDefinition(eventDefinition, false);
        
        addNewEvent(scheduledEvent);
    }

    /// <summary>
    /// Removes the first existing event whose id matches case-insensitively, from timedEvents and
    /// both daily lists. Only then is the build visibility check applied. An event hidden in this
    /// build therefore still removes an older copy with the same id, and the update notification is
    /// posted in every case.
    /// </summary>
    private void addNewEvent(TimedEventMeta theEvent)
    {
        var numTimedEvents = timedEvents.Count;
        for (var i=0; i < numTimedEvents; i++) //get rid of old events
        {
            if (!string.Equals(timedEvents[i].eventId, theEvent.eventId,StringComparison.OrdinalIgnoreCase))
                continue;
            
            dailyChallengeEvents.Remove(timedEvents[i]);
            dailySeededEvents.Remove(timedEvents[i]);
            timedEvents.RemoveAt(i);
            break;
        }

        // Dev builds test visibleInDevBuild and release builds test visibleInReleaseBuild; neither
        // flag is consulted for the other build type.
        var isReleaseBuild = PlaytimeOverseer.isReleaseBuild();

        if ((!isReleaseBuild && theEvent.visibleInDevBuild) || (isReleaseBuild && theEvent.visibleInReleaseBuild))
        {
            timedEvents.Add(theEvent);

            if (theEvent.eventType == TimedEventType.dailyChallenge)
            {
                dailyChallengeEvents.Add(theEvent);
            }

            if (theEvent.eventType == TimedEventType.dailySeeded)
            {
                dailySeededEvents.Add(theEvent);
            }
            
            // Sorting after each add keeps the first-match searches below returning events in
            // TimedEventMeta order.
            timedEvents.Sort();
        }
        
        NotificationServer.instance.postNotification("EventConfigUpdated");
    }
    #endregion
    
    #region UpdateEventsWithDefinitionChanges
    /// <summary>
    /// Matches eventDefinitionReferenceId to configID with ordinary, case-sensitive string
    /// equality. Every matching event is re-attached, not just the first.
    /// </summary>
    private void checkToUpdateScheduledEvents(EventMeta eventMeta)
    {
        var numberOfEvents = timedEvents.Count;
        for(var j=0; j < numberOfEvents; j++)
        {
            var currentEvent = timedEvents[j];
            if (currentEvent.eventDefinitionReferenceId == eventMeta.configID)
            {
                currentEvent.attachEventDefinition(eventMeta, true);
            }
        } 
    }
    #endregion

    #region Stickers
    /// <summary>
    /// A sticker with the same id, compared case-sensitively, is removed first. The new definition
    /// is appended, so a redefined sticker moves to the end of the list.
    /// </summary>
    private void defineSticker(Command theCommand)
    {
        var definedSticker = new StickerMeta(theCommand);
        for (var i = 0; i < stickers.Count; i++)
        {
            if (stickers[i].stickerId != definedSticker.stickerId)
                continue;
            
            stickers.RemoveAt(i);
            break;
        }

        stickers.Add(definedSticker);
    }

    public List<StickerMeta> allStickers()
    {
        return stickers.Clone();  
    }

    public int unlockedStickersCount()
    {
        return unlockedStickers.Count;
    }
    #endregion


    #region SpecialEvents

    /// <summary>
    /// Each check consults feature flags and configured map ids, not currentEvent. A level counts
    /// as special when its mapId is the daily challenge, daily seeded or three-stage map and that
    /// mode is enabled.
    /// </summary>
    public bool isInsideSpecialEvent(LevelMeta level)
    {
        if (isDailyChallengeLevel(level))
        {
            return true;
        }
        
        if (isDailySeededLevel(level))
        {
            return true;
        }
        
        if (isThreeStageLevel(level))
        {
            return true;
        }

        return false;
    }
    #endregion
    
    #region MapEvents

    /// <summary>
    /// Returns a new list each call. It is gated on areAnyEventsAvailableToPlay, so the list is
    /// empty when no event is playable, even if some are visible.
    /// </summary>
    public List<TimedEventMeta> getAllVisibleEvents()
    {
        var visibleEvents = new List<TimedEventMeta>();

        if (areAnyEventsAvailableToPlay())
        {
            var numEvents = timedEvents.Count;
            for (var i=0; i < numEvents; i++)
            {
                if (timedEvents[i].isEventVisibleInList())
                {
                    visibleEvents.Add(timedEvents[i]);
                }
            }    
        }
        
        return visibleEvents;
    }

    /// <summary>
    /// Considers events of every type, but still returns false unless map events are unlocked.
    /// </summary>
    public bool areAnyEventsVisibleInList()
    {
        if (areMapEventsUnlocked())
        {
            var numEvents = timedEvents.Count;
            for (var i=0; i < numEvents; i++)
            {
                if (timedEvents[i].isEventVisibleInList())
                {
                    return true;
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Same as areAnyEventsVisibleInList but restricted to map events. bootstrapComplete uses it to
    /// decide whether to restore the saved map event.
    /// </summary>
    public bool areAnyMapEventsVisibleInList()
    {
        if (areMapEventsUnlocked())
        {
            var numEvents = timedEvents.Count;
            for (var i=0; i < numEvents; i++)
            {
                if (timedEvents[i].eventType != TimedEventType.map)
                {
                    continue;
                }
                
                if (timedEvents[i].isEventVisibleInList())
                {
                    return true;
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Any event type counts, but only when areMapEventsUnlocked is true.
    /// </summary>
    public bool areAnyEventsAvailableToPlay()
    {
        if (areMapEventsUnlocked())
        {
            var numEvents = timedEvents.Count;
            for (var i=0; i < numEvents; i++)
            {
                if (timedEvents[i].isEventAvailableToPlay())
                {
                   return true;
                }
            }
        }
        
        return false;
    }
    
    public bool areAnyMapEventsAvailableToPlay()
    {
        if (areMapEventsUnlocked())
        {
            var numEvents = timedEvents.Count;
            for (var i=0; i < numEvents; i++)
            {
                if (timedEvents[i].eventType != TimedEventType.map)
                {
                    continue;
                }
                
                if (timedEvents[i].isEventAvailableToPlay())
                {
                    return true;
                }
            }
        }
        
        return false;
    }

    /// <summary>
    /// Considers map events only. It returns the first one in sorted order that is both visible and
    /// playable, or null.
    /// </summary>
    public TimedEventMeta getFirstEventInListAvailableToPlay()
    {
        if (areMapEventsUnlocked())
        {
            var numEvents = timedEvents.Count;
            for (var i=0; i < numEvents; i++)
            {
                if (timedEvents[i].eventType != TimedEventType.map)
                {
                    continue;
                }
                
                if (timedEvents[i].isEventVisibleInList() && timedEvents[i].isEventAvailableToPlay())
                {
                    return timedEvents[i];
                }
            }
        }

        return null;
    }
    
    /// <summary>
    /// First map event in sorted order that is both visible and playable, or null when map events
    /// are locked or none qualify.
    /// </summary>
    public TimedEventMeta getFirstMapEventInListAvailableToPlay()
    {
        if (areMapEventsUnlocked())
        {
            var numEvents = timedEvents.Count;
            for (var i=0; i < numEvents; i++)
            {
                if (timedEvents[i].eventType != TimedEventType.map)
                {
                    continue;
                }
                
                if (timedEvents[i].isEventVisibleInList() && timedEvents[i].isEventAvailableToPlay())
                {
                    return timedEvents[i];
                }
            }
        }

        return null;
    }
    
    /// <summary>
    /// Needs both the enable flag and enough main-map progress. With "unlock map events at level"
    /// set to 20, a highest unlocked main level of 19 gives false and 20 gives true. The threshold
    /// defaults to 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool areMapEventsUnlocked()
    {
        if (!EnvironmentController.boolForKey("enable map events", false))
        {
            return false;
        }
        
        if(SingletonMono<LevelController>.instance.highestLevelUnlocked("main") < EnvironmentController.intForKey("unlock map events at level", 0))
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Counts events of every type that report hasPlayedEvent, not only map events.
    /// </summary>
    public int playedMapEventsCount()
    {
        var ret = 0;
        var numEvents = timedEvents.Count;
        for (var i=0; i < numEvents; i++)
        {
            if (timedEvents[i].hasPlayedEvent())
            {
                ret++;
            }
        }

        return ret;
    }
    
    /// <summary>
    /// Does nothing outside debug builds. It expects an event with that id to exist, and rewrites
    /// its window to start five minutes ago and end 24 hours from now, which opens it for the next
    /// day.
    /// </summary>
    public static void forceEventActive(string eventID)
    {
        if (!Debug.isDebugBuild)
            return;
        
        var evnt = SingletonMono<EventsController>.instance.timedEventMetaWithId(eventID);
        var startTime = TimeController.timeNow().AddMinutes(-5);
        var endTime = TimeController.timeNow().AddHours(24);

        evnt.startDateUTC = startTime;
        evnt.endDateUTC = endTime;
    }

    /// <summary>
    /// No-op when nothing is active.
    /// </summary>
    public void unloadActiveEvent()
    {
        if (currentEvent == null)
            return;

        // The type is read before currentEvent is cleared, because it cannot be read afterwards.
        var unloadMap = currentEvent.eventType == TimedEventType.map;

        currentEvent = null; // bye currentEvent
        
        if (unloadMap)
        {
            SingletonMono<MapController>.instance.unloadEventMap();
        }
        
        // After clearing, saveState writes "none" as the active map event, so the next startup
        // does not restore it. lastLoadedEventId is kept.
        saveState();
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool eventIsActive()
    {
        return currentEvent != null;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool mapEventIsActive()
    {
        return currentEvent != null && currentEvent.eventType == TimedEventType.map;
    }

    /// <summary>
    /// A null argument returns early, leaving any previously active event in place. Callers that
    /// check currentEvent afterwards see that earlier event in that case.
    /// </summary>
    private void setActiveEvent(TimedEventMeta eventMeta)
    {
        if (eventMeta == null)
        {
            return;
        }
        
        currentEvent = eventMeta;
        currentEvent.activate();
        lastLoadedEventId = currentEvent.eventId;
    }
    
    /// <summary>
    /// Only map events that are currently playable can be activated here. It checks the enable flag
    /// but not the level threshold in areMapEventsUnlocked. Passing loadMap false sets and saves
    /// state without loading the map section.
    /// </summary>
    public void loadMapEvent(string eventId, bool loadMap = true)
    {
        if (!EnvironmentController.boolForKey("enable map events", false))
        {
            return;
        }
        
        var metaToSet = timedEventMetaWithId(eventId);

        if (metaToSet == null)
        {
            return;
        }
            
        if (metaToSet.eventType == TimedEventType.map)
        {
            if(!metaToSet.isEventAvailableToPlay())
            {
                return;
            }
            
            setActiveEvent(metaToSet);

            if (loadMap)
            {
                loadEventMapSection(currentEvent);
            }
            
            saveState();
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void loadEventMapSection(string eventId)
    {
        // The null-id and unknown-id cases both yield a null section and fall into the error
        // branch.
        var mapSection = mapSectionForEvent(eventId);
        
        if (mapSection == null)
        {
            var theEvent = timedEventMetaWithId(eventId);
            MDebug.LogError($"[EVENTS CONTROLLER] cannot find map section for event:{eventId} with name {theEvent.mapPrefabName}");
            return;
        }

        SingletonMono<MapController>.instance.loadEventMap(mapSection);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void loadEventMapSection(TimedEventMeta theEvent)
    {
        // A null event yields a null section from mapSectionForEvent.
        var mapSection = mapSectionForEvent(theEvent);
        
        if (mapSection == null)
        {
            MDebug.LogError($"[EVENTS CONTROLLER] cannot find map section for event:{theEvent.eventId} with name {theEvent.mapPrefabName}");
            return;
        }

        SingletonMono<MapController>.instance.loadEventMap(mapSection);
    }

    /// <summary>
    /// Returns the first three-stage event, in sorted order, whose start time is not earlier than
    /// now. Events that have already started are skipped, so this finds an upcoming one.
    /// </summary>
    public TimedEventMeta getNextThreeStageTimedEventMeta()
    {
        var timedEventMetaCount = timedEvents.Count;
        var nowTime = TimeController.timeNow();

        for (var i = 0; i < timedEventMetaCount; i++)
        {
            if (timedEvents[i].eventType != TimedEventType.threeStage)
            {
                continue;
            }

            if (timedEvents[i].startDateUTC < nowTime)
            {
                continue;
            }

            return timedEvents[i];
        }

        return null;
    }

    /// <summary>
    /// One id per timed event, in sorted order.
    /// </summary>
    public List<string> allEventIds()
    {
        var ret = new List<string>();
        
        var n = timedEvents.Count;
        for(var i=0; i < n ; i++)
        {
            ret.Add(timedEvents[i].eventId);
        }

        return ret;
    }
    
    /// <summary>
    /// Several scheduled events can share one level config id. Duplicates are dropped with a
    /// case-sensitive Contains, keeping first-seen order.
    /// </summary>
    public List<string> allEventIdsForLevelConfig()
    {
        var ret = new List<string>();
        
        var n = timedEvents.Count;
        for(var i=0; i < n ; i++)
        {
            if (ret.Contains(timedEvents[i].eventIdForLevelConfig))
            {
                continue;
            }
            ret.Add(timedEvents[i].eventIdForLevelConfig);
        }

        return ret;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public MapSection mapSectionForEvent(string eventId)
    {
        // Null or empty ids short-circuit before the linear search in timedEventMetaWithId.
        if (string.IsNullOrEmpty(eventId))
        {
            return null;
        }
         
        return mapSectionForEvent(timedEventMetaWithId(eventId));
    }

    /// <summary>
    /// Picks the first map event whose mapPrefabName matches, ignoring case. Unlike loadMapEvent,
    /// it neither checks availability nor saves state nor loads the map.
    /// </summary>
    public void setEventActiveWithMapSection(string mapPrefabID)
    {
        var len = timedEvents.Count;
        for (var i = 0; i < len; i++)
        {
            if (!timedEvents[i].mapPrefabName.Equals(mapPrefabID, StringComparison.OrdinalIgnoreCase) ||
                 timedEvents[i].eventType != TimedEventType.map)
            {
                continue;
            }

            setActiveEvent(timedEvents[i]);
            return;
        }
        
        MDebug.LogError("CANNOT FIND EVENT FOR MAP: " + mapPrefabID);
    }

    public MapSection mapSectionForEvent(TimedEventMeta theEvent)
    {
        if(theEvent == null)
        {
            return null;
        }

        // The first proxy whose name matches mapPrefabName, ignoring case, is loaded with
        // LoadAsset and returned. No match returns null.
        for (var i = 0; i < eventMapSections.Length; i++)
        {
            if (eventMapSections[i].GetName().Equals(theEvent.mapPrefabName,StringComparison.OrdinalIgnoreCase))
            {
                return eventMapSections[i].LoadAsset<MapSection>(true);
            }
        }

        return null;
    }

    /// <summary>
    /// Same name search as mapSectionForEvent, but by a raw section name instead of an event's
    /// prefab name.
    /// </summary>
    public MapSection mapSectionWithName(string theName)
    {
        if(theName == null)
        {
            return null;
        }
        
        for (var i = 0; i < eventMapSections.Length; i++)
        {
            if (eventMapSections[i].GetName().Equals(theName,StringComparison.OrdinalIgnoreCase))
            {
                return eventMapSections[i].LoadAsset<MapSection>(true);
            }
        }

        return null;
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SVGAsset eventPreviewImageForEvent(string eventId)
    {
        if (string.IsNullOrEmpty(eventId))
        {
            return null;
        }

        return eventPreviewImageForEvent(timedEventMetaWithId(eventId));
    }
    
    /// <summary>
    /// Matches the event's eventPreviewImageName against asset names, ignoring case. It returns
    /// null while the preview library is still loading.
    /// </summary>
    public SVGAsset eventPreviewImageForEvent(TimedEventMeta theEvent)
    {
        if (theEvent == null)
        {
            return null;
        }

        var n = eventPreviewImages.Count;
        for(var i=0; i < n ; i++)
        {
            if (eventPreviewImages[i].name.Equals(theEvent.eventPreviewImageName,StringComparison.OrdinalIgnoreCase))
            {
                return eventPreviewImages[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Linear, case-insensitive search returning the first match.
    /// </summary>
    public TimedEventMeta timedEventMetaWithId(string eventId)
    {
        var n = timedEvents.Count;
        for(var i=0; i < n ; i++)
        {
            if (timedEvents[i].eventId.Equals(eventId,StringComparison.OrdinalIgnoreCase))
            {
                return timedEvents[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Keys of the definition map, which are the configIDs.
    /// </summary>
    public List<string> allEventDefinitionIDs()
    {
        return eventDefinitions.keys();
    }
    
    public EventMeta eventDefinitionWithId(string eventId)
    {
        return eventDefinitions.itemWithKey(eventId);
    }

    /// <summary>
    /// Returns -1 unless eventId names the active event, and 0 for level numbers below 1. Otherwise
    /// the lookup key is the level number followed by the revision text: level 4 with revision "b"
    /// looks up "4b", and the default revision gives "4".
    /// </summary>
    public int timesEventLevelHasBeenCompleted(int levelNumber, string revision = "", string eventId = "")
    {
        if (currentEvent == null)
        {
            return -1;
        }

        if (!currentEvent.eventId.Equals(eventId, StringComparison.OrdinalIgnoreCase)) //we are not the event this level is in
        {
            return -1;
        }

        var realLevelIndex = levelNumber - 1;

        if (realLevelIndex < 0)
        {
            return 0;
        }

        var lookupLevelIndex = levelNumber + revision;
        
        return currentEvent.timesLevelWasCompleted(lookupLevelIndex);
    }

    /// <summary>
    /// Returns -1 unless the level's mapId equals the active event's id, ignoring case; event
    /// levels use the event id as their mapId.
    /// </summary>
    public int scoreForLevel(LevelMeta theLevel)
    {
        if (currentEvent == null)
        {
            return -1;
        }

        if (!currentEvent.eventId.Equals(theLevel.mapId,StringComparison.OrdinalIgnoreCase)) //we are not the event this level is in
        {
            return -1;
        }

        return currentEvent.scoreForLevel(theLevel);
    }
    
    /// <summary>
    /// Silently ignores levels that do not belong to the active event, and writes only by level
    /// number.
    /// </summary>
    public void updateScoreForLevel(LevelMeta theLevel, int score)
    {
        if(theLevel == null)
        {
            return;
        }
        
        if (currentEvent == null)
        {
            return;
        }

        if (!currentEvent.eventId.Equals(theLevel.mapId,StringComparison.OrdinalIgnoreCase)) //we are not the event this level is in
        {
            return;
        }

        currentEvent.updateScoreForLevel(theLevel.levelNumber, score);
    }

    /// <summary>
    /// Looks up the event by mapId among all timed events, so it works for events that are not
    /// active.
    /// </summary>
    public bool starForLevel(int levelNumber, string mapId, int starNumber)
    {
        var eventMeta = timedEventMetaWithId(mapId);
        if (eventMeta == null)
        {
            MDebug.LogError($"[EventsController] starForLevel() was called with an invalid mapId of '{mapId}'");
            return false;
        }
        return eventMeta.starForLevel(levelNumber, starNumber);
    }
    
    /// <summary>
    /// Daily challenge levels are recorded against the playable daily challenge event; every other
    /// level is recorded against currentEvent. Star 1 is always set. Stars 2 and 3 are each set
    /// when itemsCollected reaches that star's score. With star scores 100 and 200, 150 items sets
    /// stars 1 and 2 and returns 2, and 250 items returns 3. It returns 0 for a null level or when
    /// no event is found.
    /// </summary>
    public int levelWasCompletedWithScore(LevelMeta levelCompleted, int itemsCollected)
    {
        if (levelCompleted != null)
        {
            TimedEventMeta eventMeta = null;

            if (isDailyChallengeLevel(levelCompleted.levelNumber, levelCompleted.revision, levelCompleted.mapId))
            {
                eventMeta = getDailyChallengeTimedEventMeta();
            }
            else
            {
                eventMeta = currentEvent;
            }

            if (eventMeta == null)
            {
                MDebug.LogError($"[EventsController] levelWasCompletedWithScore() was called with a LevelMeta that has an invalid mapId of '{levelCompleted.mapId}'");
                return 0;
            }
            
            // record the level was completed
            var starSlot = 1;
            eventMeta.setStarForLevel(levelCompleted.levelNumber, 1, true);
            // calculate any earned stars
            for (var starNumber = 2; starNumber <= 3; starNumber++)
            {
                // check to see if we have earned this star
                var isStarEarned = (itemsCollected >= levelCompleted.scoreNeededForStar(starNumber));
                if (isStarEarned)
                {
                    // keep track of the highest star we have earned so we can report it later
                    starSlot = starNumber;
                    // mark the star in our saved state
                    eventMeta.setStarForLevel(levelCompleted.levelNumber, starNumber, true);
                }
            }
            saveState();
            return starSlot;
        }
        return 0;
    }

    /// <summary>
    /// Prefers a scheduled event's maxLevel. If no event has that id, it falls back to the
    /// definition's endLevel, and returns 0 when neither exists.
    /// </summary>
    public int highestAvailableLevel(string eventId)
    {
        var ev = timedEventMetaWithId(eventId);
        if (ev == null)
        {
            var def = eventDefinitionWithId(eventId);
            if (def == null)
            {
                MDebug.LogError($"[EventsController] highestAvailableLevel() was called with an invalid eventId of '{eventId}'");
                return 0;
            }

            return def.endLevel;
        }
    
        return ev.maxLevel;
    }

    public void oneStarLevel(int levelNumber, string mapId)
    {
        
    } 
    
    /// <summary>
    /// Only the active event's levels can be unlocked. Level 1 opens at once when there is no start
    /// narrative. Otherwise a level must be at most one past highestLevelCompleted, so with 3
    /// completed, level 4 can open but level 5 cannot. Both the narrative chat and the map chest
    /// attached to the previous level must also have been seen.
    /// </summary>
    public bool levelIsUnlocked(int levelNumber, string eventId)
    {
        if (currentEvent == null)
        {
            return false;
        }

        if (!currentEvent.eventId.Equals(eventId, StringComparison.OrdinalIgnoreCase)) //we are not the event this level is in
        {
            return false;
        }

        // With a start narrative, level 1 falls through and its narrative is looked up as level 0.
        if (levelNumber == 1 && string.IsNullOrEmpty(currentEvent.startNarrativeName))
        {
            return true;
        }
        
        //for level 2, that is the first level that will show up as locked in the map, so we can put the narrative chat on level 2 after we win level 1
        if (levelNumber > currentEvent.highestLevelCompleted + 1)
        {
            return false;
        }

        var chat = SingletonMono<NarrativeController>.instance.narrativeChatForLevel(levelNumber-1,eventId);
        
        if (chat != null && !chat.hasNarrativeBeenSeen())
        {
            return false;
        }

        var mapChestNarrative = SingletonMono<NarrativeController>.instance.mapChestForLevel(levelNumber-1,eventId);

        if (mapChestNarrative != null && !mapChestNarrative.narrativeHasBeenSeen())
        {
           return false; 
        }
        
        return true;
    }

    /// <summary>
    /// Capped at maxLevel, so with 10 completed out of 10 it returns 10, not 11. It returns 1 when
    /// eventId is not the active event.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int highestLevelUnlocked(string eventId)
    {
        if (currentEvent == null)
        {
            return 1;
        }

        if (!currentEvent.eventId.Equals(eventId, StringComparison.OrdinalIgnoreCase)) //we are not the event this level is in
        {
            return 1;
        }

        return Mathf.Min(currentEvent.highestLevelCompleted+1, currentEvent.maxLevel);
    }

    /// <summary>
    /// Returns 0 when eventId is not the active event.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int highestLevelCompleted(string eventId)
    {
        if (currentEvent == null)
        {
            return 0;
        }

        if (!currentEvent.eventId.Equals(eventId, StringComparison.OrdinalIgnoreCase)) //we are not the event this level is in
        {
            return 0;
        }

        return currentEvent.highestLevelCompleted;
    }

    /// <summary>
    /// Case-insensitive match on stickerId. Null entries are skipped, and a null or empty id
    /// returns null without searching.
    /// </summary>
    public StickerMeta getSticker(string stickerId)
    {
        if (string.IsNullOrEmpty(stickerId))
        {
            return null;
        }

        var len = stickers.Count;
        for (var i = 0; i < len; i++)
        {
            if (stickers[i] == null)
            {
                continue;
            }
            
            if (stickerId.Equals(stickers[i].stickerId, StringComparison.OrdinalIgnoreCase))
            {
                return stickers[i];
            }
        }

        return null;
    }
    
    /// <summary>
    /// A null itemID compares unequal to every non-null id via string.Equals, so it returns false.
    /// </summary>
    public bool isSticker(string itemID)
    {
        if (stickers != null)
        {
            for (int i = 0, n = stickers.Count; i < n; i++)
            {
                if (stickers[i] == null)
                {
                    continue;
                }
            
                if (string.Equals(itemID, stickers[i].stickerId, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
        }
        return false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SVGAsset getStickerSVG(string stickerId)
    {
        var theSticker = getSticker(stickerId);
        return getStickerSVG(theSticker);
    }

    /// <summary>
    /// Resolves by the sticker's stickerSvgName, ignoring case. It returns null while the sticker
    /// library has not loaded.
    /// </summary>
    public SVGAsset getStickerSVG(StickerMeta sticker)
    {
        if (sticker == null || string.IsNullOrEmpty(sticker.stickerSvgName))
        {
            return null;
        }
        
        var len = stickerImages.Count;
        for (var i = 0; i < len; i++)
        {
            if (stickerImages[i] == null)
            {
                continue;
            }
            
            if (sticker.stickerSvgName.Equals(stickerImages[i].name, StringComparison.OrdinalIgnoreCase))
            {
                return stickerImages[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Case-insensitive scan of the unlocked ids, skipping empty entries.
    /// </summary>
    public bool isStickerUnlocked(string stickerId)
    {
        if (string.IsNullOrEmpty(stickerId))
        {
            return false;
        }
        
        var len = unlockedStickers.Count;
        for (var i = 0; i < len; i++)
        {
            if (string.IsNullOrEmpty(unlockedStickers[i]))
            {
                continue;
            }
            
            if (stickerId.Equals(unlockedStickers[i], StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        
        return false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool isStickerUnlocked(StickerMeta sticker)
    {
        if (sticker == null)
        {
            return false;
        }
        
        return isStickerUnlocked(sticker.stickerId);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void unlockSticker(string stickerId)
    {
        var sticker = getSticker(stickerId);
        unlockSticker(sticker);
    }
    
    /// <summary>
    /// An already unlocked id is logged and ignored, so the notification and the save happen only
    /// for a new unlock. The notification is posted before the id is added to the list.
    /// </summary>
    public void unlockSticker(StickerMeta sticker)
    {
        if (sticker == null || string.IsNullOrEmpty(sticker.stickerId))
        {
            return;
        }

        if (unlockedStickers.Contains(sticker.stickerId))
        {
            MDebug.LogError($"[EventsController] Tried to unlock a sticker that is already unlocked. Sticker Id: {sticker.stickerId}");
            return;
        }
        
        NotificationServer.instance.postNotification("StickerUnlocked");
        unlockedStickers.Add(sticker.stickerId);
        saveState();
    }
    #endregion

    #region Daily Challenge Methods
    /// <summary>
    /// Separate flags for release and dev builds, both defaulting to false.
    /// </summary>
    public static bool canShowDailyChallenge()
    {
        if (PlaytimeOverseer.isReleaseBuild())
        {
            return EnvironmentController.boolForKey("show daily challenge in release", false);
        }

        return EnvironmentController.boolForKey("show daily challenge in dev", false);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool isDailyChallengeLevel(LevelMeta theLevel)
    {
        return isDailyChallengeLevel(theLevel.levelNumber, theLevel.revision, theLevel.mapId);
    }
    
    /// <summary>
    /// The result depends on mapId alone. It is true only when the feature is enabled and mapId
    /// equals the configured "daily challenge map", ignoring case.
    /// </summary>
    public static bool isDailyChallengeLevel(int levelNumber, string revision, string mapId)
    {
        if (!canShowDailyChallenge())
        {
            return false;
        }
        
        var dailyChallengeMap = EnvironmentController.stringForKey("daily challenge map", null);

        if (string.IsNullOrEmpty(dailyChallengeMap))
        {
            return false;
        }
        
        return string.Equals(dailyChallengeMap, mapId, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The level comes from the configured map and "daily challenge level", which defaults to 0.
    /// </summary>
    public static LevelMeta getDailyChallengeLevelMeta()
    {
        if (!canShowDailyChallenge())
        {
            return null;
        }
        
        var dailyChallengeMap = EnvironmentController.stringForKey("daily challenge map", null);
        var levelNumber = EnvironmentController.intForKey("daily challenge level", 0);
        return SingletonMono<LevelController>.instance.levelWithNumber(levelNumber, mapId: dailyChallengeMap);
    }

    /// <summary>
    /// Returns the first playable daily challenge event in the order events were added, or null.
    /// </summary>
    public static TimedEventMeta getDailyChallengeTimedEventMeta()
    {
        if (!canShowDailyChallenge())
        {
            return null;
        }

        for(var i = 0; i < SingletonMono<EventsController>.instance.dailyChallengeEvents.Count; i++)
        {
            if (SingletonMono<EventsController>.instance.dailyChallengeEvents[i].isEventAvailableToPlay())
            {
                return SingletonMono<EventsController>.instance.dailyChallengeEvents[i];
            }
        }

        return null;
    }

    /// <summary>
    /// The bulk-purchase drop is always added; the ingredient drop only when one is returned. The
    /// daily challenge is marked complete only after the chest panel finishes, and then completion
    /// runs.
    /// </summary>
    public static void awardDailyChallengeLoot(Action completion)
    {
        var lootDropsToAward = new List<string>();

        var bulkPurchaseLoot = PowerupController.dailyChallengeLootDrop(true, true, "mallet");
        lootDropsToAward.Add(bulkPurchaseLoot);

        var ingredientLoot = SingletonMono<CraftingController>.instance.ingredientLootDrop(CraftingRarity.common, "bounceVision:1");

        if (ingredientLoot != null)
        {
            lootDropsToAward.Add(ingredientLoot);            
        }

        ChestOpenPanel.showChestOpen(lootDropsToAward, "daily_challenge", BoxType.standard, () =>
        {
            TimeController.didCompleteDailyChallenge();
            completion();
        });
    }

    /// <summary>
    /// Activates the playable daily challenge event and opens its info panel.
    /// </summary>
    public void showDailyChallengeEvent()
    {
        if (!canShowDailyChallenge())
        {
            return;
        }
        
        // If no daily challenge event is playable, an earlier active event stays active, as
        // described at setActiveEvent.
        setActiveEvent(getDailyChallengeTimedEventMeta());
        
        if (currentEvent == null)
        {
            MDebug.LogError($"[EventsController] Failed to set the daily challenge active");
            return;
        }
        
        NotificationServer.instance.postNotification("turnOnGalacticEffects");
        MenuController.showUI("DailyChallengeInfoPanel",null);
    }
    #endregion
    
    #region DailySeeded Methods

    /// <summary>
    /// GameSparks must be enabled before the build-specific flag is even read.
    /// </summary>
    public static bool canShowDailySeeded()
    {
        if (!GameSparksController.IsGameSparksEnabled())
        {
            return false;
        }
        
        if (PlaytimeOverseer.isReleaseBuild())
        {
            return EnvironmentController.boolForKey("show daily seeded in release", false);
        }

        return EnvironmentController.boolForKey("show daily seeded in dev", false);
    }
    
    public static bool isDailySeededLevel(LevelMeta theLevel)
    {
        return isDailySeededLevel(theLevel.levelNumber, theLevel.revision, theLevel.mapId);
    }
    
    public static bool isDailySeededLevel(int levelNumber, string revision, string mapId)
    {
        if (!canShowDailySeeded())
        {
            return false;
        }
        
        // Uses the "daily seeded map" key; the result depends on mapId alone.
        var dailyChallengeMap = EnvironmentController.stringForKey("daily seeded map", null);

        if (string.IsNullOrEmpty(dailyChallengeMap))
        {
            return false;
        }
        
        return string.Equals(dailyChallengeMap, mapId, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// First playable daily seeded event in insertion order, or null.
    /// </summary>
    public static TimedEventMeta getDailySeededTimedEventMeta()
    {
        if (!canShowDailySeeded())
        {
            return null;
        }

        for(var i = 0; i < SingletonMono<EventsController>.instance.dailySeededEvents.Count; i++)
        {
            if (SingletonMono<EventsController>.instance.dailySeededEvents[i].isEventAvailableToPlay())
            {
                return SingletonMono<EventsController>.instance.dailySeededEvents[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Kept in memory only; saveState does not store it, so it starts at 0 on each launch.
    /// showDailySeededEvent passes it to the info panel.
    /// </summary>
    private int storedDailySeededTier = 0;
    public void setDailySeededTier(int tier)
    {
        storedDailySeededTier = tier;
    }

    public int getDailySeededTier()
    {
        return storedDailySeededTier;
    }

    public void showDailySeededEvent()
    {
        if (!canShowDailySeeded())
        {
            return;
        }
        
        // Same fallback as the daily challenge: a null result keeps any earlier active event.
        setActiveEvent(getDailySeededTimedEventMeta());
        
        if (currentEvent == null)
        {
            MDebug.LogError($"[EventsController] Failed to set the daily seeded active");
            return;
        }
        
        MenuController.showUI("DailySeededInfoPanel",storedDailySeededTier);
    }

    /// <summary>
    /// True when a completion day was recorded and it is earlier than today. With day 100 recorded,
    /// today 101 gives true and today 100 gives false. The -1 reset value always gives false.
    /// </summary>
    public bool isPreviousSeededEventPrizeAvailable()
    {
        if (canShowDailySeeded() && dayIntForDailyLeaderboardCompleted > 0 && dayIntForDailyLeaderboardCompleted < TimeController.GetTodayInt())
        {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// True only on the same day that markTodaysDailySeededAsComplete recorded.
    /// </summary>
    public bool isTodaysSeededPrizeComplete()
    {
        if (canShowDailySeeded() && dayIntForDailyLeaderboardCompleted == TimeController.GetTodayInt())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// An unknown tier or an empty drop list falls back to a fixed default prize list. The
    /// completion day is reset to -1 as soon as the chest panel is requested, not when it closes,
    /// so the prize can be claimed only once per recorded day.
    /// </summary>
    public void awardDailySeededEventPrize(int tier, Action completion)
    {
        if (isPreviousSeededEventPrizeAvailable())
        {
            List<string> prizesToAward = null;
            if (dailySeedPrizeTiers.containsKey(tier.ToString()))
            {
                var tieredPrizeMeta = dailySeedPrizeTiers.itemWithKey(tier.ToString());
                prizesToAward = tieredPrizeMeta.dropPrizes();
            }
            else
            {
                MDebug.LogError($"[EventsController] no daily seeded prize found for tier [{tier}]");
                prizesToAward = new List<string>();
            }
            
            if (prizesToAward == null || prizesToAward.Count == 0)
            {
                MDebug.LogError($"[EventsController] populating the daily seeded prize with defaults for tier [{tier}] because something went wrong!");
                prizesToAward = new List<string>();
                prizesToAward.Add("coins:20");
                prizesToAward.Add("infiniteLives:6");
            }

            ChestOpenPanel.showChestOpen(prizesToAward, "dailyseededprize", BoxType.eventChest, completion);
            
            updateDayInfoForSeededLevel(-1);
        }
        else
        {
            MDebug.LogError($"[EventsController] Attempted to award prize at tier {tier} when the daily seeded event prize is not available!");
        }
    }

    public void markTodaysDailySeededAsComplete()
    {
        updateDayInfoForSeededLevel(TimeController.GetTodayInt());
    }

    /// <summary>
    /// Persists immediately, so the day survives a restart through bootstrapComplete.
    /// </summary>
    private void updateDayInfoForSeededLevel(int dayInt)
    {
        dayIntForDailyLeaderboardCompleted = dayInt;
        saveState();
    }

    /// <summary>
    /// The first definition for a tier is kept; later ones with the same tier are logged and
    /// ignored.
    /// </summary>
    private void defineLeaderboardPrizeTier(Command theCommand)
    {
        var  tierDefinition = new DailySeededTieredPrizeMeta(theCommand);

        if (!dailySeedPrizeTiers.containsKey(tierDefinition.tier))
        {
            dailySeedPrizeTiers.Add(tierDefinition, tierDefinition.tier);
        }
        else
        {
            MDebug.LogError($"[EventsController] attempted to add duplicate prize meta for daily leaderboards for tier [{tierDefinition.tier}]");
        }
    }
    
    #endregion

    #region 3 Stage Special Event

    /// <summary>
    /// Three-stage visibility uses its own release and dev flags, both defaulting to false.
    /// </summary>
    public static bool canShowThreeStageChallenge()
    {
        if (PlaytimeOverseer.isReleaseBuild())
        {
            return EnvironmentController.boolForKey("show three stage event in release", false);
        }

        return EnvironmentController.boolForKey("show three stage event in dev", false);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool isThreeStageLevel(LevelMeta theLevel)
    {
        return isThreeStageLevel(theLevel.levelNumber, theLevel.revision, theLevel.mapId);
    }

    public static bool isThreeStageLevel(int levelNumber, string revision, string mapId)
    {
        //we don't have to check if the mode is revealed since we are inside it potentially
        if (!canShowThreeStageChallenge())
        {
            return false;
        }

        // If the map key is missing, this is null, and string.Equals then returns true only for a
        // null mapId.
        var threeStageMapId = EnvironmentController.stringForKey("three stage event map", null);

        return string.Equals(threeStageMapId, mapId, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Builds the localization key from the current progress, so progress 2 uses
    /// "disco_event_stage_complete_2". It returns "???" when no event is active.
    /// </summary>
    public static string threeStageEventSuccessTitle()
    {
        var eventController = SingletonMono<EventsController>.instance;
        var activeEvent = eventController.currentEvent;
        if (activeEvent == null)
        {
            return "???";
        }

        var theProgress = activeEvent.threeStageProgress();
        var key = "disco_event_stage_complete_" + theProgress;
        return LocalizationController.stringForKey(key);
    }

    /// <summary>
    /// A given eventId overrides the active event, even when it is not active. An unknown id or no
    /// active event returns 0.
    /// </summary>
    public static int threeStageProgress(string eventId = null)
    {
        var eventController = SingletonMono<EventsController>.instance;
        var activeEvent = eventController.currentEvent;
        if (eventId != null)
        {
            activeEvent = eventController.timedEventMetaWithId(eventId);
        }
        
        if (activeEvent == null)
        {
            return 0;
        }

        return activeEvent.threeStageProgress();
    }

    /// <summary>
    /// Uses progress plus one, so an event with no progress asks for "disco_event_stage_start_1".
    /// </summary>
    public static string threeStageEventTitle()
    {
        var eventController = SingletonMono<EventsController>.instance;
        var activeEvent = eventController.currentEvent;
        if (activeEvent == null)
        {
            return "???";
        }

        var theProgress = activeEvent.threeStageProgress() + 1;
        var key = "disco_event_stage_start_" + theProgress;
        return LocalizationController.stringForKey(key);
    }

    /// <summary>
    /// Ignored when no event is active; otherwise the reward goes to the active event's stage
    /// rewards.
    /// </summary>
    public static void addThreeStageReward(string reward)
    {
        var eventController = SingletonMono<EventsController>.instance;
        var activeEvent = eventController.currentEvent;
        if (activeEvent == null)
        {
            return;
        }

        activeEvent.addStageReward(reward);
    }

    /// <summary>
    /// Returns the active event's stageRewards, or null when no event is active.
    /// </summary>
    public static List<string> threeStageRewardItems()
    {
        var eventController = SingletonMono<EventsController>.instance;
        var activeEvent = eventController.currentEvent;
        if (activeEvent == null)
        {
            return null;
        }

        return activeEvent.stageRewards;
    }

    /// <summary>
    /// Requires an active event. A new list is built from the stage rewards plus a final stage-3
    /// drop, and the event is marked complete only after the chest panel finishes.
    /// </summary>
    public static void claimThreeStagePrize(Action completion = null)
    {
        var eventController = SingletonMono<EventsController>.instance;
        var eventMeta = eventController.currentEvent;

        var lootDropsToAward = new List<string>(eventMeta.stageRewards);
        lootDropsToAward.Add(dropThreeStageLootItem(3));

        ChestOpenPanel.showChestOpen(lootDropsToAward, eventMeta.eventId, BoxType.eventChest, () =>
        {
            eventMeta.playerDidCompleteEvent();
            completion?.Invoke();
        });
    }

    /// <summary>
    /// With an id, that event is made active first. When the id is not found, setActiveEvent leaves
    /// currentEvent unchanged, so the reset applies to whatever event was already active.
    /// </summary>
    public void resetThreeStageEventLevelProgress(string eventId = null)
    {
        if (eventId != null)
        {
            setActiveEvent(timedEventMetaWithId(eventId));
        }
        
        if (currentEvent != null)
        {
            currentEvent.resetThreeStageProgress();
        }
        else
        {
            MDebug.LogError($"[EventsController] Tried to showThreeStageEvent with bad Id: {eventId}");
        }
    }

    /// <summary>
    /// Rebuilds progress from scratch by setting star 1 on levels 1 through progress. Progress 2
    /// marks levels 1 and 2, and any value above 3 behaves like 3.
    /// </summary>
    public void setThreeStageProgress(int progress)
    {
        if (currentEvent == null)
        {
            return;
        }
        
        currentEvent.resetThreeStageProgress();

        if (progress > 2)
        {
            currentEvent.setStarForLevel(3, 1, true);
        }
        if(progress > 1)
        {
            currentEvent.setStarForLevel(2, 1, true);
        }

        if (progress > 0)
        {
            currentEvent.setStarForLevel(1, 1, true);
        }
    }

    /// <summary>
    /// Stage 3 prefers the first space-separated token of the active event's otherRewards, so "a b"
    /// yields "a". Otherwise it draws from the stage's loot bag up to five times, expands the first
    /// available item, and falls back to the item of last resort.
    /// </summary>
    public static string dropThreeStageLootItem(int stageIndex)
    {
        if (stageIndex == 3)
        {
            var activeEvent = SingletonMono<EventsController>.instance.currentEvent;
            if (!string.IsNullOrEmpty(activeEvent.otherRewards))
            {
                var rewards = activeEvent.otherRewards.Split(' ');
                return rewards[0];
            }
        }

        var lootBagIdForStage = "disco_loot_drop_stage_" + stageIndex;

        // try a few times to drop an item that is available
        for (var attempt = 0; attempt < 5; attempt++)
        {
            var droppedItemId = LootDropTableController.instance.dropLootFromBag(lootBagIdForStage);
            if (AwardPanelController.itemIsAvailable(droppedItemId))
            {
                return AwardPanelController.expandLootItem(droppedItemId);
            }
        }

        return AwardPanelController.lootItemOfLastResort();
    }
    
    /// <summary>
    /// Menus are cleared first in both paths. When claiming, the event is unloaded only after the
    /// prize chest finishes. Otherwise it unloads immediately and the events button is pressed to
    /// return to the event list.
    /// </summary>
    public void closeThreeStageEvent(bool claimPrize)
    {
        MenuController.clearToMain();
        
        if (claimPrize)
        {
            claimThreeStagePrize(() =>
            {
                unloadActiveEvent();
            });
            return;
        }

        unloadActiveEvent();
        SingletonMono<BottomBar>.instance.eventsButtonWasPressed();
    }
    
    /// <summary>
    /// A null id keeps the active event. The panel shown depends on payment and progress: unpaid
    /// shows the buy-in, progress 0 shows the start, progress 1 or 2 shows progress, and above 2
    /// shows success.
    /// </summary>
    public void showThreeStageEvent(string eventId = null)
    {
        if (!canShowThreeStageChallenge())
        {
            return;
        }
        
        if(eventId != null)
        {
            setActiveEvent(timedEventMetaWithId(eventId));
        }
        
        if (currentEvent == null)
        {
            MDebug.LogError($"[EventsController] Tried to showThreeStageEvent with bad Id: {eventId}");
            return;
        }

		if(currentEvent.isEntryFeePaid())
        {
            MDebug.LogPink("ENTRY FEE IS PAID!");
            var progress = currentEvent.threeStageProgress();
		    if(progress > 2)
            {
                MenuController.showUI("ThreeStageEventSuccess", currentEvent);
            } else if (progress == 0)
            {
                MenuController.showUI("ThreeStageEventStart", currentEvent);
            }
            else
            {
                MenuController.showUI("ThreeStageEventProgress", currentEvent);
            }
        }
        else
        {
            MDebug.LogOrange("ENTRY FEE IS NOT PAID!");
            MenuController.showUI("ThreeStageEventBuyIn", currentEvent);
        }
    }

    /// <summary>
    /// Returns to the main map, then shows the lost-progress panel if any stage was cleared.
    /// Otherwise it re-shows the active event through showThreeStageEvent.
    /// </summary>
    public void showFailThreeStageEvent()
    {
        if (currentEvent != null)
        {
            MapPanel.switchToMapMain();

            if (currentEvent.threeStageProgress() > 0)
            {
                MenuController.showUI("ThreeStageEventLostProgress",null);                
            }
            else
            {
                showThreeStageEvent();
            }
        }
        else
        {
            MDebug.LogError($"[EventsController] Tried to fail a null event");
        }
    }

    /// <summary>
    /// Case-insensitive lookup in the type map, returning defaultType for unmapped strings. raw
    /// must not be null, since a Dictionary lookup throws on a null key.
    /// </summary>
    public static TimedEventType fastParseTimedEventType(string raw, TimedEventType defaultType)
    {
        if (tiemdEventTypeMap.TryGetValue(raw, out var eventType))
        {
            return eventType;
        }

        return defaultType;
    }
    
    #endregion
}
