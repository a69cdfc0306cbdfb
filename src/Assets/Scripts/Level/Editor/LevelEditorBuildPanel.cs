/*
 * A level editor panel that tracks the level being edited through myLevel, levelIndex, levelAlt
 * and mapID, previews it, and writes it to text files under Assets/Resources/baked. Navigation,
 * map changes and loading all end in changeToLevel, which stores a revert snapshot and then
 * rebuilds the preview, problem list, tags and score label. Static helpers save, bake, copy, swap,
 * rename and delete level files by name, so they work without a panel instance. Swaps and copies
 * rewrite content for the target name through LevelOrderManager before writing it. Revision
 * letters a, b and c follow a base level number, and tag lines describe each level for metadata
 * files.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using System.Text.RegularExpressions;
using System.Text;
using SVGImporter;
using UnityEngine.SceneManagement;

public sealed class LevelEditorBuildPanel : MonoBehaviour {
    /// <summary>
    /// Level being edited. changeToLevel replaces a null with a generated placeholder, so after the
    /// first changeToLevel the other methods can use it without a null check.
    /// </summary>
    private LevelMeta myLevel;

    public LevelEditorLevelNavigator levelNavigator;
    public Text scoreMinMaxLabel;
    public Text levelFilenameLabel;
    public LevelEditorTagDisplay tags;

    /// <summary>
    /// Number part of the current level ID. navigateToNextLevel keeps it between 1 and
    /// LevelController's highest available level.
    /// </summary>
    private int levelIndex;
    /// <summary>
    /// Revision letter of the current level: empty for the base level, otherwise "a", "b" or "c".
    /// nextAlt and prevAltLevel step through it in that order.
    /// </summary>
    private string levelAlt = string.Empty;

    public InputField renumberInput;

    [Header("Data Buttons")]
    public GameObject saveButton;
    public GameObject revertButton;
    public GameObject playButton;
    public GameObject saveAsButton;
    public GameObject saveAsButtonRed;
    public Text createAltButtonLabel;
    public GameObject clearAltsButton;
    public GameObject promoteAltButton;

    public SVGImage superPiffReccy;
    public SVGImage canOPiffReccy;
    public SVGImage bounceVisionReccy;

    private LevelEditorLevelExporter levelExporter;
    private ProceduralLevelFactory factory;

    LevelEditorProblemFinder problemFinder = new LevelEditorProblemFinder();

    /// <summary>
    /// Results of the score trials. resetBoard sets both to -1 while a preview is rebuilt, and
    /// updateScoreAverages fills them afterwards.
    /// </summary>
    private int scoreAverage;
    private int scoreHighestMin;

    private int totalRows;

    [Header("Problem items")]
    public LevelEditorProblemDisplay firstProblemItem;

    public Color altsExistColor = Color.blue;


    /// <summary>
    /// Static copy of altsExistColor, refreshed each time the panel moves in.
    /// </summary>
    public static Color altColor = Color.blue;
    public Color eventMapsColor = Color.green;

    [Space(20f)]
    public string mapID;
    public Dropdown eventDropdown;

    /// <summary>
    /// myLevel.levelSets flattened into single set IDs, with a null between groups. The preview and
    /// the score trials both read this list.
    /// </summary>
    private List<string> levelSetList = new List<string>();

    [Header("Height Controls")]
    public int maxRowHeight = 16;
    public int maxChunkHeight = 16;

    /// <summary>
    /// Config exported when the level was loaded. The revert button replays it through
    /// CommandDispatch.
    /// </summary>
    private string levelToRevertConfig;
    /// <summary>
    /// Set while setEventIDOnDropdown changes the dropdown from code, so the change event it raises
    /// does not call changeMap.
    /// </summary>
    private bool ignoreCallback;

    public LevelEditorSnapLevelPreview snapLevelMaker;

    /// <summary>
    /// Dropdown options in display order. Index 0 is "Main Map" and the rest are event IDs, so the
    /// dropdown value indexes this list directly.
    /// </summary>
    private List<string> eventIdList = new List<string>();

    /// <summary>
    /// Moves a pending level set ID from one PlayerPrefs key to lastLevelEditorLevelSet and deletes
    /// the pending key, so it is handed over only once.
    /// </summary>
    void panelWillReShow() {
        string levelToLoadID = PlayerPrefs.GetString("LevelEditorLevelSetToLoadID", null);
        if(levelToLoadID != null) {
            PlayerPrefs.SetString("lastLevelEditorLevelSet", levelToLoadID);
            PlayerPrefs.DeleteKey("LevelEditorLevelSetToLoadID");
        }
        popuplateEventDropdown();

        checkForDirtySets();

    }

    /// <summary>
    /// Copies edited sets back into the level only when the snap preview reports changes. The dirty
    /// flag is cleared afterwards so the same change is not applied again.
    /// </summary>
    void checkForDirtySets() {
        if(snapLevelMaker != null && snapLevelMaker.hasDirtySets()) {
            MDebug.LogGreen("NEED TO REFRESH LEVEL SETS AND SET SAVE!");
            levelSetsDidChange();
            snapLevelMaker.clearDirtySets();
        }
    }

    /// <summary>
    /// Restores the last opened level from its saved ID, which defaults to "1". changeMap resets
    /// levelIndex and may navigate, which empties levelAlt, so levelAlt and levelIndex must be
    /// assigned after it. A missing level becomes a placeholder in changeToLevel.
    /// </summary>
    void panelWillMoveIn() {
        altColor = altsExistColor;
        popuplateEventDropdown();

        renumberInput.gameObject.SetActive(false);
        
        string lastLevelLoaded = PlayerPrefs.GetString("LevelEditorLastLevelLoaded", "1");

        changeMap(LevelController.mapComponentOfID(lastLevelLoaded));
        levelAlt = LevelController.revisionComponentOfID(lastLevelLoaded);

        levelIndex = LevelController.numberComponentOfID(lastLevelLoaded);

        LevelMeta level = LevelController.instance.levelWithName(lastLevelLoaded);


        changeToLevel(level);
        checkForDirtySets();
    }


    public LevelMeta currentLevelMeta() {
        return myLevel;
    }

    /// <summary>
    /// Takes the set list from the snap preview into the level, redraws everything, and marks the
    /// level as having an unsaved change.
    /// </summary>
    public void levelSetsDidChange() {
        myLevel.levelSets = snapLevelMaker.currentLevelSets();

        refreshLevelDisplay();
        refreshInfoDisplay();
        refreshTagDisplay();

        showSave(true);
    }

    /// <summary>
    /// A null level is replaced by a placeholder for the current index, revision and map, and is
    /// shown as unsaved. The revert snapshot is taken before any edit. refreshLevelDisplay rebuilds
    /// levelSetList before refreshScoreAverages reads it.
    /// </summary>
    void changeToLevel(LevelMeta newLevel) {
        myLevel = newLevel;

        if(myLevel == null) {
            myLevel = LevelController.instance.generatePlaceholderLevel(levelIndex, levelAlt, mapID);
            showSave(true);
        }
        else {
            showSave(false);
        }

        levelToRevertConfig = myLevel.exportConfig();

        levelFilenameLabel.text = string.Format("LEVEL NAME: [{0}_{1}]", myLevel.mapId, myLevel.levelID);
        refreshLevelDisplay();
        refreshInfoDisplay();
        refreshTagDisplay();
        refreshScoreAverages();

        updateBoostRecommendation();

        LevelEditorController.instance.setLastMode("level");
    }

    /// <summary>
    /// Starts the coroutine that bakes every level LevelController lists.
    /// </summary>
    public void testButtonWasPressed() {

        bakeEverything();
        
    }


    void updateBoostRecommendation() {
        toggleBoostButton(BoostType.bounceVision);
        toggleBoostButton(BoostType.superPiffle);
        toggleBoostButton(BoostType.canOfPiffles);
    }

    /// <summary>
    /// Colors one recommendation icon green when the level lists that boost, and white otherwise.
    /// </summary>
    void toggleBoostButton(BoostType theBoost) {
        Color c = Color.white;

        if(myLevel.boostRecommendations.Contains(theBoost)) {
            c = Color.green;
        }

        switch(theBoost) {
            case BoostType.bounceVision:
            bounceVisionReccy.color = c;
            break;

            case BoostType.superPiffle:
            superPiffReccy.color = c;
            break;

            case BoostType.canOfPiffles:
            canOPiffReccy.color = c;
            break;
        }
    }

    /// <summary>
    /// Flips one boost recommendation on the given level, redraws all three icons, and marks the
    /// level unsaved.
    /// </summary>
    void toggleBoostReccyOnLevel(BoostType theBoost, LevelMeta theLevel) {
        if(theLevel.boostRecommendations.Contains(theBoost)) {
            theLevel.setBoostRecommendation(theBoost, false);
        }
        else {
            theLevel.setBoostRecommendation(theBoost, true);
        }
        updateBoostRecommendation();
        showSave(true);
    }

    public void toggleBounceVisionWasPressed() {
        toggleBoostReccyOnLevel(BoostType.bounceVision, myLevel);
    }

    public void toggleSuperPiffleWasPressed() {
        toggleBoostReccyOnLevel(BoostType.superPiffle, myLevel);
    }

    public void toggleCanOPifflesWasPressed() {
        toggleBoostReccyOnLevel(BoostType.canOfPiffles, myLevel);
    }

    public void moverButtonWasPressed() {
        MenuController.showUI("LevelDragMoverPanel", mapID);
    }

    // show save button if level save still pending
    public void showSave(bool show) {
        // Both groups switch together: while a save is pending, play and the plain save-as button
        // are hidden and save, revert and the red save-as are shown.
        saveButton.SetActive(show);
        revertButton.SetActive(show);
        playButton.SetActive(!show);

        saveAsButtonRed.SetActive(show);
        saveAsButton.SetActive(!show);
    }

    // play level (adjusting to test level origin as needed)
    public void playButtonWasPressed() {
        // When the editor runs embedded, the editor is unloaded and the level is started directly,
        // without a scene load.
        if(LevelEditorController.instance.isEmbedded) {
            LevelEditorController.unloadEditor();
            MapPanel.forceStartLevel(levelIndex, levelAlt, mapID);
            return;
        }

        MenuController.showUI("EditorLoadingPanel", null);

        // The rest runs on the next frame, after the loading panel has been requested.
        AnimationHelper.playOnNextFrame(this, () => {

            // The match is not anchored, so any levelID that contains a digit passes, for example
            // "12" or "12b". An ID with no digits is baked under the fixed ID -17 and started with
            // an empty revision and map.
            Regex charRegex = new Regex("\\d+[abc]*");
            Match match = charRegex.Match(myLevel.levelID);
            if(match.Success) {
                MapPanel.setTestLevel(levelIndex, levelAlt, mapID);
            } else {
                bakeLevel("-17");
                MapPanel.setTestLevel(-17, string.Empty, string.Empty);
            }

            SceneManager.LoadScene(0);

        });
    }

    /// <summary>
    /// Replays the snapshot taken in changeToLevel, then reloads the level by its ID so the panel
    /// shows the reverted data.
    /// </summary>
    public void revertButtonWasPressed() {
        CommandDispatch.dispatcher.splitAndExecute(levelToRevertConfig);

        changeToLevel(LevelController.instance.levelWithName(myLevel.levelID));
    }

    /// <summary>
    /// Prompts for a name. A confirmed name goes to saveLevel, which bakes the level and saves it
    /// under that name.
    /// </summary>
    public void SaveLevelAsButtonWasPressed() {
        Action<string> gotName = (name) => {
            MDebug.LogGreen("SAVING LEVEL AS " + name);
            saveLevel(name);
        };

        Action cancelCallback = (() => {
            MDebug.LogGreen("CANCEL");
        });

        InputDialogPanel.showInputDialog("Save Level As:", "SAVE", "CANCEL", gotName, cancelCallback);
    }

    public void loadLevelButtonWasPressed() {
        Action<string> gotName = (name) => {
            MDebug.LogGreen("LOADING LEVEL AS " + name);
            loadLevel(name);
        };

        Action cancelCallback = () => {
            MDebug.LogGreen("CANCEL");
        };

        LoadLevelPanel.showLoadDialog("LOAD", "CANCEL", gotName, cancelCallback);
    }

    /// <summary>
    /// Sets levelIndex from the number parsed out of the name, passing the current index as the
    /// fallback, then shows the named level.
    /// </summary>
    public void loadLevel(string name) {
        MDebug.LogGreen("LOADING " + name);

        levelIndex = name.parseInt(levelIndex);

        playButton.SetActive(true);
        saveButton.SetActive(true);

        saveAsButtonRed.SetActive(false);
        saveAsButton.SetActive(true);

        changeToLevel(LevelController.instance.levelWithName(name));

        refreshLevelDisplay();
        refreshInfoDisplay();
        refreshTagDisplay();
        refreshScoreAverages();
    }

    #region Saving

    /// <summary>
    /// For the name "12b" this gives "levelBake_12b.txt". levelSaveName gives "level_12b.txt", and
    /// both files go in the baked folder.
    /// </summary>
    static string levelBakeName(string name) {
        return "levelBake_" + name + ".txt";
    }

    static string levelSaveName(string name) {
        return "level_" + name + ".txt";
    }

    /// <summary>
    /// Marks the save as done and stamps the panel's map onto the level. The bake call then writes
    /// both the bake file and the level file.
    /// </summary>
    public void saveLevel(string name, bool reparse = false) {
        showSave(false);

        myLevel.mapId = mapID;

        bakeLevel(myLevel, name);
    }

    /// <summary>
    /// Exports the config under the given name and strips carriage returns, so the saved text has
    /// only LF line breaks.
    /// </summary>
    public static void saveLevel(LevelMeta theLevel, string withName, bool reparse = false) {
        string alt = theLevel.exportConfig(withName);
        
        alt = alt.Replace("\r", string.Empty);

        saveLevelContent(alt, withName);
    }

    /// <summary>
    /// Builds Assets/Resources/baked/&lt;fileName&gt; from Application.dataPath.
    /// </summary>
    static string resourcesBakedPath(string fileName) {
        return Path.Combine(Application.dataPath, "Resources", "baked", fileName);
    }

    public static void saveLevelContent(string textContent, string levelName) {
        SystemHelper.saveStringToFile(textContent, resourcesBakedPath(levelSaveName(levelName)));
    }

    /// <summary>
    /// Unloads each level that allLevels lists, by its itemID. Writers call this after changing
    /// files on disk.
    /// </summary>
    static void refreshLevels() {
        foreach(LevelMeta level in LevelController.instance.allLevels()) {
            LevelController.instance.unloadLevel(level.itemID);
        }
    }

    #endregion Saving



    public void bakeEverything() {
        StartCoroutine(bakeEverythingCoroutine(true));
    }

    /// <summary>
    /// Yields one frame before each level, so the baking is spread out at one level per frame.
    /// </summary>
    IEnumerator bakeEverythingCoroutine(bool refresh = true) {
        List<LevelMeta> allLevels = LevelController.instance.allLevels();

        int allLevelsCount = allLevels.Count;

        for(int i = 0; i < allLevelsCount; i++) {
            yield return null;
            bakeLevel(allLevels[i]);
        }
    }

    // for FIRE BASE
    void bakeLevelForRemoteSettings(string levelName = null) {

        MDebug.LogGreen("BAKE LEVEL: " + levelName);

        const int charLimit = 1024;

        if(string.IsNullOrEmpty(levelName)) {
            levelName = myLevel.levelID;
        }

        string filename = "remoteSettings_" + levelName + ".csv";


        // The export always comes from myLevel; levelName only sets the name used in the export,
        // the keys and the file name.
        string animalCodes = LevelEditorLevelExporter.levelExport(myLevel, levelName, true);

        // chunk it into lines
        string[] lines = animalCodes.Split('\n');

        // collect lines into chunks

        List<string> chunks = new List<string>();

        StringBuilder currentChunk = new StringBuilder(charLimit);

        for(int i = 0; i < lines.Length; ++i) {
            if(lines[i].Length == 0) {
                continue;
            }

            StringBuilder line = new StringBuilder(150);
            // A separator goes in only between lines that share a chunk, never at the start of a
            // chunk.
            if(currentChunk.Length > 0) {
                line.Append("[br]");
            }

            line.Append(lines[i]);

            // Example: a chunk holding 1000 characters plus a 30-character line gives 1000 + 4 +
            // 30 = 1034, which is over 1024. The chunk is closed and the new chunk starts with the
            // bare line. A single line longer than the limit is never split.
            if(currentChunk.Length + line.Length > charLimit) {
                MDebug.LogGreen("LINE IS TOO LONG! start the next one " + lines[i]);

                chunks.Add(currentChunk.ToString());

                currentChunk.Length = 0;
                currentChunk.Append(lines[i]);
                continue;
            }
            currentChunk.Append(line.ToString());
        }

        // The last chunk is added after the loop, whatever its size.
        chunks.Add(currentChunk.ToString());

        string comma = ",";
        string q = "\"";
        string n = "\n";

        StringBuilder export = new StringBuilder();

        // One row per chunk follows, for example key rc_12_0, type string, the quoted chunk,
        // segment "All Current Users", and an empty priority.
        export.AppendLine("key,type,value,segment,priority");

        for(int i = 0; i < chunks.Count; ++i) {
            string label = "rc_" + levelName + "_" + i;

            export.Append(label);
            export.Append(comma);
            export.Append("string");
            export.Append(comma);
            export.Append(q);
            export.Append(chunks[i]);
            export.Append(q);
            export.Append(comma);
            export.Append("All Current Users,");
            export.Append(n);
        }

        MDebug.Log(export.ToString());

        string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        SystemHelper.saveStringToFile(export.ToString(), Path.Combine(folderPath, filename));
        Application.OpenURL("file://" + Path.Combine(folderPath, filename));
    }

    // save bake for a level with its valid name
    void bakeLevel(string levelName = null) {

        myLevel.mapId = mapID;

        MDebug.LogGreen("BAKE LEVEL: " + levelName);

        if(string.IsNullOrEmpty(levelName)) {
            levelName = myLevel.levelID;
        }

        bakeLevel(myLevel, levelName);
    }

    /// <summary>
    /// Writes the bake export, then the tags, then the level config, all under one name. The bake
    /// write refreshes, so loaded levels are unloaded before the level file is written.
    /// </summary>
    public static void bakeLevel(LevelMeta theLevel, string levelName = null) {
        if(string.IsNullOrEmpty(levelName)) {
            levelName = theLevel.levelID;
        }

        string animalCodes = LevelEditorLevelExporter.levelExport(theLevel, levelName, true);

        saveBakeToResources(animalCodes, levelName);

        saveTags(theLevel);

        saveLevel(theLevel, levelName, false);
    }

    #region Saving and Baking Level Logic

    /// <summary>
    /// When refresh is false the caller has more writes coming and refreshes itself, or chooses not
    /// to.
    /// </summary>
    public static void saveBakeToResources(string textContent, string levelName, bool refresh = true) {
        SystemHelper.saveStringToFile(textContent, resourcesBakedPath(levelBakeName(levelName)));

        if(refresh) {
            refreshLevels();
        }
    }

    /// <summary>
    /// Both IDs are reduced to their base parts. The bases are swapped, then each revision letter
    /// a, b and c is appended to both. Example: bases "12" and "15" give the pairs 12a/15a, 12b/15b
    /// and 12c/15c.
    /// </summary>
    public static void swapLevelsWithAlts(string sourceID, string destID, bool refresh = true) {
        string sourceBase = LevelController.baseComponentsOfID(sourceID);
        string destBase = LevelController.baseComponentsOfID(destID);

        swapLevels(sourceBase, destBase, refresh);

        string alts = "abc";

        for(int i = 0; i < alts.Length; i++) {
            string altA = sourceBase + alts[i];
            string altB = destBase + alts[i];

            trySwapAltLevels(altA, altB, refresh);
        }
    }

    /// <summary>
    /// When both exist they are swapped, and this always passes true for refresh. When only one
    /// exists it is copied to the other name and then deleted, so the revision moves across. When
    /// neither exists nothing happens.
    /// </summary>
    static void trySwapAltLevels(string altA, string altB, bool refresh = true) {
        MDebug.LogYellow("TRYSWAP " + altA + " <-> " + altB);
        bool aExists = LevelController.instance.levelWithNameExists(altA);
        bool bExists = LevelController.instance.levelWithNameExists(altB);

        if(aExists && bExists) { // both exist, swap them
            swapLevels(altA, altB, true);
        }
        else if(!aExists && !bExists) { // neither exists, do nothing
            return;
        }
        else {
            if(aExists) { // A exists, B does not, copy A to B, delete A
                copyLevel(altA, altB);
                deleteLevel(altA, refresh);
            }
            else { // B exists, A does not, copy B to A, delete B
                copyLevel(altB, altA);
                deleteLevel(altB, refresh);
            }
        }
    }

    // swap two levels and then bake and save them
    public static void swapLevels(string levelA, string levelB, bool refresh = true) {
        MDebug.LogWhite("SWAP " + levelA + " <-> " + levelB);

        // All four contents are gathered before the first write, because the writes go to the same
        // two names these are built from.
        string textContentA = LevelOrderManager.getUpdatedLevelContents(levelA, levelB);
        string bakeContentA = LevelOrderManager.getUpdateBakedLevelContents(levelA, levelB);

        string textContentB = LevelOrderManager.getUpdatedLevelContents(levelB, levelA);
        string bakeContentB = LevelOrderManager.getUpdateBakedLevelContents(levelB, levelA);

        // Any hard-level entry on either name is cleared before the swap.
        if(LevelController.instance.isLevelHard(levelA)) {
            LevelController.instance.clearHardLevelEntry(levelA);
        }

        if(LevelController.instance.isLevelHard(levelB)) {
            LevelController.instance.clearHardLevelEntry(levelB);
        }

        // A's content is written under B's name and B's under A's. Only the last bake write uses
        // the caller's refresh flag.
        saveLevelContent(textContentA, levelB);
        saveBakeToResources(bakeContentA, levelB, false);

        saveLevelContent(textContentB, levelA);
        saveBakeToResources(bakeContentB, levelA, refresh);

        saveTags(levelA);
        saveTags(levelB);
    }

    /// <summary>
    /// Copies the base, then each revision that the source has. The loop starts at index 1, so the
    /// list's first entry is skipped. Each remaining entry is appended to both bases and copied
    /// only if the source level exists.
    /// </summary>
    public static void copyLevelWithAlts(string sourceID, string destID) {
        string sourceBase = LevelController.baseComponentsOfID(sourceID);
        string destBase = LevelController.baseComponentsOfID(destID);

        List<string> sourceRevisions = LevelController.existingRevisionsForLevel(sourceID);

        copyLevel(sourceBase, destBase);


        for(int i = 1; i < sourceRevisions.Count; ++i) {
            string sourceName = sourceBase + sourceRevisions[i];
            if(LevelController.instance.levelWithNameExists(sourceName)) {
                copyLevel(sourceName, destBase + sourceRevisions[i]);
            }
        }
    }

    // copy a level to a new one
    public static void copyLevel(string source, string dest) {
        
        MDebug.LogOrange("COPY " + source + " -> " + dest);

        // The content is rewritten for the destination name. The source files are left in place.
        string textContent = LevelOrderManager.getUpdatedLevelContents(source, dest);
        string bakeContent = LevelOrderManager.getUpdateBakedLevelContents(source, dest);

        saveLevelContent(textContent, dest);
        saveBakeToResources(bakeContent, dest, false);

        saveTags(dest);
    }

    // rename a level
    void renameLevel(string levelName, string newName, bool refresh = true) {
        
        MDebug.LogCarnation("RENAME LEVEL: " + levelName);

        if(levelName == null) {
            return;
        }

        if(!LevelController.instance.levelWithNameExists(levelName)) {
            return;
        }

        // update content to have appropriate level information
        string textContent = LevelOrderManager.getUpdatedLevelContents(levelName, newName);
        string bakeContent = LevelOrderManager.getUpdateBakedLevelContents(levelName, newName);

        // save the files with new names
        saveBakeToResources(bakeContent, newName, false);
        saveLevelContent(textContent, newName);

        // refresh tags
        saveTags(newName);

        // remove old level file
        deleteLevel(levelName, refresh);
    }

    /// <summary>
    /// Deletes both the bake file and the level file. File.Delete does not throw for a missing
    /// file, so a level with only one of its two files can still be deleted.
    /// </summary>
    public static void deleteLevel(string levelName, bool refresh = true) {
        File.Delete(resourcesBakedPath(levelBakeName(levelName)));
        File.Delete(resourcesBakedPath(levelSaveName(levelName)));

        if(refresh) {
            refreshLevels();
        }
    }

    public void bakeLevelButtonWasPressed() {
        showSave(false);
        
        // Bakes under itemID, which includes the map, rather than under levelID.
        bakeLevel(myLevel.itemID);
    }

    public void remoteSettingsButtonWasPressed() {
        // The remote-settings key and file name use the compound ID built from the panel's index,
        // revision and map.
        string levelID = LevelMeta.compoundLevelID(levelIndex, levelAlt, mapID);
        bakeLevelForRemoteSettings(levelID);
    }

    #endregion Saving and Baking Level Logic

    #region Alternate Stuff

    // save off current level to its next valid alt name
    public void altAButtonWasPressed() {
        // Saves the current level under the next revision letter, for example 12 to 12a or 12a to
        // 12b. Moving +1 then checks revisions first, so the panel lands on the new copy.
        string nextLevelID = LevelMeta.compoundLevelID(levelIndex, nextAlt(), mapID);

        bakeLevel(nextLevelID);

        navigateToNextLevel(1);
    }

    // "promote" an alt level to base level
    public void promoteAltWasPressed() {
        // Swaps the base level with the current revision, so the revision's content becomes the
        // base. Navigating by 0 empties levelAlt and reloads the base, which now holds the
        // promoted content.
        string sourceLevelName = LevelMeta.compoundLevelID(levelIndex, levelAlt, mapID);
        string destLevelName = LevelMeta.compoundLevelID(levelIndex, null, mapID);

        // swap base level with alt level
        swapLevels(destLevelName, sourceLevelName);

        // refresh back to appropriate level
        navigateToNextLevel(0);
    }

    public void clearAltsWasPressed() {
    }

    /// <summary>
    /// Removes whichever of the a, b and c revisions exist, without refreshing.
    /// </summary>
    public static void deleteAlts(string levelID) {
        string baseLevelID = LevelController.baseComponentsOfID(levelID);

        string altName = baseLevelID + "a";

        // alt A
        if(LevelController.instance.levelWithNameExists(altName)) {
            deleteLevel(altName, false);
        }

        // alt B
        altName = baseLevelID + "b";

        if(LevelController.instance.levelWithNameExists(altName)) {
            deleteLevel(altName, false);
        }

        // alt C
        altName = baseLevelID + "c";

        if(LevelController.instance.levelWithNameExists(altName)) {
            deleteLevel(altName, false);
        }
    }

    // manage state of the buttons used to create/remove detected alt shezlongs
    void handleAltButtons() {
        // At revision "c", nextAlt returns null, so the create label shows no letter.
        string next = nextAlt();

        {
            string nextLevelID = LevelMeta.compoundLevelID(levelIndex, next, mapID);

            if(LevelController.instance.levelWithNameExists(nextLevelID)) {
                createAltButtonLabel.transform.parent.gameObject.SetActive(false);
                clearAltsButton.SetActive(true);
            }
            else {
                createAltButtonLabel.transform.parent.gameObject.SetActive(true);
                createAltButtonLabel.text = "CREATE REV: " + next;
            }
        }

        {
            // This block runs second and sets clearAltsButton again, so the existence of revision
            // "a" decides that button and the navigator label color.
            string altOrigin = LevelMeta.compoundLevelID(levelIndex, "a", mapID);

            if(LevelController.instance.levelWithNameExists(altOrigin)) {
                clearAltsButton.SetActive(true);
                levelNavigator.setLevelLabelColor(altsExistColor);
            }
            else {
                clearAltsButton.SetActive(false);
                levelNavigator.setLevelLabelColor(Color.white);
            }
        }

        // Promotion is offered only while a revision, not the base, is shown.
        promoteAltButton.SetActive(levelAlt != string.Empty);
    }

    /// <summary>
    /// Steps "" to "a" to "b" to "c". At "c", and for any other value, it returns null.
    /// </summary>
    string nextAlt() {
        if(levelAlt == "c") {
            return null;
        }
        else if(levelAlt == "b") {
            return "c";
        }
        else if(levelAlt == "a") {
            return "b";
        }
        else if(levelAlt == string.Empty) {
            return "a";
        }

        return null;
    }

    /// <summary>
    /// Returns the next revision of the current number if it exists, and moves levelAlt to it only
    /// in that case.
    /// </summary>
    LevelMeta nextAltLevel() {
        string nextAltLabel = nextAlt();

        if(nextAltLabel == null) {
            return null;
        }

        string testLevelName = LevelMeta.compoundLevelID(levelIndex, nextAltLabel, mapID);

        if(LevelController.instance.levelWithNameExists(testLevelName)) {
            LevelMeta localLevel = LevelController.instance.levelWithName(testLevelName);
            levelAlt = nextAltLabel;
            return localLevel;
        }

        return null;
    }

    /// <summary>
    /// Steps back: "c" to "b", "b" to "a", "a" to the base. The base has nothing before it. The
    /// initial "c" remains only for an unknown levelAlt, which then returns null.
    /// </summary>
    LevelMeta prevAltLevel() {
        string prevAltLabel = "c";

        if(levelAlt == string.Empty) {
            return null;

        }
        else if(levelAlt == "c") {
            prevAltLabel = "b";
        }
        else if(levelAlt == "b") {
            prevAltLabel = "a";
        }
        else if(levelAlt == "a") {
            prevAltLabel = string.Empty;
        }

        if(prevAltLabel == "c") {
            return null;
        }

        string testLevelName = LevelMeta.compoundLevelID(levelIndex, prevAltLabel, mapID);

        if(LevelController.instance.levelWithNameExists(testLevelName)) {
            LevelMeta localLevel = LevelController.instance.levelWithName(testLevelName);
            levelAlt = prevAltLabel;
            return localLevel;
        }

        return null;
    }

    #endregion Alternate Stuff

    /// <summary>
    /// For +1 or -1, revisions of the current number are tried first, and the number changes only
    /// when none is found. Example: at 12b with no 12c, +1 goes to base 13. At 12a, -1 goes to base
    /// 12. At 12, -1 goes to base 11, not to its revisions. Passing 0 reloads the current number's
    /// base.
    /// </summary>
    public void navigateToNextLevel(int amount) {
        LevelMeta altLevel = null;

        if(amount == 1) {
            altLevel = nextAltLevel();
        }

        if(amount == -1) {
            altLevel = prevAltLevel();
        }

        if(altLevel != null) {
            changeToLevel(altLevel);
            return;
        }

        levelAlt = string.Empty;

        levelIndex += amount;

        if(levelIndex < 1) {
            levelIndex = 1;
        }

        if(levelIndex > LevelController.instance.highestAvailableLevel()) {
            levelIndex = LevelController.instance.highestAvailableLevel();
        }

        changeToLevel(LevelController.instance.levelWithNumber(levelIndex, levelAlt, mapID));
    }

    /// <summary>
    /// Tags come from the level summary's mechs and mods plus extraTags, the same sources that
    /// tagsForSaving uses.
    /// </summary>
    private void refreshTagDisplay() {


        if(levelExporter == null) {
            levelExporter = new LevelEditorLevelExporter();
        }

        LevelEditorSummary summary = new LevelEditorSummary(myLevel);

        tags.reset();

        tags.addTags(summary.mechs);
        tags.addTags(summary.mods);

        tags.addTags(extraTags(myLevel));
        
    }

    

    /// <summary>
    /// Listeners are removed before the selection is set from mapID, so rebuilding the dropdown
    /// does not trigger changeMap. The listener is added again afterwards.
    /// </summary>
    void popuplateEventDropdown() {

        eventDropdown.ClearOptions();
        eventIdList.Clear();

        eventIdList.Add("Main Map");
        eventIdList.AddRange(EventsController.instance.allEventIdsForLevelConfig());

        eventDropdown.AddOptions(eventIdList);

        eventDropdown.onValueChanged.RemoveAllListeners();

        setEventIDOnDropdown(mapID);

        eventDropdown.onValueChanged.AddListener((value) => {
            eventDropdownValueDidChangeCallback(value);
        });
    }

    void setEventIDOnDropdown(string eventID) {
        ignoreCallback = true;

        // The main map's empty mapID is not in the list, so IndexOf gives -1. Unity's Dropdown
        // clamps that to the first option, "Main Map".
        int idx = eventIdList.IndexOf(eventID);

        if(idx != eventDropdown.value) {
            eventDropdown.value = idx;
        }

        ignoreCallback = false;
    }

    void eventDropdownValueDidChangeCallback(int value) {
        if(ignoreCallback) {
            return;
        }

        MDebug.LogOrange("EVENT CHANGED: " + eventIdList[value]);

        changeMap(eventIdList[value]);
    }

    /// <summary>
    /// A null map is treated as empty. Choosing the current map does nothing, so levelIndex is
    /// kept. Otherwise the index resets to 1, the choice is stored in PlayerPrefs, the dropdown is
    /// tinted white for the main map or eventMapsColor for an event, and with navigate set the
    /// panel moves to level 1 of that map.
    /// </summary>
    void changeMap(string newMapID, bool navigate = true) {
        if(newMapID == null) {
            newMapID = string.Empty;
        }

        if(newMapID == mapID) {
            return;
        }

        levelIndex = 1;

        if(newMapID == null || newMapID.ToLower() == "main map") {

            mapID = string.Empty;
            PlayerPrefs.SetString("LevelEditorLastMapViewed", string.Empty);

            if(navigate) {
                navigateToNextLevel(0);
            }

            eventDropdown.GetComponent<Image>().color = Color.white;

            setEventIDOnDropdown(string.Empty);

            return;
        }

        eventDropdown.GetComponent<Image>().color = eventMapsColor;

        mapID = newMapID;

        PlayerPrefs.SetString("LevelEditorLastMapViewed", mapID);
        setEventIDOnDropdown(mapID);

        if(navigate) {
            navigateToNextLevel(0);
        }
    }


    public void showLevelInfoButtonWasPressed() {
        MenuController.showUI("LevelInfoPanel", null);
    }

    private void refreshInfoDisplay() {
        // show the data for the current level
        GameObject.FindObjectOfType<LevelEditorInfoPanel>().RefreshPanel();
    }

    // "preview" the level (see the mystery of level generation)
    public void refreshLevelDisplay() {

        // Rebuilding the preview fills levelSetList and the scores before the problem report, alt
        // buttons and change notification use the level.
        previewLevel();

        updateScoreLabel();

        problemFinder.reset();
        problemFinder.generateReportForLevel(myLevel);

        clearProblems();

        for(int i = 0; i < problemFinder.problems.Count; ++i) {
            displayErrorItem(problemFinder.problems[i]);
        }

        handleAltButtons();

        NotificationServer.instance.postNotification("LevelEditorLevelDidChange", myLevel);
    }

    public void trimSets() {
        // Trims the level's sets with a limit of 3, then redraws.
        LevelEditorProblemFinder.trimLevelSets(myLevel, 3);
        refreshLevelDisplay();

    }


    /// <summary>
    /// Star thresholds are multiples of the trial average. For an average of 200 they are 200,
    /// 1000, 3000, 5000 and 10000.
    /// </summary>
    public void setDefaultScoresWasPressed() {
        updateScoreAverages();

        myLevel.setStarScore(1, scoreAverage);
        myLevel.setStarScore(2, scoreAverage * 5);
        myLevel.setStarScore(3, scoreAverage * 15);
        myLevel.setStarScore(4, scoreAverage * 25);
        myLevel.setStarScore(5, scoreAverage * 50);

        updateScoreLabel();
        refreshInfoDisplay();

        showSave(true);
    }

    void resetBoard() {
        // -1 marks that no score has been computed while the preview is rebuilt.
        scoreAverage = -1;
        scoreHighestMin = -1;

        updateScoreLabel();
    }

    void previewLevel() {
        if(myLevel == null) {
            MDebug.LogError("[LEVEL EDITOR BUILD PANEL] Attempting to preview level when none has been set!");
            return;
        }

        resetBoard();

        // Stores itemID so that panelWillMoveIn reopens this level.
        PlayerPrefs.SetString("LevelEditorLastLevelLoaded", myLevel.itemID);

        // The preview must cover the rows needed for star 3.
        totalRows = myLevel.rowsToStar(3);

        snapLevelMaker.reset();
        snapLevelMaker.setTotalRows(totalRows, myLevel.startRowAdvance);

        levelSetList.Clear();
        // Example: levelSets ["s1,s2", "s3"] flattens to [s1, s2, null, s3].
        for(int i = 0; i < myLevel.levelSets.Count; i++) {
            if(levelSetList.Count > 0) {
                levelSetList.Add(null);
            }

            string[] sets = myLevel.levelSets[i].Split(',');
            levelSetList.AddRange(sets);
        }

        // Each null separator counts as one blank row, so separators are included in this count.
        int rowCounter = 0;

        for(int i = 0; i < levelSetList.Count; i++) {
            rowCounter += previewLevelSet(levelSetList[i]);
        }

        // When the sets are shorter than totalRows, the preview is padded with one blank row per
        // missing row.
        if(rowCounter < totalRows) {
            MDebug.LogRed("MISSING ROWS");

            for(int i = rowCounter; i < totalRows; i++) {
                previewLevelSet(null);
            }
        }

        scoreAverage = 0;
        scoreHighestMin = 0;

        updateScoreAverages();
        updateScoreLabel();
    }

    /// <summary>
    /// With addNew the ID starts a new group. Otherwise it is appended with a comma to the last
    /// group, or starts the first group when there is none.
    /// </summary>
    void addLevelSet(string setID, bool addNew) {
        if(addNew) {
            myLevel.levelSets.Add(setID);
        }
        else {
            if(myLevel.levelSets.Count == 0) {
                myLevel.levelSets.Add(setID);
            }
            else {
                int setIndex = myLevel.levelSets.Count - 1;
                string previous = myLevel.levelSets[setIndex];

                myLevel.levelSets[setIndex] = myLevel.levelSets[setIndex] + "," + setID;
            }
        }
    }

    int previewLevelSet(string levelSetID) {
        // The factory is taken from LevelEditorController the first time, and updateScoreAverages
        // relies on it being set here.
        if(factory == null) {
            factory = LevelEditorController.instance.factory;
        }

        // A null or empty ID adds one blank row and counts as 1.
        if(string.IsNullOrEmpty(levelSetID)) {
            snapLevelMaker.addLevelSet(null, 1, false);
            return 1;
        }

        int rowsInSet = factory.rowsInLevelSet(levelSetID);

        bool procedural = factory.levelSetHasProceduralContent(levelSetID);

        snapLevelMaker.addLevelSet(levelSetID, rowsInSet, procedural);

        updateScoreLabel();

        return rowsInSet;
    }

    public void minMaxScoreButtonPressed() {
        refreshScoreAverages();
    }

    void refreshScoreAverages() {
        updateScoreAverages();
        updateScoreLabel();
    }

    /// <summary>
    /// Runs the minimum-score calculation 50 times over the flattened sets. Example: results 100,
    /// 120 and 131 give an average of 117 (the mean, floored) and a max of 131. With no sets the
    /// previous values stay.
    /// </summary>
    void updateScoreAverages() {
        if(levelSetList.Count > 0) {
            List<int> averages = new List<int>();

            int trials = 50;
            for(int i = 0; i < trials; ++i) {
                int theAverage = factory.calculateMinimumLevelScore(levelSetList, currentLevelMeta().baseHPOffset);
                averages.Add(theAverage);
            }

            scoreAverage = Mathf.FloorToInt((float)averages.Average());

            scoreHighestMin = averages.Max();
        }
    }

    void updateScoreLabel() {
        scoreMinMaxLabel.text = string.Format("Score Min - Average: {0}| MAX value: {1}",
            scoreAverage,
            scoreHighestMin);
    }

    /// <summary>
    /// Any row edit marks the level unsaved, but the preview is rebuilt only when the item asks for
    /// change notifications.
    /// </summary>
    public void LevelEditorRowDetailItemDidChange(LevelEditorRowDetailItem theItem) {
        showSave(true);
        if(theItem.doNotifyChanges) {
            refreshLevelDisplay();
        }
    }

    void clearProblems() {
        Transform parent = firstProblemItem.transform.parent;

        // The template is moved under this panel while its container is cleared, so
        // DestroyChildren does not destroy it. It is then put back, hidden.
        firstProblemItem.transform.SetParent(this.transform);

        parent.DestroyChildren();

        firstProblemItem.transform.SetParent(parent);
        firstProblemItem.gameObject.SetActive(false);
    }

    LevelEditorProblemDisplay nextProblemItem() {
        // Each problem gets a clone of the hidden template in the same container. The template
        // itself stays inactive.
        GameObject nextOne = Instantiate(this.firstProblemItem.gameObject, this.firstProblemItem.transform.parent, false);

        this.firstProblemItem.gameObject.SetActive(false);

        nextOne.SetActive(true);

        LevelEditorProblemDisplay ed = nextOne.GetComponent<LevelEditorProblemDisplay>();

        return ed;
    }

    void displayErrorItem(LevelEditorProblem theProblem) {
        LevelEditorProblemDisplay item = nextProblemItem();
        item.reset(theProblem);
    }

    public void renumberWasPressed() {

        renumberInput.gameObject.SetActive(true);
        showRenumberEditor();
    }

    public void hideRenumberEditor() {
        if(renumberInput == null) {
            return;
        }
        renumberInput.gameObject.SetActive(false);
    }

    // text submitted. hide the input and update the info label with the new number
    public void renumberEditorDidComplete() {
        if(renumberInput == null) {
            return;
        }

        // The typed number is parsed with 0 as the fallback.
        int newNum = MathfExtensions.parseInt(renumberInput.text, 0);

        // A changed number updates levelNumber, itemID and levelIndex. Nothing is written to disk
        // here; the change shows as a pending save.
        if(newNum != myLevel.levelNumber) {
            myLevel.levelNumber = newNum;
            myLevel.itemID = LevelMeta.compoundLevelID(newNum, levelAlt, mapID);

            levelIndex = newNum;
            refreshLevelDisplay();
            showSave(true);
        }

        hideRenumberEditor();
    }

    // wake up the input for changing a level name
    public void showRenumberEditor() {
        if(renumberInput == null) {
            return;
        }

        renumberInput.gameObject.SetActive(true);
        renumberInput.text = myLevel.levelNumber.ToString();
    }

    #region Level Meta Calculations

    /// <summary>
    /// Builds a tab-separated prefix from an ID string. Example: "m_12b" gives "12\tb\t\tm\t", and
    /// "7" gives "7\t\t\t\t". Only the first two parts of an underscore split are used.
    /// </summary>
    public static string tagPrefix(string levelID) {
        string map = string.Empty;
        string rev = string.Empty;

        string parseID = levelID;

        if(levelID.Contains("_")) {
            string[] compoundLevelID = levelID.Split('_');
            map = compoundLevelID[0];
            parseID = compoundLevelID[1];
        }

        string baseLevelNumber;

        if(parseID.EndsWithFast("a") || parseID.EndsWithFast("b") || parseID.EndsWithFast("c")) {
            baseLevelNumber = parseID.Substring(0, parseID.Length - 1);
            rev = parseID.Substring(parseID.Length - 1, 1);
        }
        else {
            baseLevelNumber = parseID;
        }

        StringBuilder sb = new StringBuilder(50);
        sb.Append(baseLevelNumber);
        sb.Append("\t");
        sb.Append(rev);
        sb.Append("\t");
        sb.Append("\t");
        sb.Append(map);
        sb.Append("\t");
        return sb.ToString();
    }

    /// <summary>
    /// Builds the prefix from level fields. The map field is left empty on the main map. Example:
    /// level 12, revision "b", main map gives "12\tb\t\t".
    /// </summary>
    public static string tagPrefix(LevelMeta theLevel) {
        StringBuilder sb = new StringBuilder(50);
        sb.Append(theLevel.levelNumber.ToString());
        sb.Append("\t");
        sb.Append(theLevel.revision);
        sb.Append("\t");

        if(!theLevel.isMainMap()) {
            sb.Append(theLevel.mapId);
        }
        sb.Append("\t");

        return sb.ToString();
    }


    /// <summary>
    /// One metadata line: the prefix followed by the comma-joined mechs, mods and extra tags.
    /// </summary>
    static string tagsForSaving(LevelMeta theLevel) {

        StringBuilder sb = new StringBuilder(100);
        sb.Append(tagPrefix(theLevel));

        LevelEditorSummary summary = new LevelEditorSummary(theLevel);

        List<string> tags = new List<string>(10);

        tags.AddRange(summary.mechs);
        tags.AddRange(summary.mods);
        tags.AddRange(extraTags(theLevel));

        string tagString = string.Join(",", tags.ToArray());

        sb.Append(tagString);

        return sb.ToString();
    }

    public static void saveTags(string levelID) {
        LevelMeta theLevel = LevelController.instance.levelWithName(levelID);

        saveTags(theLevel);
    }

    /// <summary>
    /// Levels numbered zero or below are skipped.
    /// </summary>
    static void saveTags(LevelMeta theLevel) {
        if(theLevel.levelNumber <= 0) {
            return;
        }
    }

    static List<string> extraTags(LevelMeta theLevel) {
        List<string> ret = new List<string>();

        // The objective mode name is lowercased into a tag prefixed "objective_".
        ret.Add("objective_" + theLevel.objectiveMode.ToString().ToLower());

        List<DocBlockEffect> allEffects = theLevel.docBlockMeta.allEffects();

        for(int i = 0; i < allEffects.Count; i++) {
            string tag = DocBlockMeta.tagForEffect(allEffects[i]);

            // Effects whose tag lookup returns null add no tag.
            if(tag != null) {
                ret.Add(tag);
            }
        }

        if(LevelController.levelHasRevisions(theLevel)) {
            ret.Add("has_revisions");
        }

        // All Main Map Level Only
        if(theLevel.isMainMap()) {
            List<string> unlocks = PowerupController.instance.powerupsUnlockedAtLevel(theLevel.levelNumber);
            for(int i = 0; i < unlocks.Count; i++) {
                ret.Add("unlock_" + unlocks[i]);
            }

            if(theLevel.levelNumber == theLevel.world.startLevel) {
                ret.Add("world_start");
            }

            if(theLevel.levelNumber == theLevel.world.endLevel) {
                ret.Add("world_end");
            }
        }

        return ret;
    }

    public static void saveAllTags() {
        // Collects the main map's tags first, then each event map's tags in sorted ID order.
        StringBuilder theTags = new StringBuilder(10000);
        theTags.Append(allTagsForMap());

        List<string> eventIDs = EventsController.instance.allEventIdsForLevelConfig();
        eventIDs.Sort();

        for(int i = 0; i < eventIDs.Count; i++) {
            theTags.Append(allTagsForMap(eventIDs[i]));
        }
    }

    public static string allTagsFilename() {
        string tagsName = "allTags.txt";

        string tagDirectory = ConfigurationController.levelTagsDirectory();

        string tagFilename = Path.Combine(tagDirectory, tagsName);

        return tagFilename;
    }

    // returns a string we cram into a file that everything uses to pull the level metadata
    public static string allTagsForMap(string map = null) {
        StringBuilder theTags = new StringBuilder(10000);

        int testLevel = 1;
        LevelMeta theLevel = LevelController.instance.levelWithNumber(testLevel, null, map);

        while(theLevel != null) {
            theTags.AppendLine(tagsForSaving(theLevel));

            // check if there are variants to this guy

            string altName = LevelMeta.compoundLevelID(testLevel, "a", map);

            if(LevelController.instance.levelWithNameExists(altName)) {
                LevelMeta altLevel = LevelController.instance.levelWithName(altName);

                theTags.AppendLine(tagsForSaving(altLevel));
            }

            altName = LevelMeta.compoundLevelID(testLevel, "b", map);
            if(LevelController.instance.levelWithNameExists(altName)) {
                LevelMeta altLevel = LevelController.instance.levelWithName(altName);

                theTags.AppendLine(tagsForSaving(altLevel));
            }

            altName = LevelMeta.compoundLevelID(testLevel, "c", map);

            if(LevelController.instance.levelWithNameExists(altName)) {
                LevelMeta altLevel = LevelController.instance.levelWithName(altName);

                theTags.AppendLine(tagsForSaving(altLevel));
            }

            testLevel++;

            theLevel = LevelController.instance.levelWithNumber(testLevel, null, map);
        }

        return theTags.ToString();
    }

    /// <summary>
    /// Walks the current map's levels from 1 until no level is returned, skipping numbers of zero
    /// or below, and logs one summary line per level.
    /// </summary>
    public void summarizeEverything() {
        StringBuilder theSummary = new StringBuilder(10000);

        int testLevel = 1;
        LevelMeta theLevel = LevelController.instance.levelWithNumber(testLevel, null, mapID);

        while(theLevel != null) {
            if(theLevel.levelNumber > 0) {
                theSummary.AppendLine(LevelEditorLevelExporter.levelSummary(theLevel));
            }
            testLevel++;

            theLevel = LevelController.instance.levelWithNumber(testLevel, null, mapID);
        }

        MDebug.LogBlack(theSummary.ToString());
    }

    #endregion

}
