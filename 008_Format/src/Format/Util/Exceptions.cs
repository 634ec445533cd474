using System;
using System.Reflection;
using Newtonsoft.Json;

namespace WelmeTor.Format.Util
{
    // The format library's exception event (the older form of WelmeTor.WebEvents.Exceptions): it reports to standard error.
    public class Exceptions
    {
        public enum SourceType
        {
            Revit, Navisworks, PLUGIN_RHINO, Integration, ManagedDll, SQLite, UnityClient,
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class Data
        {
            [JsonIgnore]
            public SourceType SourceType;

            public string Source { get { return SourceType.ToString(); } }

            public string Version = $"v{Assembly.GetExecutingAssembly().GetName().Version}";

            public string Name;

            public string Message;

            public int StatusCode;

            public string StackTrace;
        }

        public static void Write(SourceType source, string name, string message, string stackTrace, int statusCode = 500, string version = null)
        {
            var data = new Data()
            {
                SourceType = source,
                Name = name,
                Message = message,
                StatusCode = statusCode,
                StackTrace = stackTrace,
            };
            if (version != null)
                data.Version = version;
            Write(data);
        }

        public static void Write(Data data)
        {
            try
            {
                Console.Error.WriteLine("exception event: " + JsonConvert.SerializeObject(data));
            }
            catch { }
        }
    }
}
