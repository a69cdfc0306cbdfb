/*
 * A singleton for the level editor that hands other code the block icon prefab and snapshot
 * camera, stores the last editor mode in PlayerPrefs, and keeps a case-insensitive set of
 * level-set IDs flagged as dirty. It pools preview blocks and holds the rows of one working level
 * set. loadLevelSet fills those rows from the procedural factory, and workingExportConfigs turns
 * them back into tab-separated defineLevelRow lines, one per row. The static accessors check for
 * an instance first and return null or do nothing without one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public sealed class LevelEditorController : SingletonMono<LevelEditorController>
{
    private const string lastModeKey = "LevelEditorLastMode";

    public bool isEmbedded;
    public Camera snapshotCamera;
    public LevelEditorBlockIconController blockIcon;
    public LevelEditorBlockPlace previewBlockTemplate;
    public ProceduralLevelFactory factory;

    private string workingSetID;
    private readonly List<LevelRowMeta> workingRows = new List<LevelRowMeta>();

    /// <summary>
    /// Case-insensitive, so "Set1" and "set1" count as the same dirty set.
    /// </summary>
    private readonly HashSet<string> dirtySets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// A pooled block becomes reusable once its GameObject is inactive; nextPreviewBlock never
    /// removes entries from this list.
    /// </summary>
    private readonly List<LevelEditorBlockPlace> previewBlockPool = new List<LevelEditorBlockPlace>();

    public static LevelEditorBlockIconController blockIconPrefab()
    {
        if (instance == null)
        {
            MDebug.LogError("[LevelEditorController] No level editor to get the block icon prefab from");
            return null;
        }

        return instance.blockIcon;
    }

    public static Camera snapCam()
    {
        if (instance == null)
        {
            return null;
        }

        return instance.snapshotCamera;
    }

    public static void unloadEditor()
    {
        if (instance == null)
        {
            return;
        }

        MDebug.Log("[LevelEditorController] Unloading the embedded level editor");
        Destroy(instance.gameObject);
    }

    public void setLastMode(string mode)
    {
        PlayerPrefs.SetString(lastModeKey, mode);
        PlayerPrefs.Save();
    }

    public bool isSetDirty(string setID)
    {
        // Null or empty IDs are never tracked: they always read as clean, and marking them does
        // nothing.
        if (string.IsNullOrEmpty(setID))
        {
            return false;
        }

        return dirtySets.Contains(setID);
    }

    public void markSetDirty(string setID, bool isDirty)
    {
        if (string.IsNullOrEmpty(setID))
        {
            return;
        }

        if (isDirty)
        {
            dirtySets.Add(setID);
        }
        else
        {
            dirtySets.Remove(setID);
        }
    }

    public LevelEditorBlockPlace nextPreviewBlock(Transform parent)
    {
        // The first pooled block that still exists and is inactive is reparented and returned;
        // destroyed entries stay in the list but fail the null check and are skipped.
        for (int i = 0; i < previewBlockPool.Count; i++)
        {
            LevelEditorBlockPlace pooled = previewBlockPool[i];
            if (pooled != null && !pooled.gameObject.activeSelf)
            {
                pooled.transform.SetParent(parent, false);
                return pooled;
            }
        }

        if (previewBlockTemplate == null)
        {
            MDebug.LogError("[LevelEditorController] No preview block template to make a preview block from");
            return null;
        }

        // A new block is returned inactive, so the caller must activate it; until then a second
        // call returns this same block again.
        LevelEditorBlockPlace block = Instantiate(previewBlockTemplate, parent, false);
        block.gameObject.SetActive(false);
        previewBlockPool.Add(block);
        return block;
    }

    public void loadLevelSet(string levelSetID)
    {
        // The ID is stored and the rows are cleared before the factory check, so with no factory
        // the new ID is kept with an empty row list.
        workingSetID = levelSetID;
        workingRows.Clear();

        if (factory == null)
        {
            MDebug.LogError(string.Format("[LevelEditorController] No factory to load level set '{0}' from", levelSetID));
            return;
        }

        int rowCount = factory.rowsInLevelSet(levelSetID);
        for (int i = 0; i < rowCount; i++)
        {
            workingRows.Add(factory.rowForLevel(levelSetID, i));
        }
    }

    public string workingExportConfigs(string replacementSetName)
    {
        // A null or empty replacement name keeps the ID of the set that was loaded.
        string setName = string.IsNullOrEmpty(replacementSetName) ? workingSetID : replacementSetName;
        // Reserves 128 characters per row plus one more row; e.g. 3 rows reserve 512.
        StringBuilder builder = new StringBuilder(128 * (workingRows.Count + 1));
        for (int i = 0; i < workingRows.Count; i++)
        {
            LevelRowMeta row = workingRows[i];
            if (i > 0)
            {
                // A newline goes only between rows, so the text has no trailing newline.
                builder.Append('\n');
            }

            builder.Append("defineLevelRow");
            appendConfigArg(builder, setName);
            // Numbers use the invariant culture so decimals are written with a dot whatever the
            // device locale.
            appendConfigArg(builder, i.ToString(CultureInfo.InvariantCulture));
            appendConfigArg(builder, row.blockSetID);
            appendConfigArg(builder, row.secondaryBlockSetID);
            appendConfigArg(builder, row.blockCountID);
            appendConfigArg(builder, row.blockPositionsID);
            appendConfigArg(builder, row.specificRowID);
            appendConfigArg(builder, row.ballCounter.ToString(CultureInfo.InvariantCulture));
            appendConfigArg(builder, row.blobSpacing.ToString(CultureInfo.InvariantCulture));
            appendConfigArg(builder, row.regularHPFactor.ToString(CultureInfo.InvariantCulture));
            appendConfigArg(builder, row.hardHPFactor.ToString(CultureInfo.InvariantCulture));
            appendConfigArg(builder, row.vhardHPFactor.ToString(CultureInfo.InvariantCulture));
            appendConfigArg(builder, row.blobHPFactor.ToString(CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }

    private static void appendConfigArg(StringBuilder builder, string value)
    {
        // Every argument is tab-prefixed and a null or empty value is written as none, so each
        // line keeps the same column count; e.g. a null specificRowID writes a tab followed by
        // none.
        builder.Append('\t');
        builder.Append(string.IsNullOrEmpty(value) ? "none" : value);
    }
}
