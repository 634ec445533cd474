// Stand-in for UnityEngine.JsonUtility: the engine's serializer (public fields and [SerializeField] fields of
// [Serializable] types), handed on to Newtonsoft.Json with a contract that takes those fields.
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private sealed class UnityFieldsContractResolver : DefaultContractResolver
        {
            protected override System.Collections.Generic.IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
            {
                var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                    .Where(f => !f.IsDefined(typeof(System.NonSerializedAttribute), true));
                return fields.Select(f =>
                {
                    var p = CreateProperty(f, memberSerialization);
                    p.Readable = true;
                    p.Writable = true;
                    return p;
                }).ToList();
            }
        }

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new UnityFieldsContractResolver() };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);
    }
}
