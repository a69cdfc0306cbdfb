/// <summary>
/// Lists the tileset kinds, with defaultTiles as the first and default value.
/// </summary>
public enum TilesetType
{
    defaultTiles,
    beachTiles,
    dessertTiles,
    foodTiles,
    forestTiles,
    fruitTiles,
    nightTiles,
    snowTiles,
    vikingTiles
}
