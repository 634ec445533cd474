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
            Revit, Navisworks, PLUGIN_RHINO, ArchiCAD, Revit_SDK, Standalone,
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

        // The viewer's form: also whether the model was seen in VR, and the viewer's version.
        public static void Write(SourceType source, int duration, string modelName, int modelSize, bool isVR, string version)
        {
            try
            {
                Console.Error.WriteLine("utilization event: " + JsonConvert.SerializeObject(new { Source = source.ToString(), Duration = duration, ModelName = modelName, ModelSize = modelSize, IsVR = isVR, Version = version }));
            }
            catch { }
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
