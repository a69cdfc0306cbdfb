/*
 * Shared-instance base class for MonoBehaviours. The first instance to wake claims the static
 * slot, and instance searches the scene when the slot is empty. Destroying the holder frees the
 * slot, so subclasses overriding Awake or OnDestroy must call the base.
 */
using UnityEngine;

public class SingletonMono<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T sharedInstance;

    public static T instance
    {
        get
        {
            if (sharedInstance == null)
            {
                sharedInstance = FindObjectOfType<T>();
            }

            return sharedInstance;
        }
    }

    protected virtual void Awake()
    {
        T me = this as T;
        if (me != null && sharedInstance == null)
        {
            sharedInstance = me;
        }
    }

    protected virtual void OnDestroy()
    {
        if (sharedInstance == this)
        {
            sharedInstance = null;
        }
    }
}
