// Stand-in for the GameSparks SDK's Unity components (GameSparksUnity, GameSparksSettings, GameSparks.Platforms.PlatformBase) (no game server is reachable here): they connect to nothing.
using System;
using GameSparks.Platforms;
using UnityEngine;

namespace GameSparks.Platforms
{
    public class PlatformBase : MonoBehaviour
    {
        public Action<Exception> ExceptionReporter { get; set; }
    }
}

public class GameSparksUnity : MonoBehaviour
{
    void Awake()
    {
        if (GetComponent<PlatformBase>() == null)
        {
            gameObject.AddComponent<PlatformBase>();
        }
    }
}

public static class GameSparksSettings
{
    public static string ApiKey
    {
        get { return "stand-in"; }
    }
}
