// Stand-in for the GameSparks SDK's GameSparks.Api.Responses (no game server is reachable here): every response is the one an unreachable server gives, with HasErrors true and no data.
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    public abstract class GSTypedResponse
    {
        internal GSTypedResponse(string error)
        {
            Errors = new GSData(new Dictionary<string, object> { { "error", error } });
        }

        public bool HasErrors
        {
            get { return Errors != null; }
        }

        public GSData Errors { get; }
        /// <summary>
        /// ScriptData and BaseData always stay null in this stub, whereas the SDK's BaseData gives
        /// the data of the server's reply.
        /// </summary>
        public GSData ScriptData { get; }
        public GSData BaseData { get; }
    }

    public class AuthenticationResponse : GSTypedResponse
    {
        internal AuthenticationResponse(string error) : base(error)
        {
        }
    }

    public class AccountDetailsResponse : GSTypedResponse
    {
        internal AccountDetailsResponse(string error) : base(error)
        {
        }

        public string UserId { get; }
        public string DisplayName { get; }
        public GSData ExternalIds { get; }
    }

    public class LogEventResponse : GSTypedResponse
    {
        internal LogEventResponse(string error) : base(error)
        {
        }
    }

    public class GetLeaderboardEntriesResponse : GSTypedResponse
    {
        internal GetLeaderboardEntriesResponse(string error) : base(error)
        {
        }
    }

    public class LeaderboardDataResponse_HSL : GSTypedResponse
    {
        internal LeaderboardDataResponse_HSL(string error) : base(error)
        {
        }

        public GSEnumerable<_LeaderboardEntry_HSL> Data_HSL { get; }
    }

    public class LeaderboardDataResponse_TDHSL : GSTypedResponse
    {
        internal LeaderboardDataResponse_TDHSL(string error) : base(error)
        {
        }

        public GSEnumerable<_LeaderboardEntry_TDHSL> Data_TDHSL { get; }
    }

    public class LeaderboardDataResponse_HLL : GSTypedResponse
    {
        internal LeaderboardDataResponse_HLL(string error) : base(error)
        {
        }

        public GSEnumerable<_LeaderboardEntry_HLL> Data_HLL { get; }
    }

    public class _LeaderboardEntry_HSL
    {
        public string UserId { get; }
        public string UserName { get; }
        public GSData ExternalIds { get; }
        public long? Rank { get; }
        public long? SCORE { get; }
    }

    public class _LeaderboardEntry_TDHSL
    {
        public string UserId { get; }
        public string UserName { get; }
        public GSData ExternalIds { get; }
        public long? Rank { get; }
        public long? SCORE { get; }
        public long? TIER { get; }
    }

    public class _LeaderboardEntry_HLL
    {
        public string UserId { get; }
        public string UserName { get; }
        public GSData ExternalIds { get; }
        public long? Rank { get; }
        public long? LEVEL { get; }
    }
}
