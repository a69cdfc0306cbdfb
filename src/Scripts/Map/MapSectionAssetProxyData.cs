/*
 * Holds a MapSection reference through an asset proxy, with the section's index and level range
 * filled in by the extractor attributes.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class MapSectionAssetProxyData : AssetProxyDataHolder
{
    [AssetProxy(typeof(MapSection))] public AssetProxy theSection;

    [AssetProxyDataExtractor("theSection", typeof(MapSection), "sectionIndex")] public int sectionIndex;

    [AssetProxyDataExtractor("theSection", typeof(MapSection), "startLevel")] public int startLevel;

    [AssetProxyDataExtractor("theSection", typeof(MapSection), "endLevel")] public int endLevel;

    /// <summary>
    /// Inclusive at both ends: with 1 to 20, level 20 is contained and 21 is not.
    /// </summary>
    public bool sectionContainsLevel(int levelNumber)
    {
        return levelNumber >= startLevel && levelNumber <= endLevel;
    }
}
