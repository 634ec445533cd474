/*
 * Carries a material's name, version, source type and JSON payload together.
 */
using Newtonsoft.Json.Linq;
using System;

namespace WelmeTor.Common.IMF
{
    public class MaterialDataContainer
    {
        public string Name;
        public string Version;
        public SourceType Type;
        public JObject Data;
    }
}
