/*
 * Models timed events configured by text commands and keeps each event's player progress across
 * sessions. EventMeta holds a reusable event definition. TimedEventMeta holds one scheduled run
 * with UTC start and end dates; attachEventDefinition copies a definition into it, merges reward
 * text, builds its WorldMeta, registers a map chest for map events and loads saved progress for
 * three-stage events. saveState writes progress and loadState reads it back, in one fixed field
 * order, under a GameStateList named after the event id. StickerMeta forwards its queries to
 * EventsController.instance, and DailySeededTieredPrizeMeta draws random prizes from a
 * space-separated pool.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using GameSparks.Core;
using SimpleJSON;
using SVGImporter;
using UnityEngine;

/// <summary>
/// Values are numbered explicitly. unknown is what EventMeta falls back to for unrecognised type
/// text, and isEventVisibleInList hides unknown events and both daily types.
/// </summary>
public enum TimedEventType {
    unknown = 0,
    map = 1,
    threeStage = 2,
    liveEvent = 3,
    dailyChallenge = 4,
    dailySeeded = 5
}

[System.Serializable]
public class EventMeta {
    public string configID;
    
    public TimedEventType eventType = TimedEventType.map;
    public string mapPrefabName;
    public string startNarrativeName = "none";
    
    public int startLevel;
    public int endLevel;
    
    public string eventPreviewImageName;
    public string otherRewards;
    public string stickerReward;
    public string tileset;
    public string theme;
    public string musicSoundEvent;
    public string ambientSoundEvent;
    
    /// <summary>
    /// Reads twelve arguments from index 1 in this order: id, type, map prefab, start level, end
    /// level, preview image, sticker, other rewards, tileset, theme, music and ambient. The sticker
    /// comes before other rewards, unlike the field order.
    /// </summary>
    public EventMeta (Command theCommand) {
        int argNumber = 1;
        configID = theCommand[argNumber++];
        eventType = EventsController.fastParseTimedEventType(theCommand[argNumber++], TimedEventType.unknown);
        mapPrefabName = theCommand[argNumber++];
        // Set to "none" whatever the input, so the clearing step in attachEventDefinition turns it
        // into an empty string.
        startNarrativeName = "none";
        startLevel = theCommand.intForArg(argNumber++);
        endLevel = theCommand.intForArg(argNumber++);
        eventPreviewImageName = theCommand[argNumber++];
        stickerReward = theCommand[argNumber++];
        otherRewards = theCommand[argNumber++];
        tileset = theCommand[argNumber++];
        theme = theCommand[argNumber++];
        musicSoundEvent = theCommand[argNumber++];
        ambientSoundEvent = theCommand[argNumber++];
    }
}

/// <summary>
/// One scheduled event instance. Its identity and dates come from the constructor's command. Its
/// type, levels, rewards and world come from a later attachEventDefinition call, and those fields
/// are unset until that call.
/// </summary>
[System.Serializable]
public class TimedEventMeta : System.IComparable {
    public string eventId;
    public string eventIdForLevelConfig;
    public string eventDefinitionReferenceId;
    public string mapPrefabName;
    public string startNarrativeName;
    public int maxLevel;
    public int startLevel;
    /// <summary>
    /// Rebuilt on every attachEventDefinition call.
    /// </summary>
    public WorldMeta world {get; private set;}
    
    /// <summary>
    /// setStarForLevel raises this to the largest level number it is given. hasCompletedAllLevels
    /// compares it with maxLevel, and hasPlayedEvent compares it with zero.
    /// </summary>
    public int highestLevelCompleted {get; set;}

    // Date/Time is stored and handled in UTC.
    public System.DateTime startDateUTC;
    public System.DateTime endDateUTC;

    public string eventPreviewImageName;
    public bool visibleInDevBuild;
    public bool visibleInReleaseBuild;
    public TimedEventType eventType = TimedEventType.map;
    public string otherRewards = string.Empty;
    public string tileset;
    public string theme;
    public string musicSoundEvent;
    public string ambientSoundEvent;
    public string locKey;
    

    /// <summary>
    /// Per-level lists indexed by level number minus one. Stars hold the best star count per level;
    /// padded score slots hold -1.
    /// </summary>
    List<int> eventLevelStars = new List<int>(8);
    List<int> eventLevelScores = new List<int>(8);
    /// <summary>
    /// Completion counts by level id. They are filled from saved state by loadState and written
    /// back by saveState.
    /// </summary>
    Dictionary<string, int> eventCompleteCounts = new Dictionary<string, int>(8);
    public List<string> stageRewards = new List<string>();
    
    /// <summary>
    /// The reward text as the constructor received it. attachEventDefinition can restore this
    /// before merging a definition again, so the sticker suffix is appended only once.
    /// </summary>
    private string definedOtherRewards;

    /// <summary>
    /// A twelve-hour clock with an AM/PM designator, parsed with the en-US culture so the
    /// designator text matches whatever the device locale is.
    /// </summary>
    const string dateTimeFormat = "yyyy-MM-dd hh:mm:ss tt";
    private static readonly CultureInfo dateTimeCulture = CultureInfo.CreateSpecificCulture("en-US");
    
    private GameStateList stateList;
    private bool isLoaded = false;
    /// <summary>
    /// Both flags are restored from saved state by loadState and written back by saveState.
    /// </summary>
    private bool entryFeePaid = false;
    private bool playerCompletedEvent =  false;
    /// <summary>
    /// Set by markEventDirty. It is cleared when a score or star is recorded or progress is reset.
    /// If it is saved as set, the next loadState wipes three-stage progress.
    /// </summary>
    private bool isThreeStageEventDirty = false;

    
    /// <summary>
    /// Reads eight arguments from index 1: id, level-config id, start and end dates, dev and
    /// release visibility, localisation key and reward text. "na" in any case becomes an empty
    /// reward string.
    /// </summary>
    public TimedEventMeta (Command theCommand) {
        int argNumber = 1;
        eventId = theCommand[argNumber++];
        eventIdForLevelConfig = theCommand[argNumber++];

        // Unparseable dates become DateTime.MinValue, which attachEventDefinition treats as
        // invalid and uses to hide the event.
        startDateUTC = parseDate(theCommand[argNumber++]);
        endDateUTC = parseDate(theCommand[argNumber++]);
        visibleInDevBuild = theCommand.boolForArg(argNumber++);
        visibleInReleaseBuild = theCommand.boolForArg(argNumber++);
        locKey = theCommand[argNumber++];
        otherRewards = theCommand[argNumber++];
        if (string.Equals(otherRewards, "na", System.StringComparison.OrdinalIgnoreCase)) {
            otherRewards = string.Empty;
        }
        definedOtherRewards = otherRewards;
    }

    public TimedEventMeta () {
        // This default constructor is only for data that's loaded via server and then
        // attached to an event.  Don't use this default constructor for manual configuration
        // because it sets some values that we don't want configured.
    }

    /// <summary>
    /// Builds a dev-only event from a definition alone. All three ids take the definition's
    /// configID, and both dates fall on one fixed past day, so isEventAvailableToPlay and
    /// isEventVisibleInList treat the event as already ended.
    /// </summary>
    public void attachTestEventDefintion(EventMeta eventDefinition) {
        eventId = eventDefinition.configID;
        eventIdForLevelConfig = eventDefinition.configID;
        eventDefinitionReferenceId = eventDefinition.configID;
        
        startDateUTC = parseDate("1970-01-01 12:00:01 am");
        endDateUTC = parseDate("1970-01-01 11:59:59 pm");
        visibleInDevBuild = true;
        visibleInReleaseBuild = false;
        locKey = "none";

        // forward call
        attachEventDefinition(eventDefinition);
    }

    /// <summary>
    /// Merges reward text in three steps: an optional restore of the constructor value, replacing
    /// "none" (any case) with the definition's rewards, then appending the sticker unless it is
    /// "none". Example: rewards "none", definition rewards "gems:5" and sticker "star" give "gems:5
    /// sticker:star". An empty reward string stays empty and gains " sticker:star", with a leading
    /// space.
    /// </summary>
    public void attachEventDefinition(EventMeta eventDefinition, bool clearToDefinedOtherRewards = false) {
        eventDefinitionReferenceId = eventDefinition.configID;
        eventType = eventDefinition.eventType;
        mapPrefabName = eventDefinition.mapPrefabName;
        startNarrativeName = eventDefinition.startNarrativeName;
        maxLevel = eventDefinition.endLevel;
        startLevel = eventDefinition.startLevel;
        eventPreviewImageName = eventDefinition.eventPreviewImageName;

        if (clearToDefinedOtherRewards) {
            otherRewards = definedOtherRewards;
        }

        if (string.Equals(otherRewards, "none", System.StringComparison.OrdinalIgnoreCase)) {
            otherRewards = eventDefinition.otherRewards;
        }

        if (!string.Equals(eventDefinition.stickerReward, "none", System.StringComparison.OrdinalIgnoreCase)) {
            otherRewards = otherRewards + " sticker:" + eventDefinition.stickerReward;
        }
        
        tileset = eventDefinition.tileset;
        theme = eventDefinition.theme;
        musicSoundEvent = eventDefinition.musicSoundEvent;
        ambientSoundEvent = eventDefinition.ambientSoundEvent;
        entryFeePaid = false;
        // Map and daily events start with the fee counted as paid; other types start unpaid. When
        // loadState runs, it replaces this with the saved value.
        if (eventType == TimedEventType.map || eventType == TimedEventType.dailyChallenge || eventType == TimedEventType.dailySeeded) {
            entryFeePaid = true;
        }
        isThreeStageEventDirty = false;
        
        // The placeholders "none" and "na", and null, become empty strings here. Unlike the reward
        // checks above, this comparison is case-sensitive.
        checkStringForClearing(ref startNarrativeName);
        checkStringForClearing(ref otherRewards);
        checkStringForClearing(ref musicSoundEvent);
        checkStringForClearing(ref ambientSoundEvent);

        // create world by grouping metadata
        world = new WorldMeta(string.Format("world-{0}", eventId),
            1, maxLevel, null, tileset, theme, musicSoundEvent, ambientSoundEvent);

        // check that eventMeta is valid, turn off visibility if not
        if (startDateUTC == System.DateTime.MinValue || endDateUTC == System.DateTime.MinValue) {
            visibleInDevBuild = false;
            visibleInReleaseBuild = false;
        }

        // Example: eventId "spring" with maxLevel 20 gives the chest id "chest_event_spring_20".
        // Without a NarrativeController the method returns here. That only skips the chest,
        // because a map event cannot reach the three-stage branch below.
        if (eventType == TimedEventType.map) {
            NarrativeController narrativeController = NarrativeController.instance;
            if (narrativeController == null) return;
            narrativeController.defineMapChest(new MapChestMeta(eventChestId(), maxLevel, eventId, 0, otherRewards));
        }

        // Three-stage events load their progress at once; other types wait for activate.
        if (eventType == TimedEventType.threeStage) {
            // this is part of three stage system
            loadState();
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    void checkStringForClearing(ref string targetField) {
        if (targetField == null || targetField == "none" || targetField == "na") {
            targetField = string.Empty;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void activate() {
        if (!isLoaded) loadState();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int timesLevelWasCompleted(string levelId) {
        if (!isLoaded) return 0;
        int timesCompleted;
        if (eventCompleteCounts.TryGetValue(levelId, out timesCompleted)) {
            return timesCompleted;
        } else {
            return 0;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool isEntryFeePaid() {
        return entryFeePaid;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void markEventDirty() {
        if (eventType == TimedEventType.threeStage) {
            isThreeStageEventDirty = true;
            saveState();
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void playerDidPayEntryFee() {
        entryFeePaid = true;
        saveState();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void playerDidCompleteEvent() {
        playerCompletedEvent = true; 
        saveState();
    }

    /// <summary>
    /// Level numbers are 1-based, so level 3 reads index 2. Returns -1 before loading, for level
    /// numbers below 1, or when no score is stored at that index.
    /// </summary>
    public int scoreForLevel(LevelMeta theLevel) {
        if (!isLoaded) return -1;
        int levelNumber = theLevel.levelNumber - 1;
        if (levelNumber < 0) { return -1; }
        if(levelNumber < eventLevelScores.Count) {
            return eventLevelScores[levelNumber];       
        } else {
            return -1;
        }
    }

    /// <summary>
    /// The dirty flag is cleared before the load check, so it is cleared even when nothing is
    /// stored. The list is padded with -1 until its count exceeds levelNumber, then the score goes
    /// at levelNumber minus one. On an empty list, level 2 adds three -1 entries and stores into
    /// index 1.
    /// </summary>
    public void updateScoreForLevel(int levelNumber, int score)
    {
        isThreeStageEventDirty = false;
        if (!isLoaded) return;
        if (levelNumber < 0) return;
        while (eventLevelScores.Count <= levelNumber) 
        { 
            eventLevelScores.Add(-1); 
        }
        int stateIndex = levelNumber - 1;
        eventLevelScores[stateIndex] = score;

        saveState();
    }

    /// <summary>
    /// Returns -1 if the event doesn't support stars.  Otherwise returns total collected
    /// </summary>
    /// <returns></returns>
    public int getStarsCollectedInEvent() {
        // Loads state on demand instead of returning early, then sums the best stars of every
        // recorded level.
        if (eventType != TimedEventType.map) { return (-1); }
        if (!isLoaded) { activate(); }

        int totalStarsCollected = 0;
        for (int i = 0; i < eventLevelStars.Count; i++) {
            totalStarsCollected += eventLevelStars[i];
        }

        return totalStarsCollected;
    }

    /// <summary>
    /// Returns -1 if the event doesn't support stars.  Otherwise returns total stars available.
    /// This can be tricky because we want to count any levels this player has not yet played.
    /// So we need startLevel and endLevel to be set to correct values.
    /// </summary>
    /// <returns></returns>
    public int getStarTotalForEvent() {
        // Counts every level from startLevel to maxLevel, played or not. Example: startLevel 1,
        // maxLevel 10 and 3 stars per level give 10 times 3 = 30. A missing config key gives 0.
        if (eventType != TimedEventType.map) { return (-1); }

        int numberOfLevels = 1 + (maxLevel - startLevel);
        int starsPerLevel = EnvironmentController.intForKey("max stars per level", 0);
        return numberOfLevels * starsPerLevel;
    }

    /// <summary>
    /// Pads with zeros the same way scores are padded and raises highestLevelCompleted to
    /// levelNumber. It keeps the larger of the stored and new star counts, so a replay with fewer
    /// stars leaves the record alone. Every accepted call posts EventLevelCompleted and saves.
    /// </summary>
    public void setStarForLevel(int levelNumber, int starNumber, bool didAchieve) {
        if (!isLoaded) return;
        
        if (levelNumber < 0) return;
        
        isThreeStageEventDirty = false;

        while(eventLevelStars.Count <= levelNumber) {
            eventLevelStars.Add(0);
        }

        int stateIndex = levelNumber - 1;
        if (levelNumber > highestLevelCompleted) {
            highestLevelCompleted = levelNumber;
        } 
        if (eventLevelStars[stateIndex] < starNumber) {
            eventLevelStars[stateIndex] = starNumber;
        }
        
        NotificationServer.instance.postNotification("EventLevelCompleted");
        
        saveState();
        
    }

    // Three stage progress indicates the level that the player is on, so:  
    // (0) player hasn't beaten any levels.
    // (1) player has only beaten level 1
    // (2) player has beaten level 1 and level 2
    // (3)  event complete
    public int threeStageProgress() {
        if (eventType != TimedEventType.threeStage) {
            return 0;
        }

        // Checks from the last stage down, so one star on stage 3 reports 3 even if earlier stages
        // show none.
        if (starForLevel(3, 1)) { 
            return 3;
        } else if (starForLevel(2,1)) { 
            return 2;
        } else if (starForLevel(1,1)) {
            return 1;
        }

        return 0;
    }
    

    /// <summary>
    /// Clears stars, scores, stage rewards and the highest level, then saves. Completion counts and
    /// the fee and completed flags are kept.
    /// </summary>
    public void resetThreeStageProgress() {
        if (eventType != TimedEventType.threeStage) {
            return;
        }
        eventLevelStars.Clear();
        eventLevelScores.Clear();
        stageRewards.Clear();
        highestLevelCompleted = 0;
        isThreeStageEventDirty = false;
        saveState();
    }

    /// <summary>
    /// Level numbers are 1-based; a level beyond the recorded list has no star.
    /// </summary>
    public bool starForLevel(int levelNumber, int starNumber) {
        int stateIndex = levelNumber - 1;
        if (eventLevelStars.Count <= stateIndex) return false;

        if (eventLevelStars[stateIndex] >= starNumber) { 
            return true; 
        } else {
            return false;
        }
    }

    public bool isEventVisibleInList() {        
        if (eventType == TimedEventType.unknown || eventType == TimedEventType.dailyChallenge || eventType == TimedEventType.dailySeeded) { return false; }
        if (playerCompletedEvent) { return false; }
        if (!CloudTime.IsReady()) { return false; }
        System.DateTime currentTimeUTC = CloudTime.UtcTime();
        if (endDateUTC < currentTimeUTC) { return false; }
        // An upcoming event shows only within the configured lead time. With "map event days
        // coming soon" at 3, an event starting in 5 days is hidden and one starting in 2 days is
        // shown.
        if (startDateUTC > currentTimeUTC.AddDays(EnvironmentController.intForKey("map event days coming soon", 0))) {
            return false;
        }
        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool isEventAvailableToPlay() {
        if (playerCompletedEvent) { return false; }
        var utcNow = CloudTime.UtcTime();
        return startDateUTC <= utcNow && endDateUTC >= utcNow;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public System.TimeSpan timeTillStart() {
        System.DateTime currentTimeUTC = CloudTime.UtcTime();
        return startDateUTC - currentTimeUTC;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public System.TimeSpan timeTillEnd() {
        System.DateTime currentTimeUTC = CloudTime.UtcTime();
        return endDateUTC - currentTimeUTC;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public string timeTillStartString() {
        System.TimeSpan time = timeTillStart();
        return getTimerString(time);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public string timeTillEndString() {
        System.TimeSpan time = timeTillEnd();
        return getTimerString(time);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string getTimerString(System.TimeSpan time) {
        if (time.TotalHours >= 24) {
            string format = LocalizationController.stringForKey("events_timer_format_with_day");
            return format.Replace("<1>", time.Days.ToString("0")).Replace("<2>", time.Hours.ToString("00")).Replace("<3>", time.Minutes.ToString("00"));
        }
        else {
            string format = LocalizationController.stringForKey("events_timer_format");
            return format.Replace("<1>", ((int)time.TotalHours).ToString("0")).Replace("<2>", time.Minutes.ToString("00")).Replace("<3>", time.Seconds.ToString("00"));
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public System.TimeSpan duration() {
        return endDateUTC - startDateUTC;
    }    

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public string localizedHeader() {
        return LocalizationController.stringForKey(locKey);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public string eventChestId () {
        return string.Format("chest_event_{0}_{1}", eventId, maxLevel);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool hasCompletedAllLevels() {
        return highestLevelCompleted >= maxLevel;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void clearEventState() {
        if (stateList != null) {
            stateList.removeFromState();
            stateList.reset();
            loadState();
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void addStageReward(string reward) {
        stageRewards.Add(reward);
        saveState();
    }

    /// <summary>
    /// Only map events report having been played, and only once a level has been completed.
    /// </summary>
    public bool hasPlayedEvent() {
        return eventType == TimedEventType.map && highestLevelCompleted > 0;
    }


    /// <summary>
    /// Reads fields in exactly the order saveState writes them: highest level, score count and
    /// scores, completion-count pairs (id then count), star count and stars, fee flag, completed
    /// flag, reward count and rewards, then the dirty flag. A new field must be added at the same
    /// position in both methods.
    /// </summary>
    void loadState() {
        eventLevelScores.Clear();
        eventCompleteCounts.Clear();
        eventLevelStars.Clear();

        // State is keyed by eventId, so two events with the same id share saved progress.
        stateList = new GameStateList("em_" + eventId);
        highestLevelCompleted = stateList.nextInt(0);
        
        int numberOfEventLevelScores = stateList.nextInt(0);
        for(int index = 0; index < numberOfEventLevelScores; index++) {
            eventLevelScores.Add(stateList.nextInt(0));
        }
        
        int numberOfCompleteCounts = stateList.nextInt(0);
        for(int index = 0; index < numberOfCompleteCounts; index++) {
            string levelId = stateList.nextString();
            int completeCount = stateList.nextInt(0);
            // Pairs whose id comes back null are dropped. Their count has still been read, so the
            // stream stays aligned.
            if (levelId != null) {
                eventCompleteCounts[levelId] = completeCount;
            }
        }
        
        int numberOfEventLevelStars = stateList.nextInt(0);
        for(int index = 0; index < numberOfEventLevelStars; index++) {
            eventLevelStars.Add(stateList.nextInt(0));
        }

        entryFeePaid = stateList.nextBool(false);

        playerCompletedEvent = stateList.nextBool(false);

        stageRewards.Clear();
        int numberOfStageRewards = stateList.nextInt(0);
        for (int index = 0; index < numberOfStageRewards; index++) {
            stageRewards.Add(stateList.nextString());
        }

        isThreeStageEventDirty = stateList.nextBool(false);
        // A flag saved as set means the stages were left unfinished, so three-stage progress is
        // wiped. resetThreeStageProgress ignores other event types.
        if (isThreeStageEventDirty) {
            MDebug.LogBlue(string.Format("[EventsController] Clearing three stage event {0} progress because it was dirty and not finished when the app closed!", eventId));
            resetThreeStageProgress();
        }

        // Until this line saveState returns early, so the saveState inside resetThreeStageProgress
        // writes nothing on a first load.
        isLoaded = true;
    }

    public void saveState() {
        // Skipping saves before a load keeps empty in-memory lists from overwriting stored
        // progress.
        if (!isLoaded) return;

        stateList.reset();
        stateList.pushState(highestLevelCompleted);
        int numberOfEventLevelScores = eventLevelScores.Count;
        stateList.pushState(numberOfEventLevelScores);
        for (int i = 0; i < numberOfEventLevelScores; i++) {
            stateList.pushState(eventLevelScores[i]);
        }

        // Keys are copied to a list first. Their order does not matter, because loadState rebuilds
        // the dictionary by key.
        List<string> completeCountsLevelIds = new List<string>(eventCompleteCounts.Keys);
        stateList.pushState(completeCountsLevelIds.Count);
        for (int i = 0; i < completeCountsLevelIds.Count; i++) {
            stateList.pushState(completeCountsLevelIds[i]);
            stateList.pushState(eventCompleteCounts[completeCountsLevelIds[i]]);
        }

        int numberOfEventLevelStars = eventLevelStars.Count;
        stateList.pushState(numberOfEventLevelStars);
        for (int i = 0; i < numberOfEventLevelStars; i++) {
            stateList.pushState(eventLevelStars[i]);
        }

        stateList.pushState(entryFeePaid);

        stateList.pushState(playerCompletedEvent);

        // writing the length of the stageRewards list first...
        int numberOfStageRewards = stageRewards.Count;
        stateList.pushState(numberOfStageRewards);
        // then we write each one so that it can be loaded back as a list.        
        for (int i = 0; i < numberOfStageRewards; i++) {
            stateList.pushState(stageRewards[i]);
        }
        
        stateList.pushState(isThreeStageEventDirty);

        stateList.save();
    }

    /// <summary>
    /// Parses with the exact format and the en-US culture. On failure it logs the text and returns
    /// DateTime.MinValue as the marker of an invalid date.
    /// </summary>
    static System.DateTime parseDate(string dateTimeString) {
        System.DateTime theDateTime;
        if( System.DateTime.TryParseExact(dateTimeString, dateTimeFormat, dateTimeCulture,  DateTimeStyles.None, out theDateTime) ) {
            return theDateTime;
        }
        MDebug.LogError(string.Format("[EventsController] Failed to parse DateTime from dateTimeString: {0}", dateTimeString));
        return System.DateTime.MinValue;
    }

    /// <summary>
    /// Orders events: started events come before upcoming ones, upcoming ones sort by nearest
    /// start, and the rest by nearest end, then by eventId. Example: one started event and one
    /// starting in two hours give -1. Two started events ending in one and five hours sort the
    /// first ahead. Non-event arguments compare as equal.
    /// </summary>
    public int CompareTo(object other) {
        var otherEvent = other as TimedEventMeta;
        if (otherEvent == null) return 0;

        // Falls back to the device clock when cloud time is not ready, so sorting still works
        // before cloud time is available.
        System.DateTime currentTimeUTC = CloudTime.IsReady() ? CloudTime.UtcTime() : System.DateTime.UtcNow;

        double startDateSecondsDelta = (this.startDateUTC - currentTimeUTC).TotalSeconds;
        double otherStartDateSecondsDelta = (otherEvent.startDateUTC - currentTimeUTC).TotalSeconds;
        
        if (startDateSecondsDelta < 0 && otherStartDateSecondsDelta > 0) {
            return -1;
        } else if (startDateSecondsDelta > 0 && otherStartDateSecondsDelta < 0) {
            return 1;
        } else if (startDateSecondsDelta > 0 && otherStartDateSecondsDelta > 0) {
            return startDateSecondsDelta.CompareTo(otherStartDateSecondsDelta);
        }

        double endDateSecondsDelta = (this.endDateUTC - currentTimeUTC).TotalSeconds;
        double otherEndDateSecondsDelta = (otherEvent.endDateUTC - currentTimeUTC).TotalSeconds;
        // Reached when both events have started, or when either start delta is exactly zero.
        if (endDateSecondsDelta != otherEndDateSecondsDelta) {
            return endDateSecondsDelta.CompareTo(otherEndDateSecondsDelta);
        }

        return this.eventId.CompareTo(otherEvent.eventId);
    }    
}

[System.Serializable]
public class StickerMeta {
    public string stickerId;
    public string stickerSvgName;

    /// <summary>
    /// Reads the sticker id and the SVG name from arguments 1 and 2.
    /// </summary>
    public StickerMeta (Command theCommand) {
        var argNumber = 1;
        stickerId = theCommand[argNumber++];
        stickerSvgName = theCommand[argNumber++];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SVGAsset getStickerSVG() {
        return EventsController.instance.getStickerSVG(this);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool isStickerLocked() {
        return !isStickerUnlocked();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool isStickerUnlocked() {
        return EventsController.instance.isStickerUnlocked(this);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void unlockSticker() {
        EventsController.instance.unlockSticker(this);
    }
}

[System.Serializable]
public class DailySeededTieredPrizeMeta
{
    public string tier { get; private set; }

    private int prizeCountToDrop;
    private string prizePool;

    /// <summary>
    /// Reads the tier, the drop count and a space-separated prize pool from arguments 1 to 3.
    /// </summary>
    public DailySeededTieredPrizeMeta(Command theCommand)
    {
        int argNumber = 1;
        tier = theCommand[argNumber++];
        prizeCountToDrop = theCommand.intForArg(argNumber++);
        prizePool = theCommand[argNumber++];
    }

    /// <summary>
    /// Returns an empty list when the pool is null or empty. Otherwise it splits on single spaces,
    /// so doubled spaces yield empty entries, and makes up to prizeCountToDrop draws with PopRandom
    /// from a fresh list. Draws are skipped once that list is empty.
    /// </summary>
    public List<string> dropPrizes()
    {
        List<string> droppedPrizes = new List<string>();
        if (!string.IsNullOrEmpty(prizePool))
        {            
            var rewardPool = new List<string>(prizePool.Split(new char[] { ' ' }));
            for (int i = 0; i < prizeCountToDrop; i++)
            {
                if (rewardPool.Count > 0)
                {
                    droppedPrizes.Add(rewardPool.PopRandom());
                }
            }
        }
        return droppedPrizes;
    }
}
