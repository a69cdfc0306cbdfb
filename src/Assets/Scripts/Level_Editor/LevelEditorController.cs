using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class LevelEditorController : SingletonMono<LevelEditorController>
{
    private const string lastModeKey = "LevelEditorLastMode";

    public bool isEmbedded;
    public Camera snapshotCamera;
    public LevelEditorBlockIconController blockIcon;
    public LevelEditorBlockPlace previewBlockTemplate;

    private readonly HashSet<string> dirtySets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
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

        LevelEditorBlockPlace block = Instantiate(previewBlockTemplate, parent, false);
        block.gameObject.SetActive(false);
        previewBlockPool.Add(block);
        return block;
    }
}
