// Stand-in for the GameSparks SDK's GameSparks.Core (no game server is reachable here): the service is never available and nobody is authenticated; GSData holds the values of a response.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

namespace GameSparks.Core
{
    public static class GS
    {
        public static bool Available
        {
            get { return false; }
        }

        public static bool Authenticated
        {
            get { return false; }
        }

        /// <summary>
        /// This stub never invokes this handler, as it connects to nothing; the SDK invokes it with
        /// true or false as its connection comes up or is lost.
        /// </summary>
        public static Action<bool> GameSparksAvailable { get; set; }

        public static void Reconnect()
        {
        }
    }

    public static class GameSparksUtil
    {
        public static Action<string> LogMessageHandler { get; set; }
    }

    public class GSData
    {
        readonly IDictionary<string, object> values;

        internal GSData(IDictionary<string, object> values)
        {
            this.values = values ?? new Dictionary<string, object>();
        }

        public string JSON
        {
            get { return JsonSerializer.Serialize(values); }
        }

        public string GetString(string name)
        {
            object value;
            return values.TryGetValue(name, out value) && value != null ? value.ToString() : null;
        }

        public int? GetInt(string name)
        {
            object value;
            if (!values.TryGetValue(name, out value) || value == null)
            {
                return null;
            }
            return Convert.ToInt32(value);
        }

        public GSData GetGSData(string name)
        {
            object value;
            if (!values.TryGetValue(name, out value))
            {
                return null;
            }
            IDictionary<string, object> inner = value as IDictionary<string, object>;
            return inner == null ? null : new GSData(inner);
        }
    }

    public class GSEnumerable<T> : IEnumerable<T>
    {
        readonly IEnumerable<T> items;

        internal GSEnumerable(IEnumerable<T> items)
        {
            this.items = items;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
