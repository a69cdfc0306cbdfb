/*
 * Destroys every child GameObject of a transform, deferred by default or immediately on request.
 */
using UnityEngine;

public static class TransformExtensions
{
    public static void DestroyChildren(this Transform parent, bool immediate = false)
    {
        if (parent == null)
        {
            return;
        }

        // Children are collected first because DestroyImmediate detaches each child at once, which
        // would shift the GetChild indexes mid-loop.
        Transform[] children = new Transform[parent.childCount];
        for (int i = 0; i < children.Length; i++)
        {
            children[i] = parent.GetChild(i);
        }

        for (int i = 0; i < children.Length; i++)
        {
            if (immediate)
            {
                Object.DestroyImmediate(children[i].gameObject);
            }
            else
            {
                Object.Destroy(children[i].gameObject);
            }
        }
    }
}
