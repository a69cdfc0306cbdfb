/*
 * Equality comparer for block types that compares them directly and hashes each one by its integer
 * value.
 */
using System.Collections.Generic;

public sealed class BlockTypeComparer : IEqualityComparer<BlockType>
{
    public bool Equals(BlockType x, BlockType y)
    {
        return x == y;
    }

    public int GetHashCode(BlockType x)
    {
        return (int)x;
    }
}
