/*
 * Reuses clones of an inactive template component instead of instantiating one per use. allItems
 * holds every clone ever made, and activeItems holds the ones handed out. nextItem hands back the
 * first clone not in use or makes a new one. returnToPool and reset deactivate clones so they can
 * be handed out again. Count and the indexer see only active items.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class TypedObjectPool<T> where T : Component
{
    private readonly T templateItem;
    private readonly List<T> allItems;
    private readonly List<T> activeItems;

    public TypedObjectPool(T template, int initialCount)
    {
        templateItem = template;
        allItems = new List<T>(initialCount);
        activeItems = new List<T>(initialCount);

        if (templateItem == null)
        {
            MDebug.LogError("[TypedObjectPool] Created a pool of " + typeof(T).Name + " without a template");
            return;
        }

        // The template is deactivated so it serves only as a blueprint and clones start inactive.
        templateItem.gameObject.SetActive(false);

        for (int i = 0; i < initialCount; i++)
        {
            makeItem();
        }
    }

    public int Count
    {
        get { return activeItems.Count; }
    }

    public T this[int index]
    {
        get { return activeItems[index]; }
    }

    public T template()
    {
        return templateItem;
    }

    public T nextItem()
    {
        T item = null;
        for (int i = 0; i < allItems.Count; i++)
        {
            if (!activeItems.Contains(allItems[i]))
            {
                item = allItems[i];
                break;
            }
        }

        if (item == null)
        {
            item = makeItem();
        }

        if (item == null)
        {
            return null;
        }

        item.gameObject.SetActive(true);
        activeItems.Add(item);
        return item;
    }

    public void returnToPool(T item)
    {
        // Items that are not currently handed out, such as a second return of the same item, are
        // ignored.
        if (item == null || !activeItems.Remove(item))
        {
            return;
        }

        item.gameObject.SetActive(false);
    }

    public void reset()
    {
        for (int i = 0; i < activeItems.Count; i++)
        {
            if (activeItems[i] != null)
            {
                activeItems[i].gameObject.SetActive(false);
            }
        }

        activeItems.Clear();
    }

    private T makeItem()
    {
        if (templateItem == null)
        {
            return null;
        }

        // Clones share the template's parent. Passing false keeps the template's local position,
        // rotation and scale under that parent.
        T item = Object.Instantiate(templateItem, templateItem.transform.parent, false);
        item.gameObject.SetActive(false);
        allItems.Add(item);
        return item;
    }
}
