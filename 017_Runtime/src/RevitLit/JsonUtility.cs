using System;
using Newtonsoft.Json.Linq;

namespace WelmeTor.UnityApp.Bridge
{
    /// <summary>
    /// Path look-ups in the material JSON that the schema parsers call (as JsonUtility.X(token, ...) or token.X(...)),:
    /// a missing step or a value of another type gives null / the default.
    /// </summary>
    public static class JsonUtility
    {
        /// <summary>Follows the path: a string names an object's property, an int an array's item.</summary>
        public static JToken GetJToken(this JToken token, params object[] path)
        {
            foreach (var step in path)
            {
                if (step is int index) token = token is JArray array && index >= 0 && index < array.Count ? array[index] : null;
                else token = token is JObject obj ? obj[(string)step] : null;
                if (token == null) return null;
            }
            return token;
        }

        public static T GetValue<T>(this JToken token, T defaultValue, params object[] path)
        {
            var value = GetJToken(token, path);
            if (value == null || value.Type == JTokenType.Null) return defaultValue;
            try
            {
                return value.ToObject<T>();
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
