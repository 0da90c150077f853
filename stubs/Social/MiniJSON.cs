// Stand-in for the MiniJSON class that ships in the Unibill plug-in (namespace Unibill.Impl), written
// over Newtonsoft.Json: objects become Dictionary<string, object>, arrays List<object>, whole numbers
// long, other numbers double.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Unibill.Impl
{
    public static class MiniJSON
    {
        // Returns null when the text is not JSON. Strings stay strings (no date parsing).
        public static object jsonDecode(string json)
        {
            if (json == null) return null;
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                    return ToObject(JToken.ReadFrom(reader));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object ToObject(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    foreach (JProperty p in ((JObject)token).Properties()) dict[p.Name] = ToObject(p.Value);
                    return dict;
                case JTokenType.Array:
                    List<object> list = new List<object>();
                    foreach (JToken t in (JArray)token) list.Add(ToObject(t));
                    return list;
                case JTokenType.Integer:
                    return (long)token;
                case JTokenType.Float:
                    return (double)token;
                case JTokenType.Null:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
