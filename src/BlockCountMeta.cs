/*
 * Serializable per-item list of integer block-count weights, created empty with room for eight.
 */
using System;
using System.Collections.Generic;

[Serializable]
public sealed class BlockCountMeta
{
    public string itemID;
    public List<int> countWeights = new List<int>(8);
}
