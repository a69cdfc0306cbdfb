/*
 * A serializable row definition that holds an item ID and its list of block metas.
 */
using System;
using System.Collections.Generic;

[Serializable]
public sealed class SpecificRowMeta
{
    public string itemID;
    public List<BlockMeta> blocks = new List<BlockMeta>(7);
}
