using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>The JSON the sign-in client sends and reads: objects as dictionaries, nested ones too.</summary>
internal static class MiniJson
{
    internal static string Serialize(Dictionary<string, object> data) => JsonConvert.SerializeObject(data);

    /// <summary>The object in the text; null when the text is not a JSON object.</summary>
    internal static Dictionary<string, object> ParseObject(string json)
    {
        try
        {
            return JToken.Parse(json ?? "") is JObject o ? ToDictionary(o) : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static Dictionary<string, object> ToDictionary(JObject o) => o.Properties().ToDictionary(p => p.Name, p => ToValue(p.Value));

    private static object ToValue(JToken token)
    {
        switch (token)
        {
            case JObject o: return ToDictionary(o);
            case JArray a: return a.Select(ToValue).ToList();
            case JValue v: return v.Value;
            default: return null;
        }
    }
}
