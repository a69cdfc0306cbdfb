/*
 * Fills a UI dropdown with the distinct values of BlockType and keeps CurrentValue in step with
 * it. Configure must run first: it sets the title, stores the change callback and rebuilds the
 * options. After that, SetSelectedBlockType moves the selection without invoking the callback,
 * while a pick in the dropdown updates CurrentValue and invokes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class LevelEditorBlockTypeSelector : MonoBehaviour
{
    public Text titleLabel;
    public Dropdown blockDropdown;

    public BlockType CurrentValue { get; private set; }

    private List<BlockType> blockTypes = new List<BlockType>();
    private Action valueChanged;
    private bool ignoreCallback;

    public void Configure(BlockType currentValue, string itemTitle, Action onValueChanged)
    {
        titleLabel.text = itemTitle;
        valueChanged = onValueChanged;

        blockTypes.Clear();
        List<string> names = new List<string>();
        foreach (BlockType blockType in Enum.GetValues(typeof(BlockType)))
        {
            // Enum.GetValues returns one entry for each member, so members that share a value
            // would appear twice. Skipping repeats keeps blockTypes indices equal to dropdown
            // option indices.
            if (blockTypes.Contains(blockType))
            {
                continue;
            }
            blockTypes.Add(blockType);
            names.Add(blockType.ToString());
        }

        // The flag makes dropdownValueDidChange return early while the options are rebuilt.
        ignoreCallback = true;
        blockDropdown.onValueChanged.RemoveAllListeners();
        blockDropdown.ClearOptions();
        blockDropdown.AddOptions(names);
        blockDropdown.onValueChanged.AddListener(dropdownValueDidChange);
        ignoreCallback = false;

        SetSelectedBlockType(currentValue);
    }

    public void SetSelectedBlockType(BlockType blockType)
    {
        CurrentValue = blockType;

        // For a type missing from the list, CurrentValue still changes but the dropdown keeps its
        // old index.
        int index = blockTypes.IndexOf(blockType);
        if (index < 0)
        {
            return;
        }

        // Setting Dropdown.value fires onValueChanged, so the flag stops a change made from code
        // from invoking the callback.
        ignoreCallback = true;
        blockDropdown.value = index;
        ignoreCallback = false;
    }

    void dropdownValueDidChange(int index)
    {
        if (ignoreCallback || index < 0 || index >= blockTypes.Count)
        {
            return;
        }

        CurrentValue = blockTypes[index];
        if (valueChanged != null)
        {
            valueChanged();
        }
    }
}
