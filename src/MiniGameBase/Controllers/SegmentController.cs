/*
 * Keeps the player's persistent counters (boots, games started and ended, free gifts, per-level
 * attempts) plus segment flags, saved as an ordered list of ints under one state key. bootstrap
 * loads that list, registers for app pauses so the state is saved on pause, and listens for a
 * notification that clears the per-session counters. Static hooks called by the game update the
 * singleton's counters, and most of them save right away. Session counts and the games-since-ad
 * count live only in memory.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public sealed class SegmentController : SingletonMono<SegmentController>, IPauseable
{
   #region API

   public void bootstrap ()
   {
      loadState ();

      ApplicationPauseController.registerForPauses (this);

      NotificationServer.instance.addObserver (
         gameObject, "ResetSessionStats", new Action (resetSessionStats));
   }


   protected override void OnDestroy ()
   {
      base.OnDestroy ();

      NotificationServer.instance.removeObserver (gameObject, "ResetSessionStats");
   }



   /// <summary>
   /// Called through the ResetSessionStats notification; only the in-memory session counts are
   /// cleared and nothing is saved.
   /// </summary>
   private void resetSessionStats ()
   {
      gamesStartedThisSession = 0;
      gamesEndedThisSession = 0;
   }


   // LEVEL ATTEMPTS -----------------------------------------

   public List<int> levelAttempts { get; private set; } = new List<int> (100);


   /// <summary>
   /// Reads values in a fixed order that must mirror saveState: flags, boot count, games started,
   /// games ended, free gifts, then the attempts length followed by that many entries.
   /// </summary>
   private void loadState ()
   {
      stateList = new GameStateList ("segc");

      stateFlags = new GameStateFlags (stateList.nextInt (0));

      bootCount = stateList.nextInt (0);

      gamesStarted = stateList.nextInt (0);

      gamesEnded = stateList.nextInt (0);

      freeGiftsAwarded = stateList.nextInt (0);

      // Not stored, so the ad countdown restarts at zero on every load.
      gamesEndedSinceLastAd = 0;

      levelAttempts.Clear ();

      int levelAttemptsLen = stateList.nextInt (0);

      for (int i = 0; i < levelAttemptsLen; i++)
      {
         levelAttempts.Add (stateList.nextInt (0));
      }
   }


   /// <summary>
   /// Does nothing before bootstrap has created the list; otherwise drops the stored state and
   /// reloads the fields from the list.
   /// </summary>
   public void clearState ()
   {
      if (stateList == null)
         return;

      stateList.removeFromState ();

      loadState ();
   }


   private void saveState ()
   {
      // Pushes values in the same order loadState reads them; changing one order without the other
      // shifts every later value.
      stateList.reset ();

      stateList.pushState (stateFlags.intValue ());

      stateList.pushState (bootCount);

      stateList.pushState (gamesStarted);

      stateList.pushState (gamesEnded);

      stateList.pushState (freeGiftsAwarded);

      int levelAttemptsLen = levelAttempts.Count;

      stateList.pushState (levelAttemptsLen);

      for (int i = 0; i < levelAttemptsLen; i++)
      {
         stateList.pushState (levelAttempts[i]);
      }

      stateList.save ();
   }


   public void prepareForPause ()
   {
      saveState ();
   }


   public void appDidReturnFromPause ()
   {
      // nop
   }


   /// <summary>
   /// The list is indexed by the level number itself and padded until its count is at least
   /// levelNumber + 2; e.g. level 3 on an empty list grows it to five zeros, then index 3 becomes
   /// 1.
   /// </summary>
   public void attemptLevel (int levelNumber)
   {
      if (levelNumber < 0)
         return;

      while (levelAttempts.Count <= levelNumber + 1)
      {
         levelAttempts.Add (0);
      }

      levelAttempts[levelNumber] = levelAttempts[levelNumber] + 1;

      saveState ();
   }


   public int numberOfAttempts (int levelNumber)
   {
      // Level numbers start at one, but indexing of our list starts at zero.

      if (levelNumber < 1)
      {
         return 0;
      }

      // Do not have anyone's attempts for an index bigger than what we've seen so far.

      if (levelAttempts.Count <= levelNumber)
      {
         return 0;
      }

      // Level 5 with a count of 6 returns index 5, the same slot that attemptLevel(5) increments.
      return levelAttempts[levelNumber];
   }


   // BASIC SEGMENTATION -------------------------------------

   public static bool isPlayerInSegment (PlayerSegment segment)
   {
      // The enum's integer value is the flag index; this and the other static methods dereference
      // the singleton directly.
      return SingletonMono<SegmentController>.instance.stateFlags.flagIsSet ((int) segment);
   }


   public static void setPlayerInSegment (PlayerSegment segment)
   {
      SingletonMono<SegmentController>.instance.stateFlags.setFlag ((int) segment, true);

      SingletonMono<SegmentController>.instance.saveState ();
   }

   #endregion


   #region Segmentation

   #region Static API

   public static void appDidBoot ()
   {
      SingletonMono<SegmentController>.instance.bootCount++;

      SingletonMono<SegmentController>.instance.saveState ();

      // Increment the boot count stored in "local device" storage--this is distinct from the boot
      // count kept in the saved segment state.
      int deviceBootCount = PlayerPrefs.GetInt ("bootCountOnDevice");
      // GetInt yields 0 when the key is missing, so the first boot stores 1.
      deviceBootCount++;
      PlayerPrefs.SetInt ("bootCountOnDevice", deviceBootCount);
   }


   public static void gameDidStart (int levelNumber, string levelID)
   {
      // Only calls without a level ID count as a level attempt; the game counters rise either way.
      if (levelID == null)
         SingletonMono<SegmentController>.instance.attemptLevel (levelNumber);

      SingletonMono<SegmentController>.instance.gamesStarted++;

      SingletonMono<SegmentController>.instance.gamesStartedThisSession++;

      SingletonMono<SegmentController>.instance.saveState ();
   }


   public static void gameDidEnd ()
   {
      SingletonMono<SegmentController>.instance.gamesEnded++;

      SingletonMono<SegmentController>.instance.gamesEndedThisSession++;

      SingletonMono<SegmentController>.instance.gamesEndedSinceLastAd++;

      SingletonMono<SegmentController>.instance.saveState ();
   }


   public static void adDidComplete ()
   {
      // Only resets the in-memory count and does not save, which matches loadState never reading
      // it.
      SingletonMono<SegmentController>.instance.gamesEndedSinceLastAd = 0;
   }


   public static bool gamedEndedSinceLastAdHasElapsed ()
   {
      int gameCountSinceLastAdThreshold = EnvironmentController.intForKey ("interstitial games interval", 0);

      MDebug.LogYellow ("segment game countdown: " + SingletonMono<SegmentController>.instance.gamesEndedSinceLastAd.ToString ());

      // The threshold comes from environment config with a default of 0, so with no key any count
      // passes; with 3, the third game ended since the last ad returns true.
      return SingletonMono<SegmentController>.instance.gamesEndedSinceLastAd >= gameCountSinceLastAdThreshold;
   }


   public static void freeGiftDidAward ()
   {
      SingletonMono<SegmentController>.instance.freeGiftsAwarded++;

      SingletonMono<SegmentController>.instance.saveState ();
   }

   #endregion


   #region Properties

   private GameStateFlags stateFlags;
   private GameStateList stateList;


   // BOOT ---------------------------------------------------

   public int bootCount { get; private set; }


   // GAMES (Win or Lose) ------------------------------------

   public int gamesStarted { get; private set; }
   public int gamesEnded { get; private set; }
   public int gamesEndedSinceLastAd { get; private set; }


   // GAMES THIS SESSION -------------------------------------

   public int gamesStartedThisSession { get; private set; }
   public int gamesEndedThisSession { get; private set; }


   // AWARDS -------------------------------------------------

   public int freeGiftsAwarded { get; private set; }

   #endregion

   #endregion
}
