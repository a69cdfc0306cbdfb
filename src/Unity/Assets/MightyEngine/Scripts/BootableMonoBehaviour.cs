/*
 * Base for Bootstrapper steps. Both boot phases call completion at once unless they are
 * overridden, and needsCompletion makes Bootstrapper wait for completion.
 */
using System;
using UnityEngine;

public class BootableMonoBehaviour : MonoBehaviour
{
    public bool needsCompletion;

    public virtual void bootstrap(Action completion)
    {
        if (completion != null)
        {
            completion();
        }
    }

    public virtual void bootstrapDidComplete(Action completion)
    {
        if (completion != null)
        {
            completion();
        }
    }
}
