/*
 * Tracks the player's lives, their timed regeneration and a period of infinite lives, stored in
 * the GameStateList "lifes". The static methods go through the singleton and log an error when it
 * is absent. Every read or change first calls ensureLoaded, directly or through regenerateLives,
 * which reads the saved values once. Each change is written back by saveState in the fixed order
 * lives, next life time, infinite-lives end. Regeneration runs when livesLeft is read, before each
 * take or give, and once a second in Update once the state is loaded.
 */
using System;
using SVGImporter;
using UnityEngine;

public sealed class LifeController : SingletonMono<LifeController>
{
    private const string infiniteLivesRewardID = "infinitelives";
    private const string lastLifeAdPlacement = "adPlacement_rewardedVideo_activateLastLife";

    public SVGAsset infiniteLivesIcon;

    private GameStateList stateList;
    private int lives;
    private DateTime nextLifeTime = DateTime.MinValue;
    private DateTime infiniteLivesEndTime = DateTime.MinValue;
    private float regenerationCheckTimer;

    public int maxLives
    {
        // Read from the environment (default 5) and never less than 1.
        get { return Mathf.Max(1, EnvironmentController.intForKey("max lives", 5)); }
    }

    public int lifeRegenerationTime
    {
        // Minutes are converted to seconds: the default 30 gives 1800.
        get { return Mathf.Max(1, EnvironmentController.intForKey("life regeneration minutes", 30)) * 60; }
    }

    public int livesLeft
    {
        get
        {
            regenerateLives();
            return lives;
        }
    }

    public static bool hasLivesLeft()
    {
        if (instance == null)
        {
            MDebug.LogError("[LifeController] hasLivesLeft() without a LifeController in the scene");
            // Without a controller it returns true, so play is not blocked.
            return true;
        }

        return instance.hasInfiniteLives() || instance.livesLeft > 0;
    }

    public static bool isNextLifeAnAdLife()
    {
        if (instance == null || instance.hasInfiniteLives())
        {
            return false;
        }

        if (!EnvironmentController.boolForKey("last life requires ad", false))
        {
            return false;
        }

        // A life counts as an ad life only when the setting is on, exactly one life is left and
        // the ad placement is available.
        return instance.livesLeft == 1 && AdNetworkController.adPlacementIsAvailable(lastLifeAdPlacement);
    }

    public static void removeLife()
    {
        if (instance == null)
        {
            MDebug.LogError("[LifeController] removeLife() without a LifeController in the scene");
            return;
        }

        instance.loseLife();
    }

    public static void addLife()
    {
        if (instance == null)
        {
            MDebug.LogError("[LifeController] addLife() without a LifeController in the scene");
            return;
        }

        instance.gainLife();
    }

    public static void refillLives()
    {
        if (instance == null)
        {
            MDebug.LogError("[LifeController] refillLives() without a LifeController in the scene");
            return;
        }

        instance.fillLives();
    }

    public static void checkForOutOfHeartsFailure()
    {
        // Returns early while lives remain. Otherwise it logs the out-of-hearts event with the
        // current level, or -1 when there is none.
        if (instance == null || hasLivesLeft())
        {
            return;
        }

        MDebug.Log("[LifeController] Out of lives");
        LevelMeta theLevel = SingletonMono<PlaytimeOverseer>.instance != null ? SingletonMono<PlaytimeOverseer>.instance.currentLevel() : null;
        if (theLevel != null)
        {
            PiffleAnalyticsController.instance.logEventOutOfHearts(theLevel.levelNumber, theLevel.revision, theLevel.mapId);
        }
        else
        {
            PiffleAnalyticsController.instance.logEventOutOfHearts(-1);
        }
    }

    public static bool isInfiniteLivesReward(string itemID)
    {
        if (string.IsNullOrEmpty(itemID))
        {
            return false;
        }

        // The reward ID is the part before the first ':', trimmed and compared without case, so
        // "InfiniteLives : 3" matches.
        int separator = itemID.IndexOf(':');
        string rewardID = separator >= 0 ? itemID.Substring(0, separator) : itemID;
        return string.Equals(rewardID.Trim(), infiniteLivesRewardID, StringComparison.OrdinalIgnoreCase);
    }

    public static string getInfiniteLivesRewardCountString(int count)
    {
        // The localized format carries a "<1>" placeholder. When it is missing, 3 gives "3h".
        string format = LocalizationController.stringForKey("show_time_hours");
        if (string.IsNullOrEmpty(format))
        {
            return count + "h";
        }

        return format.Replace("<1>", count.ToString());
    }

    public bool hasInfiniteLives()
    {
        ensureLoaded();
        return TimeController.timeNow() < infiniteLivesEndTime;
    }

    public void awardInfiniteLives(int hours)
    {
        if (hours <= 0)
        {
            return;
        }

        ensureLoaded();
        DateTime now = TimeController.timeNow();
        // Time is added to the later of now and the current end: 2 hours remaining plus an award
        // of 3 ends 5 hours from now.
        DateTime from = infiniteLivesEndTime > now ? infiniteLivesEndTime : now;
        infiniteLivesEndTime = from.AddHours(hours);
        MDebug.Log("[LifeController] Infinite lives for " + hours + "h, until " + infiniteLivesEndTime.ToString("u"));
        saveState();
    }

    private void Update()
    {
        // Unscaled time keeps the checks running while Time.timeScale is 0.
        regenerationCheckTimer += Time.unscaledDeltaTime;
        if (regenerationCheckTimer < 1f)
        {
            return;
        }

        regenerationCheckTimer = 0f;
        // Update does not load the state itself; it waits until another call has loaded it.
        if (stateList != null)
        {
            regenerateLives();
        }
    }

    private void loseLife()
    {
        regenerateLives();

        if (hasInfiniteLives())
        {
            MDebug.Log("[LifeController] Infinite lives: no life taken");
            return;
        }

        if (lives <= 0)
        {
            MDebug.LogWarning("[LifeController] removeLife() with no lives left");
            return;
        }

        // The timer starts only when a life is lost from full; below full, a timer is already
        // running. Losing one of 5/5 sets the next life to now + 30 minutes.
        if (lives >= maxLives)
        {
            nextLifeTime = TimeController.timeNow().AddSeconds(lifeRegenerationTime);
        }

        lives--;
        MDebug.Log("[LifeController] Life taken: " + lives + "/" + maxLives);
        saveState();
    }

    private void gainLife()
    {
        regenerateLives();

        if (hasInfiniteLives())
        {
            return;
        }

        if (lives >= maxLives)
        {
            return;
        }

        lives++;
        // Reaching full clears the timer, so the next loss from full starts a fresh period.
        if (lives >= maxLives)
        {
            nextLifeTime = DateTime.MinValue;
        }

        MDebug.Log("[LifeController] Life given: " + lives + "/" + maxLives);
        saveState();
    }

    private void fillLives()
    {
        ensureLoaded();
        lives = maxLives;
        nextLifeTime = DateTime.MinValue;
        MDebug.Log("[LifeController] Lives refilled: " + lives + "/" + maxLives);
        saveState();
    }

    private void regenerateLives()
    {
        ensureLoaded();

        int max = maxLives;
        if (lives >= max)
        {
            return;
        }

        DateTime now = TimeController.timeNow();
        // When there is no timer, or the timer is more than one period away (for example after the
        // clock moved back), a new period starts from now and no life is added on this call.
        if (nextLifeTime == DateTime.MinValue || nextLifeTime > now.AddSeconds(lifeRegenerationTime))
        {
            nextLifeTime = now.AddSeconds(lifeRegenerationTime);
            saveState();
            return;
        }

        int regenerated = 0;
        // Catches up on several elapsed periods while keeping the remainder. With 2 of 5 lives and
        // the timer due 40 minutes ago (30-minute period), lives go to 3 and then 4, and the next
        // life is due in 20 minutes.
        while (lives < max && now >= nextLifeTime)
        {
            lives++;
            regenerated++;
            nextLifeTime = nextLifeTime.AddSeconds(lifeRegenerationTime);
        }

        if (regenerated == 0)
        {
            return;
        }

        if (lives >= max)
        {
            nextLifeTime = DateTime.MinValue;
        }

        MDebug.Log("[LifeController] Lives regenerated: +" + regenerated + ", " + lives + "/" + max);
        saveState();
    }

    private void ensureLoaded()
    {
        if (stateList != null)
        {
            return;
        }

        stateList = new GameStateList("lifes");
        // A fresh save starts with full lives, no timer and no infinite lives.
        lives = stateList.nextInt(maxLives);
        nextLifeTime = stateList.nextDate(DateTime.MinValue);
        infiniteLivesEndTime = stateList.nextDate(DateTime.MinValue);
        if (lives < 0)
        {
            lives = 0;
        }
    }

    private void saveState()
    {
        // The list is reset, then filled in the same order that ensureLoaded reads the values
        // back.
        stateList.reset();
        stateList.pushState(lives);
        stateList.pushState(nextLifeTime);
        stateList.pushState(infiniteLivesEndTime);
        stateList.save();
    }
}
