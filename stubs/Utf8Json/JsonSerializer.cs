// Stand-in for Utf8Json's JsonSerializer: a value to JSON as UTF-8 bytes and back, through Newtonsoft.Json
// (byte arrays as base64 strings, as Utf8Json writes them).
using System.Text;

namespace Utf8Json
{
    public static class JsonSerializer
    {
        private static readonly Newtonsoft.Json.JsonSerializerSettings Settings = new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new UnityValueContractResolver() };

        public static byte[] Serialize<T>(T value) => Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(value, Settings));

        public static T Deserialize<T>(byte[] bytes) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes), Settings);
    }
}
