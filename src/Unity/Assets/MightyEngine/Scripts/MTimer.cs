/*
 * Tracks progress toward a repeating duration. Callers feed frame deltas to incrementTimer, which
 * wraps elapsed back below the speed-scaled duration and counts finished cycles. The percent,
 * remaining and string methods only read that state. The speed multiplier works by dividing
 * duration into effectiveDuration, which every progress method measures against, so after changing
 * duration or speedMultiplier directly, reset or setSpeedMultiplier must run to recompute it. The
 * static formatters share one lazily filled table of two-digit strings and reusable
 * StringBuilders, overwriting fixed character positions instead of building new text each call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/*
 * MTimer is a timer object that holds a set of numbers and returns various pieces of information about those numbers related to time.
 * MTimer keeps track of how much time has passed.
 * A timer is initialized with a duration.  If you want to track how long a unit's build will take, initialize an MTimer to match that target.  Then pass MTimer a deltaTime each update frame.
 * 
 * > timer.incrementTimer(Time.deltaTime);
 * 
 * > timer.percentElapsed()  << 0 - 1
 * > timer.percentRemaining() << 0 - 1
 * > timer.cumulativeElapsed() << total time that has passed (could go above duration)
 * > timer.elapsedTimeString() << time elapsed
 * > timer.timeRemainingString() << time remaining
 * */

public sealed class MTimer {
    /// <summary>
    /// Holds "00" through "99", filled on first use by fillTimePairs; index n gives the two-digit
    /// text for n, so it is only ever indexed with values below 100.
    /// </summary>
    private static List<string> timePairs = new List<string>(100);
    /// <summary>
    /// Reused templates whose digit positions are overwritten in place while the colons stay at
    /// their fixed indexes; each ToString returns a separate string, so text already handed out is
    /// not changed by later calls.
    /// </summary>
    private static StringBuilder timeString = new StringBuilder("00:00:00");
    private static StringBuilder timeMinutesString = new StringBuilder("00:00");
    private static StringBuilder timeMinutesShort = new StringBuilder("0:00");

    /*
     * current value
     */
    public float elapsed = 0f;
    /*
     * duration this timer runs for
     */
    public float duration = 1f;
    /// <summary>
    /// Whole cycles that incrementTimer has wrapped past; only reset and clearCompletedCycles set
    /// it back to zero.
    /// </summary>
    public int timerDidCompleteCycles = 0;
    public bool timerIsActive = false;

    // experimental
    public float speedMultiplier = 1f;
    /// <summary>
    /// Duration divided by speedMultiplier; all wrap and percent checks compare elapsed against
    /// this, not duration. Example: duration 10 at multiplier 2 gives 5 seconds per cycle.
    /// </summary>
    private float effectiveDuration = 1f; // affected by speed multiplier
    private string cachedElapsedString;
    private int cachedElapsedTime = int.MinValue;
    private string cachedRemainingString;
    /// <summary>
    /// int.MinValue can never equal a rounded remaining time, so the first call always formats
    /// fresh text.
    /// </summary>
    private int cachedRemainingTime = int.MinValue;

    private string cachedRemainingStringShortFormat;
    private int cachedRemainingShortTime = int.MinValue;

    /// <summary>
    /// effectiveDuration starts equal to seconds because speedMultiplier is still 1 here.
    /// </summary>
    public MTimer(float seconds = 1f, float elapsedSeconds = 0f)
    {
        duration = seconds;
        effectiveDuration = seconds;
        elapsed = elapsedSeconds;

        // A zero-delta increment normalises a starting elapsed beyond the duration: new MTimer(10,
        // 25) ends with two completed cycles and 5 seconds elapsed.
        this.incrementTimer(0f);
    }

    /*
     * Resets the timer, also clears count of how many timer cycles occurred.
     */
    public void reset()
    {
        // Reuses the current duration, so the multiplier is reapplied and the cycle count is
        // cleared along with elapsed.
        reset(duration);
    }

    public void clearCompletedCycles()
    {
        timerDidCompleteCycles = 0;
    }

    public void reset(float newDuration)
    {
        elapsed = 0f;
        duration = newDuration;
        // Recomputing here keeps an existing speed multiplier in effect for the new duration.
        effectiveDuration = duration / speedMultiplier;
        timerDidCompleteCycles = 0;
    }

    /*
     * The most recent duration, which may have been altered by the speed modifier
     */
    public float scaledDuration()
    {
        return effectiveDuration;
    }

    /*
     * experimental
     * 
     * @scaler :: 0.5 half speed
     * @scaler :: 2.0 double speed
     */

    public void setSpeedMultiplier(float scaler)
    {
        speedMultiplier = scaler;
        // Only effectiveDuration changes and elapsed stays put, so progress jumps: 4 of 10 seconds
        // (40%) becomes 4 of 5 (80%) when switching to double speed.
        effectiveDuration = duration / speedMultiplier;
    }

    /*
     * VERY EXPERIMENTAL!!!  works assuming the timer wasn't compelted.  some weirdness otherwise.
     */
    public void forceElapsedToPercent(float percent)
    {
        // The percent is taken of the scaled duration, so 0.5 with duration 10 at multiplier 2
        // puts elapsed at 2.5.
        elapsed = effectiveDuration * percent;
    }

    /*
     * Returns total duration timer has been running, even beyond duration (i.e. elapsed on second iteration would be > duration)
     */

    public float cumulativeElapsed()
    {
        // Multiplies cycles by the unscaled duration; with multiplier 1, two 10-second cycles plus
        // 3 seconds gives 23.
        return (this.timerDidCompleteCycles * duration) + elapsed;
    }

    public void incrementTimer(float deltaTime)
    {
        elapsed += deltaTime;

        // Nothing wraps below a full cycle. A zero or negative effectiveDuration also returns
        // here, which keeps the division below from running; elapsed then just keeps growing.
        if (elapsed < effectiveDuration || effectiveDuration <= 0)
        {
            return;
        }

        // Example: effectiveDuration 10, elapsed 8 and deltaTime 15 give 23 / 10 = 2.3, so two
        // cycles are added and elapsed becomes 0.3 * 10 = 3.
        float allCompletedTimers = (elapsed / effectiveDuration);

        int currentCompleted = Mathf.FloorToInt(allCompletedTimers);
        float overflow = allCompletedTimers - currentCompleted;

        timerDidCompleteCycles += currentCompleted;

        // Keeping the fractional remainder carries leftover time into the next cycle instead of
        // dropping it.
        elapsed = overflow * effectiveDuration;
    }

    public float percentElapsed()
    {
        // Guards the division below; a timer with no length reports 0.
        if (effectiveDuration <= 0)
        {
            return 0;
        }

        float percent = elapsed / effectiveDuration;

        // Clamped because elapsed can sit above effectiveDuration, for example after
        // setSpeedMultiplier shortens the cycle and before the next incrementTimer wraps it.
        if (percent > 1)
        {
            percent = 1;
        }

        return percent;
    }

    public float percentRemaining()
    {
        if (effectiveDuration <= 0)
        {
            return 0;
        }

        // Remaining scaled time is floored at zero, then divided: 3 seconds left of 12 gives 0.25.
        float value = effectiveDuration - elapsed;

        if (value < 0)
        {
            value = 0;
        }

        return value / effectiveDuration;
    }

    private static void fillTimePairs()
    {
        // D2 pads to two digits, so 7 becomes "07".
        for (int i = 0; i < 100; i++)
        {
            // 0-99
            timePairs.Add(i.ToString("D2"));
        }
    }

    public string elapsedTimeString()
    {
        float currValue = elapsed;

        // Clamped so the text never shows more than one cycle or less than zero. The float
        // overload truncates, so 9.8 seconds shows as 00:00:09.
        if (currValue > effectiveDuration)
        {
            currValue = effectiveDuration;
        }

        if (currValue < 0)
        {
            currValue = 0;
        }

        if (cachedElapsedTime == (int)currValue)
        {
            return cachedElapsedString;
        }

        cachedElapsedString = secondsToString(currValue, true);

        return cachedElapsedString;
    }

    public float secondsRemaining()
    {
        // Measured against the scaled duration: duration 10 at double speed with 2 seconds elapsed
        // leaves 3.
        float currValue = effectiveDuration - elapsed;

        if (currValue < 0)
        {
            currValue = 0;
        }

        return currValue;
    }

    public string timeRemainingString()
    {
        float currValue = effectiveDuration - elapsed;

        if (currValue < 0)
        {
            currValue = 0;
        }

        // Rounds to the nearest second, unlike elapsedTimeString, which truncates; 4.6 seconds
        // left shows as 00:00:05.
        int roundedTime = Mathf.RoundToInt(currValue);

        int diffResult = cachedRemainingTime - roundedTime;

        // Reformats only when the rounded second changes; the empty check also forces formatting
        // on the first call.
        if (diffResult == 0 && !String.IsNullOrEmpty(cachedRemainingString))
        {
            return cachedRemainingString;
        }

        cachedRemainingTime = roundedTime;

        cachedRemainingString = secondsToString(roundedTime, true);

        return cachedRemainingString;
    }

    /// <summary>
    /// Uses the digit layout under ten minutes and localized word text from secondsToTextString at
    /// or above it, with a different refresh rule for each.
    /// </summary>
    public string timeRemainingStringShortFormat()
    {
        float currValue = effectiveDuration - elapsed;

        if (currValue < 0)
        {
            currValue = 0;
        }

        int roundedTime = Mathf.RoundToInt(currValue);

        // if < a few mins... we need more detail than this..
        int diffResult = cachedRemainingShortTime - roundedTime;

        if (diffResult == 0 && !String.IsNullOrEmpty(cachedRemainingStringShortFormat))
        {
            return cachedRemainingStringShortFormat;
        }

        // Under 600 seconds the digit form is rebuilt every time the rounded second changes.
        if (currValue < 10 * 60)//600 seconds 
        {
            // show a specific format
            cachedRemainingStringShortFormat = secondsToString(roundedTime, false);
            cachedRemainingShortTime = roundedTime;

            return cachedRemainingStringShortFormat;
        }

        // At ten minutes or more, the word text is kept while the cached seconds minus the current
        // ones is below 60. With 1200 cached and 1150 now, the difference is 50 and the old text
        // stays; at 1140 the difference reaches 60 and the text is rebuilt.
        if (diffResult < 60 && !String.IsNullOrEmpty(cachedRemainingStringShortFormat))
        {
            return cachedRemainingStringShortFormat;
        }

        cachedRemainingStringShortFormat = secondsToTextString(roundedTime);

        cachedRemainingShortTime = roundedTime;

        return cachedRemainingStringShortFormat;
    }

    /*
     * Returns a string of format: HH:MM:SS, or M:SS when hours are not shown
     * */
    public static string secondsToString(float intervalSeconds, bool showHours)
    {

        // The cast truncates toward zero, so 59.9 formats as 59 seconds.
        return secondsToString((int)intervalSeconds, showHours);
    }

    /// <summary>
    /// Matches the two layouts written by secondsToString.
    /// </summary>
    public static string zeroTime(bool showHours)
    {
        if (showHours)
        {
            return "00:00:00";
        }

        return "0:00";
    }

    public static string secondsToString(int intervalSeconds, bool showHours)
    {
        // Fills the shared table lazily on the first call of any formatter that reads it.
        if (timePairs.Count == 0)
        {
            fillTimePairs();
        }

        // Zero or negative input returns the zero text without touching the builders.
        if (intervalSeconds <= 0)
        {
            return MTimer.zeroTime(showHours);
        }

        int sourceSeconds = intervalSeconds;
        int remSeconds = sourceSeconds;
        int days = 0, hrs = 0, mins = 0;

        // Days are split off only above a full day and are folded back into hours afterwards, so
        // days never appear: 90061 seconds gives 1 day and 1 hour, shown as 25:01:01.
        if (remSeconds > 86400)
        {
            days = remSeconds / 86400;

            remSeconds = remSeconds - (days * 86400);
        }

        if (remSeconds >= 3600)
        {
            hrs = remSeconds / 3600;
            remSeconds = remSeconds - (hrs * 3600);
        }
        hrs = hrs + (days * 24);

        // Example: 3725 seconds leaves 125 after 1 hour, which gives 2 minutes and 5 seconds, so
        // the result is "01:02:05".
        if (remSeconds >= 60)
        {
            mins = remSeconds / 60;
            remSeconds = remSeconds - (mins * 60);
        }

        // timePairs only covers 0 to 99, so larger hour counts are built by concatenation: 360000
        // seconds gives "100:00:00".
        if ( hrs > 99 )
        {
            return hrs.ToString("D2") + ":" + mins.ToString("D2") + ":" + remSeconds.ToString("D2");    
        }

        if (showHours)
        {
            // Each pair of characters fills the digit slots around the colons of "00:00:00".
            timeString[0] = timePairs[hrs][0];
            timeString[1] = timePairs[hrs][1];

            timeString[3] = timePairs[mins][0];
            timeString[4] = timePairs[mins][1];

            timeString[6] = timePairs[remSeconds][0];
            timeString[7] = timePairs[remSeconds][1];

            return timeString.ToString();
        }

        // The short "0:00" template gets one minute character at index 0 and two second digits at
        // indexes 2 and 3.
        timeMinutesShort[0] = timePairs[mins][1];
        timeMinutesShort[2] = timePairs[remSeconds][0];
        timeMinutesShort[3] = timePairs[remSeconds][1];

        return timeMinutesShort.ToString();
    }

    /// <summary>
    /// Writes minutes and seconds into the shared "00:00" builder; for example, 125 seconds gives
    /// "02:05".
    /// </summary>
    public static string secondsToMinutesAndSecondsString(int intervalSeconds)
    {

        if (timePairs.Count == 0)
        {
            fillTimePairs();
        }

        if (intervalSeconds <= 0)
        {
            return "00:00";
        }

        int sourceSeconds = intervalSeconds;
        int remSeconds = sourceSeconds;
        int days = 0, hrs = 0, mins = 0;

        if (remSeconds > 86400)
        {
            days = remSeconds / 86400;

            remSeconds = remSeconds - (days * 86400);
        }

        if (remSeconds >= 3600)
        {
            hrs = remSeconds / 3600;
            remSeconds = remSeconds - (hrs * 3600);
        }
        hrs = hrs + (days * 24);

        if (remSeconds >= 60)
        {
            mins = remSeconds / 60;
            remSeconds = remSeconds - (mins * 60);
        }

        // Over 99 hours, hours and minutes are returned by concatenation instead.
        if (hrs > 99)
        {
            return hrs.ToString("D2") + ":" + mins.ToString("D2");
        }

        timeMinutesString[0] = timePairs[mins][0];
        timeMinutesString[1] = timePairs[mins][1];

        timeMinutesString[3] = timePairs[remSeconds][0];
        timeMinutesString[4] = timePairs[remSeconds][1];

        return timeMinutesString.ToString();
    }

    /// <summary>
    /// Formats as HH:MM and drops leftover seconds; shares its builder with
    /// secondsToMinutesAndSecondsString.
    /// </summary>
    public static string secondsToMinutesString(int intervalSeconds)
    {

        if (timePairs.Count == 0)
        {
            fillTimePairs();
        }

        if (intervalSeconds <= 0)
        {
            return "00:00";
        }

        // Any time from 1 to 60 seconds reports "00:01", so a short non-zero time never reads as
        // zero.
        if( intervalSeconds <= 60 )
        {
            return "00:01";
        }

        int sourceSeconds = intervalSeconds;
        int remSeconds = sourceSeconds;
        int days = 0, hrs = 0, mins = 0;

        if (remSeconds > 86400)
        {
            days = remSeconds / 86400;

            remSeconds = remSeconds - (days * 86400);
        }

        if (remSeconds >= 3600)
        {
            hrs = remSeconds / 3600;
            remSeconds = remSeconds - (hrs * 3600);
        }
        hrs = hrs + (days * 24);

        if (remSeconds >= 60)
        {
            mins = remSeconds / 60;
            remSeconds = remSeconds - (mins * 60);
        }

        if (hrs > 99)
        {
            return hrs.ToString("D2") + ":" + mins.ToString("D2");
        }

        // Example: 3725 seconds gives 1 hour and 2 minutes, written as "01:02".
        timeMinutesString[0] = timePairs[hrs][0];
        timeMinutesString[1] = timePairs[hrs][1];

        timeMinutesString[3] = timePairs[mins][0];
        timeMinutesString[4] = timePairs[mins][1];

        return timeMinutesString.ToString();
    }

    /// <summary>
    /// Produces localized text: 3 or more hours shows hours only, 0 hours shows minutes only, and 1
    /// to 2 hours shows both, with &lt;1&gt; and &lt;2&gt; replaced by the numbers.
    /// </summary>
    public static string secondsToTextString(int intervalSeconds)
    {
        if (intervalSeconds <= 0)
        {
            return zeroTime(false);
        }

        int sourceSeconds = intervalSeconds;
        int remSeconds = sourceSeconds;
        int days = 0, hrs = 0, mins = 0;

        if (remSeconds > 86400)
        {
            days = remSeconds / 86400;

            remSeconds = remSeconds - (days * 86400);
        }

        if (remSeconds >= 3600)
        {
            hrs = remSeconds / 3600;
            remSeconds = remSeconds - (hrs * 3600);
        }
        hrs = hrs + (days * 24);

        if (remSeconds >= 60)
        {
            mins = remSeconds / 60;
            remSeconds = remSeconds - (mins * 60);
        }


        // Above 2 hours, more than 10 leftover minutes rounds the hour count up: 3 h 15 m shows as
        // 4 hours, while 3 h 10 m shows as 3.
        if (hrs > 2)
        {
            if (mins > 10)
            {
                hrs++;
            }
            string ret = LocalizationController.stringForKey("show_time_hours");

            return ret.Replace("<1>", hrs.ToString());
        }

        // Seconds are dropped, so 45 seconds shows as 0 minutes.
        if (hrs == 0)
        {
            string ret1 = LocalizationController.stringForKey("show_time_minutes");
            return ret1.Replace("<1>", mins.ToString());
        }

        string ret2 = LocalizationController.stringForKey("show_time_hours_minutes");

        ret2 = ret2.Replace("<1>", hrs.ToString());
        ret2 = ret2.Replace("<2>", mins.ToString());

        return ret2;
    }
}
