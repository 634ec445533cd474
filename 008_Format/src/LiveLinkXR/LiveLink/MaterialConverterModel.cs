/*
 * Holds one material record as a name, version, type and JSON payload, with no checks on any
 * field.
 */
using System;
using WelmeTor.Format;
using WelmeTor.Json;
using static WelmeTor.Format.Source;

namespace WelmeTor.LiveLink.MaterialConverter
{
    public class MaterialDataContainer
    {
        public string Name;
        public string Version;
        public Types Type;
        public JsonObject Data;
    }

}
