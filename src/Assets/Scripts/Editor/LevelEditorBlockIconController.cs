/*
 * Keeps a list of icon objects whose GameObject names serve as tile names, plus one procedural
 * icon. Lookups match names case-insensitively and give -1 or null when nothing matches. showIcon
 * activates at most the one icon at the index, none when procedural or out of range, and sets the
 * procedural icon's visibility to match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class LevelEditorBlockIconController : MonoBehaviour
{
    public List<GameObject> icons = new List<GameObject>();
    public GameObject proceduralIcon;

    public int iconCount()
    {
        return icons.Count;
    }

    public int indexForTileName(string tileName)
    {
        for (int i = 0; i < icons.Count; i++)
        {
            if (icons[i] != null && string.Equals(icons[i].name, tileName, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        return -1;
    }

    public string tileNameAtIndex(int index)
    {
        if (index < 0 || index >= icons.Count || icons[index] == null)
        {
            return null;
        }

        return icons[index].name;
    }

    public void showIcon(int index, bool isProcedural)
    {
        for (int i = 0; i < icons.Count; i++)
        {
            if (icons[i] != null)
            {
                icons[i].SetActive(!isProcedural && i == index);
            }
        }

        if (proceduralIcon != null)
        {
            proceduralIcon.SetActive(isProcedural);
        }
    }
}
