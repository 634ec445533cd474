// Part of the Utf8Json stand-in: Utf8Json's Unity formatters write the engine's value types (Vector3, Quaternion,
// Color...) by their fields (x, y, z...), not by their computed properties (normalized, eulerAngles...).
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Serialization;

namespace Utf8Json
{
    internal sealed class UnityValueContractResolver : DefaultContractResolver
    {
        protected override System.Collections.Generic.IList<JsonProperty> CreateProperties(System.Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            if (!type.IsValueType || type.Namespace != "UnityEngine") return base.CreateProperties(type, memberSerialization);
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public).Select(f =>
            {
                var p = CreateProperty(f, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }).ToList();
        }
    }
}
