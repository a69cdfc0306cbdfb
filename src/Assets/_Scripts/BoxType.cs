/// <summary>
/// Lists the four kinds of box, from standard to event chest.
/// </summary>
public enum BoxType
{
    standard,
    star,
    map,
    eventChest
}
