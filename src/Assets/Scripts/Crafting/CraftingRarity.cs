/// <summary>
/// Three rarities; parseRarity maps text to them, defaulting to common.
/// </summary>
public enum CraftingRarity
{
    common,
    uncommon,
    rare
}
