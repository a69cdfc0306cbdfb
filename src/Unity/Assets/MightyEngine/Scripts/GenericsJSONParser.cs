/*
 * Turns JSON text into plain nested Dictionary<string, object>, List<object>, string, long, double
 * and bool values, and turns objects back into JSON text. JsonDecode parses the text and passes
 * the root element to convertElement, which recurses through objects and arrays. Empty input and
 * parse errors both yield null, and parse errors are also logged.
 */
using System.Collections.Generic;
using System.Text.Json;

public static class GenericsJSONParser
{
    public static object JsonDecode(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return null;
        }

        try
        {
            // The document is disposed when this block exits, so convertElement must copy every
            // value into ordinary objects before then.
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                return convertElement(document.RootElement);
            }
        }
        catch (JsonException ex)
        {
            MDebug.LogError("[GenericsJSONParser] JsonDecode failed: " + ex.Message);
            return null;
        }
    }

    public static string JsonEncode(object json)
    {
        // A null object encodes as the JSON literal null rather than an empty string.
        if (json == null)
        {
            return "null";
        }

        return JsonSerializer.Serialize(json, json.GetType());
    }

    private static object convertElement(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                Dictionary<string, object> dict = new Dictionary<string, object>();
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    // Assigning through the indexer means a repeated key keeps its last value:
                    // {"a":1,"a":2} gives a = 2.
                    dict[property.Name] = convertElement(property.Value);
                }
                return dict;
            case JsonValueKind.Array:
                List<object> list = new List<object>();
                foreach (JsonElement item in element.EnumerateArray())
                {
                    list.Add(convertElement(item));
                }
                return list;
            case JsonValueKind.String:
                return element.GetString();
            case JsonValueKind.Number:
                // Integers that fit in a long come back as long and anything else as double, so 42
                // gives 42L and 4.5 gives 4.5.
                long asLong;
                if (element.TryGetInt64(out asLong))
                {
                    return asLong;
                }
                return element.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            // JSON null, like any other kind not listed above, decodes to null.
            default:
                return null;
        }
    }
}
