/*
 * Keeps which stars a player has earned on each level, as one bit mask per level stored through
 * GameStateList. The constructor loads the masks, and setStarForLevel changes them in memory only,
 * so save must be called to persist changes. Levels and stars both count from 1: level n's mask
 * sits at index n - 1, and star s is bit s - 1. Totals and per-star counts are recomputed from the
 * masks on each call.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public sealed class StarsCompletedState
{
    /// <summary>
    /// Star s uses bit s - 1, so 31 stars fill bits 0 to 30 and leave the sign bit unused.
    /// </summary>
    private const int maxStarsPerLevel = 31;

    private readonly GameStateList stateList;

    private readonly List<int> levelStars = new List<int>(64);

    public StarsCompletedState(string stateKey)
    {
        stateList = new GameStateList(stateKey);
        loadState();
    }

    private void loadState()
    {
        levelStars.Clear();
        // Reads the layout that save writes, the level count followed by one mask per level, with
        // 0 passed as the fallback for each read.
        int levelCount = stateList.nextInt(0);
        for (int i = 0; i < levelCount; i++)
        {
            levelStars.Add(stateList.nextInt(0));
        }
    }

    public void save()
    {
        stateList.reset();
        stateList.pushState(levelStars.Count);
        for (int i = 0; i < levelStars.Count; i++)
        {
            stateList.pushState(levelStars[i]);
        }

        stateList.save();
    }

    public void clearState()
    {
        levelStars.Clear();
        stateList.removeFromState();
    }

    private static bool isValid(int levelNumber, int starNumber)
    {
        return levelNumber > 0 && starNumber > 0 && starNumber <= maxStarsPerLevel;
    }

    public bool starIsAchievedForLevel(int levelNumber, int starNumber)
    {
        // Out-of-range levels, levels never recorded and invalid stars all read as not achieved.
        if (!isValid(levelNumber, starNumber) || levelNumber > levelStars.Count)
        {
            return false;
        }

        // Example: mask 5 (binary 101) holds stars 1 and 3, so star 2 tests bit 1 and returns
        // false.
        return (levelStars[levelNumber - 1] & (1 << (starNumber - 1))) != 0;
    }

    public void setStarForLevel(int levelNumber, int starNumber, bool achieved)
    {
        if (!isValid(levelNumber, starNumber))
        {
            MDebug.LogError(string.Format("[StarsCompletedState] setStarForLevel was given level {0}, star {1}", levelNumber, starNumber));
            return;
        }

        // Clearing a star on a level that was never recorded changes nothing, so the list is not
        // grown for it.
        if (!achieved && levelNumber > levelStars.Count)
        {
            return;
        }

        // Missing levels up to this one are added as empty masks, e.g. setting level 3, star 2 on
        // an empty list gives [0, 0, 2].
        while (levelStars.Count < levelNumber)
        {
            levelStars.Add(0);
        }

        int bit = 1 << (starNumber - 1);
        if (achieved)
        {
            levelStars[levelNumber - 1] |= bit;
        }
        else
        {
            levelStars[levelNumber - 1] &= ~bit;
        }
    }

    /// <summary>
    /// Counts set bits one at a time; mask 7 gives 3.
    /// </summary>
    private static int starCount(int stars)
    {
        int count = 0;
        while (stars != 0)
        {
            count += stars & 1;
            stars >>= 1;
        }

        return count;
    }

    public int totalStars()
    {
        int total = 0;
        for (int i = 0; i < levelStars.Count; i++)
        {
            total += starCount(levelStars[i]);
        }

        return total;
    }

    /// <summary>
    /// x, y and z count the levels that have star 1, 2 and 3 respectively; higher stars are not
    /// counted.
    /// </summary>
    public Vector3 calculateAllLevelStats()
    {
        Vector3 stats = Vector3.zero;
        for (int i = 0; i < levelStars.Count; i++)
        {
            int stars = levelStars[i];
            if ((stars & 1) != 0)
            {
                stats.x += 1f;
            }

            if ((stars & 2) != 0)
            {
                stats.y += 1f;
            }

            if ((stars & 4) != 0)
            {
                stats.z += 1f;
            }
        }

        return stats;
    }

    public string dumpAllLevels()
    {
        StringBuilder sb = new StringBuilder(levelStars.Count * 12 + 40);
        sb.Append("[StarsCompletedState] ");
        sb.Append(levelStars.Count);
        sb.Append(" levels, ");
        sb.Append(totalStars());
        sb.Append(" stars");
        for (int i = 0; i < levelStars.Count; i++)
        {
            sb.Append("\nlevel ");
            sb.Append(i + 1);
            sb.Append(": ");
            sb.Append(starCount(levelStars[i]));
            sb.Append(" (");
            int stars = levelStars[i];
            // Prints at least three marks, plus more while higher bits remain: mask 5 prints (*-*)
            // and mask 9 prints (*--*).
            for (int star = 1; star <= 3 || (stars >> (star - 1)) != 0; star++)
            {
                sb.Append((stars & (1 << (star - 1))) != 0 ? '*' : '-');
            }

            sb.Append(")");
        }

        return sb.ToString();
    }
}
