/// <summary>
/// A store product ID and whether that product is consumable.
/// </summary>
public sealed class MIAPProduct
{
    public string storeID;
    public bool consumable;

    public MIAPProduct(string storeID, bool consumable)
    {
        this.storeID = storeID;
        this.consumable = consumable;
    }
}
