/*
 * Builds the editor's level-settings panel and keeps it in step with the level meta held by the
 * build panel. On the first move-in it creates a fixed list of numeric detail rows from a hidden
 * template. After that, each refresh pulls the current LevelMeta from LevelEditorBuildPanel and
 * pushes its values into the rows, the hard/normal icon, the objective label and the doc-block
 * indicator. Edits flow the other way: a row change copies every row value into the meta and flags
 * the level for saving, and rows marked to notify also refresh the panel and redraw the build
 * panel. Rows are matched to meta fields only by position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// this dude is the right hand side panel that changes level number, hard/normal, and 
// level details
public sealed class LevelEditorInfoPanel : MonoBehaviour
{
    #region Members
    /// <summary>
    /// Replaced from the build panel on every RefreshPanel, so edits land on whichever level the
    /// build panel holds at that moment.
    /// </summary>
    private LevelMeta currentLevel;
    /// <summary>
    /// Guards the one-time row creation. Until it is set, detailItems is empty and the positional
    /// indexing in the update methods would fail.
    /// </summary>
    private bool bootstrapped;

    [Header("Detail Item Template")]
    public LevelEditorRowDetailItem detailItemTemplate;

    [Header("Level Information Details")]
    public Transform levelDetailsParent;

    /// <summary>
    /// Filled in creation order by BootstrapLevelDetails: index 0 is row advance, 1 is HP offset, 2
    /// is three-star rows, 3 to 5 are star scores, 6 is starting balls and 7 is objective count.
    /// </summary>
    private List<LevelEditorRowDetailItem> detailItems = new List<LevelEditorRowDetailItem>();

    [Header("Objective Details")]
    public Text objectiveLabel;

    [Header("Is Level Hard Details")]
    public SVGImporter.SVGImage hardLevelIndicator;
    public SVGImporter.SVGAsset isNormalIcon;
    public SVGImporter.SVGAsset isHardIcon;

    [Header("Doc Icon")]
    public GameObject docBlockIndicator;

    /// <summary>
    /// Located lazily with FindObjectOfType by each method that needs it, so it is found whichever
    /// of them runs first.
    /// </summary>
    private LevelEditorBuildPanel buildPanel;

    #endregion
    #region Panel Lifecycle
    /// <summary>
    /// Creates the rows only on the first move-in, then refreshes every time so the panel shows the
    /// level that is current at that moment.
    /// </summary>
    private void panelWillMoveIn()
    {
        if(bootstrapped == false)
        {
            bootstrapped = true;
            BootstrapPanel();
        }
        RefreshPanel();
    }

    private void BootstrapPanel()
    {
        // The template stays hidden; only its clones are shown as rows.
        detailItemTemplate.gameObject.SetActive(false);
        BootstrapLevelDetails();
    }
    #endregion
    #region Refreshing

    public void RefreshPanel()
    {
        if (buildPanel == null)
        {
            buildPanel = FindObjectOfType(typeof(LevelEditorBuildPanel)) as LevelEditorBuildPanel;
        }

        // Must run before the update calls below, which all read currentLevel.
        currentLevel = buildPanel.currentLevelMeta();

        // Skipped before bootstrap because there are no rows yet to write into.
        if(bootstrapped)
        {
            UpdateLevelDetailsUI();
            UpdateHardLevelIndicator();
            UpdateObjectiveLabel();

            updateDocIndicator();
        }
    }
    #endregion
    #region Notification handling
    /// <summary>
    /// Called by a row when its value changes. All row values are written back, not just the
    /// changed one, so the meta always matches the whole panel.
    /// </summary>
    public void LevelEditorRowDetailItemDidChange(LevelEditorRowDetailItem theItem)
    {
        showSave(true);
        UpdateLevelDetailsMeta();

        // Rows created with doNotify false (the scores, starting balls and objective count) stop
        // here: the meta is updated but the build panel is not redrawn.
        if(theItem.doNotifyChanges == true)
        {
            RefreshPanel();
            if (buildPanel == null)
            {
                buildPanel = FindObjectOfType(typeof(LevelEditorBuildPanel)) as LevelEditorBuildPanel;
            }
            buildPanel.refreshLevelDisplay();
        }
    }
    #endregion

    #region Level Details
    /// <summary>
    /// The call order fixes each row's index, which UpdateLevelDetailsUI and UpdateLevelDetailsMeta
    /// rely on, so adding, removing or reordering a row here needs the same change in both. The
    /// first two arguments are the default and starting values, and the objective count row steps
    /// by 2.
    /// </summary>
    private void BootstrapLevelDetails()
    {
        // adding the level details item types
        addLevelDetailItem(3, 3, "ROW ADVANCE", "Rows that show at level start");
        addLevelDetailItem(1, 1, "HP OFFSET", "the base HP for all blocks");
        addLevelDetailItem(10, 10, "ROWS [3]", "rows in 3 star level");
        addLevelDetailItem(10, 10, "SCORE [1]", "needed to get 1 star", 1, false);
        addLevelDetailItem(15, 15, "SCORE [2]", "needed to get 2 stars", 1, false);
        addLevelDetailItem(20, 20, "SCORE [3]", "needed to get 3 stars", 1, false);
        addLevelDetailItem(20, 20, "starting pifs", "piffle balls at start", 1, false);
        addLevelDetailItem(10, 10, "objective count", "things to collect", 2, false);
    }

    /// <summary>
    /// Writes meta values into the rows in creation order; i advances after each use, so row k
    /// receives the k-th value.
    /// </summary>
    private void UpdateLevelDetailsUI()
    {
        int i = 0; 
        detailItems[i++].setCurrent(currentLevel.startRowAdvance);
        detailItems[i++].setCurrent(currentLevel.baseHPOffset);
        detailItems[i++].setCurrent(currentLevel.rowsToStar(3));
        detailItems[i++].setCurrent(currentLevel.scoreNeededForStar(1));
        detailItems[i++].setCurrent(currentLevel.scoreNeededForStar(2));
        detailItems[i++].setCurrent(currentLevel.scoreNeededForStar(3));

        detailItems[i++].setCurrent(currentLevel.startingBallCount);

        // something's different if the level mode is painting
        if(currentLevel.objectiveMode == LevelObjectiveMode.painting)
        { // painting
            // In painting mode the objective row shows a fixed 16 rather than the stored
            // objectiveCount.
            detailItems[i++].setCurrent(16);
        }
        else
        { // not painting
            detailItems[i++].setCurrent(currentLevel.objectiveCount);
        }
    }

    /// <summary>
    /// The inverse of UpdateLevelDetailsUI: it reads each row's value back into the meta in the
    /// same positional order, and the cast truncates it to an int.
    /// </summary>
    private void UpdateLevelDetailsMeta()
    {
        int i = 0;
        currentLevel.startRowAdvance = (int)detailItems[i++].currentValue;
        currentLevel.baseHPOffset = (int)detailItems[i++].currentValue;
        currentLevel.setRowsToStar(3, (int)detailItems[i++].currentValue);
        currentLevel.setStarScore(1, (int)detailItems[i++].currentValue);
        currentLevel.setStarScore(2, (int)detailItems[i++].currentValue);
        currentLevel.setStarScore(3, (int)detailItems[i++].currentValue);

        currentLevel.startingBallCount = (int)detailItems[i++].currentValue;

        // something different when saving painting levels
        if(currentLevel.objectiveMode == LevelObjectiveMode.painting)
        { // painting
            // Painting levels always store 16 whatever the objective row holds, which matches what
            // UpdateLevelDetailsUI shows for them.
            currentLevel.objectiveCount = 16;
        }
        else
        { // not painting
            currentLevel.objectiveCount = (int)detailItems[i++].currentValue;
        }
    }
    #endregion
    #region Objective Control
    /// <summary>
    /// Any mode without a branch here shows the error text, so a new LevelObjectiveMode value needs
    /// its own label.
    /// </summary>
    private void UpdateObjectiveLabel()
    {
        if(currentLevel.objectiveMode == LevelObjectiveMode.clearAll)
        {
            objectiveLabel.text = "CLEAR ALL";
        }
        else if(currentLevel.objectiveMode == LevelObjectiveMode.gems)
        {
            objectiveLabel.text = "GEMS";
        }
        else if(currentLevel.objectiveMode == LevelObjectiveMode.pinatas)
        {
            objectiveLabel.text = "PIGATAS";
        }
        else if(currentLevel.objectiveMode == LevelObjectiveMode.pineapples)
        {
            objectiveLabel.text = "PINEAPPLES";
        }
        else if(currentLevel.objectiveMode == LevelObjectiveMode.oozes)
        {
            objectiveLabel.text = "OOZES";
        }
        else if(currentLevel.objectiveMode == LevelObjectiveMode.painting)
        {
            objectiveLabel.text = "PAINTING";
        }
        else
        {
            objectiveLabel.text = "ERROR! TYPE NOT FOUND";
        }
    }

    /// <summary>
    /// The mode advances by one integer step and wraps at the number of enum values. With N values,
    /// value N-1 becomes (N-1+1) % N = 0. This relies on the enum values running from 0 to N-1
    /// without gaps.
    /// </summary>
    public void objectiveButtonWasPressed()
    {
        // cycle the current objective type
        int length = System.Enum.GetValues(typeof(LevelObjectiveMode)).Length;
        int val = (int)currentLevel.objectiveMode;
        LevelObjectiveMode nextMode = (LevelObjectiveMode)((val + 1) % length);

        currentLevel.objectiveMode = nextMode;
        UpdateObjectiveLabel();

        // if cycling to painting, reset detail items
        if(nextMode == LevelObjectiveMode.painting)
        {
            // Writing the meta first forces objectiveCount to 16, then the rows are redrawn from
            // the meta so the objective row shows that same value.
            UpdateLevelDetailsMeta();
            UpdateLevelDetailsUI();
        }

        showSave(true);
    }
    #endregion
    #region Hard Level Control
    /// <summary>
    /// Hardness is stored in LevelController under the level's itemID, not on the meta. This reads
    /// the stored flag and writes back its inverse.
    /// </summary>
    public void hardLevelButtonWasPressed()
    {
        // toggle level hardness.
        bool isCurrentlyHard = SingletonMono<LevelController>.instance.isLevelHard(currentLevel.itemID);
        SingletonMono<LevelController>.instance.markLevelHard(currentLevel.itemID, !isCurrentlyHard);
        showSave(true);

        UpdateHardLevelIndicator();
    }

    /// <summary>
    /// Also runs on each refresh, so the icon follows level changes and not only button presses.
    /// </summary>
    private void UpdateHardLevelIndicator()
    {
        bool isHard = SingletonMono<LevelController>.instance.isLevelHard(currentLevel.itemID);
        hardLevelIndicator.vectorGraphics =  isHard ? isHardIcon : isNormalIcon;
    }
    #endregion

    #region Doc Indicator
    /// <summary>
    /// This lookup is keyed by levelNumber, revision and mapId rather than by itemID.
    /// </summary>
    private void updateDocIndicator()
    {
        // sees if current level has a doc block in it
        bool hasDocBlock = SingletonMono<LevelController>.instance.isDocBlockInLevel(currentLevel.levelNumber, currentLevel.revision, currentLevel.mapId);
        docBlockIndicator.SetActive(hasDocBlock);
    }
    #endregion
    #region Configuration Buttons
    public void specialLevelConfigButtonWasPressed()
    {
        // Opens the special-level panel with the current meta as its context.
        MenuController.showUI("SpecialLevelInfoPanel", currentLevel);
    }
    #endregion
    #region Useh
    /// <summary>
    /// Every row accepts only integers. Rows added while the count is even (0, 2, 4, 6) get a dark
    /// gray background, which gives alternating stripes.
    /// </summary>
    private void addLevelDetailItem(float defaultVal, float current, string itemTitle, string itemDescription, float increment = 1, bool doNotify = true)
    {
        // instantiate from the template and set the one row as default
        LevelEditorRowDetailItem nextItem = spawnNextDetailItem(levelDetailsParent);
        nextItem.name = itemTitle + " detail";
        nextItem.reset(defaultVal, current, itemTitle, itemDescription, increment);
        // every other row gets a special column color
        if (detailItems.Count % 2 == 0)
        {
            nextItem.setImageBackground(new Color(0.2f, 0.2f, 0.2f));
        }
        nextItem.setOnlyIntegers(true);
        nextItem.doNotifyChanges = doNotify;

        detailItems.Add(nextItem);
    }
    private LevelEditorRowDetailItem spawnNextDetailItem(Transform parent)
    {
        // Cloned under the given parent with worldPositionStays false, so the row takes the
        // parent's layout instead of the template's world position.
        LevelEditorRowDetailItem returnItem = Instantiate(detailItemTemplate, parent, false);
        detailItemTemplate.gameObject.SetActive(false);
        // The clone has to be activated here because the template it copies is inactive.
        returnItem.gameObject.SetActive(true);
        return returnItem;
    }
    #endregion
    /// <summary>
    /// Used by every edit path to flag the level as having unsaved changes.
    /// </summary>
    private void showSave(bool doShow)
    {
        if (buildPanel == null)
        {
            buildPanel = FindObjectOfType(typeof(LevelEditorBuildPanel)) as LevelEditorBuildPanel;
        }
        buildPanel.showSave(doShow);
    }
}
