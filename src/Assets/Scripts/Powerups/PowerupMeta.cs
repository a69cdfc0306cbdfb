/*
 * Describes one powerup, built from a command's positional arguments in the same order BoostMeta
 * uses but without a type lookup. It resolves both the button icon and the instructions icon. The
 * count and tutorial flag start at 0 and false, and nothing here loads or saves them; clearState
 * only puts them back to those values. IsUnlocked uses the same rule as boosts.
 */
using System;
using SVGImporter;
using UnityEngine;

[Serializable]
public sealed class PowerupMeta {
    public string powerupId;
    public string nameLocId;
    public string descriptionLocId;
    public string useInstructionsLocId;
    public string buttonSvgName;
    public string useInstructionsSvgName;

    public int levelUnlocked;
    public int coinCost;
    public int powerupCountPerPurchase;
    public int initialCount;
    public bool unusedPowerupUnlockBool;

    public SVGAsset  buttonSvg;
    public SVGAsset  useInstructionsSvg;

    public int currentCount;
    public bool hasSeenTutorial;
    
    public PowerupMeta(Command theCommand) {
        int index = 1;
        // Arguments start at index 1, and the id is lowercased so lookups do not depend on case.
        powerupId     = theCommand[index++].ToLower();
        nameLocId     = theCommand[index++];
        descriptionLocId    = theCommand[index++];
        useInstructionsLocId    = theCommand[index++];
        buttonSvgName       = theCommand[index++];
        useInstructionsSvgName    = theCommand[index++];
        levelUnlocked       = theCommand.intForArg(index++);
        coinCost            = theCommand.intForArg(index++);
        powerupCountPerPurchase        = theCommand.intForArg(index++);
        initialCount        = theCommand.intForArg(index++);

        // Both icon lookups need PowerupController.instance to exist at construction time.
        buttonSvg = PowerupController.instance.getSvgIcon(buttonSvgName);
        useInstructionsSvg = PowerupController.instance.getSvgIcon(useInstructionsSvgName);

        // STATE
        currentCount = 0;
        hasSeenTutorial = false;    
    }

    public bool IsUnlocked {
        get {

            if (currentCount > 0) 
                return true;

            // Example: with levelUnlocked 4 and a highest unlocked level of 3, the powerup counts
            // as unlocked only if currentCount is above 0.
            if (LevelController.instance.highestLevelUnlocked(null) >= levelUnlocked)
                return true;

            return false;
        }
    }

    public void clearState() {
        // Resets the count to 0 rather than to initialCount.
        currentCount = 0;
        hasSeenTutorial = false;    
    }
    
}
