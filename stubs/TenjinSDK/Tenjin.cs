// Stand-in for the Tenjin SDK (install attribution) (no attribution service is reachable here): the instance keeps what the game hands it and sends nothing; MiniJson decodes JSON for real.
using System.Collections.Generic;
using System.Text.Json;

namespace TenjinSDK
{
    public static class Tenjin
    {
        static readonly Dictionary<string, BaseTenjin> instances = new Dictionary<string, BaseTenjin>();

        public static BaseTenjin getInstance(string apiKey)
        {
            string key = apiKey ?? string.Empty;
            BaseTenjin instance;
            if (!instances.TryGetValue(key, out instance))
            {
                instance = new BaseTenjin();
                instances[key] = instance;
            }
            return instance;
        }
    }

    public class BaseTenjin
    {
        readonly List<string> optInParams = new List<string>();

        internal BaseTenjin()
        {
        }

        public void OptInParams(List<string> parameters)
        {
            optInParams.Clear();
            if (parameters != null)
            {
                optInParams.AddRange(parameters);
            }
        }

        public void Connect()
        {
        }

        /// <summary>
        /// Every argument is ignored and nothing is kept, unlike OptInParams, which keeps its list.
        /// The SDK reports the purchase to Tenjin.
        /// </summary>
        public void Transaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId, string receipt, string signature)
        {
        }
    }

    public static class MiniJson
    {
        public static object JsonDecode(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    return toObject(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object toObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> table = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        table[property.Name] = toObject(property.Value);
                    }
                    return table;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(toObject(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
