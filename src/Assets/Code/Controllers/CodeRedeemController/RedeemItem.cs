/*
 * Holds one item from a redeem code and checks it before it is granted. The ID must be non-blank
 * and free of colons, the type must be one of six known names, and the count must be positive.
 * getRewardString turns the item into "id:count".
 */
using System;

public sealed class RedeemItem
{
    private static readonly string[] redeemTypes = { "powerup", "boost", "ingredient", "pattern", "sticker", "lives" };

    public string itemID;
    public string itemType;
    public string itemArgs;

    public RedeemItem(string itemID, string itemType, string itemArgs)
    {
        this.itemID = itemID;
        this.itemType = itemType;
        this.itemArgs = itemArgs;
    }

    public static bool IsValidRedeemType(string itemType)
    {
        if (string.IsNullOrEmpty(itemType))
        {
            return false;
        }

        for (int i = 0; i < redeemTypes.Length; i++)
        {
            // Types are compared after trimming and ignoring case, so " Boost " is accepted.
            if (string.Equals(redeemTypes[i], itemType.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// No args means one item; otherwise the parsed number is used, and a count of zero or below
    /// fails isValidReward.
    /// </summary>
    private int count()
    {
        if (string.IsNullOrEmpty(itemArgs))
        {
            return 1;
        }

        return itemArgs.parseInt(0);
    }

    public bool isValidReward()
    {
        // A colon is refused because getRewardString uses it to separate the ID from the count.
        if (string.IsNullOrEmpty(itemID) || itemID.Trim().Length == 0 || itemID.IndexOf(':') >= 0)
        {
            MDebug.LogWarning("[RedeemItem] Ignoring item without a usable ID: '" + itemID + "'");
            return false;
        }

        if (!IsValidRedeemType(itemType))
        {
            MDebug.LogWarning("[RedeemItem] Ignoring item of unknown type: '" + itemType + "'");
            return false;
        }

        if (count() <= 0)
        {
            MDebug.LogWarning("[RedeemItem] Ignoring item '" + itemID + "' with count '" + itemArgs + "'");
            return false;
        }

        return true;
    }

    public string getRewardString()
    {
        // For the ID " Lives " with args "3" this gives "lives:3".
        return string.Format("{0}:{1}", itemID.Trim().ToLowerInvariant(), count());
    }
}
