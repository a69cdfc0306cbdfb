/// <summary>
/// Effects a doc block can apply; DocBlockMeta weights and tags each one.
/// </summary>
public enum DocBlockEffect
{
    healing,
    blockTransformation,
    addBlocks
}
