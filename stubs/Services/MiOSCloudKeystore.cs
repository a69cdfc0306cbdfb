// Stand-in for MiOSCloudKeystore, the game's iCloud key-value store bridge (iCloud is not on this machine): nothing is stored in a cloud; asking for the store answers an empty one.
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class MiOSCloudKeystore
{
    private static MiOSCloudKeystore activeStore;

    public Action<Dictionary<string, object>> storeDidChangeAction;

    public static MiOSCloudKeystore startCloudKeystore()
    {
        if (activeStore == null)
        {
            activeStore = new MiOSCloudKeystore();
        }

        return activeStore;
    }

    public void startCloud()
    {
        Debug.Log("[MiOSCloudKeystore] iCloud is not available: the cloud store stays empty");
    }

    public static void requestCloudStore()
    {
        if (activeStore != null && activeStore.storeDidChangeAction != null)
        {
            activeStore.storeDidChangeAction(new Dictionary<string, object>());
        }
    }

    public static void setCloudString(string key, string value)
    {
        Debug.Log("[MiOSCloudKeystore] iCloud is not available: '" + key + "' is not stored");
    }

    public static void clearCloudStore()
    {
        Debug.Log("[MiOSCloudKeystore] iCloud is not available: there is no cloud store to clear");
    }
}
