/*
 * Builds and scrolls a horizontal level map made of section prefabs, loading sections in and out
 * around the view as the player drags. bootstrap must run first: it wires the drag callback, sorts
 * and trims the section list, and then runs the initial load. That load either hands off to the
 * current event or rebuilds the main map around the section holding the highest unlocked level.
 * Sections that leave the view are deactivated into a pool and reused by index before any new
 * instance is made. Update changes music and ambience once the view has moved and settled. Event
 * mode keeps the single event section as the active map.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.Controllers;
using UnityEngine;
using UnityEngine.Serialization;

public sealed class MapController : SingletonMono<MapController>
{
    /// <summary>
    /// Starts false. bootstrap sets it true just before calling enableMap(false), so that call gets
    /// past the equality guard and really hides the map and disables the camera.
    /// </summary>
    public bool isEnabled { get; private set; }

    public int testLevel = 1;
    public GameObject mapObject;
    public Camera mapCamera;
    /// <summary>
    /// Margin passed together with screenWidth to the sections' needsToStayActive,
    /// needsSectionToLeft and needsSectionToRight checks in dragDidUpdate.
    /// </summary>
    public float offscreenBufferDistance = 15;
    /// <summary>
    /// Section descriptors. After bootstrap they are sorted, trimmed to the highest available level
    /// and renumbered, so sectionIndex equals list position and index i means sections[i].
    /// </summary>
    public List<MapSectionAssetProxyData> sections = new List<MapSectionAssetProxyData>();
    
    private RectTransform mapRect;
    private Transform mapScrollParent;
    /// <summary>
    /// Prefab instantiated for index sections.Count, one past the last real section.
    /// </summary>
    public MapSection comingSoonSection;
    
    /// <summary>
    /// Sections currently shown. sortSiblingOrders keeps them in startLevel order, so element 0 is
    /// the leftmost and the last element is the rightmost.
    /// </summary>
    private List<MapSection> activeSections = new List<MapSection>(4);
    /// <summary>
    /// Deactivated sections kept for reuse. pooledMapSection searches here by sectionIndex before
    /// it loads a prefab.
    /// </summary>
    private List<MapSection> pooledSections = new List<MapSection>(16);
    
    /// <summary>
    /// Scroll parent X at the last audio change. enableMap sets it to negative infinity so the
    /// first eligible Update always passes the move threshold.
    /// </summary>
    private float lastMapScrollPosition = 0f;
    private float lastMapScrollPositionTime = 0f;
    
    private bool hasBooted = false;
    /// <summary>
    /// Visible map width in world units, recomputed by resizeMap. 2048 is only the value used
    /// before the first resize.
    /// </summary>
    private float screenWidth = 2048f;
    /// <summary>
    /// Completion callback from bootstrap. It is invoked once, by whichever load path finishes
    /// first, and is then cleared.
    /// </summary>
    private Action bootComplete;
    public MapScrollInput scrollInput;
    private bool inEventMode = false;
    /// <summary>
    /// The one instantiated event section. It is kept across event loads and replaced only when a
    /// prefab with a different name is passed in.
    /// </summary>
    private MapSection eventMapSection;

    public void bootstrap(Action complete)
    {
        bootComplete = complete;
        
        // Precondition: a MapScrollInput must be assigned or must exist under the map camera,
        // because the lines below dereference scrollInput.
        if (scrollInput == null)
        {
            findScrollInput();
        }

        scrollInput.dragDidChange = dragDidUpdate;
        // The map rect is the scroll input's parent; resizeMap later sets its width.
        mapRect = scrollInput.transform.parent.GetComponent<RectTransform>();
        mapScrollParent = scrollInput.dragTarget;
        
        // Sorts by sectionIndex, then by endLevel on ties. For example, entries (1,40), (0,20),
        // (1,30) become (0,20), (1,30), (1,40).
        sections.Sort((s1, s2) =>
        {
            if (s1.sectionIndex == s2.sectionIndex)
            {
                return s1.endLevel.CompareTo(s2.endLevel);
            }
            return s1.sectionIndex.CompareTo(s2.sectionIndex);
        });

        int highest = LevelController.instance.highestAvailableLevel();
        // The loop walks backwards so RemoveAt does not shift entries that have not been checked
        // yet. For example, with highest 60, sections ending at 20, 40 and 80 keep only the first
        // two.
        for (int i = sections.Count - 1; i >= 0; i--)
        {
            if (sections[i].endLevel > highest)
            {
                sections.RemoveAt(i);
            }
        }

        // Renumbering after trimming keeps sectionIndex equal to list position, which
        // sectionIndexForLevel, dragDidUpdate and pooledMapSection rely on.
        for (int i = 0; i < sections.Count; i++)
        {
            sections[i].sectionIndex = i;
        }
        
        // Forced true so the enableMap(false) call passes its no-op guard and actually switches
        // the map off.
        isEnabled = true;
        enableMap(false);
        hasBooted = true;
        initialSectionLoad();
    }

    void Update()
    {
        if (!hasBooted)
        {
            return;
        }

        // No audio change happens while the scroll input is animating toward a centered object.
        if (scrollInput.IsCenteringObject)
        {
            return;
        }

        if (!isEnabled)
        {
            return;
        }

        // Audio is only retimed after the map settles. For example, after a change at x=0, t=10:
        // at t=10.6 with x=-5 the audio updates and both values reset, but at x=-2 nothing
        // happens.
        const float waitBeforeChange = 0.5f;
        if ((Time.time - lastMapScrollPositionTime) >= waitBeforeChange)
        {
            const float moveThreshold = 3f;
            if (Mathf.Abs(lastMapScrollPosition - mapScrollParent.position.x) >= moveThreshold)
            {
                var changedAudio = false;
                // Event mode uses the current event's sounds; otherwise the world of the level
                // button nearest the view center is used.
                if (inEventMode)
                {
                    var currentEvent = EventsController.instance.currentEvent;
                    if (currentEvent != null)
                    {
                        playMapAudio(currentEvent.musicSoundEvent, currentEvent.ambientSoundEvent);
                        changedAudio = true;
                    }
                }
                else
                {
                    var closestButton = findClosestButtonToCenter();
                    if (closestButton != null && closestButton.world != null)
                    {
                        playMapAudio(closestButton.world.musicSoundEvent, closestButton.world.ambientSoundEvent);
                        changedAudio = true;
                    }
                }

                // Position and time are recorded only when audio actually changed, so a failed
                // lookup is retried on the next frame.
                if (changedAudio == true)
                {
                    lastMapScrollPosition = mapScrollParent.position.x;
                    lastMapScrollPositionTime = Time.time;
                }
            }
        }
    }
    
    /// <summary>
    /// Each channel is gated by an environment flag that defaults to false. When a flag is off,
    /// music crossfades to an empty event or ambience stops, so by default the map plays neither.
    /// </summary>
    private void playMapAudio(string musicSoundEvent, string ambientSoundEvent)
    {
        if (EnvironmentController.boolForKey("play world music on map", false))
        {
            SoundController.instance.crossfadeToMusic(musicSoundEvent);
        }
        else
        {
            SoundController.instance.crossfadeToMusic(string.Empty);
        }

        if (EnvironmentController.boolForKey("play world ambient on map", false))
        {
            SoundController.instance.changeToAmbientEvent(ambientSoundEvent);
        }
        else
        {
            SoundController.instance.stopAmbient();
        }
    }

    private void findScrollInput()
    {
        // Takes the first MapScrollInput under the map camera, including inactive objects, and
        // leaves scrollInput unchanged when none is found.
        var components = mapCamera.gameObject.GetComponentsInChildren<MapScrollInput>(true);
        if (components.Length == 0)
        {
            return;
        }

        scrollInput = components[0];
    }

    private MapSection activeSectionWithIndex(int sectionIndex)
    {
        for (int i = 0; i < activeSections.Count; i++)
        {
            if (activeSections[i].sectionIndex == sectionIndex)
            {
                return activeSections[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Searches active sections only, so null means the level's section is not loaded, not that the
    /// level is missing.
    /// </summary>
    private MapSection activeSectionWithLevel(int levelNumber)
    {
        for (int i = 0; i < activeSections.Count; i++)
        {
            if (activeSections[i].sectionContainsLevel(levelNumber))
            {
                return activeSections[i];
            }
        }
        return null;
    }

    public void showWorldCompleted(WorldMeta theWorld, Action completion)
    {
        SelfieAwardPanel.awardSelfie(theWorld.worldID, completion);
    }

    /// <summary>
    /// If the level's section is not active, the map is first rebuilt around that section, and the
    /// scroll runs in the reload's completion callback.
    /// </summary>
    public void scrollToLevelIndex(int levelNumber, bool slowScroll = false, bool cooldownAfterScroll = false)
    {
        if (!hasBooted)
        {
            return;
        }

        var section = activeSectionWithLevel(levelNumber);
        if (section == null)
        {
            // we don't have this section active, to reload the map at this level and then return
            int sectionIndex = sectionIndexForLevel(levelNumber);
            reloadMapAtIndex(sectionIndex, () =>
            {
                scrollToLevel(levelNumber, slowScroll, cooldownAfterScroll);
            });
            return;
        }
        
        scrollToLevel(levelNumber, slowScroll, cooldownAfterScroll);
    }

    /// <summary>
    /// Does nothing if no active section has a button for the level.
    /// </summary>
    private void scrollToLevel(int levelNumber, bool slowScroll, bool cooldownAfterScroll)
    {
        LevelButton button = buttonForLevel(levelNumber);
        if (button == null)
        {
            return;
        }

        scrollToCenter(button.gameObject, slowScroll, cooldownAfterScroll);
    }

    // will keep the spawned sections alive and in the scroll panel, so no destruction/instantiation occurs
    // this is useful when loading the app from a previous state, so we are reloading the entire map for a given world
    private void reloadMapAtIndex(int sectionIndex, Action completion = null)
    {
        // Stops any coasting motion before the sections under it are swapped out.
        scrollInput.forceStopCoasting();
        
        // Empties activeSections, so addSectionToRight below sees a count of zero and places the
        // new section at the scroll parent's position.
        while (activeSections.Count > 0)
        {
            MapSection section = activeSections.PopFirst();
            section.gameObject.SetActive(false);
            pooledSections.Add(section);
        }
        
        // Resets scroll X to 0 so the rebuilt map starts from the origin of the scroll space.
        mapScrollParent.position = new Vector3(0, mapScrollParent.position.y, mapScrollParent.position.z);
        // Input is paused while the section is added and then restored to its previous value,
        // rather than simply re-enabled.
        bool restoreScrollState = scrollInput.doLookForInput;
        scrollInput.doLookForInput = false;
        
        addSectionToRight(sectionIndex);
        
        scrollInput.doLookForInput = restoreScrollState;
        // Snap edges come from the one section just added.
        scrollInput.leftMapEdge = activeSections[0].leftEdgeForSnapping;
        scrollInput.rightMapEdge = activeSections[0].rightEdgeForSnapping;
        // The view centers on the button chosen by buttonForHighestUnlockedLevel before both
        // notifications and the completion callback run.
        scrollHighLevelButtonToCenter();
        
        NotificationServer.instance.postNotification("MapSectionsReloaded");
        NotificationServer.instance.postNotification("MapSectionsUpdated");
        
        if (completion != null)
        {
            completion();
        }
    }

    public string mapID()
    {
        // Null on the main map. In event mode it is the current event id, or null when there is no
        // EventsController instance.
        return inEventMode ? EventsController.instance?.currentEventId() : null;
    }
    
    public void unloadEventMap()
    {
        if (!inEventMode)
        {
            return;
        }
        
        // Leaving event mode first lets dragDidUpdate and pooledMapSection work with the main
        // sections again. initialSectionLoad then chooses what to load exactly as it does at boot.
        inEventMode = false;
        
        initialSectionLoad();
    }

    public void loadEventMap(MapSection eventMapPrefab)
    {
        if (eventMapPrefab == null)
        {
            MDebug.LogError("[MapController] loadEventMap() was called with a null eventMapPrefab");
            return;
        }
        
        // While already in event mode, the current event section is kept even if a different
        // prefab was passed.
        if (inEventMode)
        {
            // there is no need to reload everything
            return;
        }
        
        // Set before reloadMapAtIndex below so pooledMapSection returns the event section instead
        // of a main-map section.
        inEventMode = true;
        
        scrollInput.forceStopCoasting();
        
        while (activeSections.Count > 0)
        {
            MapSection section = activeSections.PopFirst();
            section.gameObject.SetActive(false);
            pooledSections.Add(section);
        }
        
        mapScrollParent.position = new Vector3(0, mapScrollParent.position.y, mapScrollParent.position.z);
        bool restoreScrollState = scrollInput.doLookForInput;
        scrollInput.doLookForInput = false;

        // do not load another copy of the event whose contents are already loaded
        if (eventMapSection == null || eventMapSection.name != eventMapPrefab.name)
        {
            if (eventMapSection != null)
            {
                GameObject.DestroyImmediate(eventMapSection.gameObject);
            }

            // The prefab is deactivated before cloning so the instance starts inactive. It is
            // activated only after bootstrap, the button refresh and positioning.
            eventMapPrefab.gameObject.SetActive(false);
            GameObject eventMapInstance = GameObject.Instantiate(eventMapPrefab.gameObject, mapScrollParent, false);
            // The clone keeps the prefab's name without the "(Clone)" suffix, so the name check
            // above can recognise the same event next time.
            eventMapInstance.name = eventMapPrefab.gameObject.name;
            
            eventMapSection = eventMapInstance.GetComponent<MapSection>();
            eventMapSection.bootstrap();
        }
        
        scrollInput.leftMapEdge = eventMapSection.leftEdgeForSnapping;
        scrollInput.rightMapEdge = eventMapSection.rightEdgeForSnapping;
        
        activeSections.Add(eventMapSection);
        eventMapSection.mapID = EventsController.instance.currentEventId();
        eventMapSection.mapLevels.updateButtonDisplay();
        eventMapSection.gameObject.SetActive(true);
        
        // The list was emptied above, so the event section is the only entry and the
        // single-section branch places it at the scroll parent.
        int eventActiveSectionsCount = activeSections.Count;
        if (eventActiveSectionsCount == 1)
        {
            activeSections[0].transform.position = mapScrollParent.position;
        }
        else
        {
            activeSections[eventActiveSectionsCount - 1].moveToTheRightOf(activeSections[eventActiveSectionsCount - 2]);
        }	
        
        sortSiblingOrders();

        scrollInput.doLookForInput = restoreScrollState;
        NotificationServer.instance.postNotification("MapSectionsUpdated");

        // reloadMapAtIndex clears and re-adds sections. In event mode, pooledMapSection returns
        // eventMapSection for index 0, so the event section stays the single active section and is
        // then centered.
        reloadMapAtIndex(0, () =>
        {
            NarrativeMapButton narrative = buttonForNarrative(0);
            if (narrative != null)
            {
                // Narrative button 0 is shown only when the current event names a start narrative.
                narrative.gameObject.SetActive(!string.IsNullOrEmpty(EventsController.instance.currentEvent?.startNarrativeName));
            }

            dragDidUpdate();

            if (bootComplete != null)
            {
                bootComplete();
                bootComplete = null;
            }

            // Event loads end by showing the map panel; the main-map path in initialSectionLoad
            // does not do this.
            MenuController.showUI("MapPanel");
        });
    }
    
    private void scrollToMapSection(MapSection section)
    {
        scrollToCenter(section.leftEdge.gameObject);
    }

    // the initial map load, the highest unlocked level is used to determine the initial map position
    void initialSectionLoad()
    {
        // add initial section
        var currentEvent = EventsController.instance.currentEvent;
        // An event that is available to play takes priority, and its loading is handed to
        // EventsController.
        if (currentEvent != null && currentEvent.isEventAvailableToPlay())
        {
            // load the event map right away
            EventsController.instance.loadEventMapSection(currentEvent);
        }
        else
        {
            var highestUnlockedLevel = LevelController.instance.highestLevelUnlocked();
            var initialSectionIndex = sectionIndexForLevel(highestUnlockedLevel);
            // Falls back to section 0 when no section contains the highest unlocked level.
            if (initialSectionIndex < 0)
            {
                MDebug.LogRed("Something bad is happening: I cannot find a level button for level: " + highestUnlockedLevel);
                initialSectionIndex = 0;
            }
            
            reloadMapAtIndex(initialSectionIndex, () =>
            {
                dragDidUpdate();

                if (bootComplete != null)
                {
                    bootComplete();
                    bootComplete = null;
                }
            });
        }
    }

    /// <summary>
    /// Toggles drag input on the singleton's scroll input. reloadMapAtIndex and loadEventMap pause
    /// input briefly and restore whatever value this set.
    /// </summary>
    public static void enableMapScrolling(bool allowScroll)
    {
        var scroller = SingletonMono<MapController>.instance.scrollInput;
        scroller.doLookForInput = allowScroll;
    }

    /// <summary>
    /// Returns the list position of the first section whose range holds the level, which equals its
    /// sectionIndex after bootstrap. Returns -1 when none matches, for example for a level beyond
    /// the trimmed sections.
    /// </summary>
    public int sectionIndexForLevel(int levelNumber)
    {
        for (int i = 0; i < sections.Count; i++)
        {
            if (sections[i].sectionContainsLevel(levelNumber))
            {
                return i;
            }
        }
        MDebug.LogGreen("NO SECTIONS FOUND " + levelNumber);
        return -1;
    }

    /// <summary>
    /// Does nothing when the map is already in the requested state. Every switch moves the map
    /// object to the origin. Enabling also resizes the map, refreshes buttons and arms the audio
    /// check so that Update picks audio for the current position once 0.5 s has passed.
    /// </summary>
    public void enableMap(bool doEnable)
    {
        if (isEnabled == doEnable)
        {
            return;
        }
        
        isEnabled = doEnable;
        mapObject.SetActive(doEnable);
        mapObject.transform.position = Vector3.zero;
        mapCamera.enabled = doEnable;
        if (doEnable)
        {
            resizeMap();
            updateSectionDisplays();
            lastMapScrollPosition = float.NegativeInfinity;
            lastMapScrollPositionTime = Time.time;
        }
    }

    /// <summary>
    /// Returns the first match across active sections in list order, or null if the level's section
    /// is not loaded.
    /// </summary>
    public LevelButton buttonForLevel(int levelNumber)
    {
        for (int i = 0; i < activeSections.Count; i++)
        {
            LevelButton levelButton = activeSections[i].buttonForLevel(levelNumber);
            if (levelButton != null)
            {
                return levelButton;
            }
        }
        return null;
    }

    public NarrativeMapButton buttonForNarrative(int levelNumber)
    {
        for (int i = 0; i < activeSections.Count; i++)
        {
            NarrativeMapButton button = activeSections[i].buttonForNarrative(levelNumber);
            if (button != null)
            {
                return button;
            }
        }
        return null;
    }

    /// <summary>
    /// Chooses what the map centers on. At level 1 or below with no map event, that is the level
    /// button. Otherwise a narrative chat and then a map chest at the checked level win when the
    /// highest level is completed or their narrative is unseen. If that narrative's button is not
    /// active, the result is null rather than the level button. Failing both, the highest level's
    /// button is returned.
    /// </summary>
    public GameObject buttonForHighestUnlockedLevel()
    {
        int highest = LevelController.instance.highestLevelUnlocked();
        int highestLevelCompleted = LevelController.instance.highestLevelCompleted();
        
        if (highest <= 1 && EventsController.instance.mapEventIsActive() == false)
        {
            LevelButton levelButton = buttonForLevel(highest);
            return levelButton?.gameObject;
        }

        bool highestLevelCompletedHighestMap = highestLevelCompleted >= highest;
        // For example, with highest 12: if 12 is completed, level 12 is checked; if only 11 is
        // completed, level 11 is checked, so an unseen chat at 11 beats button 12.
        int lookingForPossiblePlayAgainStatuses = highestLevelCompletedHighestMap ? highest : highest - 1;
        NarrativeChatHolder narrativeChat = NarrativeController.instance.narrativeChatForLevel(lookingForPossiblePlayAgainStatuses, MapController.instance.mapID());
        if (narrativeChat != null)
        {
            // we only want to show these after `highest` has been completed, or they have not yet seen the narrative for `highest - 1` level
            if (highestLevelCompletedHighestMap || narrativeChat.hasNarrativeBeenSeen() == false)
            {
                NarrativeMapButton button = buttonForNarrative(narrativeChat.levelNumber);
                return button?.gameObject;
            }
        }
        
        NarrativeHolder mapChest = NarrativeController.instance.mapChestForLevel(lookingForPossiblePlayAgainStatuses, MapController.instance.mapID());
        if (mapChest != null)
        {
            if (highestLevelCompletedHighestMap || mapChest.narrativeHasBeenSeen() == false)
            {
                NarrativeMapButton button = buttonForNarrative(mapChest.levelNumber);
                return button?.gameObject;
            }
        }
        
        LevelButton levelButtonHighest = buttonForLevel(highest);
        return levelButtonHighest?.gameObject;
    }
    
    /// <summary>
    /// Called on drag changes and after loads. Sections failing needsToStayActive are pooled, with
    /// a backwards loop keeping indices valid. If none remain, the map reloads as at boot.
    /// Otherwise at most one section is added on each end, and the snap edges follow the new ends.
    /// </summary>
    void dragDidUpdate()
    {
        // nothing to do
        if (inEventMode == true)
        {
            return;
        }

        bool didChangeActiveSections = false;
        
        for (int i = activeSections.Count - 1; i >= 0; i--)
        {
            if (activeSections[i].needsToStayActive(screenWidth, offscreenBufferDistance) == false)
            {
                MapSection section = activeSections.Pop(i);
                section.gameObject.SetActive(false);
                pooledSections.Add(section);
                didChangeActiveSections = true;
            }
        }

        if (activeSections.Count == 0)
        {
            initialSectionLoad();
            return;
        }
        
        int sectionIndex = activeSections[0].sectionIndex;
        // sectionIndex > 0 stops additions at the first section.
        if (sectionIndex > 0 && activeSections[0].needsSectionToLeft(screenWidth, offscreenBufferDistance))
        {
            addSectionToLeft(sectionIndex - 1);
            didChangeActiveSections = true;
        }

        sectionIndex = activeSections[activeSections.Count - 1].sectionIndex;
        // Index sections.Count is allowed so the coming-soon section can follow the last real one.
        // Once it is last, its index equals sections.Count and no further additions happen.
        if (sectionIndex < sections.Count && activeSections[activeSections.Count - 1].needsSectionToRight(screenWidth, offscreenBufferDistance))
        {
            addSectionToRight(sectionIndex + 1);
            didChangeActiveSections = true;
        }
        
        if (didChangeActiveSections)
        {
            scrollInput.leftMapEdge = activeSections[0].leftEdgeForSnapping;
            scrollInput.rightMapEdge = activeSections[activeSections.Count - 1].rightEdgeForSnapping;
            NotificationServer.instance.postNotification("MapSectionsUpdated");
        }
    }

    /// <summary>
    /// Refreshes button display in every active section; it does the same work as
    /// updateSectionDisplays.
    /// </summary>
    public void UpdateActiveLevelButtons()
    {
        for (int i = 0; i < activeSections.Count; i++)
        {
            activeSections[i].mapLevels.updateButtonDisplay();
        }
    }

    void updateSectionDisplays()
    {
        for (int i = 0; i < activeSections.Count; i++)
        {
            activeSections[i].mapLevels.updateButtonDisplay();
        }
    }

    /// <summary>
    /// In event mode, always returns eventMapSection. Otherwise it returns a pooled main-map
    /// section with that index (removed from the pool), a new coming-soon instance for index
    /// sections.Count, or a fresh instance of the section's prefab. Returns null if the prefab
    /// fails to load.
    /// </summary>
    public MapSection pooledMapSection(int sectionIndex)
    {
        // disregard the pooled sections when in event mode than have the map appear blank
        if (inEventMode)
        {
            return eventMapSection;
        }
        
        for (int i = 0; i < pooledSections.Count; i++)
        {
            if (pooledSections[i].sectionIndex == sectionIndex && pooledSections[i].isMainMap())
            {
                return pooledSections.Pop(i);
            }
        }

        if (sectionIndex == sections.Count)
        {
            // its a coming soon section
            GameObject comingSoonInstance = GameObject.Instantiate(comingSoonSection.gameObject, mapScrollParent,false);
            MapSection section = comingSoonInstance.GetComponent<MapSection>();
            section.sectionIndex = sections.Count;
            // The coming-soon range is the single level after the last real section; for example,
            // a last section ending at 120 gives start and end 121.
            section.startLevel = sections[sections.Count - 1].endLevel + 1;
            section.endLevel = section.startLevel;
            section.bootstrap();
            return section;
        }
        
        var sectionPrefab = sections[sectionIndex].theSection.LoadAsset<GameObject>();
        if (sectionPrefab == null)
        {
            return null;
        }

        // sectionIndex is not assigned here, so the pool lookup above depends on the value stored
        // in the prefab.
        GameObject instance = GameObject.Instantiate(sectionPrefab, mapScrollParent, false);
        MapSection newSection = instance.GetComponent<MapSection>();
        newSection.bootstrap();
        return newSection;
    }

    /// <summary>
    /// Inserts at the front and places the section left of the former first one; into an empty list
    /// it goes at the scroll parent's position. Buttons are refreshed before activation.
    /// </summary>
    public void addSectionToLeft(int sectionIndex)
    {
        MapSection section = pooledMapSection(sectionIndex);
        if (section == null)
        {
            MDebug.LogError("[MapController] Failed to load map section at index: " + sectionIndex);
            return;
        }

        section.mapLevels.updateButtonDisplay();
        section.gameObject.SetActive(true);

        activeSections.Insert(0, section);
        if (activeSections.Count == 1)
        {
            activeSections[0].transform.position = mapScrollParent.position;
        }
        else
        {
            activeSections[0].moveToTheLeftOf(activeSections[1]);
        }

        sortSiblingOrders();
    }

    public void addSectionToRight(int sectionIndex)
    {
        MapSection section = pooledMapSection(sectionIndex);
        if (section == null)
        {
            MDebug.LogError("[MapController] Failed to load map section at index: " + sectionIndex);
            return;
        }

        // Posts a notification when the placeholder past the last real section is added.
        if (section.sectionIndex == sections.Count)
        {
            NotificationServer.instance.postNotification("ComingSoonMapSectionDidSpawn");
        }
        
        section.mapLevels.updateButtonDisplay();
        section.gameObject.SetActive(true);

        activeSections.Add(section);
        var activeSectionsCount = activeSections.Count;
        if (activeSectionsCount == 1)
        {
            activeSections[0].transform.position = mapScrollParent.position;
        }
        else
        {
            activeSections[activeSectionsCount - 1].moveToTheRightOf(activeSections[activeSectionsCount - 2]);
        }	
        
        sortSiblingOrders();
    }

    /// <summary>
    /// Orders active sections by startLevel and moves each to the end of its parent's children in
    /// turn, so sibling order matches that level order.
    /// </summary>
    private void sortSiblingOrders()
    {
        activeSections.Sort((x, y) =>
        {
            return x.startLevel.CompareTo(y.startLevel);
        });
        
        for (int i = 0; i < activeSections.Count; i++)
        {
            activeSections[i].transform.SetAsLastSibling();
        }
    }

    public void scrollHighLevelButtonToCenter()
    {
        GameObject highestObject = buttonForHighestUnlockedLevel();
        if (highestObject != null)
        {
            scrollToCenter(highestObject);
        }
    }

    public void scrollToCenter(GameObject centerObject, bool slowScroll = false, bool cooldownAfterScroll = false)
    {
        scrollInput.centerObject(centerObject.transform, scrollInput.transform, slowScroll, cooldownAfterScroll);
    }

    void resizeMap()
    {
        if (!hasBooted)
        {
            return;
        }

        // Visible width is 2 × orthographicSize × aspect. For example, size 5 at 2048×1536 gives
        // 10 × 1.333 ≈ 13.3 world units, stored in screenWidth and applied to the map rect's
        // width.
        var aspect = (float) Screen.width / (float) Screen.height;
        var orthographicSize = mapCamera.orthographicSize * 2;
        var screenWidth = orthographicSize * aspect;
        this.screenWidth = screenWidth;
        mapRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, screenWidth);
    }
    
    /// <summary>
    /// Finds the closest button to the camera center on the X axis.
    /// It will return null only if it can't find a level button at all. I.E if you are at level 50 and level 49 button doesn't exist.
    /// That likely means the prefabs for the beginning of the map are loaded. To fix this you need to activate those game objects.
    /// </summary>
    private LevelButton findClosestButtonToCenter()
    {
        if (activeSections == null || activeSections.Count == 0)
        {
            return null;
        }

        LevelButton closestButton = null;
        float closestDistance = float.PositiveInfinity;

        for (int sectionIndex = 0; sectionIndex < activeSections.Count; sectionIndex++)
        {
            if (activeSections[sectionIndex] == null || activeSections[sectionIndex].mapLevels == null || 
                activeSections[sectionIndex].mapLevels.buttons == null || 
                activeSections[sectionIndex].mapLevels.buttons.Count == 0)
            {
                // Skip inactive or widely uninitialized sections.
                continue;
            }

            List<LevelButton> sectionButtons = activeSections[sectionIndex].mapLevels.buttons;
            for (int buttonIndex = 0; buttonIndex < sectionButtons.Count; buttonIndex++)
            {
                if (sectionButtons[buttonIndex] == null)
                {
                    // Skip widely uninitialized level buttons.
                    continue;
                }
                
                // Measures distance from world x = 0, treated as the view center. Because the
                // comparison is strict, a tie keeps the earlier button.
                float distance = Mathf.Abs(sectionButtons[buttonIndex].transform.position.x);
                if (distance < closestDistance)
                {
                    closestButton = sectionButtons[buttonIndex];
                    closestDistance = distance;
                }
            }
        }

        return closestButton;
    }
}
