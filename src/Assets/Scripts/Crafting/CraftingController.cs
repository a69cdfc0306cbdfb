/*
 * Keeps the crafting catalogue and the player's crafting progress in a singleton. The script
 * commands registered in bootstrap fill the ingredient, pattern and map-unlock tables.
 * bootstrapDidComplete then reads saved state, matching saved IDs against those tables. Ingredient
 * counts and pattern unlocked/crafted flags live on the CraftingIngredient and CraftingPattern
 * objects, and saveState writes all of them back at once after awards, selections and pattern
 * changes. Loot helpers choose ingredient and pattern drops, gated by unlock flags in
 * GameStateController. The selected crafted pattern decides which piffle SVG set is drawn.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SVGImporter;
using UnityEngine;

public sealed class CraftingController : SingletonMono<CraftingController>
{
    public const string gameStateKey = "crft";
    public const string genericPatternUnlockID = "crafting_pattern";

    /// <summary>
    /// Piffle SVG names join the active pattern's svgName, or this default, with one of the
    /// suffixes below, e.g. "piffle" + "_thrown".
    /// </summary>
    private const string defaultPiffleSvgName = "piffle";
    private const string preparedSvgSuffix = "_prepared";
    private const string thrownSvgSuffix = "_thrown";
    private const string hitSvgSuffix = "_hit";
    private const string crateSvgSuffix = "_crate";
    private const string patternUnlockSvgName = "crafting_pattern_unlock";
    private const string rarityBadgeSvgPrefix = "crafting_badge_";

    /// <summary>
    /// The list keeps definition order for saving, summaries and "first" lookups, and the
    /// dictionary beside it gives case-insensitive lookup by ID; define methods update both
    /// together.
    /// </summary>
    private readonly List<CraftingIngredient> ingredients = new List<CraftingIngredient>();
    private readonly Dictionary<string, CraftingIngredient> ingredientsByID = new Dictionary<string, CraftingIngredient>(StringComparer.OrdinalIgnoreCase);
    private readonly List<CraftingPattern> patterns = new List<CraftingPattern>();
    private readonly Dictionary<string, CraftingPattern> patternsByID = new Dictionary<string, CraftingPattern>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Map key to the ID of the pattern unlocked there; the pattern ID is stored as given and not
    /// checked against defined patterns.
    /// </summary>
    private readonly Dictionary<string, string> mapKeyPatternUnlocks = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// One shuffle bag per rarity, used only while a loot-bag session is open; bags are built
    /// lazily in ingredientLootDrop and discarded by beginIngredientLootBag and
    /// endIngredientLootBag.
    /// </summary>
    private readonly Dictionary<CraftingRarity, ShuffleBag<string>> ingredientLootBags = new Dictionary<CraftingRarity, ShuffleBag<string>>();
    private bool ingredientLootBagIsOpen;

    private GameStateList stateList;
    /// <summary>
    /// Both are persisted: the pattern chosen in selectPattern and the first ingredient ever
    /// awarded, each stored as an empty string when unset.
    /// </summary>
    private string selectedPatternID;
    private string firstIngredientID;

    public SVGAsset patternUnlockSVG
    {
        get { return SvgLibrary.svgWithName(patternUnlockSvgName); }
    }

    // Bootstrap

    public void bootstrap()
    {
        // Only the handlers are registered here; saved state is resolved against whatever has been
        // defined when bootstrapDidComplete runs, and unknown saved IDs are dropped.
        CommandDispatch.dispatcher.registerFunction("defineCraftingIngredient", defineCraftingIngredient);
        CommandDispatch.dispatcher.registerFunction("defineCraftingPattern", defineCraftingPattern);
        CommandDispatch.dispatcher.registerFunction("defineCraftingMapUnlock", defineCraftingMapUnlock);
    }

    public void bootstrapDidComplete()
    {
        loadState();
        MDebug.Log(string.Format("[CraftingController] {0} ingredients, {1} patterns ({2} unlocked, {3} crafted)", ingredients.Count, patterns.Count, unlockedPatternCount(), craftedPatternCount()));
    }

    private void defineCraftingIngredient(Command theCommand)
    {
        CraftingIngredient ingredient = new CraftingIngredient(theCommand);
        if (string.IsNullOrEmpty(ingredient.itemID))
        {
            MDebug.LogError(string.Format("[CraftingController] Ingredient without an ID: '{0}'", theCommand));
            return;
        }

        // A redefinition replaces the earlier entry. The old object leaves the list and the new
        // one is appended, so it moves to the end of definition order and starts with a count of
        // 0.
        CraftingIngredient previous;
        if (ingredientsByID.TryGetValue(ingredient.itemID, out previous))
        {
            ingredients.Remove(previous);
        }

        ingredients.Add(ingredient);
        ingredientsByID[ingredient.itemID] = ingredient;
    }

    private void defineCraftingPattern(Command theCommand)
    {
        CraftingPattern pattern = new CraftingPattern(theCommand);
        if (string.IsNullOrEmpty(pattern.itemID))
        {
            MDebug.LogError(string.Format("[CraftingController] Pattern without an ID: '{0}'", theCommand));
            return;
        }

        // Undefined ingredients only produce a warning and the pattern is still kept;
        // hasIngredientsFor returns false for it while the ingredient stays undefined.
        List<string> patternIngredients = pattern.ingredientList();
        for (int i = 0; i < patternIngredients.Count; i++)
        {
            if (!ingredientsByID.ContainsKey(patternIngredients[i]))
            {
                MDebug.LogWarning(string.Format("[CraftingController] Pattern '{0}' needs undefined ingredient '{1}'", pattern.itemID, patternIngredients[i]));
            }
        }

        CraftingPattern previous;
        if (patternsByID.TryGetValue(pattern.itemID, out previous))
        {
            patterns.Remove(previous);
        }

        patterns.Add(pattern);
        patternsByID[pattern.itemID] = pattern;
    }

    private void defineCraftingMapUnlock(Command theCommand)
    {
        // Argument 1 is the map key and 2 the pattern ID; a repeated map key overwrites the
        // earlier mapping.
        string mapKey = theCommand[1];
        string patternID = theCommand[2];
        if (string.IsNullOrEmpty(mapKey) || string.IsNullOrEmpty(patternID))
        {
            MDebug.LogError(string.Format("[CraftingController] Map unlock needs a map key and a pattern: '{0}'", theCommand));
            return;
        }

        mapKeyPatternUnlocks[mapKey] = patternID;
    }

    /// <summary>
    /// Matching is case-insensitive. Anything other than rare or uncommon becomes common, with a
    /// warning unless the text was "common", e.g. "Epic" or null → common plus a warning.
    /// </summary>
    public static CraftingRarity parseRarity(string raw)
    {
        if (string.Equals(raw, "rare", StringComparison.OrdinalIgnoreCase))
        {
            return CraftingRarity.rare;
        }

        if (string.Equals(raw, "uncommon", StringComparison.OrdinalIgnoreCase))
        {
            return CraftingRarity.uncommon;
        }

        if (!string.Equals(raw, "common", StringComparison.OrdinalIgnoreCase))
        {
            MDebug.LogWarning(string.Format("[CraftingController] Unknown rarity '{0}', using common", raw));
        }

        return CraftingRarity.common;
    }

    // State

    private void loadState()
    {
        // Save layout, read in this order: selected pattern ID, first ingredient ID, ingredient
        // count N then N "id:count" entries, pattern count M then M "id:unlocked:crafted" entries.
        // saveState writes the same order, so the two methods must change together.
        stateList = new GameStateList(gameStateKey);
        selectedPatternID = stateList.nextString(string.Empty);
        firstIngredientID = stateList.nextString(string.Empty);

        // Counts and flags are reset first so that anything absent from the save, such as newly
        // defined items or everything after clearState, starts at zero and locked.
        for (int i = 0; i < ingredients.Count; i++)
        {
            ingredients[i].setCount(0);
        }

        for (int i = 0; i < patterns.Count; i++)
        {
            patterns[i].setState(false, false);
        }

        int ingredientCount = stateList.nextInt(0);
        for (int i = 0; i < ingredientCount; i++)
        {
            string[] info = stateList.nextString(string.Empty).Split(':');
            // Malformed entries are skipped silently, unknown IDs with a warning.
            if (info.Length != 2)
            {
                continue;
            }

            CraftingIngredient ingredient = ingredientWithID(info[0]);
            if (ingredient == null)
            {
                MDebug.LogWarning(string.Format("[CraftingController] Invalid ingredient ID '{0}' found in save game.", info[0]));
                continue;
            }

            // parseInt is given 0 as its fallback, and setCount clamps negatives to 0.
            ingredient.setCount(info[1].parseInt(0));
        }

        int patternCount = stateList.nextInt(0);
        for (int i = 0; i < patternCount; i++)
        {
            string[] info = stateList.nextString(string.Empty).Split(':');
            if (info.Length != 3)
            {
                continue;
            }

            CraftingPattern pattern = patternWithID(info[0]);
            if (pattern == null)
            {
                MDebug.LogWarning(string.Format("[CraftingController] Invalid pattern ID '{0}' found in save game.", info[0]));
                continue;
            }

            // setState forces unlocked when crafted is set, e.g. "p:0:1" loads as unlocked and
            // crafted.
            pattern.setState(info[1].parseBool(false), info[2].parseBool(false));
        }
    }

    public void saveState()
    {
        // stateList is still null if a save happens before bootstrapDidComplete has loaded state.
        if (stateList == null)
        {
            stateList = new GameStateList(gameStateKey);
        }

        // The list is rebuilt from scratch each time, so every defined ingredient and pattern is
        // written, zero counts and locked patterns included.
        stateList.reset();
        stateList.pushState(selectedPatternID ?? string.Empty);
        stateList.pushState(firstIngredientID ?? string.Empty);

        stateList.pushState(ingredients.Count);
        for (int i = 0; i < ingredients.Count; i++)
        {
            stateList.pushState(ingredients[i].itemID + ":" + ingredients[i].count().ToString());
        }

        stateList.pushState(patterns.Count);
        for (int i = 0; i < patterns.Count; i++)
        {
            // Flags are written as "1" or "0", e.g. an unlocked, uncrafted pattern "p" is saved as
            // "p:1:0".
            string unlockString = patterns[i].isUnlocked() ? "1" : "0";
            string craftedString = patterns[i].isCrafted() ? "1" : "0";
            stateList.pushState(patterns[i].itemID + ":" + unlockString + ":" + craftedString);
        }

        stateList.save();
    }

    public void clearState()
    {
        if (stateList == null)
        {
            stateList = new GameStateList(gameStateKey);
        }

        // After the saved data is removed, loadState resets every count, flag and selection before
        // reading whatever remains under the key; open loot bags are dropped as well.
        stateList.removeFromState();
        endIngredientLootBag();
        loadState();
        NotificationServer.instance.postNotification("PatternUpdated");
    }

    /// <summary>
    /// Reached from CraftingPattern.unlock and craft; every such change saves the whole state and
    /// passes the changed pattern to listeners.
    /// </summary>
    public void patternDidChange(CraftingPattern thePattern)
    {
        saveState();
        NotificationServer.instance.postNotification("PatternUpdated", thePattern);
    }

    // Availability

    public static bool canShowCrafting()
    {
        // Crafting can be shown only when the singleton exists and at least one pattern is
        // defined.
        return instance != null && instance.patterns.Count > 0;
    }

    public static bool areCraftingItemsAvailable()
    {
        if (!canShowCrafting())
        {
            return false;
        }

        // Items are available once an ingredient has ever been awarded, or once the highest
        // completed level reaches the environment threshold; without a GameStateController the
        // level counts as 0, e.g. threshold 5 with level 4 → false unless firstIngredient is
        // unlocked.
        if (GameStateController.itemIsUnlocked(GameStateLocks.firstIngredient))
        {
            return true;
        }

        int highestCompleted = GameStateController.instance != null ? GameStateController.instance.getHighestLevelCompleted(false) : 0;
        return highestCompleted >= EnvironmentController.intForKey("drop ingredients after level");
    }

    public static bool canShowCraftingIAPs()
    {
        return areCraftingItemsAvailable();
    }

    private static bool commonsAreUnlockedByDefault()
    {
        return EnvironmentController.boolForKey("crafting commons are unlocked by default");
    }

    /// <summary>
    /// The rest of this class treats a pattern as unlocked when this is true: its own flag is set,
    /// or it is common and the environment setting unlocks commons by default. null is never
    /// usable.
    /// </summary>
    private static bool patternIsUsable(CraftingPattern thePattern)
    {
        if (thePattern == null)
        {
            return false;
        }

        if (thePattern.isUnlocked())
        {
            return true;
        }

        return thePattern.rarity == CraftingRarity.common && commonsAreUnlockedByDefault();
    }

    // Lookups

    public static bool isGenericPatternUnlock(string itemID)
    {
        return string.Equals(itemID, genericPatternUnlockID, StringComparison.OrdinalIgnoreCase);
    }

    public bool isPattern(string itemID)
    {
        // The generic pattern-unlock ID counts as a pattern though no CraftingPattern carries it,
        // so patternWithID can return null for an ID accepted here.
        return isGenericPatternUnlock(itemID) || patternWithID(itemID) != null;
    }

    public bool isIngredient(string itemID)
    {
        return ingredientWithID(itemID) != null;
    }

    public CraftingPattern patternWithID(string patternID)
    {
        CraftingPattern pattern;
        // Any ":count" suffix is stripped before lookup, so "gem:3" finds "gem".
        if (patternID != null && patternsByID.TryGetValue(withoutCount(patternID), out pattern))
        {
            return pattern;
        }

        return null;
    }

    public CraftingIngredient ingredientWithID(string ingredientID)
    {
        CraftingIngredient ingredient;
        if (ingredientID != null && ingredientsByID.TryGetValue(withoutCount(ingredientID), out ingredient))
        {
            return ingredient;
        }

        return null;
    }

    /// <summary>
    /// Cuts at the first colon, e.g. "gem:3:x" → "gem"; an ID without a colon is returned
    /// unchanged.
    /// </summary>
    private static string withoutCount(string itemID)
    {
        int separator = itemID.IndexOf(':');
        return separator >= 0 ? itemID.Substring(0, separator) : itemID;
    }

    public List<string> allPatternIDs()
    {
        List<string> output = new List<string>(patterns.Count);
        for (int i = 0; i < patterns.Count; i++)
        {
            output.Add(patterns[i].itemID);
        }

        return output;
    }

    public List<string> allLockedPatternIDs()
    {
        List<string> output = new List<string>();
        for (int i = 0; i < patterns.Count; i++)
        {
            if (!patterns[i].isUnlocked())
            {
                output.Add(patterns[i].itemID);
            }
        }

        return output;
    }

    public List<string> allIngredientIDs()
    {
        List<string> output = new List<string>(ingredients.Count);
        for (int i = 0; i < ingredients.Count; i++)
        {
            output.Add(ingredients[i].itemID);
        }

        return output;
    }

    public List<CraftingPattern> allCraftingPatternsSorted()
    {
        // Sorting a copy leaves the definition order of patterns untouched.
        List<CraftingPattern> output = new List<CraftingPattern>(patterns);
        output.Sort(new CraftingPatternComparer());
        return output;
    }

    /// <summary>
    /// The first defined pattern serves as the tutorial pattern throughout this class; null when
    /// none exist.
    /// </summary>
    public string firstPattern()
    {
        return patterns.Count > 0 ? patterns[0].itemID : null;
    }

    /// <summary>
    /// Tries three sources in turn: the saved first-awarded ingredient if it is still defined, then
    /// the first defined ingredient of the tutorial pattern, then the first defined ingredient
    /// overall, else null.
    /// </summary>
    public string firstIngredient()
    {
        if (!string.IsNullOrEmpty(firstIngredientID) && ingredientWithID(firstIngredientID) != null)
        {
            return firstIngredientID;
        }

        CraftingPattern tutorialPattern = patternWithID(firstPattern());
        if (tutorialPattern != null)
        {
            List<string> patternIngredients = tutorialPattern.ingredientList();
            for (int i = 0; i < patternIngredients.Count; i++)
            {
                if (ingredientWithID(patternIngredients[i]) != null)
                {
                    return patternIngredients[i];
                }
            }
        }

        return ingredients.Count > 0 ? ingredients[0].itemID : null;
    }

    public string patternUnlockForMapKey(string mapKey)
    {
        string patternID;
        if (mapKey != null && mapKeyPatternUnlocks.TryGetValue(mapKey, out patternID))
        {
            return patternID;
        }

        return null;
    }

    public SVGAsset getRarityBadge(CraftingRarity rarity)
    {
        // Badge names use the enum name, e.g. "crafting_badge_rare".
        return SvgLibrary.svgWithName(rarityBadgeSvgPrefix + rarity.ToString());
    }

    // Counts

    public int unlockedPatternCount()
    {
        int output = 0;
        for (int i = 0; i < patterns.Count; i++)
        {
            if (patterns[i].isUnlocked())
            {
                output++;
            }
        }

        return output;
    }

    public int craftedPatternCount()
    {
        int output = 0;
        for (int i = 0; i < patterns.Count; i++)
        {
            if (patterns[i].isCrafted())
            {
                output++;
            }
        }

        return output;
    }

    public static string inventorySummaryAbbreviated()
    {
        if (instance == null)
        {
            return string.Empty;
        }

        // Each ingredient adds its ID cut to three characters and its count, all joined by commas
        // in definition order, e.g. "ruby" with 2 and "ox" with 0 give "rub,2,ox,0".
        StringBuilder sb = new StringBuilder(25);
        for (int i = 0; i < instance.ingredients.Count; i++)
        {
            CraftingIngredient current = instance.ingredients[i];
            if (sb.Length > 0)
            {
                sb.Append(",");
            }
            sb.Append(current.itemID.Length > 3 ? current.itemID.Substring(0, 3) : current.itemID);
            sb.Append(",");
            sb.Append(current.count().ToString());
        }

        return sb.ToString();
    }

    // Ingredients

    public static bool hasIngredientsFor(CraftingPattern thePattern)
    {
        if (thePattern == null || instance == null)
        {
            return false;
        }

        // Every listed ingredient must be defined and held in at least the pattern's summed
        // amount; a pattern with no ingredients passes.
        List<string> patternIngredients = thePattern.ingredientList();
        for (int i = 0; i < patternIngredients.Count; i++)
        {
            CraftingIngredient ingredient = instance.ingredientWithID(patternIngredients[i]);
            if (ingredient == null || ingredient.count() < thePattern.amountNeeded(patternIngredients[i]))
            {
                return false;
            }
        }

        return true;
    }

    public void awardIngredient(string ingredientID, int amount)
    {
        CraftingIngredient ingredient = ingredientWithID(ingredientID);
        if (ingredient == null)
        {
            MDebug.LogError(string.Format("[CraftingController] Tried to award invalid ingredient ID '{0}'", ingredientID));
            return;
        }

        // The ID is checked before the amount, so an invalid ID logs an error even when the amount
        // is 0.
        if (amount <= 0)
        {
            return;
        }

        ingredient.setCount(ingredient.count() + amount);
        ingredient.highlightDisplay = true;

        // The first award ever records which ingredient it was and unlocks firstIngredient, which
        // also ends the forced tutorial drop in ingredientLootDrop.
        if (GameStateController.itemIsLocked(GameStateLocks.firstIngredient))
        {
            firstIngredientID = ingredient.itemID;
            GameStateController.unlockItem(GameStateLocks.firstIngredient);
            PlayerPrefs.SetInt("ingredientCalloutNeedsToBeShown", 1);
        }

        // Each award saves at once and posts the amount, not the ingredient, to listeners.
        saveState();
        NotificationServer.instance.postNotification("IngredientAwarded", amount);
    }

    /// <summary>
    /// Tops each tutorial-pattern ingredient up to exactly the needed amount, e.g. need 3 and have
    /// 1 → award 2; surpluses are left alone, and each top-up saves through awardIngredient.
    /// </summary>
    public void forceAwardTutorialPatternIngredients()
    {
        CraftingPattern tutorialPattern = patternWithID(firstPattern());
        if (tutorialPattern == null)
        {
            return;
        }

        List<string> patternIngredients = tutorialPattern.ingredientList();
        for (int i = 0; i < patternIngredients.Count; i++)
        {
            CraftingIngredient ingredient = ingredientWithID(patternIngredients[i]);
            if (ingredient == null)
            {
                continue;
            }

            int missing = tutorialPattern.amountNeeded(ingredient.itemID) - ingredient.count();
            if (missing > 0)
            {
                awardIngredient(ingredient.itemID, missing);
            }
        }
    }

    /// <summary>
    /// Starting a session discards existing bags, so drops of one rarity then come from a freshly
    /// built shuffle bag.
    /// </summary>
    public void beginIngredientLootBag()
    {
        ingredientLootBags.Clear();
        ingredientLootBagIsOpen = true;
    }

    public void endIngredientLootBag()
    {
        ingredientLootBags.Clear();
        ingredientLootBagIsOpen = false;
    }

    public string ingredientLootDrop(CraftingRarity rarity, string fallbackDrop)
    {
        // Before crafting items are available the caller's fallback is returned. Until the first
        // ingredient is awarded, the tutorial ingredient is returned regardless of rarity.
        if (!areCraftingItemsAvailable())
        {
            return fallbackDrop;
        }

        if (GameStateController.itemIsLocked(GameStateLocks.firstIngredient))
        {
            string tutorialIngredient = firstIngredient();
            if (tutorialIngredient != null)
            {
                return tutorialIngredient;
            }
        }

        List<string> candidates = new List<string>();
        for (int i = 0; i < ingredients.Count; i++)
        {
            if (ingredients[i].rarity == rarity)
            {
                candidates.Add(ingredients[i].itemID);
            }
        }

        if (candidates.Count == 0)
        {
            return fallbackDrop;
        }

        // Outside a bag session each drop is an independent random pick among that rarity's
        // ingredients.
        if (!ingredientLootBagIsOpen)
        {
            return candidates.PickRandom();
        }

        ShuffleBag<string> bag;
        // A rarity's bag is filled once per session from the candidates at that moment; later
        // definitions do not join it until the next session.
        if (!ingredientLootBags.TryGetValue(rarity, out bag))
        {
            bag = new ShuffleBag<string>(candidates.Count);
            bag.AddRange(candidates);
            ingredientLootBags[rarity] = bag;
        }

        return bag.Next();
    }

    // Patterns

    public bool patternIsUnlocked(string patternID)
    {
        return patternIsUsable(patternWithID(patternID));
    }

    /// <summary>
    /// True when some pattern is not yet usable; false when there are no patterns.
    /// </summary>
    public bool patternIsAvailableToUnlock()
    {
        for (int i = 0; i < patterns.Count; i++)
        {
            if (!patternIsUsable(patterns[i]))
            {
                return true;
            }
        }

        return false;
    }

    public bool areAnyPatternsAvailableForCrafting()
    {
        for (int i = 0; i < patterns.Count; i++)
        {
            if (patternIsUsable(patterns[i]) && !patterns[i].isCrafted() && hasIngredientsFor(patterns[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns a random unusable pattern, preferring the tutorial pattern while firstPattern is
    /// locked. When every pattern is usable it falls back to a rare ingredient, with
    /// firstIngredient() as that call's own fallback, so the result may be an ingredient ID or
    /// null.
    /// </summary>
    public string patternLootDrop()
    {
        List<string> candidates = new List<string>();
        for (int i = 0; i < patterns.Count; i++)
        {
            if (!patternIsUsable(patterns[i]))
            {
                candidates.Add(patterns[i].itemID);
            }
        }

        if (candidates.Count == 0)
        {
            return ingredientLootDrop(CraftingRarity.rare, firstIngredient());
        }

        string tutorialPattern = firstPattern();
        if (GameStateController.itemIsLocked(GameStateLocks.firstPattern) && candidates.Contains(tutorialPattern))
        {
            return tutorialPattern;
        }

        return candidates.PickRandom();
    }

    /// <summary>
    /// Unlike namedPatternDidDrop, this leaves the firstPattern lock untouched.
    /// </summary>
    public void awardPatternByName(string patternID)
    {
        CraftingPattern pattern = patternWithID(patternID);
        if (pattern == null)
        {
            MDebug.LogError(string.Format("[CraftingController] Tried to award invalid pattern ID '{0}'", patternID));
            return;
        }

        pattern.unlock();
    }

    public void namedPatternDidDrop(string patternID)
    {
        CraftingPattern pattern = patternWithID(patternID);
        if (pattern == null)
        {
            MDebug.LogError(string.Format("[CraftingController] Invalid pattern ID '{0}' dropped", patternID));
            return;
        }

        GameStateController.unlockItem(GameStateLocks.firstPattern);
        pattern.unlock();
    }

    /// <summary>
    /// A pattern unlock is offered only when crafting items are available, no first pattern has
    /// been given yet, the first ingredient has been given, and some pattern is still unusable.
    /// </summary>
    public bool hasPatternToUnlock()
    {
        if (!areCraftingItemsAvailable())
        {
            return false;
        }

        if (GameStateController.itemIsUnlocked(GameStateLocks.firstPattern))
        {
            return false;
        }

        if (GameStateController.itemIsLocked(GameStateLocks.firstIngredient))
        {
            return false;
        }

        return patternIsAvailableToUnlock();
    }

    public static void showPatternUnlock()
    {
        MenuController.showUI("CraftingPatternUnlockPanel", "none");
    }

    public CraftingPattern awardDroppedPattern()
    {
        // When no pattern is left, patternLootDrop may return an ingredient ID or null;
        // patternWithID then gives null and nothing is awarded.
        string patternID = patternLootDrop();
        CraftingPattern pattern = patternWithID(patternID);
        if (pattern == null)
        {
            MDebug.LogWarning("[CraftingController] No pattern left to award");
            return null;
        }

        GameStateController.unlockItem(GameStateLocks.firstPattern);
        pattern.unlock();

        // Receiving the tutorial pattern also grants exactly the ingredients needed to craft it.
        if (string.Equals(pattern.itemID, firstPattern(), StringComparison.OrdinalIgnoreCase))
        {
            forceAwardTutorialPatternIngredients();
        }

        return pattern;
    }

    public bool tryCraftPattern(CraftingPattern thePattern)
    {
        // A pattern is crafted at most once, and only while it is usable and fully stocked.
        if (thePattern == null || thePattern.isCrafted() || !patternIsUsable(thePattern))
        {
            return false;
        }

        if (!hasIngredientsFor(thePattern))
        {
            return false;
        }

        // These lookups are non-null because hasIngredientsFor just checked every ID. The
        // deductions are not saved here; craft() calls patternDidChange, which saves them together
        // with the crafted flag.
        List<string> patternIngredients = thePattern.ingredientList();
        for (int i = 0; i < patternIngredients.Count; i++)
        {
            CraftingIngredient ingredient = ingredientWithID(patternIngredients[i]);
            ingredient.setCount(ingredient.count() - thePattern.amountNeeded(ingredient.itemID));
        }

        thePattern.craft();
        MDebug.Log(string.Format("[CraftingController] Crafted pattern '{0}'", thePattern.itemID));
        return true;
    }

    public CraftingPattern getCurrentActivePattern()
    {
        // The saved selection counts only while it names a defined, crafted pattern; an empty or
        // unknown ID gives null.
        CraftingPattern pattern = patternWithID(selectedPatternID);
        if (pattern == null || !pattern.isCrafted())
        {
            return null;
        }

        return pattern;
    }

    public bool isPatternSelected(CraftingPattern thePattern)
    {
        return thePattern != null && thePattern == getCurrentActivePattern();
    }

    public void selectPattern(CraftingPattern thePattern)
    {
        // Passing null clears the selection; an uncrafted pattern is refused with a warning.
        if (thePattern != null && !thePattern.isCrafted())
        {
            MDebug.LogWarning(string.Format("[CraftingController] Cannot select pattern '{0}' before it is crafted", thePattern.itemID));
            return;
        }

        selectedPatternID = thePattern != null ? thePattern.itemID : string.Empty;
        saveState();
        NotificationServer.instance.postNotification("PatternUpdated", thePattern);
    }

    // Piffle graphics

    private string currentPiffleSvgName()
    {
        CraftingPattern activePattern = getCurrentActivePattern();
        if (activePattern != null && !string.IsNullOrEmpty(activePattern.svgName))
        {
            return activePattern.svgName;
        }

        return defaultPiffleSvgName;
    }

    private SVGAsset currentPiffleSvgWithSuffix(string suffix)
    {
        // If the active pattern lacks the asset for this suffix, the default asset with the same
        // suffix is used, e.g. a missing "x_hit" → "piffle_hit".
        SVGAsset asset = SvgLibrary.svgWithName(currentPiffleSvgName() + suffix);
        if (asset == null)
        {
            asset = SvgLibrary.svgWithName(defaultPiffleSvgName + suffix);
        }

        return asset;
    }

    public SVGAsset currentPiffleSVG()
    {
        return currentPiffleSvgWithSuffix(string.Empty);
    }

    public SVGAsset currentPifflePreparedSVG()
    {
        return currentPiffleSvgWithSuffix(preparedSvgSuffix);
    }

    public SVGAsset currentPiffleThrownSVG()
    {
        return currentPiffleSvgWithSuffix(thrownSvgSuffix);
    }

    public SVGAsset currentPiffleHitSVG()
    {
        return currentPiffleSvgWithSuffix(hitSvgSuffix);
    }

    public SVGAsset currentPiffleSVGCrate()
    {
        return currentPiffleSvgWithSuffix(crateSvgSuffix);
    }

    public void updatePiffleCrateIcon(BlockController theBlock)
    {
        // Does nothing when any link from the block to its SVG renderer is missing.
        if (theBlock == null || theBlock.collisionDelegate == null || theBlock.collisionDelegate.theSVG == null)
        {
            return;
        }

        theBlock.collisionDelegate.theSVG.vectorGraphics = currentPiffleSVGCrate();
    }
}
