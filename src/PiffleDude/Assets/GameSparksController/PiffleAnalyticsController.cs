/*
 * Turns game actions into named analytics events for a Unity scene singleton built on
 * AnalyticsController. Each event method resets the shared analyticsDictCache through
 * initialiseAnalyticsDict, fills it with its own fields plus a snapshot of state read from other
 * controller singletons, and hands it to logEvent under a name from the nested Event constants.
 * bootstrap must run first: it calls the base bootstrap, may log an install event, subscribes to
 * NotificationServer notifications and hooks Application.quitting, and OnDestroy undoes these.
 * Pause, resume and quit callbacks log lifecycle events and call flushEvents. Low-value events are
 * counted in nonCriticals and sent together as one batch event.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.SimpleAndroidNotifications.Data;
using Assets.SimpleAndroidNotifications;
using UnityEngine.Purchasing;

public sealed class PiffleAnalyticsController : AnalyticsController
{
    private static PiffleAnalyticsController sharedInstance;
    /// <summary>
    /// Finds the controller lazily with FindObjectOfType and caches it. If none exists, it logs an
    /// error and returns null, so callers must handle a null result. Because Unity's == treats a
    /// destroyed object as null, a destroyed cached instance triggers a fresh search.
    /// </summary>
    public static PiffleAnalyticsController instance
    {
        get
        {
            if (sharedInstance == null)
            {
                sharedInstance = FindObjectOfType<PiffleAnalyticsController>();
                if (sharedInstance == null)
                {
                    MDebug.LogError("[PiffleAnalyticsController] Could not locate an AnalyticsController object. You have to have exactly one PiffleAnalyticsController in the scene.");
                    return null;
                }
            }

            return sharedInstance;
        }
    }

    /// <summary>
    /// The string values, not the constant names, are what logEvent receives, so renaming a
    /// constant is harmless but editing a value changes the event seen downstream; for example,
    /// IAP_SUCCESS is sent as "EVENT_IAP_PURCHASED".
    /// </summary>
    public sealed class Event
    {
        public const string AD_OFFERED = "EVENT_AD_OFFERED";
        public const string AD_OFFER_ACCEPTED = "EVENT_AD_OFFER_ACCEPTED";
        public const string AD_WATCHED = "EVENT_AD_WATCHED";
        public const string AD_STARTED = "EVENT_AD_STARTED";
        public const string AD_FAILED = "EVENT_AD_FAILED";
        public const string POST_AD_ACTION = "EVENT_POST_AD_ACTION";
        public const string STORE_OPENED = "EVENT_STORE_OPENED";
        public const string IAP_CLICKED = "EVENT_IAP_CLICKED";
        public const string IAP_SUCCESS = "EVENT_IAP_PURCHASED";
        public const string IAP_FAIL = "EVENT_IAP_FAIL";
        public const string NOTIFICATIONS_ENABLED = "EVENT_NOTIFICATIONS_ENABLED";
        public const string NOTIFICATIONS_CLICKED = "EVENT_NOTIFICATIONS_CLICKED";
        public const string PUSH_NOTIFICATION_RECEIVED = "EVENT_PUSH_NOTIFICATION_RECEIVED";
        public const string SOCIAL_SHARE = "EVENT_SOCIAL_SHARE";
        public const string ACHIEVEMENT_COMPLETED = "EVENT_ACHIEVEMENT_COMPLETED";
        public const string ACHIEVEMENT_CLAIMED = "EVENT_ACHIEVEMENT_CLAIMED";
        public const string LEVEL_START = "EVENT_LEVEL_START";
        public const string LEVEL_START_SPECIAL = "EVENT_LEVEL_START_SPECIAL";
        public const string LEVEL_CONCLUDE = "EVENT_LEVEL_CONCLUDE";
        public const string LEVEL_CONCLUDE_SPECIAL = "EVENT_LEVEL_CONCLUDE_SPECIAL";
        public const string FIRST_INTERACTION_COMPLETE = "FIRST_INTERACTION_COMPLETE";
        public const string TUTORIAL_STARTED = "EVENT_TUTORIAL_STARTED";
        public const string TUTORIAL_STEP = "EVENT_TUTORIAL_STEP";
        public const string TUTORIAL_COMPLETED = "EVENT_TUTORIAL_COMPLETED";
        public const string CONSUMABLE_ACQUIRED = "EVENT_CONSUMABLE_ACQUIRED";
        public const string CONSUMABLE_SPENT = "EVENT_CONSUMABLE_SPENT";
        public const string POWERUP_ACQUIRED = "EVENT_POWERUP_ACQUIRED";
        public const string POWERUP_USED = "EVENT_POWERUP_USED";
        public const string ITEM_ACQUIRED = "EVENT_ITEM_ACQUIRED";
        public const string ITEM_USED = "EVENT_ITEM_USED";
        public const string CHEST_REWARD = "EVENT_CHEST_REWARD";
        public const string GAME_INSTALL = "EVENT_GAME_INSTALL";
        public const string APP_OPEN = "EVENT_APP_OPEN";
        public const string APP_CLOSED = "EVENT_APP_CLOSED";
        public const string APP_BACKGROUND = "EVENT_APP_BACKGROUND";
        public const string APP_RESUME = "EVENT_APP_RESUME";
        public const string APP_NEEDS_UPDATE = "EVENT_APP_NEEDS_UPDATE";
        public const string APP_NEEDS_UPDATE_PRESSED = "EVENT_APP_NEEDS_UPDATE_PRESSED";
        public const string OUT_OF_HEARTS = "EVENT_OUT_OF_HEARTS";
        public const string CROSS_PROMOTION = "EVENT_CROSS_PROMOTION";
        public const string GROUP_DATA = "EVENT_GROUP_DATA";
        public const string LANGUAGE_UPDATED = "EVENT_LANGUAGE_UPDATED";
        public const string NON_CRITICAL = "EVENT_NONCRITICAL";
        public const string CRAFTING_PATTERN_CREATE = "EVENT_PATTERN_CREATE";
        public const string CRAFTING_PANEL_OPEN = "EVENT_CRAFTING_PANEL_OPEN";
        public const string OPTIONS_BUTTON_OTHERGAMES = "OPTIONS_OTHERGAMES";
        public const string OPTIONS_BUTTON_SUPPORT = "OPTIONS_SUPPORT";
        public const string OPTIONS_BUTTON_PRIVACY = "OPTIONS_PRIVACY";
        public const string OPTIONS_BUTTON_MUSIC = "OPTIONS_MUSIC";
        public const string OPTIONS_BUTTON_SOUND = "OPTIONS_SOUND";
        public const string OPTIONS_BUTTON_CREDITS = "OPTIONS_CREDITS";
        public const string OPTIONS_BUTTON_BATTERY = "OPTIONS_BATTERY";
        public const string OPTIONS_BUTTON_SHAKE = "OPTIONS_SHAKE";
        public const string OPTIONS_BUTTON_CONTROL = "OPTIONS_CONTROL";
        public const string CORRUPT_SAVE = "EVENT_CORRUPT_SAVES";
    }

    /// <summary>
    /// Player-state counter read by logIAPSuccess with a default of 1, so the first recorded
    /// purchase reports purchase_number 1 and stores 2.
    /// </summary>
    private const string PURCHASE_COUNT_KEY = "ALYT_PC";
	/// <summary>
	/// PlayerPrefs counter that only logEventAppOpened increments. Many events report it as
	/// open_count, and a value of zero during bootstrap is what triggers the install event.
	/// </summary>
	private const string OPEN_COUNT_KEY = "ALYT_OC";
    /// <summary>
    /// Read during bootstrap and again on every resume; a non-null value means the app was opened
    /// from a local notification.
    /// </summary>
    private NotificationCallback _notificationCallback;

    /// <summary>
    /// Counts per non-critical event key. Comparison ignores case, so "Shop" and "shop" share one
    /// counter. The initial capacity of 10 matches the batch threshold in logNonCriticalEvent.
    /// </summary>
    private Dictionary<string, int> nonCriticals = new Dictionary<string, int>(10, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// defineActiveTests runs before the base bootstrap, and the install check runs after it.
    /// Because only logEventAppOpened raises the open count, a count of zero means no open has been
    /// recorded yet. If ready() is false at that point, nothing is logged, and the check repeats on
    /// later launches while the count stays zero.
    /// </summary>
    public override void bootstrap(Action complete)
    {
        defineActiveTests();

        base.bootstrap(complete);

        // Log install event if we need to
        if (PlayerPrefs.GetInt(OPEN_COUNT_KEY, 0) == 0)
        {
            logEventGameInstalled();
        }

        // Observers and the notification callback are set up only when analytics are enabled. The
        // quitting hook below is added either way, and ApplicationQuitting checks sendAnalytics
        // itself.
        if (AnalyticsController.sendAnalytics)
        {
            NotificationServer.instance.addObserver(gameObject, "AchievementDidComplete", logEventAchievementCompleted);
            NotificationServer.instance.addObserver(gameObject, "AchievementWasCollected", logEventAchievementClaimed);
            NotificationServer.instance.addObserver(gameObject, "NativeShareDidComplete", logEventSocialShare);
            NotificationServer.instance.addObserver(gameObject, "CorruptSavesFound", logCorruptSavesFound);

            _notificationCallback = Assets.SimpleAndroidNotifications.NotificationManager.GetNotificationCallback();
        }

        Application.quitting += ApplicationQuitting;

        // Runs on every bootstrap, so the compound level ID key is added again each launch while
        // the production flag is set.
        checkForCompoundLevelID();
    }

    /// <summary>
    /// Combines two environment flags into the "analytics use compound levelID" key. Only the
    /// production flag can switch it on. The dev-only flag switches it off unless showDebugButtons
    /// is true. For example, prod true with dev false adds "YES". Prod true, dev true and
    /// showDebugButtons false adds nothing. Prod false never adds the key, whatever the dev flag
    /// says.
    /// </summary>
    public static void checkForCompoundLevelID()
    {
        bool prodAnalytics = EnvironmentController.boolForKey("use compound level ID in analytics", false);
        bool devAnalytics = EnvironmentController.boolForKey("use compound level ID in analytics devbuild only", false);

        // The game only considers a build dev if the "Development Build" box is ticked on the
        // build menu. Our own tooling has a different way of determining what is a dev build, so if this build
        // is not considered one we just treat it as a release build.
        if (devAnalytics && !EnvironmentController.boolForKey("showDebugButtons", false))
        {
            prodAnalytics = false;
        }

        // We can't override the value of the flag in EnvironmentData.txt, so we need to add our own
        if (prodAnalytics)
        {
            // The value comes first and the key second. When prodAnalytics is false, the key keeps
            // whatever value it already had.
            EnvironmentController.addEnvironmentValueForKey("YES", "analytics use compound levelID");
        }
    }

    /// <summary>
    /// Mirrors bootstrap by removing the same four observers and the quitting handler, so callbacks
    /// never reach a destroyed object.
    /// </summary>
    void OnDestroy()
    {
        NotificationServer.instance.removeObserver(gameObject, "AchievementDidComplete");
        NotificationServer.instance.removeObserver(gameObject, "AchievementWasCollected");
        NotificationServer.instance.removeObserver(gameObject, "NativeShareDidComplete");
        NotificationServer.instance.removeObserver(gameObject, "CorruptSavesFound");
        Application.quitting -= ApplicationQuitting;
    }

    private void defineActiveTests()
    {
        // No test defs ATM.
    }

    /// <summary>
    /// On resume with analytics enabled, re-reads the notification callback and logs a click with
    /// its Id when the app was opened from a notification. That step sits in its own try, so a
    /// failure there is logged and does not stop the background or resume event and the flush that
    /// follow.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        try
        {
            if (!paused && AnalyticsController.sendAnalytics)
            {
                _notificationCallback = Assets.SimpleAndroidNotifications.NotificationManager.GetNotificationCallback();
                if (_notificationCallback != null)
                {
                    logEventPlayerClickedNotification(_notificationCallback.Id.ToString());
                }
            }
        }
        catch (Exception e)
        {
            MDebug.LogError(string.Format("[PiffleAnalyticsController] Failed to log clicked notification: {0}", e?.Message));
        }

        if (AnalyticsController.sendAnalytics)
        {
            if (paused)
            {
                // The background event is queued before the non-critical batch, so the single
                // flushEvents call below sends both while the app can still run.
                logEventAppBackground();

                // Send out any non-critical analytics early
                sendNonCriticalEvents();
            }
            else
            {
                logEventAppResume();
            }

            // We want to send as much data as possible here, because we can't pull it from Firebase
            // without seeing the game.
            flushEvents();
        }
    }

    /// <summary>
    /// Handler added to Application.quitting in bootstrap. logEventAppClosed uses null-conditional
    /// reads because other controllers may already be torn down during quit.
    /// </summary>
    void ApplicationQuitting()
    {
        if (AnalyticsController.sendAnalytics)
        {
            logEventAppClosed();

            // We want to send as much data as possible here, because we can't pull it from Firebase
            // without seeing the game.
            flushEvents();
        }
    }

    /// <summary>
    /// Keeps a rolling seven-day count of opens in the "lsdop" state list. The list is stored as
    /// the day of the last save, followed by seven daily counts from oldest to newest. Days that
    /// have passed since that save are dropped from the front, and the kept counts shift toward the
    /// front. Empty days are filled with zero, and today's slot, the last one, gets this open
    /// added. The shifted list is then written back.
    /// </summary>
    private void updateAndCalculateTimesOpenedCount(out int totalLast1Day, out int totalLast7Days)
    {
        // This is a BIT hacky - we want to check every day afresh and CBA to pick apart the logic for
        // this so we just build full queues for 7 days (state machines are pretty pointless since the
        // states are just retrieving these values), then push the new one on and save out.
        // Additionally, we won't record anything for beyond this 7 day window.
        totalLast1Day = 0;
        totalLast7Days = 0;

        GameStateList state = new GameStateList("lsdop");
        Queue<int> pastCounts = new Queue<int> ();
        int today = TimeController.GetDaysSinceEpochInt();

        // The first stored value is the day of the last save, or 0 if nothing is stored. On a
        // fresh install this makes diff 7, so every old slot is discarded.
        int stateLastDay = state.nextInt(0);
        // Capped at 7 because any gap of a week or more leaves no usable history. If today is
        // earlier than the stored day, diff is negative, nothing is skipped, and every slot is
        // kept as on the same day.
        int diff = Mathf.Min(today - stateLastDay, 7);
        // Reads and discards the oldest diff counts. For example, stored day 100 with counts
        // 0,0,1,2,0,3,4 and today 102 gives diff 2, so the first 0 and 0 are skipped.
        for (int i = 0; i < diff; i ++)
        {
            state.nextInt(0);
        }

        // We only care about 7 days
        for (int i = 0; i < 7; ++i)
        {
            int diffState = 0;

            // If the absolutely latest entry is not outside our range.
            if (i < 7 - diff)
            {
                diffState = state.nextInt(0); // We will be returned the last stored value
                // Slot 6 is today. On a same-day open, diff is 0, so the stored count for today is
                // read and increased by one. Counts ending in 4 become ...,5, and totalLast1Day is
                // 5.
                if (i == 6)
                {
                    ++diffState;
                    totalLast1Day = diffState;
                }
                totalLast7Days = totalLast7Days + diffState;
                pastCounts.Enqueue(diffState);
            }
            // If the absolutely latest entry is outside our range, but is the latest item
            else if (i == 6)
            {
                pastCounts.Enqueue(1);
                totalLast7Days = totalLast7Days + 1;
                totalLast1Day = 1;
            }
            else
            {
                // Days inside the window with no opens at all.
                pastCounts.Enqueue(0);
            }
        }

        // Save off
        state.reset();
        state.pushState(today); // First of all, push the day we did this on (START WITH TODAY!)

        for (int i = 0; i < 7; ++i)
        {
            state.pushState(pastCounts.Dequeue());
        }

        state.save();

        return;
    }

    void logEventGameInstalled()
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["app_version"] = EnvironmentController.stringForKey("bundleversion");

        logEvent (Event.GAME_INSTALL, analyticsDictCache, true);
    }

	/// <summary>
	/// Updates the rolling counts and increments the stored open count before building the payload,
	/// so the first open reports open_count 1. The other controller singletons are read directly
	/// here, so they must already exist.
	/// </summary>
	public void logEventAppOpened()
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();

        int timesOpenedLast7Days = 0;
        int timesOpenedLast1Day = 0;
        updateAndCalculateTimesOpenedCount(out timesOpenedLast1Day, out timesOpenedLast7Days);

        int openCount = PlayerPrefs.GetInt(OPEN_COUNT_KEY, 0);
        openCount++;
        PlayerPrefs.SetInt(OPEN_COUNT_KEY, openCount);
        analyticsDictCache["ios_data_is_dodgy"] = isDataDodgy();
        analyticsDictCache["language"] = PlayerPrefs.GetString("MIGHTY_PLAYER_LANGUAGE", string.Empty);
		analyticsDictCache["open_count"] = openCount;
        analyticsDictCache["times_opened_last_7_days"] = timesOpenedLast7Days;
        analyticsDictCache["app_version"] = EnvironmentController.stringForKey("bundleversion");
        // Time since startup is rounded to the nearest half second and capped at 20. For example,
        // 3.3 seconds becomes 6.6, which rounds to 7 and is halved to 3.5. A value of 37 seconds
        // reports 20.
        analyticsDictCache["load_time"] = Mathf.Clamp(Mathf.Round(Time.realtimeSinceStartup * 2f) / 2f, 0, 20);
        analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance.coinCount;
        analyticsDictCache["heart_bal"] = LifeController.instance.livesLeft;
        analyticsDictCache["max_level"] = LevelController.instance.highestLevelCompleted();
        analyticsDictCache["powerups"] = PowerupController.instance.getTotalCurrentPowerupCount();

        logEvent (Event.APP_OPEN, analyticsDictCache, true);
	}

    /// <summary>
    /// Reads controllers with ?., so a missing controller records null for its field instead of
    /// throwing. This matters during quit, when the method is reached from ApplicationQuitting.
    /// </summary>
    public void logEventAppClosed()
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance?.coinCount;
        analyticsDictCache["heart_bal"] = LifeController.instance?.livesLeft;
        analyticsDictCache["max_level"] = LevelController.instance?.highestLevelCompleted();
        analyticsDictCache["powerups"] = PowerupController.instance?.getTotalCurrentPowerupCount();

        logEvent(Event.APP_CLOSED, analyticsDictCache, true);
    }

    /// <summary>
    /// Uses the same null-tolerant state snapshot as the close event, under the APP_NEEDS_UPDATE
    /// name.
    /// </summary>
    public void logEventAppNeedsUpdate()
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance?.coinCount;
        analyticsDictCache["heart_bal"] = LifeController.instance?.livesLeft;
        analyticsDictCache["max_level"] = LevelController.instance?.highestLevelCompleted();
        analyticsDictCache["powerups"] = PowerupController.instance?.getTotalCurrentPowerupCount();

        logEvent(Event.APP_NEEDS_UPDATE, analyticsDictCache, true);
    }

    /// <summary>
    /// Uses the same snapshot as logEventAppNeedsUpdate, sent when the update prompt is pressed.
    /// </summary>
    public void logEventAppNeedsUpdateDidPress()
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance?.coinCount;
        analyticsDictCache["heart_bal"] = LifeController.instance?.livesLeft;
        analyticsDictCache["max_level"] = LevelController.instance?.highestLevelCompleted();
        analyticsDictCache["powerups"] = PowerupController.instance?.getTotalCurrentPowerupCount();

        logEvent(Event.APP_NEEDS_UPDATE_PRESSED, analyticsDictCache, true);
    }

    /// <summary>
    /// Unlike the close event, this reads every controller singleton directly, so each one must
    /// exist when the app is backgrounded.
    /// </summary>
    public void logEventAppBackground()
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance.coinCount;
        analyticsDictCache["heart_bal"] = LifeController.instance.livesLeft;
        analyticsDictCache["max_level"] = LevelController.instance.highestLevelCompleted();
        analyticsDictCache["powerups"] = PowerupController.instance.getTotalCurrentPowerupCount();

        logEvent(Event.APP_BACKGROUND, analyticsDictCache, true);
    }

    /// <summary>
    /// Uses the same direct snapshot as logEventAppBackground and is called from OnApplicationPause
    /// on resume.
    /// </summary>
    public void logEventAppResume()
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance.coinCount;
        analyticsDictCache["heart_bal"] = LifeController.instance.livesLeft;
        analyticsDictCache["max_level"] = LevelController.instance.highestLevelCompleted();
        analyticsDictCache["powerups"] = PowerupController.instance.getTotalCurrentPowerupCount();

        logEvent (Event.APP_RESUME, analyticsDictCache, true);
    }

	/// <summary>
	/// open_count is read here without being incremented; only logEventAppOpened raises it.
	/// </summary>
	public void logEventCrossPromotion(string gameID)
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["game_id"] = gameID;
		analyticsDictCache["open_count"] = PlayerPrefs.GetInt(OPEN_COUNT_KEY, 0);

		logEvent (Event.CROSS_PROMOTION, analyticsDictCache, true);
	}

	public void logEventLanguageUpdated(string language)
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["language"] = language;
		analyticsDictCache["open_count"] = PlayerPrefs.GetInt(OPEN_COUNT_KEY, 0);

		logEvent (Event.LANGUAGE_UPDATED, analyticsDictCache, true);
	}

	/// <summary>
	/// Reports the acquired amount and the resulting balance as passed in, with hardCurrency
	/// telling which currency type was involved.
	/// </summary>
	public void logEventConsumableAcquired(string itemID, int amount, int balance, bool hardCurrency, string source)
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["item_id"] = itemID;
        analyticsDictCache["hard_currency"] = hardCurrency;
        analyticsDictCache["source"] = source;
        analyticsDictCache["amount"] = amount;
        analyticsDictCache["balance"] = balance;

        logEvent(Event.CONSUMABLE_ACQUIRED, analyticsDictCache, true);
	}

	/// <summary>
	/// Copies every pair from groupData into the payload, so each group key becomes its own event
	/// parameter. groupData must not be null.
	/// </summary>
	public void logEventReportPlayerGroups(Dictionary<string, string> groupData)
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();

		List<string> keys = new List<string> (groupData.Keys);
		for (int i = 0; i < keys.Count; i++) 
		{
            analyticsDictCache[keys[i]] = groupData[keys[i]];
		}

		logEvent (Event.GROUP_DATA, analyticsDictCache, true);
	}

	/// <summary>
	/// Records the item under the key "itemID", while the acquired event uses "item_id", so queries
	/// on this event must use this spelling.
	/// </summary>
	public void logEventConsumableSpent(string itemID, int amount, int balance)
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["itemID"] = itemID;
        analyticsDictCache["amount"] = amount;
        analyticsDictCache["balance"] = balance;

        logEvent(Event.CONSUMABLE_SPENT, analyticsDictCache, true);
	}
    
    /// <summary>
    /// item_balance is amountTotal minus amountAcquired, and coin_balance is the current coin count
    /// plus coinCost. For example, a total of 5 after acquiring 2, with 80 coins at a cost of 20,
    /// reports item_balance 3 and coin_balance 100. level_id falls back to "0" when no level is
    /// current.
    /// </summary>
    public void logEventPowerupAcquired(string itemID, int amountAcquired, int amountTotal, int coinCost, string source)
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["source"] = source;
        analyticsDictCache["item_amount"] = amountAcquired;
        analyticsDictCache["item_balance"] = amountTotal - amountAcquired;
        analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance.coinCount + coinCost;
        analyticsDictCache["heart_bal"] = LifeController.instance.livesLeft;
        analyticsDictCache["level_id"] = PlaytimeOverseer.instance.currentLevel()?.compoundLevelID() ?? "0";
        analyticsDictCache["item_id"] = itemID;
        analyticsDictCache["cost"] = coinCost;

        logEvent(Event.POWERUP_ACQUIRED, analyticsDictCache, true);
    }

	/// <summary>
	/// item_balance adds amountUsed back onto amountTotal, so a total of 2 after using 1 reports 3.
	/// pct_objective is rounded to two decimals: 0.4567 becomes 45.67, then 46, then 0.46.
	/// </summary>
	public void logEventPowerupUsed(string itemID, int amountUsed, int amountTotal)
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        float objectivePercent = PlaytimeOverseer.instance.getLevelObjectivePercent();
        objectivePercent = Mathf.Round(objectivePercent * 100f) / 100f;

        analyticsDictCache["item_amount"] = amountUsed;
        analyticsDictCache["item_balance"] = amountTotal + amountUsed;
        analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance.coinCount;
        analyticsDictCache["heart_bal"] = LifeController.instance.livesLeft;
        analyticsDictCache["level_id"] = PlaytimeOverseer.instance.currentLevel()?.compoundLevelID() ?? "0";
        analyticsDictCache["item_id"] = itemID;
        analyticsDictCache["pct_objective"] = objectivePercent;

        logEvent(Event.POWERUP_USED, analyticsDictCache, true);
	}

	/// <summary>
	/// coin_balance subtracts the chest's coin reward from the current count, so 150 coins after a
	/// 50-coin reward reports 100.
	/// </summary>
	public void logEventChestReward(string source, int amountCoins, string otherRewards)
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance.coinCount - amountCoins;
        analyticsDictCache["heart_bal"] = LifeController.instance.livesLeft;
		analyticsDictCache["source"] = source;
		analyticsDictCache["reward_coins"] = amountCoins;
		analyticsDictCache["reward_other"] = otherRewards;

        logEvent(Event.CHEST_REWARD, analyticsDictCache, true);
	}

    /// <summary>
    /// level_id is built from the arguments with LevelMeta.compoundLevelID, not from the current
    /// level.
    /// </summary>
    public void logEventOutOfHearts(int levelNumber, string revision = "", string mapID = "")
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance.coinCount;
        analyticsDictCache["heart_bal"] = LifeController.instance.livesLeft;
        analyticsDictCache["level_id"] = LevelMeta.compoundLevelID(levelNumber, revision, mapID);
        analyticsDictCache["max_level"] = LevelController.instance.highestLevelCompleted();
        analyticsDictCache["powerups"] = PowerupController.instance.getTotalCurrentPowerupCount();

        logEvent(Event.OUT_OF_HEARTS, analyticsDictCache, true);
    }

    /// <summary>
    /// level_complete is true only when the level has been completed more than once, because the
    /// comparison is &gt; 1.
    /// </summary>
    public void logEventLevelStart(int levelNumber, string revision = "", string mapID = "")
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["aim_style"] = DragInput.UseForwardControlStyle;
        analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance.coinCount;
        analyticsDictCache["heart_bal"] = LifeController.instance.livesLeft;
        analyticsDictCache["level_complete"] = LevelController.instance.timesLevelHasBeenCompleted(levelNumber, revision, mapID) > 1;
        analyticsDictCache["level_id"] = LevelMeta.compoundLevelID(levelNumber, revision, mapID);
        analyticsDictCache["win_streak"] = PlaytimeOverseer.instance.winStreak;

        logEvent(Event.LEVEL_START, analyticsDictCache, true);
	}

    /// <summary>
    /// Sent under the TUTORIAL_STEP event name. The step and onboarding IDs default to empty
    /// strings.
    /// </summary>
    public void logEventOnboardingStep(int stepNumber, string stepID = "", string onboardingID = "")
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["step_number"] = stepNumber;
        analyticsDictCache["step_id"] = stepID;
        analyticsDictCache["onboarding_id"] = onboardingID;

        logEvent(Event.TUTORIAL_STEP, analyticsDictCache, true);
    }

    /// <summary>
    /// Takes a plain string level ID in place of a level number, and leaves out the level_complete
    /// flag that logEventLevelStart sends.
    /// </summary>
    public void logEventSpecialLevelStart(string levelID)
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["aim_style"] = DragInput.UseForwardControlStyle;
        analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance.coinCount;
        analyticsDictCache["heart_bal"] = LifeController.instance.livesLeft;
        analyticsDictCache["level_id"] = levelID;
        analyticsDictCache["win_streak"] = PlaytimeOverseer.instance.winStreak;

        logEvent(Event.LEVEL_START_SPECIAL, analyticsDictCache, true);
    }


	/// <summary>
	/// The base fields are always sent. time_in_level and inventory are added only when
	/// shouldSendExtendedEndOfLevelAnalytics allows it.
	/// </summary>
	public void logEventLevelConclude(int levelNumber, string result,  int score, int stars, string revision = "", string mapID = "")
	{
        if (!ready())
        {
            return;
        }

		initialiseAnalyticsDict ();
        analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance.coinCount;
		analyticsDictCache["continues_used"] = PlaytimeOverseer.instance.continuesUsedThisLevel;
        analyticsDictCache["heart_bal"] = LifeController.instance.livesLeft;
        analyticsDictCache["level_complete"] = LevelController.instance.timesLevelHasBeenCompleted(levelNumber, revision, mapID) > 1;
        analyticsDictCache["level_id"] = LevelMeta.compoundLevelID(levelNumber, revision, mapID);
		analyticsDictCache["powerups_used"] = PowerupController.instance.powerupsUsedThisLevel;
		analyticsDictCache["result"] = result;
		analyticsDictCache["score"] = score;
		analyticsDictCache["stars"] = stars;
		analyticsDictCache["win_streak"] = PlaytimeOverseer.instance.winStreak;

        if (shouldSendExtendedEndOfLevelAnalytics())
        {
            // How long they spent on the level, rounded to 10 minute steps
            analyticsDictCache["time_in_level"] = roundTime(TimeController.instance.elapsedLevelSeconds(), 600);
            analyticsDictCache["inventory"] = fullInventorySummary();
        }

        logEvent(Event.LEVEL_CONCLUDE, analyticsDictCache, true);
	}

    /// <summary>
    /// Debug builds never send the extended fields. Other builds send them only when the
    /// environment flag is set, and the flag defaults to false.
    /// </summary>
    private bool shouldSendExtendedEndOfLevelAnalytics()
    {
        // don't want data from devbuilds or internal builds
        if (UnityEngine.Debug.isDebugBuild)
            return false;
        
        return EnvironmentController.boolForKey("send extended end of level analytics", false);
    }

    /// <summary>
    /// Joins the powerup summary and the crafting summary with a comma, in that order.
    /// </summary>
    public string fullInventorySummary()
    {
        return PowerupController.inventorySummaryAbbreviated() + "," + CraftingController.inventorySummaryAbbreviated();
    }

    /// <summary>
    /// Unlike logEventLevelConclude, this omits stars, level_complete and the extended fields.
    /// </summary>
    public void logEventSpecialLevelConclude(string levelID, string result,  int score)
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance.coinCount;
        analyticsDictCache["continues_used"] = PlaytimeOverseer.instance.continuesUsedThisLevel;
        analyticsDictCache["heart_bal"] = LifeController.instance.livesLeft;
        analyticsDictCache["level_id"] = levelID;
        analyticsDictCache["powerups_used"] = PowerupController.instance.powerupsUsedThisLevel;
        analyticsDictCache["result"] = result;
        analyticsDictCache["score"] = score;
        analyticsDictCache["win_streak"] = PlaytimeOverseer.instance.winStreak;

        logEvent(Event.LEVEL_CONCLUDE_SPECIAL, analyticsDictCache, true);
    }

	/// <summary>
	/// Registered in bootstrap as the handler for the NativeShareDidComplete notification.
	/// </summary>
	public void logEventSocialShare()
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
		analyticsDictCache["open_count"] = PlayerPrefs.GetInt(OPEN_COUNT_KEY, 0);

		logEvent (Event.SOCIAL_SHARE, analyticsDictCache, true);
	}

	/// <summary>
	/// Sends only the fields that initialiseAnalyticsDict sets up.
	/// </summary>
	public void logEventFirstInteractionComplete()
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();

		logEvent (Event.FIRST_INTERACTION_COMPLETE, analyticsDictCache, true);
	}

	public void logEventTutorialStart(string tutorialID)
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["tutorial_id"] = tutorialID;
		analyticsDictCache["open_count"] = PlayerPrefs.GetInt(OPEN_COUNT_KEY, 0);

		logEvent (Event.TUTORIAL_STARTED, analyticsDictCache, true);
	}

	/// <summary>
	/// The payload has the same shape as logEventTutorialStart: the tutorial ID and the open count.
	/// </summary>
	public void logEventTutorialComplete(string tutorialID, float seconds)
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["tutorial_id"] = tutorialID;
		analyticsDictCache["open_count"] = PlayerPrefs.GetInt(OPEN_COUNT_KEY, 0);

		logEvent (Event.TUTORIAL_COMPLETED, analyticsDictCache, true);
	}

	public void logEventIAPClicked(string itemID)
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["item_id"] = itemID;

        logEvent(Event.IAP_CLICKED, analyticsDictCache, true);
	}

	/// <summary>
	/// The null check comes before ready(), so a null product logs an error even when analytics are
	/// not ready. A non-empty itemIdOverride replaces the product's definition id.
	/// </summary>
	public void logIAPFail(Product purchasedItem, string reason, string itemIdOverride = null)
	{
	    if (purchasedItem == null)
	    {
            MDebug.LogError("[PiffleAnalyticsController] Tried to log an IAP Fail event with a null purchasedItem");
	        return;
	    }

        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
	    analyticsDictCache["item_id"] = string.IsNullOrEmpty(itemIdOverride) ? purchasedItem.definition.id : itemIdOverride;
	    analyticsDictCache["reason"] = reason;

        if (purchasedItem != null)
	    {
	        analyticsDictCache["localized_price"] = purchasedItem.metadata.localizedPrice;
	        analyticsDictCache["iso_currency_code"] = purchasedItem.metadata.isoCurrencyCode;
	    }
        
        logEvent(Event.IAP_FAIL, analyticsDictCache, true);
	}

	/// <summary>
	/// Builds a purchase payload that varies by marketplace. Any exception during the build is
	/// caught and logged, and in that case the purchase counter is not advanced and no event is
	/// sent.
	/// </summary>
	public void logIAPSuccess(Product purchasedItem, string itemIdOverride = null)
	{
        if (purchasedItem == null)
	    {
	        MDebug.LogError("[PiffleAnalyticsController] Tried to log an IAP Success event with a null purchasedItem");
	        return;
	    }

        try
        {
            if (!ready())
            {
                return;
            }

            initialiseAnalyticsDict();
            // The default of 1 means a player with no stored count reports purchase 1.
            int purchaseCount = GameStateController.playerIntForKey(PURCHASE_COUNT_KEY, 1);
            analyticsDictCache["transaction_id"] = purchasedItem.transactionID;
            analyticsDictCache["iap_id_string"] = string.IsNullOrEmpty(itemIdOverride) ? purchasedItem.definition.id : itemIdOverride;
            analyticsDictCache["purchase_number"] = purchaseCount;
            analyticsDictCache["localized_price"] = purchasedItem.metadata.localizedPrice;
            analyticsDictCache["iso_currency_code"] = purchasedItem.metadata.isoCurrencyCode;
            analyticsDictCache["marketplace"] = EnvironmentController.stringForKey("marketplaceForLinking");

            // On Google, the receipt is JSON whose "Payload" field is itself a JSON string holding
            // "json" and "signature". Those two values are sent, or empty strings when the
            // structure is not found.
            if (EnvironmentController.stringForKey("marketplaceForLinking") == "google")
            {
                // Get the true google data.
                Dictionary<string, object> outerDict = GenericsJSONParser.JsonDecode(purchasedItem.receipt) as Dictionary<string, object>;

                // Only make the biz logic less dense on the android side.
                if (outerDict.ContainsKey("Payload"))
                {
                    Dictionary<string, object> payloadDict = GenericsJSONParser.JsonDecode(outerDict["Payload"].ToString()) as Dictionary<string, object>;
                    if (payloadDict.ContainsKey("json") && payloadDict.ContainsKey("signature"))
                    { 
                        analyticsDictCache["receipt"] = payloadDict["json"].ToString();
                        analyticsDictCache["signature"] = payloadDict["signature"].ToString();
                    } 
                    else // something's gone horribly wrong here.
                    {
                        analyticsDictCache["receipt"] = ""; 
                        analyticsDictCache["signature"] = ""; 
                    }
                }
                else { // most likely running in editor.
                    analyticsDictCache["receipt"] = ""; 
                    analyticsDictCache["signature"] = ""; 
                }
            } 
            else
            {
                // Other marketplaces send the raw receipt with an empty signature.
                analyticsDictCache["receipt"] = purchasedItem.receipt;
                analyticsDictCache["signature"] = string.Empty;
            }
	        // Looks up the economy item by the same ID reported as iap_id_string. If no item
	        // matches, iap_id_int becomes -1 below.
	        EconomyItem item = EconomyController.instance.economyItemWithID(string.IsNullOrEmpty(itemIdOverride) ? purchasedItem.definition.id : itemIdOverride);

            LevelMeta currentLevel = PlaytimeOverseer.instance.currentLevel();
            // Reports the current level number only while a level is in progress. Otherwise it
            // uses 0 and an empty map ID, so purchases made outside play share one level_id.
            int currentLevelNumber = (currentLevel != null && !PlaytimeOverseer.instance.levelIsComplete) ? currentLevel.levelNumber : 0;
            string mapId = currentLevel != null && currentLevelNumber != 0 ? currentLevel.mapId : string.Empty;

            analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance.coinCount;
            analyticsDictCache["heart_bal"] = LifeController.instance.livesLeft;
	        analyticsDictCache["level_id"] = LevelMeta.compoundLevelID(currentLevelNumber, string.Empty, mapId);
	        analyticsDictCache["max_level"] = LevelController.instance.highestLevelCompleted();
	        analyticsDictCache["iap_id_int"] = item != null ? item.itemIDint : -1;

	        // The counter is saved only after the payload is built, so an exception earlier in the
	        // method leaves the stored count unchanged.
	        purchaseCount++;
	        GameStateController.setPlayerIntForKey(PURCHASE_COUNT_KEY, purchaseCount);

            logEvent(Event.IAP_SUCCESS, analyticsDictCache, true);
        }
        catch (Exception e)
        {
            MDebug.LogError(string.Format("[PiffleAnalyticsController] Failed to log purchase event: {0}", e?.Message));
        }
    }

	/// <summary>
	/// Sends the standard balance snapshot and reads each controller singleton directly.
	/// </summary>
	public void logEventStoreOpened()
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance.coinCount;
        analyticsDictCache["heart_bal"] = LifeController.instance.livesLeft;
        analyticsDictCache["max_level"] = LevelController.instance.highestLevelCompleted();
        analyticsDictCache["powerups"] = PowerupController.instance.getTotalCurrentPowerupCount();

        logEvent(Event.STORE_OPENED, analyticsDictCache, true);
	}

    /// <summary>
    /// rewarded is sent as the integer 1 or 0 rather than a bool, matching the other ad events.
    /// </summary>
    public void logEventAdFailed(bool rewarded, string placementName, string reason)
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["placement_name"] = placementName;
        analyticsDictCache["rewarded"] = rewarded ? 1 : 0;
        analyticsDictCache["reason"] = reason;

        logEvent(Event.AD_FAILED, analyticsDictCache, true);
    }

    public void logEventAdCompleted(bool rewarded, string placementName)
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["placement_name"] = placementName;
        analyticsDictCache["rewarded"] = rewarded ? 1 : 0;

        logEvent(Event.AD_WATCHED, analyticsDictCache, true);
    }

    public void logEventPostAdAction(bool rewarded, string placementName)
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["placement_name"] = placementName;
        analyticsDictCache["rewarded"] = rewarded ? 1 : 0;

        logEvent(Event.POST_AD_ACTION, analyticsDictCache, true);
    }

    public void logEventAdOffered(bool rewarded, string placementName)
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["placement_name"] = placementName;
        analyticsDictCache["rewarded"] = rewarded ? 1 : 0;

        logEvent(Event.AD_OFFERED, analyticsDictCache, true);
    }

    /// <summary>
    /// Unlike the other ad events, this sends only the placement name, with no rewarded flag.
    /// </summary>
    public void logEventAdOfferAccepted(string placementName)
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["placement_name"] = placementName;

        logEvent(Event.AD_OFFER_ACCEPTED, analyticsDictCache, true);
    }

    public void logEventAdStarted(bool rewarded, string placementName)
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["placement_name"] = placementName;
        analyticsDictCache["rewarded"] = rewarded ? 1 : 0;

        logEvent(Event.AD_STARTED, analyticsDictCache, true);
    }

    public void logEventPlayerEnabledNotifications()
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();

        // So that we can ensure the right level of Expectation for these stats, we need to provide
        // some context which is player specific.
        analyticsDictCache["open_count"] = PlayerPrefs.GetInt(OPEN_COUNT_KEY, 0);

        logEvent(Event.NOTIFICATIONS_ENABLED, analyticsDictCache, true);
    }

    /// <summary>
    /// Called from OnApplicationPause with the notification Id converted to a string.
    /// </summary>
    public void logEventPlayerClickedNotification(string id)
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["notification_id"] = id;

        // So that we can ensure the right level of Expectation for these stats, we need to provide
        // some context which is player specific.
        analyticsDictCache["open_count"] = PlayerPrefs.GetInt(OPEN_COUNT_KEY, 0);

        logEvent(Event.NOTIFICATIONS_CLICKED, analyticsDictCache, true);
    }

    /// <summary>
    /// The campaign ID is sent under the key "pushCampaign_id".
    /// </summary>
    public void logEventPushNotificationReceived(string pushCampaignId, bool wasOpenedFromSystemTray)
    {
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["pushCampaign_id"] = pushCampaignId;
        analyticsDictCache["was_opened_from_os_tray"] = wasOpenedFromSystemTray;
        analyticsDictCache["max_level"] = LevelController.instance.highestLevelCompleted();

        logEvent(Event.PUSH_NOTIFICATION_RECEIVED, analyticsDictCache, true);
    }

	/// <summary>
	/// The dictionary is reset before the null check, so a null note leaves it reset and sends
	/// nothing. A note that is not an AchievementHandler throws an InvalidCastException, which is
	/// caught and logged without sending.
	/// </summary>
	public void logEventAchievementCompleted(object note)
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();

		if (note == null) return;

        try
        {
            AchievementHandler achievement = (AchievementHandler)note;
            analyticsDictCache["max_level"] = LevelController.instance.highestLevelCompleted();
            analyticsDictCache["powerups"] = PowerupController.instance.getTotalCurrentPowerupCount();
            analyticsDictCache["achievement_id"] = achievement.achievementID();
            analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance.coinCount;
            analyticsDictCache["heart_bal"] = LifeController.instance.livesLeft;
            analyticsDictCache["level_id"] = PlaytimeOverseer.instance.currentLevel()?.compoundLevelID() ?? "0";
            logEvent(Event.ACHIEVEMENT_COMPLETED, analyticsDictCache, true);
        }
        catch (Exception e)
        {
            MDebug.LogError(string.Format("[PiffleAnalyticsController] Failed to log achievement completed: {0}", e?.Message));
        }
    }

	/// <summary>
	/// Expects a reward string in the form kind:amount. "coins:50" gives coins 50, reduces
	/// coin_balance by 50, and leaves reward_other empty. "gems:3" gives coins 0 and reward_other
	/// "gems:3". A bare "coins" with no colon throws an index error, which is caught and logged.
	/// </summary>
	public void logEventAchievementClaimed(object note)
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        if (note == null) return;

        try
        {
            AchievementHandler achievement = (AchievementHandler)note;
            string reward = achievement.reward();
            string[] chunks = reward.Split(':');
            int coins = chunks[0] == "coins" ? chunks[1].parseInt(0) : 0;

            analyticsDictCache["max_level"] = LevelController.instance.highestLevelCompleted();
            analyticsDictCache["powerups"] = PowerupController.instance.getTotalCurrentPowerupCount();
            analyticsDictCache["achievement_id"] = achievement.achievementID();
            analyticsDictCache["coin_balance"] = coins != 0 ? PlaytimeOverseer.instance.coinCount - coins : PlaytimeOverseer.instance.coinCount;
            analyticsDictCache["heart_bal"] = LifeController.instance.livesLeft;
            analyticsDictCache["reward_coins"] = coins;
            analyticsDictCache["reward_other"] = reward.Replace("coins:" + coins, string.Empty);

            logEvent(Event.ACHIEVEMENT_CLAIMED, analyticsDictCache, true);
        }
        catch (Exception e)
        {
            MDebug.LogError(string.Format("[PiffleAnalyticsController] Failed to log achievement collected: {0}", e?.Message));
        }
    }

    /// <summary>
    /// The note is unboxed to int. A null or non-int note throws, and the exception is caught and
    /// logged without sending.
    /// </summary>
    public void logCorruptSavesFound(object note)
    {
        if (!ready())
        {
            return;
        }
        
        initialiseAnalyticsDict();
        
        
        try
        {
            analyticsDictCache["corrupt_saves_found"] = (int)note;
            analyticsDictCache["open_count"] = PlayerPrefs.GetInt(OPEN_COUNT_KEY, 0);
            logEvent(Event.CORRUPT_SAVE, analyticsDictCache, true);
        }
        catch (Exception e)
        {
            MDebug.LogError(string.Format("[PiffleAnalyticsController] Failed to log corrupt saves: {0}", e?.Message));
        }
    }

	/// <summary>
	/// Uses the same formulas as logEventPowerupAcquired: item_balance is amountTotal minus
	/// amountAcquired, and coin_balance is the current coin count plus coinCost.
	/// </summary>
	public void logEventItemAcquired(string itemID, int amountAcquired, int amountTotal, int coinCost, string source)
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["source"] = source;
        analyticsDictCache["item_amount"] = amountAcquired;
        analyticsDictCache["item_balance"] = amountTotal - amountAcquired;
        analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance.coinCount + coinCost;
        analyticsDictCache["heart_bal"] = LifeController.instance.livesLeft;
        analyticsDictCache["level_id"] = PlaytimeOverseer.instance.currentLevel()?.compoundLevelID() ?? "0";
        analyticsDictCache["item_id"] = itemID;
        analyticsDictCache["cost"] = coinCost;

        logEvent(Event.ITEM_ACQUIRED, analyticsDictCache, true);
	}

	/// <summary>
	/// Like logEventPowerupUsed, item_balance adds amountUsed back onto amountTotal, but no
	/// objective percentage is sent.
	/// </summary>
	public void logEventItemUsed(string itemID, int amountUsed, int amountTotal)
	{
        if (!ready())
        {
            return;
        }

        initialiseAnalyticsDict();
        analyticsDictCache["item_amount"] = amountUsed;
        analyticsDictCache["item_balance"] = amountTotal + amountUsed;
        analyticsDictCache["coin_balance"] = PlaytimeOverseer.instance.coinCount;
        analyticsDictCache["heart_bal"] = LifeController.instance.livesLeft;
        analyticsDictCache["level_id"] = PlaytimeOverseer.instance.currentLevel()?.compoundLevelID() ?? "0";
        analyticsDictCache["item_id"] = itemID;

        logEvent(Event.ITEM_USED, analyticsDictCache, true);
	}

	/// <summary>
	/// Joins the two parts as "eventID|context", so ("shop","coins") is counted as "shop|coins".
	/// Each distinct context gets its own counter.
	/// </summary>
	public void logNonCriticalEvent(string eventID, string context)
	{
		logNonCriticalEvent (string.Format ("{0}|{1}", eventID, context));
	}

    /// <summary>
    /// The batch is sent when there are ten distinct keys, not ten calls. Repeating one of nine
    /// existing keys only raises its count, while a tenth new key triggers the send. When ready()
    /// is false, the call is dropped without being counted.
    /// </summary>
    public void logNonCriticalEvent(string eventID)
    {
        if (!ready())
        {
            return;
        }

	    if (nonCriticals.ContainsKey(eventID))
	    {
	        nonCriticals[eventID]++;
	    }
	    else
	    {
	        nonCriticals[eventID] = 1;
	    }

		if (nonCriticals.Count >= 10)
		{
			sendNonCriticalEvents();
		}
    }

	/// <summary>
	/// Each key becomes an event parameter whose value is its count. The counts are cleared only
	/// after logEvent, so when ready() is false or the dictionary is empty, nothing is sent and
	/// nothing is lost.
	/// </summary>
	public void sendNonCriticalEvents()
	{
        if (!ready())
        {
            return;
        }

		if (nonCriticals.Count == 0) return;

        initialiseAnalyticsDict();
	    foreach (string k in nonCriticals.Keys)
	    {
	        analyticsDictCache[k] = nonCriticals[k];
	    }

        logEvent (Event.NON_CRITICAL, analyticsDictCache, true);
		nonCriticals.Clear();
	}
}
