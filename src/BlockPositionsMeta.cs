/*
 * Serializable per-item list of integer column weights, created empty with room for seven.
 */
using System;
using System.Collections.Generic;

[Serializable]
public sealed class BlockPositionsMeta
{
    public string itemID;
    public List<int> columnWeights = new List<int>(7);
}
