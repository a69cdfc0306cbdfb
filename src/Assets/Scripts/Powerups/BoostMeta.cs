/*
 * Builds one boost's definition from a parsed command's positional arguments and looks up its
 * button icon through PowerupController. It keeps the boost's runtime state (count, an older
 * unlock flag and the tutorial flag) in a GameStateList keyed by the boost id. loadState reads the
 * three values in a fixed order, and saveState writes them back in that same order. clearState
 * deletes the stored record and reloads, so the fields return to their defaults.
 */
using System;
using SVGImporter;
using UnityEngine;
using System.Collections.Generic;

public sealed class BoostMeta {
    public string boostID;
    public BoostType boostType;
    public string nameLocId;
    public string descriptionLocId;
    public string useInstructionsLocId;
    public string buttonSvgName;
    public string useInstructionsSvgName;

    public int levelUnlocked;
    public int coinCost;
    public int powerupCountPerPurchase;
    public int initialCount;

    public SVGAsset  buttonSvg;

    public int currentCount;
    public bool hasSeenTutorial;

    private bool deprecatedIsUnlockedFlag;      // required becuase an older version did not save count as 0

    private GameStateList stateList;

    public BoostMeta(Command theCommand) {
        // Arguments start at index 1 and are read in a fixed order, so the command's argument
        // layout must match this sequence exactly.
        int index = 1;
        boostID     = theCommand[index++].ToLower();
        // Any id missing from boostTypeMap falls back to BoostType.none instead of throwing.
        boostType   = fastParseBoostType(boostID, BoostType.none);
        nameLocId     = theCommand[index++];
        descriptionLocId    = theCommand[index++];
        useInstructionsLocId    = theCommand[index++];
        buttonSvgName       = theCommand[index++];
        useInstructionsSvgName    = theCommand[index++];
        levelUnlocked       = theCommand.intForArg(index++);
        coinCost            = theCommand.intForArg(index++);
        powerupCountPerPurchase        = theCommand.intForArg(index++);
        initialCount        = theCommand.intForArg(index++);

        // PowerupController.instance must already exist when a boost is constructed.
        buttonSvg = PowerupController.instance.getSvgIcon(buttonSvgName);

        // STATE
        loadState();
        // Clamps a negative stored count to zero, so later code only ever sees counts of 0 or
        // more.
        if (currentCount < 0)
            currentCount = 0;
    }

    public bool IsUnlocked {
        get {

            if (currentCount > 0) 
                return true;

            // Example: with levelUnlocked 5, a highest unlocked level of 5 or more unlocks the
            // boost even when currentCount is 0.
            if (LevelController.instance.highestLevelUnlocked(null) >= levelUnlocked)
                return true;

            return false;
        }
    }


    private void loadState() {
        // The storage key is "bst_" plus the lowercased id, for example "bst_superpiffle".
        stateList = new GameStateList("bst_" + boostID);
        // The read order here (count, flag, tutorial) must match the push order in saveState;
        // missing values default to 0, false and false.
        currentCount = stateList.nextInt(0);
        deprecatedIsUnlockedFlag = stateList.nextBool(false);
        hasSeenTutorial = stateList.nextBool(false);
    }

	public void clearState()
	{
        if (stateList == null)
            return;

        stateList.removeFromState();
        // Reloading after removal resets currentCount to 0, not to initialCount.
        loadState();		
    }

    public void saveState() {
        // The reset drops the previous entries so the three pushes below replace the record
        // instead of adding to it.
        stateList.reset();
        stateList.pushState(currentCount);
        stateList.pushState(deprecatedIsUnlockedFlag);
        stateList.pushState(hasSeenTutorial);
        stateList.save();
    }

    /// <summary>
    /// Example: with levelUnlocked 3, level 2 returns false, while level 3 returns true only until
    /// the tutorial has been seen.
    /// </summary>
    public bool canDoCalloutForLevel(int levelNumber) {
        if (levelNumber < levelUnlocked)
            return false;

        if (hasSeenTutorial)
            return false;

        return true;
    }

    static Dictionary<string, BoostType> boostTypeMap;
    /// <summary>
    /// Fills the lookup table before the first call to fastParseBoostType; both "canofballs" and
    /// "canofpiffles" resolve to canOfPiffles.
    /// </summary>
    static BoostMeta() {
        var _map = new Dictionary<string, BoostType> { };
        _map.Add("none", BoostType.none);
        _map.Add("canofballs", BoostType.canOfPiffles);
        _map.Add("bouncevision", BoostType.bounceVision);
        _map.Add("superpiffle", BoostType.superPiffle);
        _map.Add("canofpiffles", BoostType.canOfPiffles);
        boostTypeMap = _map;
    }

    // fastparse which doesn't throw exceptions
    public static BoostType fastParseBoostType(string raw, BoostType defaultType = BoostType.none) {
        BoostType value;
        // The input is lowercased first, so "SuperPiffle" and "superpiffle" both match.
        if (BoostMeta.boostTypeMap.TryGetValue(raw.ToLower(), out value))
            return value;

        return defaultType;      
    }


}
