// Stand-in for GPGSCloudSave, the game's Google Play Games saved-games bridge (Google Play Games is not on this machine): nobody is signed in, so nothing is stored in a cloud and no store ever arrives.
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class GPGSCloudSave
{
    public GPGSCloudSave(Action<Dictionary<string, object>> storeDidChange)
    {
        Debug.Log("[GPGSCloudSave] Google Play Games is not available: nobody is signed in");
    }

    public void setCloudString(string key, string value)
    {
        Debug.Log("[GPGSCloudSave] Not signed in: '" + key + "' is not stored");
    }

    public void saveCloudStore()
    {
        Debug.Log("[GPGSCloudSave] Not signed in: nothing is saved to the cloud");
    }

    public void clearCloudStore()
    {
        Debug.Log("[GPGSCloudSave] Not signed in: there is no cloud store to clear");
    }
}
