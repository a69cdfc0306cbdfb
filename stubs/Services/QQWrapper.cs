// Stand-in for the game's QQWrapper, which hands on to the QQ sign-in SDK (not on this machine): a stand-in where nobody is signed in, so no access token is ever handed back.
using System;
using UnityEngine;

public static class QQWrapper
{
    public static void TryToAuthenticate(Action<string> callback)
    {
        Debug.Log("[QQWrapper] No QQ sign-in here: nobody is signed in");
        if (callback != null)
        {
            callback(null);
        }
    }
}
