/// <summary>
/// Lists the boost kinds, with none as the first and default value.
/// </summary>
public enum BoostType
{
    none,
    canOfPiffles,
    bounceVision,
    superPiffle
}
