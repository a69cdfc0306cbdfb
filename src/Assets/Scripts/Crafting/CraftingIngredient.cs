/*
 * Holds one ingredient's definition, read from command arguments 1 to 4 (ID, name key, SVG name,
 * rarity), plus the player's count. The count starts at 0, and setCount clamps negatives to 0.
 */
using SVGImporter;

public sealed class CraftingIngredient
{
    public string itemID;
    public string nameLocKey;
    public string svgName;
    public CraftingRarity rarity;

    public bool highlightDisplay;

    private int currentCount;

    public CraftingIngredient(Command theCommand)
    {
        int index = 1;
        itemID = theCommand[index++];
        nameLocKey = theCommand[index++];
        svgName = theCommand[index++];
        rarity = CraftingController.parseRarity(theCommand[index++]);
    }

    public int count()
    {
        return currentCount;
    }

    public string localizedName()
    {
        return LocalizationController.stringForKey(nameLocKey);
    }

    public SVGAsset svg()
    {
        return SvgLibrary.svgWithName(svgName);
    }

    internal void setCount(int newCount)
    {
        currentCount = newCount < 0 ? 0 : newCount;
    }
}
