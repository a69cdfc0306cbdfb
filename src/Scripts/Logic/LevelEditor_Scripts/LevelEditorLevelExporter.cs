/*
 * Turns a level into a text export and into a one-line summary of its mechanics. levelExport works
 * on a copy of the level: it gathers every distinct level set the level uses and has
 * LevelEditorController load and export each one under a new name derived from the level name. It
 * then rewrites the copy to point at those names and appends the copy's own config last.
 * LevelEditorSummary walks the level's rows up to its three-star row count and maps each block
 * type, secondary type, treasure or row mechanic to a short name. It then splits those names into
 * sorted mechs and mods lists for a tab-separated line.
 */
using System.Collections.Generic;
using System.Text;
using System;

// creates export strings for a set of BaseLevelMetas
public sealed class LevelEditorLevelExporter
{
    /// <summary>
    /// Returns the set configs, one per line, followed by the level config. Trimming and ID
    /// replacement are applied to the copy made by makeCopy, not to theLevel. Loading each set
    /// replaces whatever set the editor controller had loaded.
    /// </summary>
    public static string levelExport(LevelMeta theLevel, string levelName, bool trim = false)
    {
        // a level has a bunch of level set strings, then the level itself.
        // each level set string has a set of row meta strings
        LevelMeta cloned = LevelMeta.makeCopy(theLevel, theLevel.itemID);

        if(trim == true)
        {
            // Passes 3 to the problem finder's trim; which sets are kept is decided there.
            LevelEditorProblemFinder.trimLevelSets(cloned, 3);
        }

        StringBuilder theBuilder = new StringBuilder(50);

        List<string> allLevelSets = new List<string>();
        // Each levelSets entry may hold several comma-separated IDs. They are flattened into one
        // list that keeps first-seen order and drops duplicates, so a shared set is exported once.
        // For example, entries "a,b" and "b,c" give a, b, c.
        for(int i = 0; i < cloned.levelSets.Count; i++)
        {
            string[] set = cloned.levelSets[i].Split(',');
            for(int j = 0; j < set.Length; j++)
            {
                if (allLevelSets.Contains(set[j]) == true)
                {
                    continue;
                }
                allLevelSets.Add(set[j]);
            }
        }

        // export the level set strings
        for (int i = 0; i < allLevelSets.Count; i++)
        {
            string original = allLevelSets[i];

            // this will re-save the level at the end
            string replacementSetName = "l" + levelName + "_" + i.ToString();
            SingletonMono<LevelEditorController>.instance.loadLevelSet(original);
            string i4 = SingletonMono<LevelEditorController>.instance.workingExportConfigs(replacementSetName);

            theBuilder.AppendLine(i4);

            // Occurrences of the old ID in the copy now point at the exported name, so the level
            // config appended below refers to the sets written above it.
            cloned.replaceLevelSetID(original, replacementSetName);
        }

        // export the level strings
        theBuilder.AppendLine(cloned.exportConfig(levelName));

        string returnStr = theBuilder.ToString();
        returnStr = returnStr.Replace("\r", string.Empty); // don't want weirdness from windows newlines

        return returnStr;
    }

    /// <summary>
    /// Builds a LevelEditorSummary and returns its tab-separated line.
    /// </summary>
    public static string levelSummary(LevelMeta theLevel)
    {
        LevelEditorSummary theSummary = new LevelEditorSummary(theLevel);
        return theSummary.ToString();
    }
}

// a level summary contains the information needed to generate 
// the mods and mechanics configuration list for a level
public sealed class LevelEditorSummary
{
    /// <summary>
    /// Sorted mechanic names found in the level's rows, excluding those routed to mods.
    /// </summary>
    public List<string> mechs;
    /// <summary>
    /// Sorted spinner, powerup and direction names, plus rec_ entries for recommended boosts.
    /// </summary>
    public List<string> mods;
    public string objective;

    public string levelID;
    public int levelRows;

    /// <summary>
    /// The three-star row count serves both as the reported row count and as the limit on how many
    /// rows are inspected.
    /// </summary>
    public LevelEditorSummary(LevelMeta theLevel)
    {
        objective = theLevel.objectiveMode.ToString();
        levelID = theLevel.itemID;
        levelRows = theLevel.rowsToStar(3);

        // figure out all the different kinds of mechanics
        Dictionary<string, string> mechanicsDict = new Dictionary<string, string>();

        ProceduralLevelFactory factory = SingletonMono<LevelEditorController>.instance.factory;
        int rowsInLevel = theLevel.rowsToStar(3);
        // Counts rows across all sets. Once it reaches rowsInLevel, the three breaks below leave
        // the row, set-ID and entry loops in turn. Because the check follows the increment, at
        // least one row is inspected even when rowsInLevel is zero or less.
        int total = 0;
        foreach (string setID in theLevel.levelSets)
        {
            string[] setsInArray = setID.Split(',');
            foreach (string nextSetID in setsInArray)
            {
                int theCount = factory.rowsInLevelSet(nextSetID);
                for (int i = 0; i < theCount; i++)
                {
                    LevelRowMeta levelRow = factory.rowForLevel(nextSetID, i);

                    // Specific rows are expanded to block metas, and each block's primary type,
                    // secondary type and treasure are all recorded. Other rows report their
                    // mechanics by name through the factory.
                    if (levelRow.isSpecificRow())
                    {
                        List<BlockMeta> theMetas = factory.buildRowMeta(levelRow, false);
                        foreach (BlockMeta theMeta in theMetas)
                        {
                            // The dictionary works as a set; the stored value is never read.
                            mechanicsDict[mechanicForString(theMeta.blockType.ToString())] = "yes";
                            mechanicsDict[mechanicForString(theMeta.blockTypeSecondary.ToString())] = "yes";
                            mechanicsDict[mechanicForString(theMeta.treasure.ToString())] = "yes";
                        }
                    }
                    else
                    {
                        List<string> allMechs = factory.allMechanicsInRow(levelRow);
                        foreach (string mech in allMechs)
                        {
                            string replaced = mechanicForString(mech);
                            mechanicsDict[replaced] = "yes";
                        }
                    }

                    total++;
                    if (total >= rowsInLevel)
                    {
                        break;
                    }
                }

                if (total >= rowsInLevel)
                {
                    break;
                }
            }

            if (total >= rowsInLevel)
            {
                break;
            }
        }

        // sort stuff into nice mods and mechs
        mechs = new List<string>();
        mods = new List<string>();

        var mcs = new List<string>(mechanicsDict.Keys);
        // Removes the marker that mechanicForString gives to strings starting with "square" or
        // "ball".
        mcs.Remove("none");
        foreach (string mech in mcs)
        {
            if(mech == "spinner" || mech == "powerup" || mech == "direction")
            {
                mods.Add(mech);
            }
            else
            {
                mechs.Add(mech);
            }
        }

        // BOOSTS
        List<BoostType> boosts = theLevel.boostRecommendations;
        for (int i = 0; i < boosts.Count; i++)
        {
            // For example, a boost named X becomes rec_x.
            string strik = string.Format("rec_{0}", boosts[i].ToString().ToLower());
            mods.Add(strik);
        }
        mechs.Sort();
        mods.Sort();
    }

    /// <summary>
    /// Fields are separated by tabs and list items by commas, so a level with itemID L1 might give
    /// "L1\tgems\t30\tice,knock\tspinner".
    /// </summary>
    public override string ToString()
    {
        string mech_str = String.Join(",", mechs.ToArray());
        string mod_str = String.Join(",", mods.ToArray());

        string returnStr = levelID + "\t" + objective + "\t";
        returnStr += levelRows.ToString() + "\t";
        returnStr += mech_str + "\t" + mod_str;

        return returnStr;
    }

    /// <summary>
    /// Normalises a raw type or mechanic string to a summary name. ":none" and "none:" are removed
    /// first, so "bomb:none" becomes "bomb" and then "boomies". Checks run in order and the first
    /// match wins, which is why the gold-ball treasure is caught as superpiffle before the "ball"
    /// prefix check could map it to "none". Some checks ignore case and others compare exactly, and
    /// anything unmatched is returned lowercased.
    /// </summary>
    public string mechanicForString(string thing)
    {
        thing = thing.Replace(":none", string.Empty).Replace("none:", string.Empty);

        // polymorph
        if (thing.StartsWithFast("polymorph") == true)
        {
            return "polymorph";
        }

        // knock
        if (thing.StartsWithFast("knock") == true)
        {
            return "knock";
        }

        // super piffle
        if (thing == BlockTreasureType.ball_gold.ToString())
        {
            return "superpiffle";
        }
        if (thing == BlockType.goldBallCrate.ToString())
        {
            return "superpiffle";
        }

        // boomies
        if (thing.StartsWithFast("bomb") == true)
        {
            return "boomies";
        }

        // shield
        if (thing.StartsWithFast("armour") == true)
        {
            return "shield";
        }

        // ice
        if (thing.StartsWithFast("ice") == true)
        {
            return "ice";
        }

        // lightning
        if (thing.Equals(BlockType.plusOnePowerup.ToString(), StringComparison.OrdinalIgnoreCase) == true)
        {
            return "lightning";
        }

        // pigata
        if (thing == BlockType.pinata.ToString())
        {
            return "pigata";
        }

        // pineapple
        if (thing == BlockType.pineapple.ToString())
        {
            return "pineapple";
        }

        // pineapple
        if (thing == BlockTreasureType.pineapple.ToString())
        {
            return "pineapple";
        }

        // roller
        if (thing.Equals(BlockType.boulderRolling.ToString(), StringComparison.OrdinalIgnoreCase) == true)
        {
            return "roller";
        }

        // spinner
        if (thing.Equals(BlockType.randomizer.ToString(), StringComparison.OrdinalIgnoreCase) == true)
        {
            return "spinner";
        }

        // novalue
        if (thing.StartsWithFast("square") == true)
        {
            return "none";
        }

        // novalue
        if (thing.StartsWithFast("ball") == true)
        {
            return "none";
        }

        return thing.ToLower();
    }
}
