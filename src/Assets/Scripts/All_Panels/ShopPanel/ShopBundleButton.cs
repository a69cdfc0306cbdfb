/*
 * One shop entry for an economy item. resetDisplay fills the labels, icon, callout and timer from
 * the item, and Update keeps the timer text current. Tapping buy checks that purchases are
 * possible, then starts the purchase behind a wait screen. On success the item is looked up again
 * and non-consumables are unlocked. Parents are then notified, the items are awarded with a shop
 * or mini-shop source, and the button hides if the item should no longer be shown.
 */
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

public sealed class ShopBundleButton : MonoBehaviour
{
    /// <summary>
    /// resetDisplay and buyButtonWasPressed both stop early when this is not set.
    /// </summary>
    public EconomyItem theItem;
    public bool miniShop;
    public MTimer timer;

    [Header("Display")]
    public Text descriptionLabel;
    public Text priceLabel;
    public Text coinCountLabel;
    public SVGImage icon;
    public GameObject calloutParent;
    public Text calloutLabel;
    public GameObject timerParent;
    public Text timerLabel;

    public void resetDisplay()
    {
        if (theItem == null)
        {
            MDebug.LogError("[ShopBundleButton] resetDisplay() without an item");
            return;
        }

        if (descriptionLabel != null)
        {
            descriptionLabel.text = theItem.localizedDescription();
        }

        if (priceLabel != null)
        {
            priceLabel.text = EconomyController.priceStringForItem(theItem.itemID);
        }

        if (coinCountLabel != null)
        {
            coinCountLabel.gameObject.SetActive(theItem.coinCount > 0);
            // The count text is always set; the label is just hidden when the item gives no coins.
            coinCountLabel.text = theItem.coinCount.ToString();
        }

        if (icon != null)
        {
            // The second argument is true in the main shop and false in the mini shop.
            icon.vectorGraphics = SingletonMono<EconomyController>.instance.iconForItem(theItem, !miniShop);
        }

        bool hasCallout = theItem.hasCallout(miniShop);
        if (calloutParent != null)
        {
            calloutParent.SetActive(hasCallout);
        }

        if (calloutLabel != null)
        {
            calloutLabel.text = hasCallout ? theItem.localizedCallout(miniShop) : string.Empty;
        }

        if (timerParent != null)
        {
            // The timer row shows only when a timer is assigned, and Update refreshes its text
            // every frame.
            timerParent.SetActive(timer != null);
        }

        updateTimerLabel();
    }

    private void Update()
    {
        updateTimerLabel();
    }

    private void updateTimerLabel()
    {
        if (timer != null && timerLabel != null)
        {
            timerLabel.text = timer.timeRemainingString();
        }
    }

    public void buyButtonWasPressed()
    {
        if (theItem == null)
        {
            return;
        }

        if (!EconomyController.canMakePurchase())
        {
            MDebug.LogWarning("[ShopBundleButton] Purchases are not possible right now: " + theItem.itemID);
            PurchaseErrorPanel.showErrorPanel();
            return;
        }

        MDebug.Log("[ShopBundleButton] Buying " + theItem.itemID);
        EconomyController.startPurchaseWithWaitUI(theItem.itemID, purchaseDidSucceed, null);
    }

    private void purchaseDidSucceed(string itemID)
    {
        EconomyItem item = SingletonMono<EconomyController>.instance.economyItemWithID(itemID);
        if (item == null)
        {
            MDebug.LogError("[ShopBundleButton] Purchased an unknown item: " + itemID);
            return;
        }

        if (item.purchaseType == "non-consumable")
        {
            SingletonMono<EconomyController>.instance.unlockDurableItem(item.itemID);
        }

        // A ShopPanel above this button handles this by rebuilding its list; having no receiver is
        // allowed.
        SendMessageUpwards("ShopButtonDidCompleteTransaction", SendMessageOptions.DontRequireReceiver);

        item.awardItems(miniShop ? "minishop" : "shop");

        if (!item.shouldBeShown())
        {
            gameObject.SetActive(false);
        }
    }
}
