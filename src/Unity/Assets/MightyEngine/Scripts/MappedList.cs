/*
 * Keeps items in insertion order while also finding them by a case-insensitive string key. Three
 * collections stay in step: items and itemKeys are parallel lists, and indexForKey maps each key
 * to its shared index. remove rebuilds that index for every entry after the removed one.
 */
using System;
using System.Collections.Generic;

public sealed class MappedList<T> where T : class
{
    private readonly List<T> items;

    private readonly List<string> itemKeys;

    private readonly Dictionary<string, int> indexForKey;

    public MappedList(int capacity)
    {
        items = new List<T>(capacity);
        itemKeys = new List<string>(capacity);
        // OrdinalIgnoreCase makes "Boss" and "boss" the same key.
        indexForKey = new Dictionary<string, int>(capacity, StringComparer.OrdinalIgnoreCase);
    }

    public int Count
    {
        get { return items.Count; }
    }

    public T this[int index]
    {
        get { return items[index]; }
    }

    public void Add(T item, string key)
    {
        if (key == null)
        {
            MDebug.LogError("[MappedList] Add was given an item without a key");
            return;
        }

        int index;
        // An existing key keeps its position and its first spelling in itemKeys; only the item is
        // replaced.
        if (indexForKey.TryGetValue(key, out index))
        {
            items[index] = item;
            return;
        }

        indexForKey[key] = items.Count;
        items.Add(item);
        itemKeys.Add(key);
    }

    public bool containsKey(string key)
    {
        return key != null && indexForKey.ContainsKey(key);
    }

    public T itemWithKey(string key)
    {
        int index;
        if (key != null && indexForKey.TryGetValue(key, out index))
        {
            return items[index];
        }

        return null;
    }

    public bool remove(string key)
    {
        int index;
        if (key == null || !indexForKey.TryGetValue(key, out index))
        {
            return false;
        }

        items.RemoveAt(index);
        itemKeys.RemoveAt(index);
        indexForKey.Remove(key);
        // Later entries shift down by one, so their stored indexes are rewritten: with keys a, b
        // and c, removing b moves c from 2 to 1.
        for (int i = index; i < itemKeys.Count; i++)
        {
            indexForKey[itemKeys[i]] = i;
        }

        return true;
    }

    public T lastItem()
    {
        if (items.Count == 0)
        {
            return null;
        }

        return items[items.Count - 1];
    }

    public List<string> keys()
    {
        // Both keys and mappedValues return copies, so changing them leaves the map untouched.
        return new List<string>(itemKeys);
    }

    public List<T> mappedValues()
    {
        return new List<T>(items);
    }
}
