using System.Collections;
using System;
using System.Collections.Generic;
using GameSparks.Platforms;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Messages;
using GameSparks.Api.Responses;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Facebook.Unity;
using GooglePlayGames;

public sealed class GameSparksController : SingletonMono<GameSparksController>
{
    //--------------------------------------------------------------------------
    //
    // Constants/Enums
    //
    //--------------------------------------------------------------------------
    #region Constants/Enums
    private static readonly bool logGameSparksActivity = false;
    /// <summary>
    /// Appended to the GameSparks user id to form the cache file name, so user id "abc" is stored
    /// as "abc_profile.jpg" under SystemHelper.documentFilePath.
    /// </summary>
    private const string avatarTextureFilenameSuffix = "_profile.jpg";
    /// <summary>
    /// Maximum age in days of a cached avatar file, compared against TotalDays since the file's
    /// last write time; anything older is downloaded again.
    /// </summary>
    private const int avatarTextureCacheDuration = 7; // Days

    /// <summary>
    /// Values are saved as ints through LastLoginAuthenticationType, so renumbering a member
    /// changes which provider Bootstrap resumes for players who already have a saved value. An int
    /// that matches no member falls through to Bootstrap's default branch and only logs an error.
    /// </summary>
    public enum AuthenticationType
    {
        /// <summary>
        /// No remembered login; Bootstrap connects nothing at startup except for testbot instance
        /// 1.
        /// </summary>
        None = 0,
        Device = 10,
        GameCenter = 20,
        GooglePlay = 30,
        Facebook = 40,
        WeChat = 50,
        QQ = 60,
    }
    #endregion
    //--------------------------------------------------------------------------
    //
    // Editor
    //
    //--------------------------------------------------------------------------
    #region Editor
    public Texture2D EditorAvatarImage;
    #endregion
    //--------------------------------------------------------------------------
    //
    // Variables
    //
    //--------------------------------------------------------------------------
    #region Variables
    private GameSparksUnity gameSparksUnity;
    /// <summary>
    /// Single slot shared by every connect flow: each ConnectToGameSparksWith* call overwrites it,
    /// and CallConnectCallback clears it before invoking, so the callback runs at most once and a
    /// second connect started before the first finishes replaces the first caller's callback.
    /// </summary>
    private Action<bool> connectCallback;
    /// <summary>
    /// Read by the Facebook, WeChat and QQ login callbacks to decide whether to show the
    /// please-wait panel after the provider login; the device, Google Play and Game Center paths
    /// read the parameter directly and show the panel straight away.
    /// </summary>
    private bool showPleaseWaitPanel = true;
    /// <summary>
    /// Set only by ApplicationWantsToQuit and checked by the GS.GameSparksAvailable handler, so a
    /// connection dropped while the app is closing is not retried.
    /// </summary>
    private bool applicationIsQuitting;
    #endregion
    //--------------------------------------------------------------------------
    //
    // Properties
    //
    //--------------------------------------------------------------------------
    #region Properties
    public static AuthenticationType LastLoginAuthenticationType
    {
        // Stored as a player int through GameStateController with None as the default, so a fresh
        // player has no remembered login. The stored int is cast back without range checks.
        get { return (AuthenticationType)GameStateController.playerIntForKey("gsc_llat", (int)AuthenticationType.None); }
        set { GameStateController.setPlayerIntForKey("gsc_llat", (int)value); }
    }
    /// <summary>
    /// MyUserId, MyUserName and MyExternalIds are set only by a successful GetMyAccountDetails and
    /// stay null until then; leaderboard entries compare against MyUserId to mark IsMe.
    /// </summary>
    public static string MyUserId { get; private set; }
    /// <summary>
    /// Display name from the account details response, used for the placeholder row that represents
    /// the player when their score is missing from a leaderboard.
    /// </summary>
    public static string MyUserName { get; private set; }
    /// <summary>
    /// Reset to an empty string on each successful account fetch and set again only by
    /// UpdateAnonymousName after the server accepts a new name.
    /// </summary>
    public static string MyAnonymousName { get; private set; }
    /// <summary>
    /// Holds the player's external account ids as returned by GameSparks; GetPlayerAvatarTexture
    /// looks for a Facebook id under the "FB" key of such data.
    /// </summary>
    public static GSData MyExternalIds { get; private set; }
    #endregion
    //--------------------------------------------------------------------------
    //
    // API
    //
    //--------------------------------------------------------------------------
    #region API
    public static bool IsGameSparksEnabled ()
    {
        // A Chinese UI language disables GameSparks regardless of the API key or the environment
        // flag.
        if (LocalizationController.isCurrentLanguageChinese())
            return false;

        string apiKey = GameSparksSettings.ApiKey;
        // Enabled only when all three hold: the API key is non-empty, the key is not "na" in any
        // letter case (so "NA" also disables), and the environment flag "enable GameSparks" is
        // true, which defaults to false when absent.
        return (!string.IsNullOrEmpty(apiKey) && apiKey.ToLower() != "na" && EnvironmentController.boolForKey("enable GameSparks", false));
    }
    //--------------------------------------------------------------------------
    public static bool IsGameSparksAvailable ()
    {
        // This does not check if GameSparks is enabled. It just checks if we're connected to GameSparks
        return GS.Available;
    }
    //--------------------------------------------------------------------------
    public static bool IsLoggedIn ()
    {
        // This does not check if GameSparks is enabled. It just checks if we're connected to GameSparks and have logged in as a player
        return GS.Authenticated;
    }
    //--------------------------------------------------------------------------
    public static void Bootstrap ()
    {
        // Read once at startup, and the saved provider is replayed with showPleaseWaitPanel false
        // and a null callback, so the reconnect is silent and nobody is notified of the result.
        AuthenticationType lastLoginAuthenticationType = LastLoginAuthenticationType;
        switch (lastLoginAuthenticationType)
        {
            // No saved provider means no automatic login, with one exception for testbot instance
            // 1 below.
            case AuthenticationType.None:
            {
                // Special case for testbot instance 1
                if (AutotestController.isTestbot() && BuildTimeConfig.runTimeArgForFlag("-instance", string.Empty) == "1")
                {
                    // The instance number comes from the "-instance" run-time argument, defaulting
                    // to an empty string when the flag is absent, so only an exact "1" qualifies.
                    ConnectToGameSparksWithDevice(false, null);
                }
                
                break;
            }
            // Ordinary players with a saved device login reconnect with it; testbots reconnect
            // only when they are instance 1.
            case AuthenticationType.Device:
            {
                // Only testbot instance 1 is allowed to connect with device authentication
                if (AutotestController.isTestbot())
                {
                    // Same "-instance" argument check as in the None branch; other testbot
                    // instances clear the saved type instead of connecting.
                    if (BuildTimeConfig.runTimeArgForFlag("-instance", string.Empty) == "1") 
                    {
                        ConnectToGameSparksWithDevice(false, null);
                    }
                    else
                    {
                        // Reset LastLoginAuthenticationType so that instance 1 doesn't waste time trying to authenticate again next time
                        LastLoginAuthenticationType = AuthenticationType.None;
                    }
                }
                else ConnectToGameSparksWithDevice(false, null);
                
                break;
            }
            case AuthenticationType.GameCenter:
            {
                // In this build ConnectToGameSparksWithGameCenter logs an error and reports
                // failure without contacting any service.
                ConnectToGameSparksWithGameCenter(false, null);
                break;
            }
            case AuthenticationType.GooglePlay:
            {
                // Google Play reconnect may show the Google Play sign-in flow if the local user is
                // not already authenticated.
                ConnectToGameSparksWithGooglePlay(false, null);
                break;
            }
            case AuthenticationType.Facebook:
            {
                // Facebook reconnect initializes the Facebook SDK first when needed and may open
                // the Facebook login if no session exists.
                ConnectToGameSparksWithFacebook(false, null);
                break;
            }
            case AuthenticationType.WeChat:
            {
                ConnectToGameSparksWithWeChat(false, null);
                break;
            }
            case AuthenticationType.QQ:
            {
                ConnectToGameSparksWithQQ(false, null);
                break;
            }
            default:
            {
                // Reached for any stored int that is not a member of AuthenticationType; nothing
                // is connected and the saved value is left unchanged, so the same error is logged
                // at each launch.
                MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(Bootstrap)}() does not correctly handle {nameof(AuthenticationType)}: '{lastLoginAuthenticationType}'");
                break;
            }
        }

        // Track when the application is quitting so that a lost connection isn't retried
        Application.wantsToQuit += instance.ApplicationWantsToQuit;
    }
    //--------------------------------------------------------------------------
    protected override void OnDestroy ()
    {
        // Undoes the Application.wantsToQuit subscription added in Bootstrap so the event does not
        // keep calling into a destroyed controller.
        base.OnDestroy();
        Application.wantsToQuit -= ApplicationWantsToQuit;
    }
    //--------------------------------------------------------------------------
    private bool ApplicationWantsToQuit ()
    {
        // Only records that quitting has begun; returning true never blocks the quit.
        applicationIsQuitting = true;
        return true;
    }
    //--------------------------------------------------------------------------
    private void CheckGameSparksAvailable (Action<bool> availableCallback)
    {
        // Return early if connection with GameSparks is already available
        if (GS.Available)
        {
            // When already connected the callback runs synchronously, before
            // CheckGameSparksAvailable returns; otherwise it runs later from the coroutine, so
            // callers must cope with both timings.
            if (availableCallback != null)
                availableCallback(true);

            return;
        }

        // If we haven't attempted a connection with GameSparks yet, start that now
        if (gameSparksUnity == null)
            StartGameSparksConnection();
        else GS.Reconnect();

        // The coroutine runs on this MonoBehaviour, so if its GameObject is destroyed or
        // deactivated while waiting, the coroutine stops and the callback is never called.
        StartCoroutine(CheckGameSparksAvailableCoroutine(availableCallback));
    }
    //--------------------------------------------------------------------------
    private void StartGameSparksConnection ()
    {
        // See if there's a 'GameSparksUnity' instance that was created in an earlier scene
        gameSparksUnity = FindObjectOfType<GameSparksUnity>();
        // A GameSparksUnity left over from an earlier scene is reused and only reconnected; the
        // availability handler, log handler and exception reporter below are not installed by this
        // call in that case.
        if (gameSparksUnity != null)
        {
            GS.Reconnect();
            return;
        }

        // Configure the framework and start GameSparks connection using the Unity prefab
        MDebug.Log($"[{nameof(GameSparksController)}] Starting connection to GameSparks now.");
        // Fires on GameSparks availability changes; only a loss of availability is acted on, by
        // reconnecting, unless the app is quitting.
        GS.GameSparksAvailable = (available) =>
        {
            if (!available && !applicationIsQuitting)
            {
                // Possible explanation for why this is called: Our internet connection went to sleep
                MDebug.Log($"[{nameof(GameSparksController)}] Connection to GameSparks was lost. Trying to reconnect now.");
                // Reconnects in place; any CheckGameSparksAvailableCoroutine still waiting will
                // see GS.Available turn true if the reconnect succeeds within its 10 second
                // window.
                GS.Reconnect();
            }
        };
        // GameSparks log output is routed here and dropped while logGameSparksActivity is false.
        GameSparksUtil.LogMessageHandler = (logMessgage) =>
        {
            if (logGameSparksActivity) Debug.Log(logMessgage);
        };
        // Creating the GameSparksUnity component is what starts the GameSparks connection; the
        // object's name is the one quoted in the error message below.
        GameObject gameSparksUnityGameObject = new GameObject("GameSparksUnity");
        gameSparksUnity = gameSparksUnityGameObject.AddComponent<GameSparksUnity>();
        // The PlatformBase lookup is deferred to the next frame through
        // AnimationHelper.playOnNextFrame; if no such component exists then, an error is logged
        // and GameSparks exceptions get no reporter.
        AnimationHelper.playOnNextFrame(this, () =>
        {
            PlatformBase platform = gameSparksUnityGameObject.GetComponent<PlatformBase>();
            if (platform != null)
            {
                platform.ExceptionReporter = (e) =>
                {
                    // Exceptions raised inside GameSparks are only logged; no connect callback is
                    // failed because of them.
                    Debug.LogError($"[{nameof(GameSparksController)}] GameSparks encountered exception: {e}");
                };
            }
            else MDebug.LogError($"[{nameof(GameSparksController)}] Unable to find {nameof(PlatformBase)} Component on GameObject named 'GameSparksUnity'");
        });
    }
    //--------------------------------------------------------------------------
    private IEnumerator CheckGameSparksAvailableCoroutine (Action<bool> availableCallback)
    {
        // Wait until GameSparks is available or we time out
        float startTime = Time.time;
        // Polls once per frame until connected or until more than 10 seconds of Time.time have
        // passed since the start. Example: started at Time.time 3.0 and still unavailable at
        // 13.01, the loop ends and the callback receives false.
        while (!GS.Available && (Time.time - startTime) <= 10.0f)
        {
            yield return null;
        }

        // Passes the current GS.Available rather than a fixed value, so a connection that arrives
        // on the last polled frame is still reported as true.
        if (availableCallback != null) availableCallback(GS.Available);
    }
    //--------------------------------------------------------------------------
    public static void ConnectToGameSparksWithDevice (bool showPleaseWaitPanel, Action<bool> callback)
    {
        // Starts a device-id login: stores the callback, optionally shows the panel, waits for
        // GameSparks, then sends a DeviceAuthenticationRequest.
        MDebug.Log($"[{nameof(GameSparksController)}] {nameof(ConnectToGameSparksWithGameCenter)}() called");

        // Store options on GameSparksController instance
        instance.connectCallback = callback;
        instance.showPleaseWaitPanel = showPleaseWaitPanel;
        // The panel shown here is hidden by CallConnectCallback on every success or failure path
        // below.
        if (showPleaseWaitPanel) PleaseWaitPanel.show();

        // Any unavailability within the 10 second wait ends the flow with a false callback.
        instance.CheckGameSparksAvailable((isAvailable) =>
        {
            if (!isAvailable)
            {
                MDebug.LogError($"[{nameof(GameSparksController)}] GameSparks service is not available");
                CallConnectCallback(false);
                return;
            }

            string displayName = null;
            // Only testbots set a display name; other players send the request without one.
            if(AutotestController.isTestbot())
            {
                // Testbot should always register as the SystemInfo.deviceName so that new users put it's account under 'Testbot'
                displayName = SystemInfo.deviceName;
            }

            DeviceAuthenticationRequest request = new DeviceAuthenticationRequest();
            // An empty or null name, including a testbot whose SystemInfo.deviceName is empty,
            // leaves the display name unset.
            if (!string.IsNullOrEmpty(displayName))
            {
                request.SetDisplayName(displayName);
            }
            // The response arrives asynchronously; success continues into GetMyAccountDetails
            // rather than completing here.
            request.Send(response =>
            {
                if (response.HasErrors)
                {
                    MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(DeviceAuthenticationRequest)} failed with error: {response.Errors.JSON}");
                    CallConnectCallback(false);
                }
                else
                {
                    // The provider is saved before the account details are fetched, so Bootstrap
                    // will retry device login next launch even if the account details request then
                    // fails.
                    LastLoginAuthenticationType = AuthenticationType.Device;
                    // The caller's callback is fired from GetMyAccountDetails through
                    // CallConnectCallback, so success means both authentication and the account
                    // details request succeeded.
                    GetMyAccountDetails();
                }
            });
        });
    }
    //--------------------------------------------------------------------------
    public static void ConnectToGameSparksWithGameCenter (bool showPleaseWaitPanel, Action<bool> callback)
    {
        // Same setup as the other connect methods, but this build has no Game Center login: it
        // logs an error and reports failure straight away.
        MDebug.Log($"[{nameof(GameSparksController)}] {nameof(ConnectToGameSparksWithGameCenter)}() called");

        // Store options on GameSparksController instance
        instance.connectCallback = callback;
        instance.showPleaseWaitPanel = showPleaseWaitPanel;
        if (showPleaseWaitPanel) PleaseWaitPanel.show();

        // CallConnectCallback below hides the panel that may have just been shown, and fires the
        // callback synchronously before this method returns.
        MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(ConnectToGameSparksWithGameCenter)}() was called in a non iOS or tvOS build.");
        CallConnectCallback(false);
    }
    //--------------------------------------------------------------------------
    private static void ConnectToGameSparksWithGameCenterLoginCallback (bool gameCenterLoginSuccessful)
    {
        // Reports false on both branches in this build; the first branch only differs by not
        // logging the error.
        MDebug.Log($"[{nameof(GameSparksController)}] {nameof(ConnectToGameSparksWithGameCenterLoginCallback)}() called with {nameof(gameCenterLoginSuccessful)}='{gameCenterLoginSuccessful}'");

        if (!gameCenterLoginSuccessful)
        {
            CallConnectCallback(false);
            return;
        }

        MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(ConnectToGameSparksWithGameCenterLoginCallback)}() was called in a non iOS or tvOS build.");
        CallConnectCallback(false);
    }
    //--------------------------------------------------------------------------
    public static void ConnectToGameSparksWithGooglePlay (bool showPleaseWaitPanel, Action<bool> callback)
    {
        // Starts a Google Play login: stores the callback, optionally shows the panel, then
        // authenticates the local user through SocialWrapper if needed.
        MDebug.Log($"[{nameof(GameSparksController)}] {nameof(ConnectToGameSparksWithGooglePlay)}() called");

        // Store options on GameSparksController instance
        instance.connectCallback = callback;
        instance.showPleaseWaitPanel = showPleaseWaitPanel;
        if (showPleaseWaitPanel) PleaseWaitPanel.show();

        // An already authenticated local user skips the sign-in prompt and continues synchronously
        // with a true result.
        if (SocialWrapper.localUser.authenticated)
        {
            ConnectToGameSparksWithGooglePlayLoginCallback(true);
        }
        else
        {
            // Try to log the user into Google Play
            SocialWrapper.localUser.Authenticate(ConnectToGameSparksWithGooglePlayLoginCallback);
        }
    }
    //--------------------------------------------------------------------------
    private static void ConnectToGameSparksWithGooglePlayLoginCallback (bool googlePlayLoginSuccessful)
    {
        // Reached either directly or as the SocialWrapper authentication callback; a failed Google
        // Play login ends the flow with false.
        MDebug.Log($"[{nameof(GameSparksController)}] {nameof(ConnectToGameSparksWithGooglePlayLoginCallback)}() called with {nameof(googlePlayLoginSuccessful)}='{googlePlayLoginSuccessful}'");

        if (!googlePlayLoginSuccessful)
        {
            CallConnectCallback(false);
            return;
        }

        // Get access token from GooglePlayGames
        PlayGamesPlatform.Instance.GetAnotherServerAuthCode(true, code =>
        {
            // A null or empty server auth code from Google Play Games ends the flow before
            // GameSparks is contacted.
            if (string.IsNullOrEmpty(code))
            {
                MDebug.LogError($"[{nameof(GameSparksController)}] Failed to get a server auth code from GPGS");
                CallConnectCallback(false);
                return;
            }

            // Tell GameSparks that the user has logged into GooglePlay
            instance.CheckGameSparksAvailable((isAvailable) =>
            {
                // The auth code is obtained before waiting for GameSparks, so a GameSparks timeout
                // here discards a code that was already issued.
                if (!isAvailable)
                {
                    MDebug.LogError($"[{nameof(GameSparksController)}] GameSparks service is not available");
                    CallConnectCallback(false);
                    return;
                }

                // Exchanges the server auth code for a GameSparks login, using the Google Play
                // display name; the same link, switch and display-name sync options are used by
                // the Facebook, WeChat and QQ connect requests.
                new GooglePlayConnectRequest()
                    .SetCode(code)
                    .SetRedirectUri("https://www.gamesparks.com/oauth2callback")
                    .SetDisplayName(PlayGamesPlatform.Instance.GetUserDisplayName())
                    .SetDoNotLinkToCurrentPlayer(false)
                    .SetSwitchIfPossible(true)
                    .SetSyncDisplayName(true)
                    .Send((response) =>
                    {
                        if (response.HasErrors)
                        {
                            MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(GooglePlayConnectRequest)} failed with error: {response.Errors.JSON}");
                            CallConnectCallback(false);
                        }
                        else
                        {
                            // Saved only after GameSparks accepts the Google Play code, so a
                            // failed attempt leaves the previous provider in place.
                            LastLoginAuthenticationType = AuthenticationType.GooglePlay;
                            GetMyAccountDetails();
                        }
                    });
            });
        });
    }
    //--------------------------------------------------------------------------
    public static void ConnectToGameSparksWithFacebook (bool showPleaseWaitPanel, Action<bool> callback)
    {
        // Starts a Facebook login; unlike the device and Google Play paths, the panel is not shown
        // yet and is only shown after the Facebook login succeeds.
        MDebug.Log($"[{nameof(GameSparksController)}] {nameof(ConnectToGameSparksWithFacebook)}() called with FB.IsInitialized='{FB.IsInitialized}'");

        // Store options on GameSparksController instance
        instance.connectCallback = callback;
        instance.showPleaseWaitPanel = showPleaseWaitPanel;

        // Make sure Facebook has been initialized before we try to use it
        if (!FB.IsInitialized)
        {
            // FB.Init calls back asynchronously once initialization ends; the second argument
            // passes no hide-unity handler.
            FB.Init(ConnectToGameSparksWithFacebookInitCallback, null);
        }
        else
        {
            // Already initialized, so the flow continues synchronously.
            ConnectToGameSparksWithFacebookInitCallback();
        }
    }
    //--------------------------------------------------------------------------
    private static void ConnectToGameSparksWithFacebookInitCallback ()
    {
        MDebug.Log($"[{nameof(GameSparksController)}] {nameof(ConnectToGameSparksWithFacebookInitCallback)}() called with FB.IsInitialized='{FB.IsInitialized}' and FB.IsLoggedIn='{FB.IsLoggedIn}'");

        // The init callback can run without the SDK having become initialized, in which case the
        // flow fails here.
        if (!FB.IsInitialized)
        {
            MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(ConnectToGameSparksWithFacebookInitCallback)}() was called before Facebook has been initialized.");
            CallConnectCallback(false);
            return;
        }

        // An existing Facebook session is reused without prompting the user.
        if (FB.IsLoggedIn)
        {
            ConnectToGameSparksWithFacebookLoginCallback(true);
        }
        else
        {
             // FB.ActivateApp is called before the login attempt on this branch only; the
             // already-logged-in branch skips it.
             FB.ActivateApp();

             // Try to log the user into Facebook
             FacebookWrapper.tryLoginWithCallback(true, ConnectToGameSparksWithFacebookLoginCallback);
        }
    }
    //--------------------------------------------------------------------------
    private static void ConnectToGameSparksWithFacebookLoginCallback (bool facebookLoginSuccessful)
    {
        MDebug.Log($"[{nameof(GameSparksController)}] {nameof(ConnectToGameSparksWithFacebookLoginCallback)}() called with {nameof(facebookLoginSuccessful)}='{facebookLoginSuccessful}'");

        // A cancelled or failed Facebook login ends the flow with false, hiding the panel even
        // though it was not shown on this path.
        if (!facebookLoginSuccessful)
        {
            CallConnectCallback(false);
            return;
        }

        // Uses the flag stored by ConnectToGameSparksWithFacebook, since this callback is reached
        // asynchronously and has no parameter for it.
        if (instance.showPleaseWaitPanel)
            PleaseWaitPanel.show();

        // Tell GameSparks that the user has logged into Facebook
        instance.CheckGameSparksAvailable((isAvailable) =>
        {
            if (!isAvailable)
            {
                MDebug.LogError($"[{nameof(GameSparksController)}] GameSparks service is not available");
                CallConnectCallback(false);
                return;
            }

            // Reads the token from AccessToken.CurrentAccessToken, which the successful Facebook
            // login has set, and sends it to GameSparks.
            new FacebookConnectRequest()
                .SetAccessToken(AccessToken.CurrentAccessToken.TokenString)
                .SetDoNotLinkToCurrentPlayer(false)
                .SetSwitchIfPossible(true)
                .SetSyncDisplayName(true)
                .Send((response) =>
                {
                    if (response.HasErrors)
                    {
                        MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(FacebookConnectRequest)} failed with error: {response.Errors.JSON}");
                        CallConnectCallback(false);
                    }
                    else
                    {
                        // Saving Facebook as the provider also makes TryGetHighScores and
                        // TryGetHighLevels request social leaderboards from now on.
                        LastLoginAuthenticationType = AuthenticationType.Facebook;
                        GetMyAccountDetails();
                    }
            });
        });
    }
    //--------------------------------------------------------------------------
    public static void ConnectToGameSparksWithWeChat (bool showPleaseWaitPanel, Action<bool> callback)
    {
        // Starts a WeChat login; WeChatWrapper calls back with a code, or with null or empty on
        // failure, and the panel is shown only after that.
        MDebug.Log($"[{nameof(GameSparksController)}] {nameof(ConnectToGameSparksWithWeChat)}() called");

        // Store options on GameSparksController instance
        instance.connectCallback = callback;
        instance.showPleaseWaitPanel = showPleaseWaitPanel;

        // Try to log the user into WeChat
        WeChatWrapper.TryToAuthenticate(ConnectToGameSparksWithWeChatLoginCallback);
        return;
    }
    //--------------------------------------------------------------------------
    private static void ConnectToGameSparksWithWeChatLoginCallback (string accessTokenCode)
    {
        // The code itself is never logged; only an empty value or the placeholder text appears.
        MDebug.Log($"[{nameof(GameSparksController)}] {nameof(ConnectToGameSparksWithWeChatLoginCallback)}() called with accessTokenCode='{(string.IsNullOrEmpty(accessTokenCode) ? string.Empty : "<redacted>")}'");
        // A null or empty code means the WeChat login failed or was cancelled.
        if (string.IsNullOrEmpty(accessTokenCode))
        {
            CallConnectCallback(false);
            return;
        }

        // Same deferred panel rule as Facebook: shown only once the provider login has produced a
        // code.
        if (instance.showPleaseWaitPanel)
            PleaseWaitPanel.show();

        // Tell GameSparks that the user has logged into WeChat
        instance.CheckGameSparksAvailable((isAvailable) =>
        {
            // A GameSparks timeout here abandons the WeChat code without any retry.
            if (!isAvailable)
            {
                MDebug.LogError($"[{nameof(GameSparksController)}] GameSparks service is not available");
                CallConnectCallback(false);
                return;
            }

            // Log into GameSparks using the WeChat access token code
            new LogEventRequest_GetWeChatAccessToken()
                .Set_CODE(accessTokenCode)
                .Send((response1) =>
                {
                    // WeChat needs two GameSparks calls: a custom log event exchanges the code for
                    // an access token, then WeChatConnectRequest logs in with that token; failure
                    // at either step fails the whole flow.
                    if (response1.HasErrors)
                    {
                        MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(LogEventRequest_GetWeChatAccessToken)} failed with error: {response1.Errors.JSON}");
                        CallConnectCallback(false);
                        return;
                    }

                    // The token is read from the event response's ScriptData under "access_token";
                    // a missing key yields null and is handled next.
                    string accessToken = response1.ScriptData.GetString("access_token");
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(LogEventRequest_GetWeChatAccessToken)} failed to get an access_token");
                        CallConnectCallback(false);
                        return;
                    }

                    // Second step, sent only after the first event returned a non-empty token.
                    new WeChatConnectRequest()
                    .SetAccessToken(accessToken)
                    .SetDoNotLinkToCurrentPlayer(false)
                    .SetSwitchIfPossible(true)
                    .SetSyncDisplayName(true)
                    .Send((response2) =>
                    {
                        if (response2.HasErrors)
                        {
                            MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(WeChatConnectRequest)} failed with error: {response2.Errors.JSON}");
                            CallConnectCallback(false);
                        }
                        else
                        {
                            // Saved only after both WeChat steps succeed.
                            LastLoginAuthenticationType = AuthenticationType.WeChat;
                            GetMyAccountDetails();
                        }
                    });

                });

        });
    }
    //--------------------------------------------------------------------------
    public static void ConnectToGameSparksWithQQ (bool showPleaseWaitPanel, Action<bool> callback)
    {
        // Starts a QQ login; QQWrapper calls back with an access token directly, so unlike WeChat
        // there is no code exchange step.
        MDebug.Log($"[{nameof(GameSparksController)}] {nameof(ConnectToGameSparksWithQQ)}() called");

        // Store options on GameSparksController instance
        instance.connectCallback = callback;
        instance.showPleaseWaitPanel = showPleaseWaitPanel;

        // Try to log the user into QQ
        QQWrapper.TryToAuthenticate(ConnectToGameSparksWithQQLoginCallback);
    }
    //--------------------------------------------------------------------------
    private static void ConnectToGameSparksWithQQLoginCallback (string accessToken)
    {
        // The token is never logged; only whether it was empty shows in the output.
        MDebug.Log($"[{nameof(GameSparksController)}] {nameof(ConnectToGameSparksWithQQLoginCallback)}() called with accessToken='{(string.IsNullOrEmpty(accessToken) ? string.Empty : "<redacted>")}'");

        // A null or empty token means the QQ login failed or was cancelled.
        if (string.IsNullOrEmpty(accessToken))
        {
            CallConnectCallback(false);
            return;
        }

        // Deferred panel, as in the Facebook and WeChat paths.
        if (instance.showPleaseWaitPanel)
            PleaseWaitPanel.show();

        // Tell GameSparks that the user has logged into QQ
        instance.CheckGameSparksAvailable((isAvailable) =>
        {
            if (!isAvailable)
            {
                MDebug.LogError($"[{nameof(GameSparksController)}] GameSparks service is not available");
                CallConnectCallback(false);
                return;
            }

            // Sends the QQ token straight to GameSparks with the same options as the other
            // provider connects.
            new QQConnectRequest()
            .SetAccessToken(accessToken)
            .SetDoNotLinkToCurrentPlayer(false)
            .SetSwitchIfPossible(true)
            .SetSyncDisplayName(true)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(QQConnectRequest)} failed with error: {response.Errors.JSON}");
                    CallConnectCallback(false);
                }
                else
                {
                    // Saved only after GameSparks accepts the QQ token.
                    LastLoginAuthenticationType = AuthenticationType.QQ;
                    GetMyAccountDetails();
                }
            });

        });
    }
    //--------------------------------------------------------------------------
    private static void GetMyAccountDetails ()
    {
        // Populate email address, user id, and user name
        new AccountDetailsRequest().Send((response) =>
        {
            // On failure the My* properties keep whatever values they had before.
            if (response.HasErrors)
            {
                MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(AccountDetailsRequest)} failed with error: {response.Errors.JSON}");
            }
            else
            {
                // Filled only here; leaderboard requests depend on MyUserId to detect the player's
                // own rows.
                MyUserId = response.UserId;
                MyUserName = response.DisplayName;
                MyExternalIds = response.ExternalIds;
                // Any anonymous name from an earlier login is discarded; UpdateAnonymousName must
                // run again to set one.
                MyAnonymousName = string.Empty;
            }
            // The connect result is the account details result, so an authenticated session still
            // reports false if this request fails.
            CallConnectCallback(!response.HasErrors);
        });
    }
    //--------------------------------------------------------------------------
    private static void CallConnectCallback (bool success)
    {
        MDebug.Log($"[{nameof(GameSparksController)}] {nameof(CallConnectCallback)}() called with {nameof(success)}='{success}'");
        // Hidden unconditionally, whether or not this flow showed the panel.
        PleaseWaitPanel.hide();
        if (instance.connectCallback != null)
        {
            // The callback is copied and the field cleared before invoking, so a callback that
            // starts a new connect keeps its own newly stored callback instead of having it wiped
            // afterwards.
            Action<bool> c = instance.connectCallback;
            instance.connectCallback = null;
            c(success);
        }

        // Post current high level as soon as user logs in
        if (success && LevelController.instance != null)
            TryPostHighLevel("main", LevelController.instance.highestLevelCompleted("main"), null);
    }
    //--------------------------------------------------------------------------
    public static void UpdateAnonymousName (LeaderboardNameDetails newNameDetails, Action<bool> completion = null)
    {
        // A null details object reports false without any request.
        if (newNameDetails == null)
        {
            MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(UpdateAnonymousName)} was passed an invalid value for {nameof(newNameDetails)}");
            if (completion != null) completion(false);
            return;
        }

        // Converts the details to their short string form and reuses the string overload.
        UpdateAnonymousName(newNameDetails.ToShortString(), completion);
    }
    //--------------------------------------------------------------------------
    public static void UpdateAnonymousName (string newNameShortCode, Action<bool> completion = null)
    {
        // A null or empty short code reports false without any request.
        if (string.IsNullOrEmpty(newNameShortCode))
        {
            MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(UpdateAnonymousName)} was passed an invalid value for {nameof(newNameShortCode)}");
            if (completion != null) completion(false);
            return;

        }

        // Not logged in means no request; completion gets false on the else branch below.
        if (IsLoggedIn())
        {
            // Sends the short code to the server through a custom log event.
            new LogEventRequest_ULN()
                .Set_NAME(newNameShortCode)
                .Send((response) =>
                {
                    if (response.HasErrors)
                    {
                        MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(LogEventRequest_ULN)} failed with error: {response.Errors.JSON}");
                    }
                    else
                    {
                        // The local name is updated only after the server accepts it; it is the
                        // localised name parsed from the short code, or empty if parsing returns
                        // null.
                        MyAnonymousName = LeaderboardNameGenerator.ParseShortString(newNameShortCode)?.LocalisedName ?? string.Empty;
                    }

                    // Completion receives true only when the event had no errors.
                    if (completion != null) completion(!response.HasErrors);
                });
        }
        else
        {
            // Reached when not logged in; no network call is made.
            if (completion != null) completion(false);
        }
    }
    //--------------------------------------------------------------------------
    private static string GetAnonymousNameFromLeaderboardData (GSData scriptData, string userId)
    {
        // Returns an empty string for every input, so AnonymousName is empty on every entry built
        // from leaderboard data.
        return string.Empty;
    }
    //--------------------------------------------------------------------------
    public static void TryPostHighScore (string map, int level, int score, Action<bool> completion = null)
    {
        // Negative level or score and a null or empty map are rejected with false; a level or
        // score of zero is allowed.
        if (string.IsNullOrEmpty(map) || level < 0 || score < 0)
        {
            MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(TryPostHighScore)} was passed an invalid value for {nameof(map)} ({map}), {nameof(level)} ({level}), or {nameof(score)} ({score})");
            if (completion != null) completion(false);
            return;
        }

        // Don't report on levels above the limit defined in ED (limit is removed on devices, see SceneController.tryToLoadLevel)
        if (AutotestController.isTestbot() || Debug.isDebugBuild)
        {
            // In testbot or debug builds, levels above "max level number in release" (0 when the
            // key is missing, which skips every level above 0) are not posted, and this return
            // does not invoke completion.
            if (level > EnvironmentController.intForKey("max level number in release", 0))
                return;
        }

        // Log an event
        if (IsLoggedIn())
        {
            // The packer reads blocksDestroyedThisLevel and ballCountAtTurnStart at the moment of
            // posting, so this should be called while those values still describe the level being
            // posted; all four values are cast to uint.
            ScoreContextPacker contextPacker = new ScoreContextPacker((uint)level, (uint)score, (uint)PlaytimeOverseer.instance.blocksDestroyedThisLevel, (uint)PlaytimeOverseer.instance.ballCountAtTurnStart);
            // The two ints from the packer are sent as CHECK1 and CHECK2 alongside the plain level
            // and score.
            Tuple<int,int> packedInts = contextPacker.GetPackedInt32Tuple();

            // The high-score event carries map, level, score and the two packed check values.
            new LogEventRequest_HSE()
                .Set_MAP(map)
                .Set_LEVEL(level)
                .Set_SCORE(score)
                .Set_CHECK1(packedInts.Item1)
                .Set_CHECK2(packedInts.Item2)
                .Send((response) =>
                {
                    if (response.HasErrors)
                    {
                        MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(LogEventRequest_HSE)} failed with error: {response.Errors.JSON}");
                    }
                    // Completion receives true only when the event had no errors.
                    if (completion != null) completion(!response.HasErrors);
                });
        }
        else
        {
            if (completion != null) completion(false);
        }
    }
    //--------------------------------------------------------------------------
    public static void TryGetHighScores (string map, int level, int entryCount, bool addPlayerIfMissing, Action<List<GameSparksScoreEntry>> completion)
    {
        // Without a completion there is nothing to deliver, so no request is made.
        if (completion == null)
            return;

        // Shared by the local function and every response lambda below; each exit path hands this
        // same list to completion.
        List<GameSparksScoreEntry> scores = new List<GameSparksScoreEntry>();

        // Invalid map or negative level gives an empty list; level zero is allowed here.
        if (string.IsNullOrEmpty(map) || level < 0)
        {
            MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(TryGetHighScores)} was passed an invalid value for {nameof(map)} ({map}) or {nameof(level)} ({level})");
            completion(scores);
            return;
        }

        // Not logged in gives an empty list without any request.
        if (!IsLoggedIn())
        {
            completion(scores);
            return;
        }

        // Per-level, per-map board name; for example level 12 on map "main" gives
        // "HSL.LEVEL.12.MAP.main".
        string leaderboardShortCode = string.Format("HSL.LEVEL.{0}.MAP.{1}", level, map);

        // Check whether the player logged in using Facebook or not
        bool social = LastLoginAuthenticationType == AuthenticationType.Facebook;

        // Adds a placeholder row for the player with Score and Rank of -1. If the list already
        // holds entryCount rows, PopLast is called first so the player row takes the last slot.
        void AddPlayerWithNoScore ()
        {
            // Make room for my score
            if (scores.Count == entryCount) scores.PopLast();

            scores.Add(new GameSparksScoreEntry
            {
                UserId = MyUserId,
                UserName = MyUserName,
                AnonymousName = MyAnonymousName,
                IsMe = true,
                ExternalIds = MyExternalIds,
                Score = -1, // This object will be shown to your user with whatever you set here in SCORE
                Rank = -1, // // This object will be shown to your user with whatever you set here in Rank
            });
        }

        // Asks for the top entryCount entries; the request is social only when the last login was
        // Facebook, with DontErrorOnNotSocial set.
        new LeaderboardDataRequest_HSL(leaderboardShortCode)
            .SetSocial(social)
            .SetDontErrorOnNotSocial(true)
            .SetEntryCount(entryCount)
            // Fetch scores using the written script 'LeaderboardDataRequest_HSL'
            .Send((responseTop) =>
            {
                // Errors "INVALID" or "NO_ENTRY" on leaderboardShortCode are expected for a board
                // nobody has posted to and are not logged, but every error still ends with the
                // list built so far plus the optional placeholder.
                if (responseTop.HasErrors)
                {
                    // 'SCORE_LIST_EMPTY' error means nobody has posted a high score for this level yet
                    string e = responseTop.Errors.GetString("leaderboardShortCode");
                    bool doNotLogError = (e == "INVALID" || e == "NO_ENTRY");

                    if (!doNotLogError)
                    {
                        MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(LeaderboardDataRequest_HSL)} failed with error: {responseTop.Errors.JSON}");
                    }

                    if (addPlayerIfMissing) AddPlayerWithNoScore();
                    completion(scores);
                    return;
                }

                // Get high score 'List'
                bool scorePresentInList = false;
                // A null entry list is treated as an error; it is logged and handled like an empty
                // board.
                GSEnumerable<_LeaderboardEntry_HSL> entryList = responseTop.Data_HSL;
                if (entryList == null)
                {
                    MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(LeaderboardDataRequest_HSL)} failed to get any data");
                    if (addPlayerIfMissing) AddPlayerWithNoScore();
                    completion(scores);
                    return;
                }

                foreach (_LeaderboardEntry_HSL entry in entryList)
                {
                    // Only entries with a positive score and a positive rank are kept; rows with
                    // null or zero values are skipped.
                    if (entry.SCORE != null && entry.SCORE > 0 && entry.Rank != null && entry.Rank > 0)
                    {
                        // Work out whether this entry should be marked 'isMe' or not
                        bool isMe = (entry.UserId == MyUserId);

                        // Add data to 'scores' list
                        scores.Add(new GameSparksScoreEntry
                        {
                            UserId = entry.UserId,
                            UserName = entry.UserName,
                            AnonymousName = GetAnonymousNameFromLeaderboardData(responseTop.ScriptData, entry.UserId),
                            IsMe = isMe,
                            ExternalIds = entry.ExternalIds,
                            Score = (int)entry.SCORE,
                            Rank = (int)entry.Rank,
                        });

                        // Once the player's own row is found in the top list, no second request is
                        // needed.
                        if (isMe) scorePresentInList = true;
                    }
                }

                // Have found out whether 'MyUserId' score is present in the 'List' yet
                if (scorePresentInList)
                {
                    // Everything is taken care of, return
                    completion(scores);
                    // The player's row was already in the top list, so the list is returned as
                    // built.
                    return;
                }

                // My score wasn't present in the list,
                // So get the high score of MyUserId
                new GetLeaderboardEntriesRequest()
                    .SetLeaderboards(new List<string> { leaderboardShortCode })
                    .Send((response1) =>
                    {
                        // Second request for the player's own entry on the same board, used when
                        // they are outside the top list; the same error codes are silenced as
                        // above.
                        if (response1.HasErrors)
                        {
                            // 'SCORE_LIST_EMPTY' error means nobody has posted a high score for this level yet
                            string e = response1.Errors.GetString("leaderboardShortCode");
                            bool doNotLogError = (e == "INVALID" || e == "NO_ENTRY");

                            if (!doNotLogError)
                            {
                                MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(GetLeaderboardEntriesRequest)} failed with error: {response1.Errors.JSON}");
                            }

                            if (addPlayerIfMissing) AddPlayerWithNoScore();
                            completion(scores);
                            return;
                        }

                        // The player's entry sits in BaseData under the board's short code; fields
                        // are read by name, with the score as "SCORE" and the rank as lower-case
                        // "rank".
                        GSData myEntryData = response1.BaseData.GetGSData(leaderboardShortCode);
                        int? score = myEntryData?.GetInt("SCORE");
                        int? rank = myEntryData?.GetInt("rank");
                        // The own entry is appended after the top rows with its real rank, so a
                        // list of top 10 can end with a row ranked 57; without a positive score
                        // and rank the placeholder is used instead when requested.
                        if (score != null && score > 0 && rank != null && rank > 0)
                        {
                            // Make room for my score
                            if (scores.Count == entryCount) scores.PopLast();

                            // Add myself to the list
                            scores.Add(new GameSparksScoreEntry
                            {
                                UserId = myEntryData.GetString("userId"),
                                UserName = myEntryData.GetString("userName"),
                                AnonymousName = GetAnonymousNameFromLeaderboardData(response1.ScriptData, myEntryData.GetString("userId")),
                                IsMe = true,
                                ExternalIds = myEntryData.GetGSData("externalIds"),
                                Score = (int)score,
                                Rank = (int)rank,
                            });
                        }
                        else if (addPlayerIfMissing) AddPlayerWithNoScore();
                        // Reached on every path of the second request, whether the player's row,
                        // the placeholder or nothing was added.
                        completion(scores);
                    });
            });
    }
    //--------------------------------------------------------------------------
    public static void TryPostTieredDailyHighScore (string dailyType, int score, Action<bool> completion = null)
    {
        // Null or empty daily type or a negative score reports false without any request.
        if (string.IsNullOrEmpty(dailyType) || score < 0)
        {
            MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(TryPostTieredDailyHighScore)} was passed an invalid value for {nameof(dailyType)} ({dailyType}) or {nameof(score)} ({score})");
            if (completion != null) completion(false);
            return;
        }

        // Not logged in reports false on the else branch below.
        if (IsLoggedIn())
        {
            // The full day value is sent as DAY while the day without year is what goes into the
            // packed check values.
            int day = TimeController.GetTodayInt();
            int day_withoutYear = TimeController.GetTodayIntWithoutYear();

            // Same packing as TryPostHighScore, with the day without year in the slot that holds
            // the level there.
            ScoreContextPacker contextPacker = new ScoreContextPacker((uint)day_withoutYear, (uint)score, (uint)PlaytimeOverseer.instance.blocksDestroyedThisLevel, (uint)PlaytimeOverseer.instance.ballCountAtTurnStart);
            Tuple<int, int> packedInts = contextPacker.GetPackedInt32Tuple();

            // Posts the daily score with its type, day and the two packed check values.
            new LogEventRequest_TDHSE_C()
                .Set_TYPE(dailyType)
                .Set_DAY(day)
                .Set_SCORE(score)
                .Set_CHECK1(packedInts.Item1)
                .Set_CHECK2(packedInts.Item2)
                .Send((response) =>
                {
                    // An error whose "error" value is "LOWER_TIER" counts as success and is not
                    // logged; any other error is logged and reports false.
                    bool success = true;
                    if (response.HasErrors)
                    {
                        string error = response.Errors.GetString("error");
                        if (error != "LOWER_TIER")
                        {
                            MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(LogEventRequest_TDHSE_C)} failed with error: {response.Errors.JSON}");
                            success = false;
                        }
                    }
                    // Completion receives the success value worked out above.
                    if (completion != null) completion(success);
                });
        }
        else
        {
            if (completion != null) completion(false);
        }
    }
    //--------------------------------------------------------------------------
    public static void TryGetHighestDailyTier (string dailyType, int day, Action<int> completion)
    {
        // Without a completion there is nothing to deliver, so no request is made.
        if (completion == null)
            return;

        // Day must be positive; null or empty type or a zero or negative day reports tier 0.
        if (string.IsNullOrEmpty(dailyType) || day <= 0)
        {
            MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(TryGetHighestDailyTier)} was passed an invalid value for {nameof(dailyType)} ({dailyType}) or {nameof(day)} ({day})");
            completion(0);
            return;
        }

        // Not logged in reports tier 0 without any request.
        if (!IsLoggedIn())
        {
            completion(0);
            return;
        }

        // Asks the server for the player's highest tier for this type and day through a custom log
        // event.
        new LogEventRequest_GHDT()
            .Set_TYPE(dailyType)
            .Set_DAY(day)
            .Send((response) =>
            {
                // Errors are logged and reported as tier 0, the same value as "no tier", so
                // callers cannot tell the two apart.
                if (response.HasErrors)
                {
                    MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(LogEventRequest_GHDT)} failed with error: {response.Errors.JSON}");
                    completion(0);
                    return;
                }

                // The tier is read from ScriptData under "tier"; a missing value gives 0.
                completion(response.ScriptData.GetInt("tier") ?? 0);
            });
    }
    //--------------------------------------------------------------------------
    public static void TryGetTieredDailyHighScores (string dailyType, int entryCount, bool addPlayerIfMissing, Action<List<GameSparksScoreEntry>> completion)
    {
        // Without a completion there is nothing to deliver, so no request is made.
        if (completion == null)
            return;

        // Shared by the local functions and response lambdas; every exit hands this list to
        // completion.
        List<GameSparksScoreEntry> scores = new List<GameSparksScoreEntry>();

        if (string.IsNullOrEmpty(dailyType))
        {
            // Null or empty daily type gives an empty list without any request.
            MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(TryGetTieredDailyHighScores)} was passed an invalid value for {nameof(dailyType)} ({dailyType})");
            completion(scores);
            return;
        }

        // Not logged in gives an empty list without any request.
        if (!IsLoggedIn())
        {
            completion(scores);
            return;
        }

        // Same placeholder as in TryGetHighScores, with Tier also set to -1.
        void AddPlayerWithNoScore ()
        {
            // Make room for my score
            if (scores.Count == entryCount) scores.PopLast();

            scores.Add(new GameSparksScoreEntry
            {
                UserId = MyUserId,
                UserName = MyUserName,
                AnonymousName = MyAnonymousName,
                IsMe = true,
                ExternalIds = MyExternalIds,
                Score = -1, // This object will be shown to your user with whatever you set here in SCORE
                Rank = -1, // // This object will be shown to your user with whatever you set here in Rank
                Tier = -1, 
            });
        }

        // Computed once, so the tier lookup and the board name below always use the same day.
        int day = TimeController.GetTodayInt();

        // Receives the player's highest tier; a tier of 0 or less, which also covers any lookup
        // failure, skips the board requests and returns only the optional placeholder.
        void GetListAndMyScoreCallback (int tier)
        {
            if (tier <= 0)
            {
                if (addPlayerIfMissing) AddPlayerWithNoScore();
                completion(scores);
                return;
            }

            // Board name per day, tier and type; for example day value d, tier 2 and type "t" give
            // "TDHSL.DAY.d.TIER.2.TYPE.t".
            string leaderboardShortCode = string.Format("TDHSL.DAY.{0}.TIER.{1}.TYPE.{2}", day, tier, dailyType);
            // Tier boards are always requested as non-social, whatever provider the player used.
            new LeaderboardDataRequest_TDHSL(leaderboardShortCode)
                .SetSocial(false)
                .SetDontErrorOnNotSocial(true)
                .SetEntryCount(entryCount)
                .Send((responseTop) =>
                {
                    // Same silenced "INVALID" and "NO_ENTRY" codes as the per-level boards; every
                    // error ends with the list built so far plus the optional placeholder.
                    if (responseTop.HasErrors)
                    {
                        // 'SCORE_LIST_EMPTY' error means nobody has posted a high score for this level yet
                        string e = responseTop.Errors.GetString("leaderboardShortCode");
                        bool doNotLogError = (e == "INVALID" || e == "NO_ENTRY");

                        if (!doNotLogError)
                        {
                            MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(LeaderboardDataRequest_HSL)} failed with error: {responseTop.Errors.JSON}");
                        }

                        if (addPlayerIfMissing) AddPlayerWithNoScore();
                        completion(scores);
                        return;
                    }

                    // Get high score 'List'
                    bool scorePresentInList = false;
                    // A null entry list is logged and handled like an empty board.
                    GSEnumerable<_LeaderboardEntry_TDHSL> entryList = responseTop.Data_TDHSL;
                    if (entryList == null)
                    {
                        MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(LeaderboardDataRequest_HSL)} failed to get any data");
                        if (addPlayerIfMissing) AddPlayerWithNoScore();
                        completion(scores);
                        return;
                    }

                    foreach (_LeaderboardEntry_TDHSL entry in entryList)
                    {
                        // Only entries with a positive score and positive rank are kept; each row
                        // also carries the entry's tier.
                        if (entry.SCORE != null && entry.SCORE > 0 && entry.Rank != null && entry.Rank > 0)
                        {
                            // Work out whether this entry should be marked 'isMe' or not
                            bool isMe = (entry.UserId == MyUserId);

                            // Add data to 'scores' list
                            scores.Add(new GameSparksScoreEntry
                            {
                                UserId = entry.UserId,
                                UserName = entry.UserName,
                                AnonymousName = GetAnonymousNameFromLeaderboardData(responseTop.ScriptData, entry.UserId),
                                IsMe = isMe,
                                ExternalIds = entry.ExternalIds,
                                Score = (int)entry.SCORE,
                                Rank = (int)entry.Rank,
                                Tier = (int)entry.TIER
                            });

                            // Finding the player's row here avoids the second request.
                            if (isMe) scorePresentInList = true;
                        }
                    }

                    // Have found out whether 'MyUserId' score is present in the 'List' yet
                    if (scorePresentInList)
                    {
                        // Everything is taken care of, return
                        completion(scores);
                        // The list is returned as built because the player's row is already in it.
                        return;
                    }

                    // My score wasn't present in the list,
                    // So get the high score of MyUserId
                    new GetLeaderboardEntriesRequest()
                        .SetLeaderboards(new List<string> { leaderboardShortCode })
                        .Send((responseMe) =>
                        {
                            // Second request for the player's own entry when they are outside the
                            // top list, with the same error handling.
                            if (responseMe.HasErrors)
                            {
                                // 'SCORE_LIST_EMPTY' error means nobody has posted a high score for this level yet
                                string e = responseMe.Errors.GetString("leaderboardShortCode");
                                bool doNotLogError = (e == "INVALID" || e == "NO_ENTRY");

                                if (!doNotLogError)
                                {
                                    MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(GetLeaderboardEntriesRequest)} failed with error: {responseMe.Errors.JSON}");
                                }

                                if (addPlayerIfMissing) AddPlayerWithNoScore();
                                completion(scores);
                                return;
                            }

                            // Same field names as the per-level lookup: "SCORE", lower-case
                            // "rank", "userId", "userName" and "externalIds".
                            GSData myEntryData = responseMe.BaseData.GetGSData(leaderboardShortCode);
                            int? score = myEntryData?.GetInt("SCORE");
                            int? rank = myEntryData?.GetInt("rank");
                            // The player's own row is tagged with the tier looked up at the start
                            // rather than a value from the entry data.
                            if (score != null && score > 0 && rank != null && rank > 0)
                            {
                                // Make room for my score
                                if (scores.Count == entryCount) scores.PopLast();

                                // Add myself to the list
                                scores.Add(new GameSparksScoreEntry
                                {
                                    UserId = myEntryData.GetString("userId"),
                                    UserName = myEntryData.GetString("userName"),
                                    AnonymousName = GetAnonymousNameFromLeaderboardData(responseMe.ScriptData, myEntryData.GetString("userId")),
                                    IsMe = true,
                                    ExternalIds = myEntryData.GetGSData("externalIds"),
                                    Score = (int)score,
                                    Rank = (int)rank,
                                    Tier = tier,
                                });
                            }
                            else if (addPlayerIfMissing) AddPlayerWithNoScore();
                            // Reached on every path of the second request.
                            completion(scores);
                        });
                });
        }

        // Entry point of the method: everything above runs only after the tier lookup responds, so
        // completion is always asynchronous once the input checks pass.
        TryGetHighestDailyTier(dailyType, day, tier => GetListAndMyScoreCallback(tier));
    }
    //--------------------------------------------------------------------------
    public static void TryPostHighLevel (string map, int level, Action<bool> completion = null)
    {
        // Null or empty map or a negative level reports false without any request.
        if (string.IsNullOrEmpty(map) || level < 0)
        {
            MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(TryPostHighLevel)} was passed an invalid value for {nameof(map)} ({map}) or {nameof(level)} ({level})");
            if (completion != null) completion(false);
            return;
        }

        // Don't report on levels above the limit defined in ED (limit is removed on devices, see SceneController.tryToLoadLevel)
        if (AutotestController.isTestbot() || Debug.isDebugBuild)
        {
            // In testbot or debug builds, level 0 or anything above "max level number in release"
            // is not posted, and this return does not invoke completion; CallConnectCallback posts
            // through here after each successful login.
            if (level <= 0 || level > EnvironmentController.intForKey("max level number in release", 0))
                return;
        }

        // Log an event
        if (IsLoggedIn())
        {
            // Posts the player's highest completed level for the map.
            new LogEventRequest_HLE()
                .Set_MAP(map)
                .Set_LEVEL(level)
                .Send((response) =>
                {
                    if (response.HasErrors)
                    {
                        // Log event will throw this exception if it's run from the Unity editor
                        if (!Application.isEditor || response.Errors.GetString("error") != "Invalid value for LEVEL variable")
                        {
                            MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(LogEventRequest_HLE)} failed with error: {response.Errors.JSON}");
                        }
                    }

                    // Completion receives true only when the event had no errors.
                    if (completion != null) completion(!response.HasErrors);
                });
        }
        else
        {
            if (completion != null) completion(false);
        }
    }
    //--------------------------------------------------------------------------
    public static void TryGetHighLevels (string map, int entryCount, Action<List<GameSparksScoreEntry>> completion)
    {
        // Unlike the score methods, a null completion is allowed and each exit path checks it
        // instead.
        List<GameSparksScoreEntry> levels = new List<GameSparksScoreEntry>();

        // Null or empty map gives an empty list.
        if (string.IsNullOrEmpty(map))
        {
            MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(TryGetHighLevels)} was passed an invalid value for {nameof(map)} ({map})");
            if (completion != null) completion(levels);
            return;
        }

        // Not logged in gives an empty list without any request.
        if (!IsLoggedIn())
        {
            if (completion != null) completion(levels);
            return;
        }

        // One board per map; map "main" gives "HLL.MAP.main".
        string leaderboardShortCode = string.Format("HLL.MAP.{0}", map);

        // Check whether the player logged in using Facebook or not
        bool social = LastLoginAuthenticationType == AuthenticationType.Facebook;

        // Social only when the last login was Facebook, as in TryGetHighScores; there is no
        // placeholder option on this board.
        new LeaderboardDataRequest_HLL(leaderboardShortCode)
            .SetSocial(social)
            .SetDontErrorOnNotSocial(true)
            .SetEntryCount(entryCount)
            // Fetch levels using the written script 'LeaderboardDataRequest_HLL'
            .Send((response2) =>
            {
                // Same silenced "INVALID" and "NO_ENTRY" codes; any error returns the list as it
                // is, which is empty at this point.
                if (response2.HasErrors)
                {
                    // 'SCORE_LIST_EMPTY' error means nobody has posted a high level for this level yet
                    string e = response2.Errors.GetString("leaderboardShortCode");
                    bool doNotLogError = (e == "INVALID" || e == "NO_ENTRY");

                    if (!doNotLogError)
                    {
                        MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(LeaderboardDataRequest_HLL)} failed with error: {response2.Errors.JSON}");
                    }
                    if (completion != null) completion(levels);
                    return;
                }

                // Get high level 'List'
                bool levelPresentInList = false;
                // A null entry list is logged and returns an empty list.
                GSEnumerable<_LeaderboardEntry_HLL> entryList = response2.Data_HLL;
                if (entryList == null)
                {
                    MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(LeaderboardDataRequest_HLL)} failed to get any data");
                    if (completion != null) completion(levels);
                    return;
                }

                foreach (_LeaderboardEntry_HLL entry in entryList)
                {
                    // Only entries with a positive level and rank are kept; the level is stored in
                    // the Score field of the returned entries.
                    if (entry.LEVEL != null && entry.LEVEL > 0 && entry.Rank != null && entry.Rank > 0)
                    {
                        // Work out whether this entry should be marked 'isMe' or not
                        bool isMe = (entry.UserId == MyUserId);

                        // Add data to 'levels' list
                        levels.Add(new GameSparksScoreEntry
                        {
                            UserId = entry.UserId,
                            UserName = entry.UserName,
                            AnonymousName = GetAnonymousNameFromLeaderboardData(response2.ScriptData, entry.UserId),
                            IsMe = isMe,
                            ExternalIds = entry.ExternalIds,
                            Score = (int)entry.LEVEL,
                            Rank = (int)entry.Rank,
                        });

                        // Finding the player's row here avoids the second request.
                        if (isMe) levelPresentInList = true;
                    }
                }

                // Have found out whether 'MyUserId' high level is present in the 'List' yet
                if (levelPresentInList)
                {
                    // Everything is taken care of, return
                    if (completion != null) completion(levels);
                    // The player's row was already in the top list, so the list is returned as
                    // built.
                    return;
                }

                // My high level wasn't present in the list,
                // So get the high level of MyUserId
                new GetLeaderboardEntriesRequest()
                    .SetLeaderboards(new List<string> { leaderboardShortCode })
                    .Send((response1) =>
                    {
                        // Looks up the player's own entry when they are outside the top list, with
                        // the same error handling.
                        if (response1.HasErrors)
                        {
                            // 'SCORE_LIST_EMPTY' error means nobody has posted a high level for this level yet
                            string e = response1.Errors.GetString("leaderboardShortCode");
                            bool doNotLogError = (e == "INVALID" || e == "NO_ENTRY");

                            if (!doNotLogError)
                            {
                                MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(GetLeaderboardEntriesRequest)} failed with error: {response1.Errors.JSON}");
                            }

                            if (completion != null) completion(levels);
                            return;
                        }

                        // The player's level is read under "LEVEL" and the rank under lower-case
                        // "rank"; without positive values nothing is added for the player.
                        GSData myEntryData = response1.BaseData.GetGSData(leaderboardShortCode);
                        int? level = myEntryData?.GetInt("LEVEL");
                        int? rank = myEntryData?.GetInt("rank");
                        // The player's row is appended after the top rows, taking the last slot
                        // via PopLast when the list already holds entryCount rows.
                        if (level != null && level > 0 && rank != null && rank > 0)
                        {
                            // Make room for my level
                            if (levels.Count == entryCount) levels.PopLast();

                            // Add myself to the list
                            levels.Add(new GameSparksScoreEntry
                            {
                                UserId = myEntryData.GetString("userId"),
                                UserName = myEntryData.GetString("userName"),
                                AnonymousName = GetAnonymousNameFromLeaderboardData(response1.ScriptData, myEntryData.GetString("userId")),
                                IsMe = true,
                                ExternalIds = myEntryData.GetGSData("externalIds"),
                                Score = (int)level,
                                Rank = (int)rank,
                            });
                        }
                        // Reached whether or not the player's row was added.
                        if (completion != null) completion(levels);
                    });
            });
    }
    //--------------------------------------------------------------------------
    public static void GetPlayerAvatarTexture (string gameSparksUserId, GSData externalIds, Action<Texture2D> completion)
    {
        // We can't do the whole network request + callback flow while the editor is playing in the Unity Editor, so we instead just send back a placeholder image
        if (Application.isEditor)
        {
            // In the editor the placeholder texture is returned without any disk or network
            // access; it may itself be null if not assigned.
            if (completion != null) completion(instance.EditorAvatarImage);
            return;
        }

        // Without a user id there is no cache file name, so null is returned.
        if (string.IsNullOrEmpty(gameSparksUserId))
        {
            if (completion != null) completion(null);
            return;
        }

        // Touch of optimization -- Don't redownload the player's profile picture every time we run this request. Only redownload if:
        // 1. We haven't downloaded the avatar image in this session yet (it's not loaded into memory), and...
        // 2. More than 7 days have passed since it was downloaded (the avatar image isn't saved to disk or we think it doesn't match the one on Facebook)
        Texture2D cachedAvatarTexture = TryLoadCachedAvatarTexture(gameSparksUserId);
        // A valid cached file short-circuits the download.
        if (cachedAvatarTexture != null)
        {
            if (completion != null) completion(cachedAvatarTexture);
            return;
        }

        // Download the avatar image from the internet
        if (externalIds != null)
        {
            // Only a Facebook id under the "FB" key leads to a download; other providers return
            // null.
            string facebookUserId = externalIds.GetString("FB");
            if (!string.IsNullOrEmpty(facebookUserId))
            {
                // Builds the Facebook Graph square profile picture address from the Facebook id
                // and downloads it, caching the result under the GameSparks user id.
                DownloadAvatarTexture(gameSparksUserId, $"https://graph.facebook.com/{facebookUserId}/picture?type=square", completion);
                return;
            }
        }

        // Send back 'null' as our avatar isn't available
        if (completion != null) completion(null);
    }
    //--------------------------------------------------------------------------
    private static string AvatarTextureLocation (string gameSparksUserId)
    {
        // One JPG file per GameSparks user id in the documents folder.
        return SystemHelper.documentFilePath(gameSparksUserId + avatarTextureFilenameSuffix);
    }
    //--------------------------------------------------------------------------
    private static Texture2D TryLoadCachedAvatarTexture (string gameSparksUserId)
    {
        // Any exception while checking, reading or decoding the file is logged and treated as a
        // cache miss.
        try
        {
            string avatarTextureLocation = AvatarTextureLocation(gameSparksUserId);

            // See if the profile picture exists on disk
            if (!System.IO.File.Exists(avatarTextureLocation))
            {
                return null;
            }

            // Check how long ago the profile picture was downloaded
            DateTime todayUTC = TimeController.timeNow();
            // Age is measured from the file's UTC last write time, which each successful download
            // refreshes.
            DateTime lastDownloadUTC = System.IO.File.GetLastWriteTimeUtc(avatarTextureLocation);
            // Example: a file written 8.5 days ago gives TotalDays 8.5, which exceeds 7, so null
            // is returned and the picture is downloaded again; exactly 7.0 days still uses the
            // cache.
            if ((todayUTC - lastDownloadUTC).TotalDays > avatarTextureCacheDuration)
            {
                // Tell the caller that the avatar has been downloaded more than 7 days ago. We should download a new version from the internet
                return null;
            }

            // Otherwise return the player's profile picture that we already have
            byte[] avatarImageBytes = System.IO.File.ReadAllBytes(avatarTextureLocation);
            // An empty file is treated as a cache miss.
            if (avatarImageBytes == null || avatarImageBytes.Length == 0)
            {
                return null;
            }

            // Convert our bytes into a Texture2D object and return it
            Texture2D avatarImageTexture = new Texture2D(2, 2);
            // LoadImage replaces the 2 by 2 placeholder size with the decoded image's own size.
            avatarImageTexture.LoadImage(avatarImageBytes);
            return avatarImageTexture;
        }
        catch (Exception e)
        {
            // Returning null here makes the caller fall back to a fresh download.
            MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(TryLoadCachedAvatarTexture)}() encountered an exception: {e.ToString()}");
            return null;
        }
    }
    //--------------------------------------------------------------------------
    private static void DownloadAvatarTexture (string gameSparksUserId, string url, Action<Texture2D> completion)
    {
        // Handle a failed download
        Action<string, string> errorCallback = (downloadID, error) =>
        {
            // A failed download reports null; nothing is written to disk.
            MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(DownloadAvatarTexture)}() failed to download an avatar texture from URL: '{url}'. Got error: {error}");
            if (completion != null) completion(null);
        };

        // Handle the response
        Action<string, WWW> dataCallback = (downloadID, www) =>
        {
            // Unity decodes the downloaded bytes here; a result that cannot be decoded is logged
            // and passed on to completion as null.
            Texture2D avatarTexture = www.texture;
            if (avatarTexture == null)
            {
                MDebug.LogError($"[{nameof(GameSparksController)}] {nameof(DownloadAvatarTexture)}() successfully downloaded some data from URL '{url}' but Unity failed to convert the data to a texture");
            }
            else
            {
                // Save the avatar image to disk
                byte[] textureBytes = avatarTexture.EncodeToJPG();
                // The texture is re-encoded to JPG before saving, and the write resets the
                // seven-day cache window for this user.
                SystemHelper.writeBytesToFile(AvatarTextureLocation(gameSparksUserId), textureBytes, false);
            }
            // Completion runs after the save attempt and receives the texture, or null when
            // decoding failed.
            if (completion != null) completion(avatarTexture);
        };

        // Do it!
        DownloadHelper.download(instance, url, dataCallback, errorCallback, gameSparksUserId, 10f);
    }
    #endregion
}
