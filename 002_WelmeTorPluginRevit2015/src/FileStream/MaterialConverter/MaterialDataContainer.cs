/*
 * Holds a material's name, version, source type and JSON data as plain public fields.
 */
using Newtonsoft.Json.Linq;
using WelmeTor.Json;

namespace WelmeTor.FileStream.MaterialConverter
{
    public class MaterialDataContainer
    {
        public string Name;
        public string Version;
        public SourceType Type;
        public JsonObject Data;
    }
}
