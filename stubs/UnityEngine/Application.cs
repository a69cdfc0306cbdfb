// Stand-in for UnityEngine.Application and Screen (Unity is not on this machine): this machine as the player's device; the host or a test
// sends the app to the background and back (Application.DeliverPause), which reaches OnApplicationFocus and OnApplicationPause.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        tvOS = 31,
        Switch = 32
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;

        public static string persistentDataPath = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Program");

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static bool isFocused { get; private set; } = true;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static string temporaryCachePath { get { return Path.GetTempPath(); } }
        public static string identifier { get { return "com.mighty.program"; } }
        public static string version { get { return "1.0"; } }
        public static string productName { get { return "Program"; } }
        public static string companyName { get { return "Mighty"; } }
        public static string unityVersion { get { return "2019.4"; } }
        /// <summary>
        /// A fixed English here, unlike Unity, which reports the device's language.
        /// </summary>
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        /// <summary>
        /// A fixed local-network value here, unlike Unity, which reports the device's actual
        /// connection.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static bool isQuitting { get; private set; }
        public static string lastOpenedURL { get; private set; }

        internal static void raiseLog(string message, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(message, stackTrace, type);
        }

        public static void DeliverPause(bool paused)
        {
            isFocused = !paused;
            if (paused)
            {
                sendToAll("OnApplicationFocus", false);
                sendToAll("OnApplicationPause", true);
            }
            else
            {
                sendToAll("OnApplicationPause", false);
                sendToAll("OnApplicationFocus", true);
            }
        }

        static void sendToAll(string message, object value)
        {
            foreach (GameObject go in GameObject.allObjects.ToArray())
            {
                if (!go.destroyed && go.activeInHierarchy)
                {
                    go.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        /// <summary>
        /// This stub only records and logs the URL, unlike Unity, which opens it in the device's
        /// browser or handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
            Debug.Log("[Application] OpenURL " + url);
        }

        /// <summary>
        /// The process keeps running after this, unlike a Unity player, which closes.
        /// </summary>
        public static void Quit()
        {
            if (wantsToQuit != null)
            {
                foreach (Func<bool> ask in wantsToQuit.GetInvocationList())
                {
                    if (!ask())
                    {
                        return;
                    }
                }
            }
            quitting?.Invoke();
            sendToAll("OnApplicationQuit", null);
            PlayerPrefs.Save();
            isQuitting = true;
        }
    }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public sealed partial class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static partial class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        public static float dpi { get { return 420f; } }
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        /// <summary>
        /// The full screen is returned here, unlike Unity, which leaves out notches and other
        /// cut-outs on devices that have them.
        /// </summary>
        public static Rect safeArea { get { return new Rect(0f, 0f, width, height); } }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static Resolution[] resolutions { get { return new[] { currentResolution }; } }

        /// <summary>
        /// The size changes at once in this stub, unlike Unity, where the switch takes effect at
        /// the end of the current frame.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        /// <summary>
        /// The preferred refresh rate is ignored here, and currentResolution always reports 60Hz,
        /// unlike Unity, which uses the display's rates.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            SetResolution(width, height, fullscreen);
        }
    }
}
