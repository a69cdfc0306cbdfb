/*
 * Random picking, popping, shuffling and copying helpers for List<T>. They draw randomness from
 * MightyRandom, so a seeded run repeats the same choices. PopFirst, PopLast and PopRandom return
 * default(T) for a null or empty list and otherwise delegate to Pop.
 */
using System.Collections.Generic;

public static class ListExtensions
{
    public static T PickRandom<T>(this List<T> list)
    {
        if (list == null || list.Count == 0)
        {
            return default(T);
        }

        return list[MightyRandom.Range(0, list.Count)];
    }

    /// <summary>
    /// Pop has no guard, so an index outside the list throws from the indexer.
    /// </summary>
    public static T Pop<T>(this List<T> list, int index)
    {
        T item = list[index];
        list.RemoveAt(index);
        return item;
    }

    public static T PopFirst<T>(this List<T> list)
    {
        if (list == null || list.Count == 0)
        {
            return default(T);
        }

        return list.Pop(0);
    }

    public static T PopLast<T>(this List<T> list)
    {
        if (list == null || list.Count == 0)
        {
            return default(T);
        }

        return list.Pop(list.Count - 1);
    }

    public static T PopRandom<T>(this List<T> list)
    {
        if (list == null || list.Count == 0)
        {
            return default(T);
        }

        return list.Pop(MightyRandom.Range(0, list.Count));
    }

    public static void Shuffle<T>(this List<T> list)
    {
        if (list == null)
        {
            return;
        }

        // This is a Fisher–Yates walk from the end. The swap range includes i itself, so an
        // element may stay put; for example, i = 3 picks from 0 to 3.
        for (int i = list.Count - 1; i > 0; i--)
        {
            int swapIndex = MightyRandom.Range(0, i + 1);
            T temp = list[i];
            list[i] = list[swapIndex];
            list[swapIndex] = temp;
        }
    }

    public static List<T> Clone<T>(this List<T> list)
    {
        if (list == null)
        {
            return null;
        }

        // This is a shallow copy: the new list holds the same element references.
        return new List<T>(list);
    }
}
