/*
 * Builds the main shop from the economy items each time the panel moves in and after each
 * completed purchase. updateShopItems sorts the visible items into three groups: promoted items
 * (including starter packs), coin-only items, and the rest. showButtons fills each group's pooled
 * buttons in ascending shopSortOrder. The pools are created on first use from the three template
 * buttons and reset before each rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class ShopPanel : MonoBehaviour
{
    public ScrollRect scrollRect;

    [Header("Shop Items")]
    public ShopBundleButton firstPromotedButton;
    public ShopBundleButton firstNormalButton;
    public ShopBundleButton firstJustCoinsButton;

    private TypedObjectPool<ShopBundleButton> promotedButtonPool;
    private TypedObjectPool<ShopBundleButton> normalButtonPool;
    private TypedObjectPool<ShopBundleButton> justCoinsButtonPool;

    public void panelWillMoveIn()
    {
        updateShopItems();

        if (scrollRect != null)
        {
            // 1 is the top of a vertical ScrollRect, so the shop always opens scrolled to the top.
            scrollRect.verticalNormalizedPosition = 1f;
        }

        PiffleAnalyticsController.instance.logEventStoreOpened();
    }

    public void ShopButtonDidCompleteTransaction()
    {
        updateShopItems();
    }

    /// <summary>
    /// Hides the first active ShopBundleButton found among the children, in hierarchy order, and
    /// reports whether there was one.
    /// </summary>
    public bool deactivateTopShopButton()
    {
        ShopBundleButton[] shownButtons = GetComponentsInChildren<ShopBundleButton>(false);
        if (shownButtons.Length == 0)
        {
            return false;
        }

        shownButtons[0].gameObject.SetActive(false);
        return true;
    }

    private void updateShopItems()
    {
        if (promotedButtonPool == null)
        {
            promotedButtonPool = new TypedObjectPool<ShopBundleButton>(firstPromotedButton, 5);
        }
        if (normalButtonPool == null)
        {
            normalButtonPool = new TypedObjectPool<ShopBundleButton>(firstNormalButton, 5);
        }
        if (justCoinsButtonPool == null)
        {
            justCoinsButtonPool = new TypedObjectPool<ShopBundleButton>(firstJustCoinsButton, 5);
        }

        promotedButtonPool.reset();
        normalButtonPool.reset();
        justCoinsButtonPool.reset();

        List<EconomyItem> promotedItems = new List<EconomyItem>(5);
        List<EconomyItem> normalItems = new List<EconomyItem>(5);
        List<EconomyItem> justCoinsItems = new List<EconomyItem>(15);

        List<EconomyItem> allItems = SingletonMono<EconomyController>.instance.allEconomyItems();
        for (int i = 0; i < allItems.Count; i++)
        {
            EconomyItem item = allItems[i];
            // Items hidden from the main shop, or rejected by shouldBeShown, get no button.
            if (item == null || !item.visibleInMainShop || !item.shouldBeShown())
            {
                continue;
            }

            // The promoted test runs first, so a promoted coin-only pack is grouped with the
            // promoted items.
            if (item.isPromotedItem || item.isStarterPack)
            {
                promotedItems.Add(item);
            }
            else if (item.justCoins())
            {
                justCoinsItems.Add(item);
            }
            else
            {
                normalItems.Add(item);
            }
        }

        showButtons(promotedItems, promotedButtonPool);
        showButtons(normalItems, normalButtonPool);
        showButtons(justCoinsItems, justCoinsButtonPool);
    }

    private void showButtons(List<EconomyItem> items, TypedObjectPool<ShopBundleButton> pool)
    {
        items.Sort(delegate (EconomyItem x, EconomyItem y)
        {
            return x.shopSortOrder.CompareTo(y.shopSortOrder);
        });

        for (int i = 0; i < items.Count; i++)
        {
            ShopBundleButton button = pool.nextItem();
            // A null button from the pool ends this group early, and the remaining items get no
            // button.
            if (button == null)
            {
                return;
            }

            button.theItem = items[i];
            // Buttons built here always use the main shop's display and award source.
            button.miniShop = false;
            button.resetDisplay();
        }
    }
}
