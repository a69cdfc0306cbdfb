/*
 * Schedules the game's local phone notifications and tracks whether the player has agreed to them.
 * Consent flags and the last prompt time are read from a saved state list in bootstrap and written
 * back in the same order by saveState. When the app pauses, registerNotifications cancels every
 * pending notification and schedules a fresh set from current game state: rotating text, timed
 * event reminders, lives, gifts, chests, crafting and the daily challenge. Each one goes through
 * the TimeSpan overload of setFutureNotificationAndroid. When the app resumes, the iOS badge count
 * is cleared.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Assets.SimpleAndroidNotifications;
using Assets.SimpleAndroidNotifications.Data;
using Assets.SimpleAndroidNotifications.Enums;
using Assets.SimpleAndroidNotifications.Helpers;

public class LocalNotificationController : SingletonMono<LocalNotificationController>, IPauseable
{
  static readonly Color notificationColourHeart = new Color32(251, 91, 106, 255);
  static readonly Color notificationColourStar = new Color32(255, 223, 34, 255);
  /// <summary>
  /// Stored in flag 0 of the saved flags. Once true, canShowPermissionPanel returns false for good.
  /// </summary>
  private bool userDeclinedPermission;
  /// <summary>
  /// Stored in flag 1. It gates badge resets, push setup and all notification scheduling.
  /// </summary>
  private bool userAgreedToNotifications;

  private GameStateList stateList;
  private GameStateFlags stateFlags;

  /// <summary>
  /// Defaults to DateTime.MinValue when nothing is saved, so the first hours check in
  /// canShowPermissionPanel passes.
  /// </summary>
  private DateTime lastPromptedDate;

  private const string EventStageStart = "open";
  private const string EventStageMiddle = "middle";
  private const string EventStageEnd = "ending";

  public void bootstrap()
  {
    // Reads the state list in a fixed order: one packed flags int, then the prompt date. saveState
    // must push values in this same order or the next launch misreads them.
    this.stateList = new GameStateList("locln");
    this.stateFlags = new GameStateFlags(this.stateList.nextInt());
    this.userDeclinedPermission = this.stateFlags[0];
    this.userAgreedToNotifications = this.stateFlags[1];
    this.lastPromptedDate = this.stateList.nextDate(DateTime.MinValue);

    ApplicationPauseController.registerForPauses(this);

    if (this.userAgreedToNotifications)
    {
      this.resetBadgeNumber();
    }
  }

  public void bootstrapDidComplete()
  {
    if (this.userAgreedToNotifications)
    {
      PushNotificationController.instance.SetupPushNotifications();
    }
  }

  /// <summary>
  /// Returns true only on iOS, Android or the editor, when the player has neither declined nor
  /// agreed, no map callouts are pending, and more than the configured number of hours have passed
  /// since the last prompt.
  /// </summary>
  public bool canShowPermissionPanel()
  {
    //If we're not on the actual platforms and not in the editor, don't show the permission
    if (!Application.isEditor && Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android)
    {
      return false;
    }

    if (this.userDeclinedPermission)
    {
      return false;
    }

    if (this.userAgreedToNotifications)
    {
      return false;
    }

    if (MapPanel.hasMapCalloutsToShow())
    {
      return false;
    }

    // For example, with a 48-hour minimum and a prompt 50 hours ago, 50 > 48 returns true. At
    // exactly 48 hours it returns false.
    TimeSpan timeSinceLastPrompt = DateTime.Now - this.lastPromptedDate;
    double minimumTime = EnvironmentController.doubleForKey("minimum hours between notification prompts");
    if (timeSinceLastPrompt.TotalHours > minimumTime)
    {
      return true;
    }

    return false;
  }

  private void saveState()
  {
    // Clears the list before pushing, so the saved layout always matches what bootstrap reads.
    this.stateList.reset();
    this.stateFlags[0] = this.userDeclinedPermission;
    this.stateFlags[1] = this.userAgreedToNotifications;
    this.stateList.pushState(this.stateFlags.intValue());
    this.stateList.pushState(this.lastPromptedDate);
    this.stateList.save();
  }

  /// <summary>
  /// The completion callback runs at once when the panel is not allowed. Otherwise it is handed to
  /// the panel.
  /// </summary>
  public void tryShowPermissionPanel(Action completion = null)
  {
    MDebug.LogGreen("tryShowPermissionPanel");
    if (!this.canShowPermissionPanel())
    {
      if (completion != null)
      {
        completion();
      }
      return;
    }
    LocalNotificationPermission.showNotificationPermissionPanel(completion);
    // Records the prompt as soon as the panel is shown, before the player answers, so the hours
    // gap applies even if the panel is dismissed.
    this.lastPromptedDate = DateTime.Now;
    this.saveState();
  }

  public void userDeclined()
  {
    this.userDeclinedPermission = true;
    this.saveState();
  }

  public void notificationPermissionWasGiven()
  {
    this.userAgreedToNotifications = true;
    this.saveState();
    PushNotificationController.instance.SetupPushNotifications();
    PiffleAnalyticsController.instance.logEventPlayerEnabledNotifications();
  }

  /// <summary>
  /// Notifications are rebuilt on every pause, so what gets scheduled reflects game state at the
  /// moment the app leaves the foreground.
  /// </summary>
  public void prepareForPause()
  {
    if (this.userAgreedToNotifications)
    {
      this.registerNotifications();
    }
  }

  public void appDidReturnFromPause()
  {
    if (this.userAgreedToNotifications)
    {
      this.resetBadgeNumber();
    }
  }

  private void resetBadgeNumber()
  {
    MiOSLocalNotifications.resetLocalNotificationBadge();
  }

  /// <summary>
  /// Returns the delay in seconds until lives refill, never less than an hour. Example: max 5, 3
  /// left, 1800 seconds per life gives 2 * 1800 = 3600. With 4 left, 1800 is raised to 3600.
  /// </summary>
  private float secondsTillLivesFullNotification()
  {
    int atLeastInSeconds = 3600; // Never notify sooner than an hour from now

    int livesLeft = LifeController.instance.livesLeft;
    int maxLives = LifeController.instance.maxLives;
    int livesNeeded = maxLives - livesLeft;

    return Mathf.Max(livesNeeded * LifeController.instance.lifeRegenerationTime, atLeastInSeconds);
  }

  /// <summary>
  /// Builds and schedules the whole set of notifications. It runs only from prepareForPause, and
  /// only after the player has agreed.
  /// </summary>
  private void registerNotifications()
  {
    //Can't do anything with this until all the controllers are initialized. The localNotification controller is the first step in the bootstrap.
    if (LevelController.instance == null || LocalizationController.instance == null)
    {
      return;
    }

    // This is the base time that the rotating text notifications are offset from.
    DateTime notificationTime = TimeController.notificationTimeTomorrow(11, 17);

    // General - Piffle levelup account status
    List<string> messages = new List<string>(16);
    // The <1> and <2> placeholders in the text are replaced with these two level numbers.
    string firstString = LevelController.instance.highestLevelUnlocked().ToString();
    string secondString = Mathf.Min(LevelController.instance.highestLevelUnlocked(), LevelController.instance.highestAvailableLevel()).ToString();

    int key = 1;
    // Collects consecutive numbered keys from 1 upward and stops at the first missing number. A
    // gap in numbering hides every key after it.
    while (LocalizationController.keyExists(string.Format("local_notification_generic_{0}", key)))
    {
      string message = LocalizationController.stringForKey(string.Format("local_notification_generic_{0}", key));
      message = message.Replace("<1>", firstString).Replace("<2>", secondString);

      messages.Add(message);
      ++key;
    }
    messages.Shuffle();

    // World based notification - current world has priority
    if (LevelController.instance.currentWorld() != null)
    {
      string worldID = LevelController.instance.currentWorld().worldID;
      if (!string.IsNullOrEmpty(worldID))
      {
        List<string> worldMessages = new List<string>(4);

        key = 1;
        while (LocalizationController.keyExists(string.Format("local_notification_{0}_{1}", worldID, key)))
        {
          string message = LocalizationController.stringForKey(string.Format("local_notification_{0}_{1}", worldID, key));
          message = message.Replace("<1>", firstString).Replace("<2>", secondString);

          worldMessages.Add(message);
          ++key;
        }
        worldMessages.Shuffle();

        // Current-world messages go ahead of the generic ones, so they fill the earliest of the
        // five time slots.
        messages.InsertRange(0, worldMessages); // Give current world stuff a higher priority, but randomize its order
      }
    }

    // Time based notifications
    //Schedule only select time offsets
    Queue<int> stackedHours = new Queue<int>();
    // Queue holds 2, 4, 6 … 60 hours. Each event that uses it takes the next value, so if both the
    // star chest and crafting apply they fire at 2 and 4 hours instead of together.
    int multiplier = 2;
    for (int notificationDay = 1; notificationDay <= 30; notificationDay++)
    {
      stackedHours.Enqueue(notificationDay * multiplier);
    }

    // Event based notifications - Lives full / Free gift / Star chest / Room to craft
    bool livesFull = LifeController.instance != null && LifeController.instance.livesLeft < LifeController.instance.maxLives;
    bool freeGift = FreeGiftPanel.isEligibleForFreeGift() && EnvironmentController.boolForKey("enableDailyGiftNotification", true);
    bool starChest = LevelController.instance.hasEnoughStarsToOpenChest() && EnvironmentController.boolForKey("enableStarChestFullNotification", true);
    bool availableCr = CraftingController.instance != null && CraftingController.instance.areAnyPatternsAvailableForCrafting() && EnvironmentController.boolForKey("enableCraftingAvailableNotification", true);
    bool dailyChallengeComplete = EventsController.instance != null && EventsController.instance.isTodaysSeededPrizeComplete();

    // Must run before any scheduling below, or notifications from earlier pauses would pile up
    // alongside the new ones.
    NotificationManager.CancelAll(); // Cancel all notifications first in case any are hanging around from the last time the user was in the game

    // Map event specific messages
    bool anyEvents = EventsController.instance != null && EventsController.instance.areAnyEventsVisibleInList() && EnvironmentController.boolForKey("enableEventNotifications", true);
    if (anyEvents)
    {
      List<TimedEventMeta> visible = EventsController.instance.getAllVisibleEvents();
      foreach (TimedEventMeta mapEvent in visible)
      {
        // Events whose levels are all completed get no reminders.
        if (!mapEvent.hasCompletedAllLevels())
        {
          this.scheduleMapNotification(mapEvent);
        }
      }
    }

    if (livesFull)
    {
      // The float seconds are cut to a whole int before building the span.
      TimeSpan demoDate = new TimeSpan(0, 0, (int)this.secondsTillLivesFullNotification());
      this.setFutureNotificationAndroid(demoDate, this.heartsFullMessage(), NotificationIcon.Heart, notificationColourHeart);
    }

    // Offsets below are added to this one span. Example: if the base time is 20 hours away, the
    // five slots fire at 20 hours, then 3, 7, 13 and 22 days plus 20 hours.
    TimeSpan timeSpan = notificationTime - DateTime.Now;
    if (messages != null)
    {
      if (messages.Count >= 1)
      {
        this.setFutureNotificationAndroid(timeSpan, messages[0], NotificationIcon.Star, notificationColourStar); // In 1 day
      }

      if (messages.Count >= 2)
      {
        this.setFutureNotificationAndroid(timeSpan.Add(new TimeSpan(3, 0, 0, 0)), messages[1], NotificationIcon.Star, notificationColourStar); // In 3 days
      }

      if (messages.Count >= 3)
      {
        this.setFutureNotificationAndroid(timeSpan.Add(new TimeSpan(7, 0, 0, 0)), messages[2], NotificationIcon.Star, notificationColourStar); // In 1 week
      }

      if (messages.Count >= 4)
      {
        this.setFutureNotificationAndroid(timeSpan.Add(new TimeSpan(13, 0, 0, 0)), messages[3], NotificationIcon.Star, notificationColourStar); // In 2 weeks
      }

      if (messages.Count >= 5)
      {
        this.setFutureNotificationAndroid(timeSpan.Add(new TimeSpan(22, 0, 0, 0)), messages[4], NotificationIcon.Star, notificationColourStar); // In 3 weeks
      }
    }

    if (freeGift)
    {
      // Fires at the time returned for local midday tomorrow, using one of the daily gift texts.
      TimeSpan fakeSpan = TimeController.timeUntilLocalMiddayTomorrow();
      this.setFutureNotificationAndroid(fakeSpan, this.dailyGiftMessage(), NotificationIcon.Star, notificationColourStar);
    }

    if (starChest)
    {
      this.setFutureNotificationAndroid(TimeSpan.FromHours(stackedHours.Dequeue()), this.starChestToCollectMessage(), NotificationIcon.Star, notificationColourStar);
    }

    if (availableCr)
    {
      this.setFutureNotificationAndroid(TimeSpan.FromHours(stackedHours.Dequeue()), this.piffleBallToCraftMessage(), NotificationIcon.Star, notificationColourStar);
    }

    if (dailyChallengeComplete)
    {
      // Uses the DateTime overload, which turns the target time into a delay from now.
      this.setFutureNotificationAndroid(TimeController.notificationTimeTomorrow(9, 17), this.dailyLeaderboardChallengeMessage(), NotificationIcon.Star, notificationColourStar);
    }
  }

  /// <summary>
  /// Schedules up to four reminders for one event. A reminder is scheduled only if its time is
  /// still ahead of now, except the opening one, which is scheduled only while the event has not
  /// started. The last two both use the ending text.
  /// </summary>
  private void scheduleMapNotification(TimedEventMeta mapEvent)
  {
    DateTime start = mapEvent.startDateUTC.ToLocalTime();
    // The opening reminder is moved to the next time of day that TimeController treats as sensible
    // after the start, not the raw start.
    DateTime m0 = TimeController.getNextSensibleTimeOfDay(start);

    // Halves the event's duration in ticks to find its midpoint. A 4-day event gets its middle
    // reminder about 2 days after start, then moved by getNextSensibleTimeOfDay.
    TimeSpan duration = new TimeSpan(mapEvent.duration().Ticks / 2);
    DateTime mid = start + duration;
    DateTime m1 = TimeController.getNextSensibleTimeOfDay(mid);

    // Two ending reminders: 12 and 6 hours before the event ends, both in local time.
    DateTime end = mapEvent.endDateUTC.ToLocalTime() - TimeSpan.FromHours(12);
    DateTime m2 = mapEvent.endDateUTC.ToLocalTime() - TimeSpan.FromHours(6);

    DateTime now = DateTime.Now;

    if (now < start)
    {
      this.setFutureNotificationAndroid(m0, this.mapEventMessage(mapEvent, EventStageStart), NotificationIcon.Star, notificationColourStar);
    }

    if (now < m1)
    {
      this.setFutureNotificationAndroid(m1, this.mapEventMessage(mapEvent, EventStageMiddle), NotificationIcon.Star, notificationColourStar);
    }

    if (now < end)
    {
      this.setFutureNotificationAndroid(end, this.mapEventMessage(mapEvent, EventStageEnd), NotificationIcon.Star, notificationColourStar);
    }

    if (now < m2)
    {
      this.setFutureNotificationAndroid(m2, this.mapEventMessage(mapEvent, EventStageEnd), NotificationIcon.Star, notificationColourStar);
    }
  }

  private void setFutureNotificationAndroid(DateTime when, string message, NotificationIcon smallIcon, Color smallIconColor)
  {
    // A target time already past gives a negative delay here.
    TimeSpan delay = when - DateTime.Now;
    this.setFutureNotificationAndroid(delay, message, smallIcon, smallIconColor);
  }

  private void setFutureNotificationAndroid(TimeSpan delay, string message, NotificationIcon smallIcon, Color smallIconColor)
  {
    // The localized app title becomes the notification channel name. The channel id is the app
    // identifier.
    string name = LocalizationController.stringForKey("itunes_title");

    NotificationParams notification = new NotificationParams
    {
      Id = NotificationIdHandler.GetNotificationId(),
      Delay = delay,
      Title = null,
      Message = message,
      Sound = true,
      Vibrate = true,
      SmallIcon = smallIcon,
      SmallIconColor = smallIconColor,
      LargeIcon = "app_icon",
      ChannelId = Application.identifier, // Based on app identifier (Default is: com.company.product) Link: https://docs.unity3d.com/Manual/PlayerSettings-iOS.html
      ChannelName = name
    };

    NotificationManager.SendCustom(notification);
  }

  /// <summary>
  /// Looks up text from the most specific key to the least: event id, then the level-config event
  /// id, then a generic per-stage key. The generic key is used without checking that it exists.
  /// </summary>
  private string mapEventMessage(TimedEventMeta mapEvent, string stage)
  {
    string key = string.Format("local_notification_mapevent_{0}_{1}", mapEvent.eventId, stage);
    if (!LocalizationController.keyExists(key))
    {
      key = string.Format("local_notification_mapevent_{0}_{1}", mapEvent.eventIdForLevelConfig, stage);
      if (!LocalizationController.keyExists(key))
      {
        key = string.Format("local_notification_mapevent_generic_{0}", stage);
      }
    }
    return LocalizationController.stringForKey(key);
  }

  private string heartsFullMessage()
  {
    // Unity's integer Random.Range excludes the upper bound, so this picks key 1 or 2.
    int random = UnityEngine.Random.Range(1, 3);
    return LocalizationController.stringForKey(string.Format("local_notification_hearts_full_{0}", random));
  }

  private string dailyGiftMessage()
  {
    // Picks one of keys 1 to 3.
    int random = UnityEngine.Random.Range(1, 4);
    return LocalizationController.stringForKey(string.Format("local_notification_daily_gift_{0}", random));
  }

  private string starChestToCollectMessage()
  {
    return LocalizationController.stringForKey("local_notification_star_chest_1");
  }

  private string piffleBallToCraftMessage()
  {
    // Picks one of keys 1 to 3.
    int random = UnityEngine.Random.Range(1, 4);
    return LocalizationController.stringForKey(string.Format("local_notification_craft_{0}", random));
  }

  private string dailyLeaderboardChallengeMessage()
  {
    return LocalizationController.stringForKey("local_notification_daily_leaderboard_prize_1");
  }
}
