/*
 * Fills a small shop panel with bundle buttons taken from three pools, one each for promoted,
 * normal and coins-only items. Opening the panel routes the shared close button here and rebuilds
 * every button from the economy item list. On the next frame it scrolls the content to half its
 * height. Closing, whether by the close button or after a completed purchase, clears that handler
 * and pops the UI.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class MiniShopPanel : MonoBehaviour
{
  public RectTransform scrollRect;

  [Header("Shop Items")]
  public ShopBundleButton firstPromotedButton;
  public ShopBundleButton firstNormalButton;
  public ShopBundleButton firstJustCoinsButton;

  /// <summary>
  /// The pools are built lazily on the first rebuild, each cloned from its matching first*Button
  /// template. They are reset before every rebuild so buttons are reused across openings.
  /// </summary>
  private TypedObjectPool<ShopBundleButton> promotedButtonPool;
  private TypedObjectPool<ShopBundleButton> normalButtonPool;
  private TypedObjectPool<ShopBundleButton> justCoinsButtonPool;

  public static void showMiniShop()
  {
    MenuController.showUI("MiniShopPanel", null);
  }


  public void panelWillMoveIn()
  {
    CloseButton.instance.closeButtonHandler = this.closeWasPressed;
    this.updateShopItems();

    //The layout has to be calculated before it can be measured, so this is pushed back a frame.
    AnimationHelper.playOnNextFrame(this, () =>
    {
      // This centres the content vertically, e.g. a content height of 800 gives an anchored y of
      // -400. It needs the layout pass that has only run by the next frame.
      this.scrollRect.anchoredPosition = new Vector2(this.scrollRect.anchoredPosition.x, this.scrollRect.sizeDelta.y / -2f);
    });
  }

  //ShopButton Responder
  public void ShopButtonDidCompleteTransaction()
  {
    this.closeWasPressed();
  }

  public void closeWasPressed()
  {
    // The handler is cleared before popping so the shared close button no longer calls into this
    // panel once it has gone.
    CloseButton.instance.closeButtonHandler = null;
    MenuController.popUI();
  }

  private void updateShopItems()
  {
    if (this.promotedButtonPool == null)
    {
      this.promotedButtonPool = new TypedObjectPool<ShopBundleButton>(this.firstPromotedButton, 5);
    }
    if (this.normalButtonPool == null)
    {
      this.normalButtonPool = new TypedObjectPool<ShopBundleButton>(this.firstNormalButton, 5);
    }
    if (this.justCoinsButtonPool == null)
    {
      this.justCoinsButtonPool = new TypedObjectPool<ShopBundleButton>(this.firstJustCoinsButton, 5);
    }

    List<EconomyItem> allItems = EconomyController.instance.allEconomyItems();
    // All three pools are reset before any button is handed out, so buttons from a previous
    // opening are reclaimed before showButtons draws from them again.
    this.promotedButtonPool.reset();
    this.normalButtonPool.reset();
    this.justCoinsButtonPool.reset();


    List<EconomyItem> promotedItems = new List<EconomyItem>(5);
    List<EconomyItem> normalItems = new List<EconomyItem>(5);
    List<EconomyItem> justCoinsItems = new List<EconomyItem>(15);

    // insert special offer panel
    if (SpecialOfferController.specialOfferPanelEnabled())
    {
      // The offer is marked as viewed even when it is a starter pack and is therefore left out of
      // the promoted list.
      EconomyItem offerItem = SpecialOfferController.instance.itemToShow();
      SpecialOfferController.specialOfferWasViewedThisSession();
      if (!offerItem.isStarterPack)
      {
        promotedItems.Add(offerItem);
      }
    }

    for (int i = 0; i < allItems.Count; i++)
    {
      EconomyItem item = allItems[i];

      if (item == null)
      {
        continue;
      }

      if (!item.visibleInMiniShop)
      {
        continue;
      }
      //not visible until a certain date
      if (!item.shouldBeShown())
      {
        continue;
      }

      // The checks run in a fixed order, so an item that is both promoted and coins-only lands
      // only in the promoted section.
      if (item.isPromotedItem)
      {
        promotedItems.Add(item);
        continue;
      }

      if (item.justCoins())
      {
        justCoinsItems.Add(item);
        continue;
      }

      if (item.hasCallout())
      {
        normalItems.Insert(0, item); // always put item with callout at the start
        continue;
      }

      normalItems.Add(item);
    }

    this.showButtons(items: promotedItems, pool: this.promotedButtonPool);
    this.showButtons(items: normalItems, pool: this.normalButtonPool);
    this.showButtons(items: justCoinsItems, pool: this.justCoinsButtonPool);
  }

  private void showButtons(List<EconomyItem> items, TypedObjectPool<ShopBundleButton> pool)
  {
    // Each section is sorted by ascending miniShopSortOrder. List.Sort is not stable, so items
    // with equal sort orders have no guaranteed relative order.
    items.Sort(delegate (EconomyItem x, EconomyItem y)
    {
      return x.miniShopSortOrder.CompareTo(y.miniShopSortOrder);
    });

    for (int i = 0; i < items.Count; i++)
    {
      // One pooled button is taken per item. Its item and miniShop flag are set before
      // resetDisplay is called.
      ShopBundleButton button = pool.nextItem();
      button.theItem = items[i];
      button.miniShop = true;
      button.resetDisplay();
    }
  }
}
