/*
 * Draws items in random order without repeats until every item has come out once, then starts a
 * new cycle. Positions 0 to cursor hold the undrawn items. Next swaps its pick to cursor and
 * shrinks that range, and any change to the contents resets the cycle.
 */
using System.Collections.Generic;

public sealed class ShuffleBag<T>
{
    private readonly List<T> items;
    private int cursor = -1;

    public ShuffleBag()
    {
        items = new List<T>();
    }

    public ShuffleBag(int capacity)
    {
        items = new List<T>(capacity);
    }

    public int Count
    {
        get { return items.Count; }
    }

    public void Add(T item)
    {
        items.Add(item);
        cursor = items.Count - 1;
    }

    public void AddRange(IEnumerable<T> collection)
    {
        items.AddRange(collection);
        cursor = items.Count - 1;
    }

    public bool Remove(T item)
    {
        bool removed = items.Remove(item);
        cursor = items.Count - 1;
        return removed;
    }

    public void Clear()
    {
        items.Clear();
        cursor = -1;
    }

    public T Next()
    {
        if (items.Count == 0)
        {
            MDebug.LogWarning("[ShuffleBag] Next() called on an empty bag");
            return default(T);
        }

        // With three items, for example, draws move cursor from 2 to 1 to 0. This branch then
        // returns the last undrawn item at index 0 and refills.
        if (cursor < 1)
        {
            cursor = items.Count - 1;
            return items[0];
        }

        int index = MightyRandom.Range(0, cursor + 1);
        T picked = items[index];
        items[index] = items[cursor];
        items[cursor] = picked;
        cursor--;
        return picked;
    }
}
