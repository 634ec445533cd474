using System;
using System.Reflection;
using Newtonsoft.Json;

namespace WelmeTor.Format.Util
{
    // The format library's utilization event (the exporters' older form of WelmeTor.WebEvents.Utilizations): how long
    // an export took and how big its project is. Like Exceptions, it reports to standard error.
    public class Utilizations
    {
        public enum SourceType
        {
            Revit, Navisworks, PLUGIN_RHINO, ArchiCAD,
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class Data
        {
            [JsonIgnore]
            public SourceType SourceType;

            public string Source { get { return SourceType.ToString(); } }

            public string Version = $"v{Assembly.GetExecutingAssembly().GetName().Version}";

            public int Duration;

            public string ModelName;

            public int ModelSize;
        }

        public static void Write(SourceType source, int duration, string modelName, int modelSize)
        {
            try
            {
                Console.Error.WriteLine("utilization event: " + JsonConvert.SerializeObject(new Data { SourceType = source, Duration = duration, ModelName = modelName, ModelSize = modelSize }));
            }
            catch { }
        }
    }
}
