/*
 * Represents one grid cell in the level editor that shows a tile icon. Its state is a tile index
 * (-1 for empty) plus a procedural flag, and every setter refreshes the icon.
 * attachIconControllers must run before tile names can resolve: without it, setTile(BlockMeta)
 * leaves the cell empty. A click goes to an enclosing LevelEditorTileSelect if there is one;
 * otherwise an editable cell copies the tile selected in the global LevelEditorTileSelect.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public sealed class LevelEditorBlockPlace : MonoBehaviour, IPointerClickHandler
{
    public Transform iconHolder;
    public float tileSize = 100f;

    private LevelEditorBlockIconController iconController;
    private int column;
    private int row;
    private int tileIndex = -1;
    private bool isProcedural;
    private bool canBeEdited = true;

    public void setPosition(int x, int y)
    {
        column = x;
        row = y;
        // With tileSize 100, column 2 and row 3 sit at local position (200, 300, 0).
        transform.localPosition = new Vector3(column * tileSize, row * tileSize, 0f);
    }

    public void attachIconControllers()
    {
        if (iconController == null)
        {
            LevelEditorBlockIconController iconPrefab = LevelEditorController.blockIconPrefab();
            if (iconPrefab == null)
            {
                MDebug.LogError("[LevelEditorBlockPlace] No block icon prefab to attach");
                return;
            }

            Transform holder = iconHolder != null ? iconHolder : transform;
            // The icon controller is instantiated once per cell, under iconHolder or the cell
            // itself; later calls only refresh the icon.
            iconController = Instantiate(iconPrefab, holder, false);
            iconController.gameObject.SetActive(true);
        }

        updateIcon();
    }

    public void setProcedural(bool procedural)
    {
        isProcedural = procedural;
        updateIcon();
    }

    public void setTileAtIndex(int index)
    {
        tileIndex = index;
        // Choosing a concrete tile clears procedural mode.
        isProcedural = false;
        updateIcon();
    }

    public void setTile(LevelEditorBlockPlace otherPlace)
    {
        if (otherPlace == null)
        {
            resetTile();
            return;
        }

        tileIndex = otherPlace.tileIndex;
        isProcedural = otherPlace.isProcedural;
        updateIcon();
    }

    public void setTile(BlockMeta theMeta)
    {
        isProcedural = false;
        // Without an icon controller, names cannot be mapped to indices, so the cell becomes
        // empty.
        if (theMeta == null || iconController == null)
        {
            tileIndex = -1;
            updateIcon();
            return;
        }

        string tileName = theMeta.blockTypeForDisplay().ToString();
        // An unmatched name leaves index -1 and shows no icon, after a warning.
        tileIndex = iconController.indexForTileName(tileName);
        if (tileIndex < 0)
        {
            MDebug.LogWarning(string.Format("[LevelEditorBlockPlace] No icon for tile '{0}'", tileName));
        }

        updateIcon();
    }

    public void resetTile()
    {
        tileIndex = -1;
        isProcedural = false;
        updateIcon();
    }

    public void setCanBeEdited(bool editable)
    {
        canBeEdited = editable;
    }

    public string description()
    {
        if (isProcedural)
        {
            return "procedural";
        }

        // A procedural cell reads "procedural"; index -1 or no controller reads "empty".
        string tileName = iconController != null ? iconController.tileNameAtIndex(tileIndex) : null;
        return string.IsNullOrEmpty(tileName) ? "empty" : tileName;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A cell inside a LevelEditorTileSelect reports the press to it instead of changing its
        // own tile.
        LevelEditorTileSelect tileSelect = GetComponentInParent<LevelEditorTileSelect>();
        if (tileSelect != null)
        {
            tileSelect.blockPressed(this);
            return;
        }

        if (!canBeEdited || LevelEditorTileSelect.instance == null)
        {
            return;
        }

        setTile(LevelEditorTileSelect.instance.selectedBlock());
    }

    private void updateIcon()
    {
        if (iconController != null)
        {
            iconController.showIcon(tileIndex, isProcedural);
        }
    }
}
