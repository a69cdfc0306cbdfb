// Stand-in for the Facebook SDK for Unity (Facebook.Unity) (no Facebook account is reachable here): initialisation succeeds, nobody is logged in, logins call back cancelled and Graph requests call back with an error.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);

    public enum HttpMethod
    {
        GET,
        POST
    }

    public interface ILoginResult
    {
    }

    public interface IAppInviteResult
    {
    }

    public interface IGraphResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        Texture2D Texture { get; }
    }

    sealed class SignedOutResult : ILoginResult, IAppInviteResult, IGraphResult
    {
        public SignedOutResult(string error)
        {
            Error = error;
            ResultDictionary = new Dictionary<string, object>();
        }

        public string Error { get; }
        public IDictionary<string, object> ResultDictionary { get; }
        public Texture2D Texture { get; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken
        {
            get { return null; }
        }

        public string TokenString { get; }
        public string UserId { get; }
        public IEnumerable<string> Permissions { get; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return false; }
        }

        /// <summary>
        /// Initialisation finishes at once: IsInitialized turns true and onInitComplete runs before
        /// Init returns, while onHideUnity and authResponse are ignored; the SDK finishes
        /// initialising later and then calls back.
        /// </summary>
        public static void Init(Action onInitComplete = null, Action<bool> onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
        }

        public static void LogOut()
        {
        }

        /// <summary>
        /// The permissions are ignored, and the callback runs before this method returns, whereas
        /// the SDK calls back only after its login dialog has closed.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (callback != null)
            {
                callback(new SignedOutResult(null));
            }
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (callback != null)
            {
                callback(new SignedOutResult(null));
            }
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
        {
            if (callback != null)
            {
                callback(new SignedOutResult("Nobody is logged in to Facebook"));
            }
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback)
            {
                if (callback != null)
                {
                    callback(new SignedOutResult("Nobody is logged in to Facebook"));
                }
            }
        }
    }
}
