// Stand-in for the fastJSON library, which no package registry serves: the calls the Ticker makes,
// handed on to Newtonsoft.Json. Objects carry their type as "$type" (an assembly-qualified name);
// ToObject also reads the "$types" table form, where "$type" is an index into the table.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace fastJSON
{
    public sealed class JSON
    {
        public static readonly JSON Instance = new JSON();

        private static readonly JsonSerializerSettings TYPED = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Objects,
            TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple
        };

        private JSON() { }

        /// <summary>The object's public properties, with its type as "$type".</summary>
        public string ToJSON(object obj)
        {
            return JsonConvert.SerializeObject(obj, TYPED);
        }

        /// <summary>Objects as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;, and plain values.</summary>
        public object Parse(string json)
        {
            return ToPlain(JToken.Parse(json));
        }

        /// <summary>The object of the type that "$type" names, filled from its properties.</summary>
        public object ToObject(string json)
        {
            JToken token = JToken.Parse(json);
            if (token is JObject root && root["$types"] is JObject types)
            {
                Dictionary<string, string> names = types.Properties().ToDictionary(p => (string)p.Value, p => p.Name);
                root.Remove("$types");
                foreach (JProperty typeTag in root.DescendantsAndSelf().OfType<JObject>().Select(o => o.Property("$type")).Where(p => p != null).ToList())
                {
                    if (names.TryGetValue((string)typeTag.Value, out string name)) typeTag.Value = name;
                }
            }
            return JsonConvert.DeserializeObject(token.ToString(), TYPED);
        }

        private static object ToPlain(JToken token)
        {
            switch (token)
            {
                case JObject o:
                    return o.Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
                case JArray a:
                    return a.Select(ToPlain).ToList();
                case JValue v:
                    return v.Value;
                default:
                    return null;
            }
        }
    }
}
