/// <summary>
/// Treasure kinds a block can carry. None is an alias with the same value as none.
/// </summary>
public enum BlockTreasureType
{
    none,
    ball_standard,
    ball_gold,
    ball_magic,
    gem,
    pineapple,
    megaScope,
    exploding_box,
    exploding_row,
    exploding_column,
    None = none
}
