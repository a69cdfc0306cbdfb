/*
 * Keeps the game's clocks. Once bootstrapDidComplete has loaded the saved totals, LateUpdate adds
 * each frame's delta to the game, real, session and level totals and advances every registered
 * MTimer. Registered ISequenceable items are handed the current whole-second tick in a
 * round-robin, so each one is refreshed about every five seconds. Time stamps and totals are saved
 * every 15 seconds after the first save and on pause. On return from pause, the time away is
 * checked against the saved stamps and, if plausible, replayed through timers and sequences in
 * growing steps. Static helpers read the cloud clock to gate cooldowns, daily gifts, daily
 * challenges and day numbers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;

public sealed class TimeController : BootableMonoBehaviour
{
    #region Member Vars

    /// <summary>
    /// Cached singleton, set by Awake or found lazily by the instance getter.
    /// </summary>
    private static TimeController sharedInstance = null;
    /// <summary>
    /// Seconds. Game time grows with every incrementAllTimers or incrementAllSimulationTimers call,
    /// including calls from outside LateUpdate. Real time grows only in LateUpdate and during away
    /// replay. Session time is zeroed when a single away step exceeds 120 seconds, and level time
    /// runs only between LevelDidReset and LevelDidEnd.
    /// </summary>
    public double totalElapsedGameTime;
    public double totalElapsedRealTime;
    public double totalElapsedSessionTime;
    public double totalElapsedLevelTime;

    /// <summary>
    /// Storage keys: saved game seconds, saved real seconds, the last stamp taken while cloud time
    /// was ready, and the last stamp taken at all.
    /// </summary>
    private const string elapsedKey = "tce";
    private const string elapsedRealKey = "tcre";
    private const string lkgTimeStampkey = "tclkg";
    private const string timestampKey = "ts1";

    private bool isTimingLevel;
    /// <summary>
    /// Stays false until bootstrapDidComplete, so LateUpdate counts nothing before the saved totals
    /// are loaded.
    /// </summary>
    private bool doIncrement = false;

    private List<MTimer> allTimers = new List<MTimer>(8);
    private List<ISequenceable> allSequencedItems = new List<ISequenceable>(8);
    /// <summary>
    /// While true, newly registered timers and sequences are also queued for simulation.
    /// startAwaySimulation ends by emptying the queues and clearing this flag; after that, a new
    /// sequence gets its tick immediately.
    /// </summary>
    private bool needsSimulation = true;
    private List<MTimer> timersToSimulate = new List<MTimer>(8);
    private List<ISequenceable> sequencesToSimulate = new List<ISequenceable>(8);
    public float smallestSimTimeIncrement = 30.0f;
    private int sequenceIndex = 0;
    /// <summary>
    /// Makes clearLists run only once, on the first registration, so both lists are emptied before
    /// their first item is added.
    /// </summary>
    private bool firstTime = true;

    private DateTime now;
    /// <summary>
    /// The first save happens after 45 seconds; later saves come every 15 seconds.
    /// </summary>
    private float timestampCountdown = 15.0f * 3.0f;
    /// <summary>
    /// Countdown to the next round-robin sequence step; it starts at one second.
    /// </summary>
    private float sequenceCountdown = 1.0f;
    private TimeSpan timeAway = new TimeSpan(0, 0, 0);

    /// <summary>
    /// Logs and returns null when no TimeController exists in the scene. Static helpers that
    /// dereference it then throw a NullReferenceException.
    /// </summary>
    public static TimeController instance
    {
        get
        {
            if (sharedInstance == null)
            {
                sharedInstance = FindObjectOfType<TimeController>();
                if (sharedInstance == null)
                {
                    MDebug.LogError("[TimeController] Could not locate a TimeController " +
                                       "object. You have to have exactly one TimeController in the scene.");
                    return null;
                }
            }

            return sharedInstance;
        }
    }

    #endregion

    #region Mono Methods

    /// <summary>
    /// Keeps whichever instance wakes first; a later instance does not replace the cached
    /// reference.
    /// </summary>
    private void Awake()
    {
        if (sharedInstance == null)
        {
            sharedInstance = this;
        }
    }

    #endregion

    #region Lifecycle Methods

    private void clearLists()
    {
        if (!firstTime)
        {
            return;
        }

        firstTime = false;
        allSequencedItems.Clear();
        allTimers.Clear();
    }

    public override void bootstrap(Action complete)
    {
        // we need to be completed and available immediately.
        this.needsCompletion = true;

        complete();
    }

    /// <summary>
    /// Missing saved totals read as zero. Session and level time always start at zero. The two
    /// observers switch level timing on and off, and completion runs on the next frame.
    /// </summary>
    public override void bootstrapDidComplete(Action completion)
    {
        doIncrement = true;
        this.totalElapsedGameTime = GameStateController.playerDoubleForKey(elapsedKey, 0.0f);
        this.totalElapsedRealTime = GameStateController.playerDoubleForKey(elapsedRealKey, 0.0f);
        this.totalElapsedSessionTime = 0.0f;
        this.totalElapsedLevelTime = 0.0f;

        this.isTimingLevel = false;
        NotificationServer.instance.addObserver(this.gameObject, "LevelDidReset", delegate()
        {
            this.isTimingLevel = true;
        });
        NotificationServer.instance.addObserver(this.gameObject, "LevelDidEnd", delegate()
        {
            this.isTimingLevel = false;
        });

        AnimationHelper.playOnNextFrame(this, completion);
    }

    /// <summary>
    /// Removes the two level observers added in bootstrapDidComplete.
    /// </summary>
    private void OnDestroy()
    {
        NotificationServer.instance.removeObserver(this.gameObject, "LevelDidReset");
        NotificationServer.instance.removeObserver(this.gameObject, "LevelDidEnd");
    }

    /// <summary>
    /// Adds an item only once; duplicates are ignored. Before the first away simulation, the item
    /// is only queued for simulation. Afterwards, it receives its current tick at once.
    /// </summary>
    public static void registerSequence(ISequenceable theItem)
    {
        if (instance.firstTime)
        {
            instance.clearLists();
        }

        if (!instance.allSequencedItems.Contains(theItem))
        {
            instance.allSequencedItems.Add(theItem);

            if (instance.needsSimulation)
            {
                instance.sequencesToSimulate.Add(theItem);
            }
            else
            {
                instance.sequenceItem(theItem);
            }
        }
    }

    /// <summary>
    /// Removing an item shifts later items down one slot. The wrap in sequenceNextItem keeps the
    /// round-robin index in range.
    /// </summary>
    public static void deregisterSequence(ISequenceable theItem)
    {
        instance.allSequencedItems.Remove(theItem);
    }

    /// <summary>
    /// Registers the timer only once but always marks it active, so starting an already registered
    /// timer just reactivates it.
    /// </summary>
    public static void startTimer(MTimer theTimer)
    {
        if (instance.firstTime)
        {
            instance.clearLists();
        }

        if (!instance.allTimers.Contains(theTimer))
        {
            instance.allTimers.Add(theTimer);

            if (instance.needsSimulation)
            {
                instance.timersToSimulate.Add(theTimer);
            }
        }

        theTimer.timerIsActive = true;
    }

    /// <summary>
    /// Passing false empties both simulation queues before clearing the flag. Passing true re-arms
    /// queuing for new registrations without touching anything already queued.
    /// </summary>
    public void resetSimulationMarker(bool needToSimulate = true)
    {
        if (!needToSimulate)
        {
            timersToSimulate.Clear();
            sequencesToSimulate.Clear();
        }

        this.needsSimulation = needToSimulate;
    }

    #endregion

    #region Time Events API

    /// <summary>
    /// Random.Range with int arguments excludes the maximum, so the defaults pick an hour from 11
    /// through 16 on tomorrow's local date.
    /// </summary>
    public static DateTime notificationTimeTomorrow(int minTimeRange = 11, int maxTimeRange = 17)
    {
        var timeOfDay = Random.Range(minTimeRange, maxTimeRange);
        DateTime notificationTime = DateTime.Today.AddDays(1).AddHours(timeOfDay);
        return notificationTime;
    }

    public static void didDropRareLoot()
    {
        DateTime now = TimeController.timeNow();
        GameStateController.setPlayerDateTimeForKey("tcrarelastdrop", now);
    }

    /// <summary>
    /// With no stored drop, the last drop is DateTime.MinValue, so the elapsed minutes are huge and
    /// a drop is allowed. An interval of 0 allows a drop every time.
    /// </summary>
    public static bool shouldDropRareLoot()
    {
        MDebug.LogGreen("SHOULD drop?");
        DateTime lastDrop = GameStateController.playerDateTimeForKey("tcrarelastdrop", DateTime.MinValue);
        DateTime now = TimeController.timeNow();

        TimeSpan elapsed = now - lastDrop;

        int minimumToDrop = EnvironmentController.intForKey("raredrop minutes interval", 0);

        if (elapsed.TotalMinutes >= minimumToDrop)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the same rule as shouldDropRareLoot, with its own stored key and configured interval.
    /// </summary>
    public static bool shouldShowCrossPromo()
    {
        DateTime lastShown = GameStateController.playerDateTimeForKey("tcpromolastshown", DateTime.MinValue);
        DateTime now = TimeController.timeNow();

        TimeSpan elapsed = now - lastShown;

        int minimumToShow = EnvironmentController.intForKey("cross promo minutes interval", 0);

        if (elapsed.TotalMinutes >= minimumToShow)
        {
            return true;
        }

        return false;
    }

    public static void didShowCrossPromo()
    {
        DateTime now = TimeController.timeNow();
        GameStateController.setPlayerDateTimeForKey("tcpromolastshown", now);
    }

    /// <summary>
    /// Stores the scale as a string environment value. setTimeToNormal reads it back and falls back
    /// to 1 when it is absent.
    /// </summary>
    public static void setNormalTimeScale(float scale)
    {
        EnvironmentController.addEnvironmentValueForKey(scale.ToString(), "normal time scale");
    }

    public static void setTimeToNormal()
    {
        Time.timeScale = EnvironmentController.floatForKey("normal time scale", 1.0f);
    }

    public static void fastForwardTime()
    {
        Time.timeScale = EnvironmentController.floatForKey("impatient button time scale", 4f);
    }

    /// <summary>
    /// Compares floats exactly against the same configured value that fastForwardTime assigns.
    /// </summary>
    public static bool isFastForwardActive()
    {
        return Time.timeScale == EnvironmentController.floatForKey("impatient button time scale", 4f);
    }

    #region FreeGift

    /// <summary>
    /// Records both a timestamp and a year*10000+month*100+day number. The suffix lets several
    /// gifts keep separate records.
    /// </summary>
    public static void didRewardFreeGift(string suffix = "")
    {
        DateTime now = TimeController.timeNow();
        GameStateController.setPlayerDateTimeForKey("tcgiftlastdrop" + suffix, now);

        int today = TimeController.GetTodayInt();
        GameStateController.setPlayerIntForKey("tcgiftlastdrop_int" + suffix, today);
    }

    /// <summary>
    /// A gift is due only when cloud time is ready, gifts are enabled, and the stored day number is
    /// lower than today's. The default of 0 means a gift that was never given is due. Day numbers
    /// compare correctly across month and year ends.
    /// </summary>
    public static bool shouldRewardFreeGift(string suffix = "")
    {
        if (!timeIsOnline())
        {
            return false;
        }

        bool freeGiftEnabled = FreeGiftPanel.freeGiftEnabled();

        if (!freeGiftEnabled)
        {
            return false;
        }

        int lastDrop = GameStateController.playerIntForKey("tcgiftlastdrop_int" + suffix, 0);
        int today = TimeController.GetTodayInt();

        if (lastDrop < today)
        {
            return true;
        }

        return false;
    }

    #endregion

    /// <summary>
    /// The target is 12:00 local time on the next calendar day, so the result ranges from just over
    /// 12 hours (just before midnight) up to 36 hours (exactly at midnight).
    /// </summary>
    public static TimeSpan timeUntilLocalMiddayTomorrow()
    {
        // need local time
        DateTime localNow = TimeController.timeNow().ToLocalTime();

        // get tomorrow's midnight
        DateTime tomorrow = localNow.AddDays(1).Date;

        // find local midday
        DateTime localMidDay = tomorrow.AddHours(12);

        // return the difference in ticks
        return localMidDay - localNow;
    }

    /// <summary>
    /// The result is greater than zero and at most 24 hours; exactly at midnight it is a full day.
    /// </summary>
    public static TimeSpan timeUntilMidnight()
    {
        // need local time
        DateTime localNow = TimeController.timeNow().ToLocalTime();

        // get tomorrow's midnight
        DateTime tomorrow = localNow.AddDays(1).Date;

        // return the difference in ticks
        return tomorrow - localNow;
    }

    /// <summary>
    /// Two gates apply. First, session minutes must reach the boot grace period. Second, game
    /// minutes since the last interstitial must reach the interval. Game minutes carry over between
    /// launches because game time is saved and restored.
    /// </summary>
    public static bool interstitialCooldownHasElapsed()
    {
        float gracePeriod = EnvironmentController.floatForKey("interstitial minutes boot grace period", 0);
        float elapsedSession = TimeController.instance.elapsedSessionMinutes();

        if (elapsedSession < gracePeriod)
        {
            MDebug.LogYellow("interstitial grace period: " + elapsedSession.ToString("N3"));
            return false;
        }

        float lastDrop = GameStateController.playerFloatForKey("tc_interstitial_lastshown_gametime", 0);
        float elapsedGame = TimeController.instance.elapsedGameMinutes();

        float interval = EnvironmentController.floatForKey ("interstitial minutes interval", 0);

        MDebug.LogYellow("interstitial countdown: " + (elapsedGame - lastDrop).ToString("N3"));

        if (elapsedGame - lastDrop >= interval)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// didShowInterstitial and resetInterstitialCooldown write the same two values. The cooldown
    /// check reads only the game-minute value.
    /// </summary>
    public static void didShowInterstitial()
    {
        GameStateController.setPlayerDateTimeForKey("tc_interstitial_lastshown_datetime", TimeController.timeNow());
        GameStateController.setPlayerFloatForKey("tc_interstitial_lastshown_gametime", TimeController.instance.elapsedGameMinutes());
    }

    public static void resetInterstitialCooldown()
    {
        GameStateController.setPlayerDateTimeForKey("tc_interstitial_lastshown_datetime", TimeController.timeNow());
        GameStateController.setPlayerFloatForKey("tc_interstitial_lastshown_gametime", TimeController.instance.elapsedGameMinutes());
    }

    /// <summary>
    /// Uses the same game-minute cooldown as interstitials, but without a grace period. With no
    /// stored value, the cooldown counts from zero game minutes.
    /// </summary>
    public static bool boostStartCooldownHasElapsed()
    {
        float lastDrop = GameStateController.playerFloatForKey("tc_startboost_lastshown_gametime", 0);
        float elapsedGame = TimeController.instance.elapsedGameMinutes();

        float interval = EnvironmentController.floatForKey("start boost minutes interval", 0);
        if (elapsedGame - lastDrop >= interval)
        {
            return true;
        }

        return false;
    }

    public static void resetShowBoostCooldown()
    {
        GameStateController.setPlayerDateTimeForKey("tc_startboost_lastshown_datetime", TimeController.timeNow());
        GameStateController.setPlayerFloatForKey("tc_startboost_lastshown_gametime", TimeController.instance.elapsedGameMinutes());
    }

    public static bool refillLifeAdCooldownHasElapsed()
    {
        float lastDrop = GameStateController.playerFloatForKey("tc_refillad_lastshown_gametime", 0);
        float elapsedGame = TimeController.instance.elapsedGameMinutes();

        float interval = EnvironmentController.floatForKey("refill life with ad minutes interval", 0);
        if (elapsedGame - lastDrop >= interval)
        {
            return true;
        }

        return false;
    }

    public static void resetRefillLifeAdCooldown()
    {
        GameStateController.setPlayerDateTimeForKey("tc_refillad_lastshown_datetime", TimeController.timeNow());
        GameStateController.setPlayerFloatForKey("tc_refillad_lastshown_gametime", TimeController.instance.elapsedGameMinutes());
    }

    public static bool earnCoinsAdCooldownHasElapsed()
    {
        float lastDrop = GameStateController.playerFloatForKey("tc_earncoins_lastshown_gametime", 0);
        float elapsedGame = TimeController.instance.elapsedGameMinutes();

        float interval = EnvironmentController.floatForKey("earn coins with ad minutes interval", 0);
        if (elapsedGame - lastDrop >= interval)
        {
            return true;
        }

        return false;
    }

    public static void resetEarnCoinsAdCooldown()
    {
        GameStateController.setPlayerDateTimeForKey("tc_earncoins_lastshown_datetime", TimeController.timeNow());
        GameStateController.setPlayerFloatForKey("tc_earncoins_lastshown_gametime", TimeController.instance.elapsedGameMinutes());
    }

    /// <summary>
    /// All three gates must pass: the cloud time is verified, the events controller allows it, and
    /// the highest unlocked level is at least the configured level.
    /// </summary>
    public static bool shouldShowDailyChallengeMode()
    {
        // don't show DCs if we can't verify the time
        if (!timeIsOnline())
        {
            return false;
        }

        // technically we don't need this but this will save us typing the check all over
        if (!EventsController.canShowDailyChallenge())
        {
            return false;
        }

        // is the player high enough to see DCs
        int reqLevel = EnvironmentController.intForKey("daily challenge after level", 0);
        if (LevelController.instance.highestLevelUnlocked() < reqLevel)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Complete means the stored completion day equals today's day number. When the mode is
    /// unavailable, this reports false.
    /// </summary>
    public static bool isTodaysDailyChallengeComplete()
    {
        if (!shouldShowDailyChallengeMode())
        {
            return false;
        }

        int lastShown = GameStateController.playerIntForKey("tcchalllastshown", 0);
        return lastShown == TimeController.GetTodayInt();

    }

    public static void didCompleteDailyChallenge()
    {
        int today = TimeController.GetTodayInt();

        MDebug.LogGreen("[TimeController] TODAY: " + today);

        GameStateController.setPlayerIntForKey("tcchalllastshown", today);
    }

    /// <summary>
    /// Assigning false does nothing. Engagement only lapses when the day number changes.
    /// </summary>
    public static bool hasEngagedWithTodaysDailyChallenge
    {
        get
        {
            return GameStateController.playerIntForKey("tcchalllastplayed", 0) == TimeController.GetTodayInt();
        }

        set
        {
            if ( value )
            {
                GameStateController.setPlayerIntForKey("tcchalllastplayed", TimeController.GetTodayInt());
            }
        }
    }

    /// <summary>
    /// The callout appears only when the mode is available and today's challenge has been neither
    /// engaged with nor completed.
    /// </summary>
    public static bool shouldShowDailyChallengeCallOut()
    {
        if (!shouldShowDailyChallengeMode())
        {
            return false;
        }

        // if the user has already seen that they can play this today, don't show the callout.
        if (hasEngagedWithTodaysDailyChallenge)
        {
            return false;
        }

        // if the user has already beaten today's challenge cancel the callout.
        if (isTodaysDailyChallengeComplete())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Fills the localized placeholders with hours, then zero-padded minutes and seconds. For
    /// example, 5h 7m 3s gives 5, 07 and 03.
    /// </summary>
    public string timeTillEndOfDayString()
    {
        TimeSpan c = TimeController.timeUntilMidnight();
        string formatKey = LocalizationController.stringForKey("events_timer_format");

        return formatKey.Replace("<1>", c.Hours.ToString("0"))
                .Replace("<2>", c.Minutes.ToString("00"))
                .Replace("<3>", c.Seconds.ToString("00"));
    }

    public static int GetTodayInt()
    {
        return GetTodayInt(TimeSpan.Zero);
    }

    /// <summary>
    /// Shifts the local date by the offset before encoding, so an offset of one day yields
    /// tomorrow's number.
    /// </summary>
    public static int GetTodayInt(TimeSpan withOffset)
    {
        DateTime now = TimeController.timeNow().ToLocalTime() + withOffset;
        return GetIntForDate(now);
    }

    /// <summary>
    /// Encodes the date as year*10000 + month*100 + day, so later days always produce larger
    /// numbers.
    /// </summary>
    private static int GetIntForDate(DateTime date)
    {
        return (date.Year * 10000)
                + (date.Month * 100)
                + date.Day;
    }

    /// <summary>
    /// Encodes month*100 + day without the year, so values repeat every year and only compare
    /// correctly within a single year.
    /// </summary>
    public static int GetTodayIntWithoutYear()
    {
        DateTime time = TimeController.timeNow().ToLocalTime();

        return (time.Month * 100)
                + time.Day;
    }

    /// <summary>
    /// Subtracts the unspecified-kind epoch from the local now and truncates partial days, so the
    /// count changes at local midnight.
    /// </summary>
    public static int GetDaysSinceEpochInt()
    {
        var localNow = TimeController.timeNow().ToLocalTime();
        var then = new DateTime(1970, 01, 01);

        var elapsed = localNow - then;

        var days = (int)elapsed.TotalDays;

        return days;
    }

    /// <summary>
    /// Deactivates and unregisters the timer. It is not removed from timersToSimulate if it was
    /// queued there.
    /// </summary>
    public static void endTimer(MTimer theTimer)
    {
        theTimer.timerIsActive = false;
        instance.allTimers.Remove(theTimer);
    }

    #endregion

    #region Inheritance

    /// <summary>
    /// Time.deltaTime is scaled by Time.timeScale, so fast-forward speeds up the real, session and
    /// level totals as well as the timers.
    /// </summary>
    private void LateUpdate()
    {
        if (!doIncrement)
        {
            return;
        }

        incrementAllTimers(Time.deltaTime);

        this.totalElapsedRealTime += Time.deltaTime;

        this.totalElapsedSessionTime += Time.deltaTime;

        if (isTimingLevel)
        {
            this.totalElapsedLevelTime += Time.deltaTime;
        }

        this.timestampCountdown -= Time.deltaTime;
        // Resets the countdown to 15 rather than adding 15, so any overshoot past zero is dropped.
        if (timestampCountdown < 0.0f)
        {
            this.timestampCountdown = 15.0f;
            saveTimeStamps();
        }

        this.sequenceCountdown -= Time.deltaTime;
        // sequenceNextItem resets this countdown itself.
        if (sequenceCountdown < 0.0f)
        {
            sequenceNextItem();
        }
    }

    #endregion

    #region Sequence

    /// <summary>
    /// Spreads updates so each item is visited about every 5 seconds. With 10 items, the countdown
    /// becomes 0.5 seconds, so one item is updated each half second. An empty list is re-checked
    /// every 5 seconds. The index advances before use, so the first visit goes to item 1, not item
    /// 0.
    /// </summary>
    private void sequenceNextItem()
    {
        const float minimumTime = 5.0f;
        this.sequenceCountdown = minimumTime;
        int itemCount = this.allSequencedItems.Count;

        if (itemCount == 0)
        {
            return;
        }

        // we want to send each sequenced item at least once every 5 seconds.
        sequenceCountdown = sequenceCountdown / (float)itemCount;

        this.sequenceIndex += 1;
        if (this.sequenceIndex >= itemCount)
        {
            this.sequenceIndex = 0;
        }

        ISequenceable seq = this.allSequencedItems[this.sequenceIndex];
        sequenceItem(seq);
    }

    /// <summary>
    /// Real-time items receive whole real seconds and other items receive whole game seconds;
    /// fractions are truncated.
    /// </summary>
    private void sequenceItem(ISequenceable theItem)
    {
        if (theItem == null)
        {
            MDebug.LogError("[TimeController] I have a null sequence item! this seems bad");
            return;
        }

        if (theItem.requiresRealTime())
        {
            theItem.setTicks(elapsedRealSeconds());
        }
        else
        {
            theItem.setTicks(elapsedGameSeconds());
        }
    }

    /// <summary>
    /// Called after each away step, so every item sees the totals that include that step.
    /// </summary>
    public void sequenceAllItems()
    {
        int count = this.allSequencedItems.Count;
        for (int i = 0; i < count; ++i)
        {
            ISequenceable theItem = this.allSequencedItems[i];

            if (theItem.requiresRealTime())
            {
                theItem.setTicks(elapsedRealSeconds());
            }
            else
            {
                theItem.setTicks(elapsedGameSeconds());
            }
        }
    }

    /// <summary>
    /// Applies the same tick rule, but only to items queued while simulation was pending.
    /// </summary>
    public void sequenceAllSimulationItems()
    {
        int count = this.sequencesToSimulate.Count;
        for (int i = 0; i < count; ++i)
        {
            ISequenceable theItem = this.sequencesToSimulate[i];

            if (theItem.requiresRealTime())
            {
                theItem.setTicks(elapsedRealSeconds());
            }
            else
            {
                theItem.setTicks(elapsedGameSeconds());
            }
        }
    }

    #endregion

    #region Timer

    /// <summary>
    /// For example, (1, 30, 0) advances every timer and the game time by 5400 seconds.
    /// </summary>
    public void incrementAllTimers(int hours, int minutes, int seconds)
    {
        var span = new TimeSpan(hours, minutes, seconds);
        incrementAllTimers((float)span.TotalSeconds);
    }

    public void incrementAllTimers(float seconds)
    {
        int count = this.allTimers.Count;
        for (int i = 0; i < count; ++i)
        {
            this.allTimers[i].incrementTimer(seconds);
        }

        this.totalElapsedGameTime += seconds;
    }

    /// <summary>
    /// Adds to the game time just as incrementAllTimers does, but advances only the timers queued
    /// for simulation.
    /// </summary>
    public void incrementAllSimulationTimers(float seconds)
    {
        int count = this.timersToSimulate.Count;
        for (int i = 0; i < count; ++i)
        {
            this.timersToSimulate[i].incrementTimer(seconds);
        }

        this.totalElapsedGameTime += seconds;
    }

    #endregion

    #region Total Elapsed Time

    /// <summary>
    /// The seconds accessors truncate toward zero, and the minute accessors divide by 60. For
    /// example, 150.9 seconds gives 150 seconds and about 2.515 minutes.
    /// </summary>
    public int elapsedRealSeconds()
    {
        return (int)this.totalElapsedRealTime;
    }

    public float elapsedRealMinutes()
    {
        return (float)this.totalElapsedRealTime / 60.0f;
    }

    public int elapsedGameSeconds()
    {
        return (int)this.totalElapsedGameTime;
    }

    public float elapsedGameMinutes()
    {
        return (float)this.totalElapsedGameTime / 60.0f;
    }

    public int elapsedSessionSeconds()
    {
        return (int)this.totalElapsedSessionTime;
    }

    public float elapsedSessionMinutes()
    {
        return (float)this.totalElapsedSessionTime / 60.0f;
    }

    public int elapsedLevelSeconds()
    {
        return (int)this.totalElapsedLevelTime;
    }

    public float elapsedLevelMinutes()
    {
        return (float)this.totalElapsedLevelTime / 60.0f;
    }

    #endregion

    #region App Pause Handling

    /// <summary>
    /// Saving here gives appDidReturnFromPause a fresh stamp to measure the time away from.
    /// </summary>
    public void prepareForPause()
    {
        this.saveTimeStamps();
    }

    #endregion

    #region Time Since App Pause Handling

    public static bool timeIsOnline()
    {
        return CloudTime.IsReady();
    }

    public static DateTime timeNow()
    {
        return CloudTime.UtcTime();
    }

    /// <summary>
    /// Moves a time into the 9:00–17:00 local window. A time before 9:00 becomes 9:00 that day, a
    /// time after 17:00 becomes 9:00 the next day, and anything else is returned unchanged. The
    /// result is always local time.
    /// </summary>
    public static DateTime getNextSensibleTimeOfDay(DateTime theTime)
    {
        theTime = theTime.ToLocalTime();
        // 9:00am on the given day in local time
        DateTime localMorning = theTime.Date.AddHours(9);
        // 5:00pm on the given day in local time
        DateTime localEvening = theTime.Date.AddHours(17);

        if (theTime < localMorning)
        {
            return localMorning;
        }

        if (theTime > localEvening)
        {
            return localMorning.AddDays(1);
        }

        return theTime;
    }

    /// <summary>
    /// The last-known-good stamp is written only when cloud time is ready. The plain stamp and both
    /// totals are written every time. Totals are stored as whole-second strings, so fractions are
    /// lost on each save.
    /// </summary>
    private void saveTimeStamps()
    {
        this.now = TimeController.timeNow();

        if (CloudTime.IsReady())
        {
            GameStateController.setPlayerDateTimeForKey(lkgTimeStampkey, now);
        }
        else
        {
            MDebug.LogGreen("[TimeController] We are offline, relying on system time and not setting a new last known good");
        }

        GameStateController.setPlayerDateTimeForKey(timestampKey, now);
        GameStateController.setPlayerStringForKey(elapsedKey, elapsedGameSeconds().ToString());
        GameStateController.setPlayerStringForKey(elapsedRealKey, elapsedRealSeconds().ToString());
    }

    /// <summary>
    /// The time away is now minus the last saved stamp. It is not replayed when it is negative
    /// while cloud time is ready. It is also not replayed when the last-known-good stamp is later
    /// than the plain stamp, which means the last save was offline with the clock behind the last
    /// verified time.
    /// </summary>
    public void appDidReturnFromPause()
    {
        DateTime lastKnownGoodDateTime = GameStateController.playerDateTimeForKey(lkgTimeStampkey);
        DateTime prevSystemDateTime = GameStateController.playerDateTimeForKey(timestampKey);
        // grab the new good time
        this.now = TimeController.timeNow();
        this.timeAway = now - prevSystemDateTime;
        bool shenanigans = false;
        if (this.timeAway.Ticks < 0 && CloudTime.IsReady())
        {
            MDebug.LogOrange("[TimeController] SHENANIGANS! Time was rewound and therefore shenanigans.");
            shenanigans = true;
        }
        if (lastKnownGoodDateTime > prevSystemDateTime )
        {
            MDebug.LogOrange("[TimeController] SHENANIGANS! We are setting our clock back in preparation of a forward wind and therefore shenanigans.");
            shenanigans = true;
        }

        if (!shenanigans)
        {
            whileYouWereAway(this.timeAway);
        }
    }

    /// <summary>
    /// Reports the gap from the latest appDidReturnFromPause, even when that gap was rejected and
    /// not replayed.
    /// </summary>
    public double secondsAway()
    {
        return timeAway.TotalSeconds;
    }

    public void whileYouWereAway(TimeSpan timeAway)
    {
        MDebug.LogBlue("[TimeController] whileYouWereAway: " + timeAway);

        startAwaySimulation((float) timeAway.TotalSeconds);
    }

    /// <summary>
    /// Replays the gap in steps of 10, 20, 30, 50, 80 and so on, each step the sum of the two
    /// before it, with the last step cut to whatever remains. For example, 45 seconds runs as 10,
    /// 20 and then 15. A zero or negative gap runs no steps but still ends simulation mode.
    /// </summary>
    private void startAwaySimulation(float totalSeconds)
    {
        float remaining = totalSeconds;
        float previousStep = 0;
        float currentStep = 10;
        while (remaining > 0)
        {
            float nextStep = previousStep + currentStep;
            if (remaining <= nextStep)
            {
                incrementAwayTime(remaining);
            }
            else
            {
                incrementAwayTime(nextStep);
            }
            remaining -= nextStep;
            previousStep = currentStep;
            currentStep = nextStep;
        }

        resetSimulationMarker(false);
    }

    private void resetSessionStats()
    {
        this.totalElapsedSessionTime = 0;
        NotificationServer.instance.postNotification("ResetSessionStats");
    }

    /// <summary>
    /// Any single step over 120 seconds counts as a new session: session time is zeroed and
    /// ResetSessionStats is posted. With the growing steps, this first happens for a gap over 310
    /// seconds, whose sixth step exceeds 120.
    /// </summary>
    private void incrementAwayTime(float secondsAway)
    {
        this.totalElapsedRealTime += secondsAway;

        if (secondsAway > 120.0f)
        {
            resetSessionStats();
        }
        else
        {
            this.totalElapsedSessionTime += secondsAway;
        }

        incrementAllTimers(secondsAway);
        sequenceAllItems();
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Unparseable input gives the localized unknown string. A parsed time is subtracted from the
    /// cloud UTC now.
    /// </summary>
    public static string howLongAgo(string rawTimestamp)
    {
        DateTime past;
        if (!DateTime.TryParse(rawTimestamp, out past))
        {
            MDebug.LogWarning("[TimeController] Could not parse time format: " + rawTimestamp);
            return LocalizationController.stringForKey ("time_ago_unknown");
        }

        DateTime now = TimeController.timeNow();

        TimeSpan elapsed = now - past;

        return howLongAgo(elapsed);
    }

    /// <summary>
    /// Over 1.5 hours shows hours to one decimal place, over one minute shows rounded minutes, and
    /// anything shorter shows the short phrase. For example, exactly 90 minutes is not over 1.5
    /// hours, so it shows as 90 minutes.
    /// </summary>
    public static string howLongAgo(TimeSpan span)
    {
        if (span.TotalHours > 1.5)
        {
            string key = LocalizationController.stringForKey("time_hours_ago");
            return key.Replace("<1>", span.TotalHours.ToString("N1"));
        }
        else if (span.TotalMinutes > 1)
        {
            string key = LocalizationController.stringForKey("time_minutes_ago");
            return key.Replace("<1>", span.TotalMinutes.ToString("N0"));
        }
        else
        {
            return LocalizationController.stringForKey("time_ago_short");
        }
    }
    #endregion
}
