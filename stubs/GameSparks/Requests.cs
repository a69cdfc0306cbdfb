// Stand-in for the GameSparks SDK's GameSparks.Api.Requests (no game server is reachable here): requests keep what is set on them, and Send calls back at once with the error an unreachable server gives ("timeout").
using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;

namespace GameSparks.Api.Requests
{
    public abstract class GSTypedRequest<TRequest, TResponse> where TRequest : GSTypedRequest<TRequest, TResponse>
    {
        /// <summary>
        /// Nothing reads these values, so Send ignores every field set on the request, whereas the
        /// SDK sends them to the server.
        /// </summary>
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly Func<string, TResponse> unreachableResponse;

        internal GSTypedRequest(Func<string, TResponse> unreachableResponse)
        {
            this.unreachableResponse = unreachableResponse;
        }

        internal TRequest set(string key, object value)
        {
            values[key] = value;
            return (TRequest)this;
        }

        /// <summary>
        /// The callback runs before Send returns, always with a "timeout" error, whereas the SDK
        /// calls back only once the server replies or the request times out.
        /// </summary>
        public void Send(Action<TResponse> callback)
        {
            if (callback != null)
            {
                callback(unreachableResponse("timeout"));
            }
        }
    }

    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        public DeviceAuthenticationRequest() : base(e => new AuthenticationResponse(e))
        {
        }

        public DeviceAuthenticationRequest SetDisplayName(string displayName) { return set("displayName", displayName); }
    }

    public class GooglePlayConnectRequest : GSTypedRequest<GooglePlayConnectRequest, AuthenticationResponse>
    {
        public GooglePlayConnectRequest() : base(e => new AuthenticationResponse(e))
        {
        }

        public GooglePlayConnectRequest SetCode(string code) { return set("code", code); }
        public GooglePlayConnectRequest SetRedirectUri(string redirectUri) { return set("redirectUri", redirectUri); }
        public GooglePlayConnectRequest SetDisplayName(string displayName) { return set("displayName", displayName); }
        public GooglePlayConnectRequest SetDoNotLinkToCurrentPlayer(bool doNotLinkToCurrentPlayer) { return set("doNotLinkToCurrentPlayer", doNotLinkToCurrentPlayer); }
        public GooglePlayConnectRequest SetSwitchIfPossible(bool switchIfPossible) { return set("switchIfPossible", switchIfPossible); }
        public GooglePlayConnectRequest SetSyncDisplayName(bool syncDisplayName) { return set("syncDisplayName", syncDisplayName); }
    }

    public class FacebookConnectRequest : GSTypedRequest<FacebookConnectRequest, AuthenticationResponse>
    {
        public FacebookConnectRequest() : base(e => new AuthenticationResponse(e))
        {
        }

        public FacebookConnectRequest SetAccessToken(string accessToken) { return set("accessToken", accessToken); }
        public FacebookConnectRequest SetDoNotLinkToCurrentPlayer(bool doNotLinkToCurrentPlayer) { return set("doNotLinkToCurrentPlayer", doNotLinkToCurrentPlayer); }
        public FacebookConnectRequest SetSwitchIfPossible(bool switchIfPossible) { return set("switchIfPossible", switchIfPossible); }
        public FacebookConnectRequest SetSyncDisplayName(bool syncDisplayName) { return set("syncDisplayName", syncDisplayName); }
    }

    public class WeChatConnectRequest : GSTypedRequest<WeChatConnectRequest, AuthenticationResponse>
    {
        public WeChatConnectRequest() : base(e => new AuthenticationResponse(e))
        {
        }

        public WeChatConnectRequest SetAccessToken(string accessToken) { return set("accessToken", accessToken); }
        public WeChatConnectRequest SetDoNotLinkToCurrentPlayer(bool doNotLinkToCurrentPlayer) { return set("doNotLinkToCurrentPlayer", doNotLinkToCurrentPlayer); }
        public WeChatConnectRequest SetSwitchIfPossible(bool switchIfPossible) { return set("switchIfPossible", switchIfPossible); }
        public WeChatConnectRequest SetSyncDisplayName(bool syncDisplayName) { return set("syncDisplayName", syncDisplayName); }
    }

    public class QQConnectRequest : GSTypedRequest<QQConnectRequest, AuthenticationResponse>
    {
        public QQConnectRequest() : base(e => new AuthenticationResponse(e))
        {
        }

        public QQConnectRequest SetAccessToken(string accessToken) { return set("accessToken", accessToken); }
        public QQConnectRequest SetDoNotLinkToCurrentPlayer(bool doNotLinkToCurrentPlayer) { return set("doNotLinkToCurrentPlayer", doNotLinkToCurrentPlayer); }
        public QQConnectRequest SetSwitchIfPossible(bool switchIfPossible) { return set("switchIfPossible", switchIfPossible); }
        public QQConnectRequest SetSyncDisplayName(bool syncDisplayName) { return set("syncDisplayName", syncDisplayName); }
    }

    public class AccountDetailsRequest : GSTypedRequest<AccountDetailsRequest, AccountDetailsResponse>
    {
        public AccountDetailsRequest() : base(e => new AccountDetailsResponse(e))
        {
        }
    }

    public class GetLeaderboardEntriesRequest : GSTypedRequest<GetLeaderboardEntriesRequest, GetLeaderboardEntriesResponse>
    {
        public GetLeaderboardEntriesRequest() : base(e => new GetLeaderboardEntriesResponse(e))
        {
        }

        public GetLeaderboardEntriesRequest SetLeaderboards(List<string> leaderboards) { return set("leaderboards", leaderboards); }
    }

    public class LeaderboardDataRequest_HSL : GSTypedRequest<LeaderboardDataRequest_HSL, LeaderboardDataResponse_HSL>
    {
        public LeaderboardDataRequest_HSL(string leaderboardShortCode) : base(e => new LeaderboardDataResponse_HSL(e))
        {
            set("leaderboardShortCode", leaderboardShortCode);
        }

        public LeaderboardDataRequest_HSL SetSocial(bool social) { return set("social", social); }
        public LeaderboardDataRequest_HSL SetDontErrorOnNotSocial(bool dontErrorOnNotSocial) { return set("dontErrorOnNotSocial", dontErrorOnNotSocial); }
        public LeaderboardDataRequest_HSL SetEntryCount(long entryCount) { return set("entryCount", entryCount); }
    }

    public class LeaderboardDataRequest_TDHSL : GSTypedRequest<LeaderboardDataRequest_TDHSL, LeaderboardDataResponse_TDHSL>
    {
        public LeaderboardDataRequest_TDHSL(string leaderboardShortCode) : base(e => new LeaderboardDataResponse_TDHSL(e))
        {
            set("leaderboardShortCode", leaderboardShortCode);
        }

        public LeaderboardDataRequest_TDHSL SetSocial(bool social) { return set("social", social); }
        public LeaderboardDataRequest_TDHSL SetDontErrorOnNotSocial(bool dontErrorOnNotSocial) { return set("dontErrorOnNotSocial", dontErrorOnNotSocial); }
        public LeaderboardDataRequest_TDHSL SetEntryCount(long entryCount) { return set("entryCount", entryCount); }
    }

    public class LeaderboardDataRequest_HLL : GSTypedRequest<LeaderboardDataRequest_HLL, LeaderboardDataResponse_HLL>
    {
        public LeaderboardDataRequest_HLL(string leaderboardShortCode) : base(e => new LeaderboardDataResponse_HLL(e))
        {
            set("leaderboardShortCode", leaderboardShortCode);
        }

        public LeaderboardDataRequest_HLL SetSocial(bool social) { return set("social", social); }
        public LeaderboardDataRequest_HLL SetDontErrorOnNotSocial(bool dontErrorOnNotSocial) { return set("dontErrorOnNotSocial", dontErrorOnNotSocial); }
        public LeaderboardDataRequest_HLL SetEntryCount(long entryCount) { return set("entryCount", entryCount); }
    }

    public class LogEventRequest_GetWeChatAccessToken : GSTypedRequest<LogEventRequest_GetWeChatAccessToken, LogEventResponse>
    {
        public LogEventRequest_GetWeChatAccessToken() : base(e => new LogEventResponse(e))
        {
        }

        public LogEventRequest_GetWeChatAccessToken Set_CODE(string value) { return set("CODE", value); }
    }

    public class LogEventRequest_ULN : GSTypedRequest<LogEventRequest_ULN, LogEventResponse>
    {
        public LogEventRequest_ULN() : base(e => new LogEventResponse(e))
        {
        }

        public LogEventRequest_ULN Set_NAME(string value) { return set("NAME", value); }
    }

    public class LogEventRequest_HSE : GSTypedRequest<LogEventRequest_HSE, LogEventResponse>
    {
        public LogEventRequest_HSE() : base(e => new LogEventResponse(e))
        {
        }

        public LogEventRequest_HSE Set_MAP(string value) { return set("MAP", value); }
        public LogEventRequest_HSE Set_LEVEL(long value) { return set("LEVEL", value); }
        public LogEventRequest_HSE Set_SCORE(long value) { return set("SCORE", value); }
        public LogEventRequest_HSE Set_CHECK1(long value) { return set("CHECK1", value); }
        public LogEventRequest_HSE Set_CHECK2(long value) { return set("CHECK2", value); }
    }

    public class LogEventRequest_HLE : GSTypedRequest<LogEventRequest_HLE, LogEventResponse>
    {
        public LogEventRequest_HLE() : base(e => new LogEventResponse(e))
        {
        }

        public LogEventRequest_HLE Set_MAP(string value) { return set("MAP", value); }
        public LogEventRequest_HLE Set_LEVEL(long value) { return set("LEVEL", value); }
    }

    public class LogEventRequest_TDHSE_C : GSTypedRequest<LogEventRequest_TDHSE_C, LogEventResponse>
    {
        public LogEventRequest_TDHSE_C() : base(e => new LogEventResponse(e))
        {
        }

        public LogEventRequest_TDHSE_C Set_TYPE(string value) { return set("TYPE", value); }
        public LogEventRequest_TDHSE_C Set_DAY(long value) { return set("DAY", value); }
        public LogEventRequest_TDHSE_C Set_SCORE(long value) { return set("SCORE", value); }
        public LogEventRequest_TDHSE_C Set_CHECK1(long value) { return set("CHECK1", value); }
        public LogEventRequest_TDHSE_C Set_CHECK2(long value) { return set("CHECK2", value); }
    }

    public class LogEventRequest_GHDT : GSTypedRequest<LogEventRequest_GHDT, LogEventResponse>
    {
        public LogEventRequest_GHDT() : base(e => new LogEventResponse(e))
        {
        }

        public LogEventRequest_GHDT Set_TYPE(string value) { return set("TYPE", value); }
        public LogEventRequest_GHDT Set_DAY(long value) { return set("DAY", value); }
    }
}
