// Stand-in for the game's WeChatWrapper, which hands on to the WeChat sign-in SDK (not on this machine): a stand-in where nobody is signed in, so no access token code is ever handed back.
using System;
using UnityEngine;

public static class WeChatWrapper
{
    public static void TryToAuthenticate(Action<string> callback)
    {
        Debug.Log("[WeChatWrapper] No WeChat sign-in here: nobody is signed in");
        if (callback != null)
        {
            callback(null);
        }
    }
}
