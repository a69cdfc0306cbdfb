// Stand-in for Google Play Games for Unity (GooglePlayGames) (no Google account is reachable here): nobody is signed in, so no server auth code and no display name.
using System;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static readonly PlayGamesPlatform instance = new PlayGamesPlatform();

        public static PlayGamesPlatform Instance
        {
            get { return instance; }
        }

        public void GetAnotherServerAuthCode(bool reAuthenticateIfNeeded, Action<string> callback)
        {
            if (callback != null)
            {
                callback(null);
            }
        }

        public string GetUserDisplayName()
        {
            return string.Empty;
        }
    }
}
