/*
 * Adds short typed accessors to Newtonsoft's JObject for reading request fields by key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MediaMonkey_Remote_Library.Helpers
{
    public static class JsonExtensions
    {
        public static int GetInt(this JObject json, string key)
        {
            return json.Value<int>(key);
        }

        public static string GetString(this JObject json, string key)
        {
            return json.Value<string>(key);
        }

        public static JObject GetJsonOrDefault(this JObject json, string key)
        {
            // Checks for the property first and returns null when the key is absent.
            return json.Has(key) ? json.Value<JObject>(key) : null;
        }        

        public static char GetChar(this JObject json, string key)
        {
            // Takes the first character of the string value, so an empty string throws.
            return json.Value<string>(key)[0];
        }

        public static bool GetBool(this JObject json, string key)
        {
            return json.Value<bool>(key);
        }

        public static bool Has(this JObject json, string key)
        {
            return json.Property(key) != null;
        }

        public static IEnumerable<T> GetMany<T>(this JObject json, string key)
        {
            // Converts the array to List<T> by serializing it back to JSON text and deserializing
            // that text.
            var arr = json.Value<JArray>(key);
            return JsonConvert.DeserializeObject<List<T>>(JsonConvert.SerializeObject(arr));
        }
    }
}
