// Stand-in for the game's AndroidShare, which hands on to the platform's native share sheet (no such sheet on this machine): a stand-in that shares nothing.
using UnityEngine;

public static class AndroidShare
{
    public static void showNativeShare(string header, string text, string url, string filePath)
    {
        Debug.Log("[AndroidShare] No native share here, nothing is shared: " + text);
    }
}
