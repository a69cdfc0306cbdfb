/*
 * Tracks Heroes Journey state: whether the mode is enabled and open, whether its callout was seen,
 * which play mode the current level was started in, and which levels have earned a hero star. Hero
 * stars are packed as bits into a list of GameStateFlags, 31 levels per entry. They are saved as a
 * count followed by each entry's int value. boostrap must run before any hero-star read or write,
 * since it creates the state list and loads the flags.
 */
using System.Collections.Generic;

public sealed class HeroesJourneyController : SingletonMono<HeroesJourneyController>
{
    private enum HeroesJourneyPlayMode
    {
        None,
        NormalStar,
        HeroStar
    }

    private HeroesJourneyPlayMode currentPlayMode;
    private const string HeroJourneyCalloutKey = "hj_calloutflag";
    private const string HeroStarStateKey = "hj_lvlherostarz";
    private GameStateList stateList;
    private List<GameStateFlags> heroStarFlags = new List<GameStateFlags>();
    /// <summary>
    /// Level n uses bit (n - 1) % 31 of entry (n - 1) / 31; level 1 is bit 0 of entry 0, and level
    /// 32 is bit 0 of entry 1.
    /// </summary>
    private int bitsPerInt = 31;

    public void boostrap()
    {
        stateList = new GameStateList(HeroStarStateKey);
        // The saved layout starts with the entry count, then one int per entry, matching what
        // setHeroStarStateForLevel writes.
        int totalChannels = stateList.nextInt();
        for (int i = 0; i < totalChannels; i++)
        {
            heroStarFlags.Add(new GameStateFlags(stateList.nextInt()));
        }

        currentPlayMode = HeroesJourneyPlayMode.None;
    }

    public static bool hasCalledOutHeroesJourney
    {
        get
        {
            return GameStateController.playerBoolForKey(HeroJourneyCalloutKey, false);
        }
        private set
        {
            GameStateController.setPlayerBoolForKey(HeroJourneyCalloutKey, value);
        }
    }

    public void startPlayingLevelFromHeroesJourney (int levelToPlay)
    {
        // Hero-star mode applies when the level's world has every star earned; otherwise the level
        // still counts as journey play with normal stars.
        if (isHeroStarModeUnlocked(levelToPlay))
        {
            currentPlayMode = HeroesJourneyPlayMode.HeroStar;
        }
        else
        {
            currentPlayMode = HeroesJourneyPlayMode.NormalStar;
        }
    }

    public void stopPlayingFromHeroesJourney()
    {
        currentPlayMode = HeroesJourneyPlayMode.None;
    }

    public bool isPlayingFromHeroesJourney()
    {
        return currentPlayMode == HeroesJourneyPlayMode.NormalStar || currentPlayMode == HeroesJourneyPlayMode.HeroStar;
    }

    public static bool isFeatureEnabled()
    {
        // check if we are heroes journey is enabled for the build environment
        if (PlaytimeOverseer.isReleaseBuild())
        {
            return EnvironmentController.boolForKey("enable heroes journey in release");
        }
        else
        {
            return EnvironmentController.boolForKey("enable heroes journey in dev");
        }
    }

    public static bool isHeroesJourneyOpen()
    {
        if (!isFeatureEnabled())
        {
            return false;
        }

        int highestLevel = SingletonMono<LevelController>.instance.highestAvailableLevel();
        int highestCompletedLevel = SingletonMono<LevelController>.instance.highestLevelCompleted();
        // Open only when every available level has been completed.
        if (highestCompletedLevel >= highestLevel)
        {
            return true;
        }
        else
        {
            // Falling below full completion clears the callout flag, so the info panel is shown
            // again once the mode reopens.
            hasCalledOutHeroesJourney = false;
            return false;
        }
    }

    public static void modeCalloutHasBeenViewed()
    {
        hasCalledOutHeroesJourney = true;
    }

    public static bool isHeroStarModeUnlocked (int levelNumber)
    {
        return isHeroStarModeUnlocked(SingletonMono<LevelController>.instance.worldForLevelNumber(levelNumber));
    }

    public static bool isHeroStarModeUnlocked(WorldMeta theWorld)
    {
        int starsEarned = SingletonMono<LevelController>.instance.starsEarnedInWorld(theWorld);
        // Unlocked means the stars earned in the world reach levels times the per-level maximum;
        // 10 levels with a maximum of 3 needs 30.
        int totalStarsInWorld = theWorld.totalLevels() * EnvironmentController.intForKey("max stars per level");
        return starsEarned >= totalStarsInWorld;
    }

    public bool isPlayingForAHeroStar(int levelNumber)
    {
        // All three must hold: the level was started in hero-star mode, the world is fully
        // starred, and this level itself has at least three stars.
        if (currentPlayMode == HeroesJourneyPlayMode.HeroStar && 
            isHeroStarModeUnlocked(levelNumber) && 
            SingletonMono<LevelController>.instance.totalStarsEarnedOnLevel(levelNumber) >= 3)
        {
            return true;
        }

        return false;
    }

    public int heroStarsEarnedInWorld (WorldMeta theWorld)
    {
        if (theWorld == null)
        {
            return 0;
        }
        int tally = 0;
        for (int levelNumber = theWorld.startLevel; levelNumber <= theWorld.endLevel; levelNumber++)
        {
            if (hasHeroStarForLevel (levelNumber))
            {
                tally++;
            }
        }

        return tally;
    }

    public int totalHeroStarCount()
    {
        int tally = 0;
        // Counts over levels 1 through the highest available level, one possible hero star per
        // level.
        for (int level = SingletonMono<LevelController>.instance.highestAvailableLevel(), i = 1; i <= level; i++)
        {
            if (hasHeroStarForLevel(i))
            {
                tally++;
            }
        }

        return tally;
    }

    public bool hasHeroStarForLevel(int levelNumber)
    {
        // Level numbers below 1 are treated as level 1.
        if (levelNumber < 1)
        {
            levelNumber = 1;
        }
        int bitIndex = levelNumber - 1;
        GameStateFlags flags = flagsForBitIndex(bitIndex);
        int relativeIndex = bitIndex % bitsPerInt;
        return flags.flagIsSet(relativeIndex);
    }

    public void tryAwardHeroStar(int levelNumber)
    {
        // Check to see if we are in heroes journey mode
        if (currentPlayMode != HeroesJourneyPlayMode.HeroStar)
        {
            return;
        }

        // Check to see if the level admits hero stars
        if (!isHeroStarModeUnlocked(levelNumber))
        {
            return;
        }

        // An existing hero star is left alone, so a save happens only when a new star is earned.
        if (hasHeroStarForLevel(levelNumber))
        {
            return;
        }

        setHeroStarStateForLevel(levelNumber, true);
    }

    private void setHeroStarStateForLevel (int levelNumber, bool didAchieve)
    {
        if (levelNumber < 1)
        {
            levelNumber = 1;
        }
        int bitIndex = levelNumber - 1;
        GameStateFlags flags = flagsForBitIndex(bitIndex);
        int relativeIndex = bitIndex % bitsPerInt;
        // After setting the bit, the whole list is rewritten and saved, count first and then each
        // entry, so the order matches boostrap's reads.
        flags.setFlag(relativeIndex, didAchieve);
        stateList.reset();
        stateList.pushState(heroStarFlags.Count);
        for (int i = 0; i < heroStarFlags.Count; i++)
        {
            stateList.pushState(heroStarFlags[i].intValue());
        }
        stateList.save();

        MDebug.LogOrange($"[setHeroStarStateForLevel] called for levelNumber:{levelNumber} and didAchieve:{didAchieve}");
    }

    public void clearState()
    {
        stateList.reset();
        // Saving after reset and clearing drops all hero stars, both in memory and in the stored
        // list.
        heroStarFlags.Clear();
        stateList.save();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private GameStateFlags flagsForBitIndex(int bitIndex)
    {
        int matchingIndex = bitIndex / bitsPerInt;
        // Reaching a bit beyond the loaded entries appends zeroed entries until the needed one
        // exists; level 70 needs entry 2, so a one-entry list grows to three.
        while (matchingIndex >= heroStarFlags.Count)
        {
            heroStarFlags.Add(new GameStateFlags(0));
        }
        return heroStarFlags[matchingIndex];
    }
}
