/// <summary>
/// Outfits a character can wear; AnimationPiffleActivateObjects maps each one to objects.
/// </summary>
public enum CharacterOutfit
{
    Mallet,
    Sunglasses,
    TrafficPerson
}
