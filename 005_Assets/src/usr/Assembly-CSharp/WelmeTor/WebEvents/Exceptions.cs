/*
 * Sends exception reports as JSON to a fixed telemetry endpoint. A single instance, created on the
 * first Write and reused afterwards, owns the client and its JSON content-type header. The static
 * Write overloads build a Data record and hand it to Post, and failures along the way are
 * swallowed so reporting does not throw to the caller. Data fills in its own version and account
 * fields when it is constructed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using WelmeTor.Json;

namespace WelmeTor.WebEvents
{
    public class Exceptions
    {
        private const string _baseAddress = "https://events.telemetry.example/exceptions";
        public static Exceptions _instance;
        
        readonly WC _client;

        /// <summary>
        /// The JSON content-type header is set once here rather than on each post.
        /// </summary>
        private Exceptions()
        {
            _client = new WC();
            _client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
        }

        private static Exceptions GetInstance()
        {
            if (_instance == null)
                _instance = new Exceptions();
            return _instance;
        }

        private void Post(object data)
        {
            try
            {
                var json = JsonConvert.SerializeObject(data);
                // Serialization and the upload call run inside the try, so any exception either
                // raises is dropped.
                _client.UploadStringAsync(new Uri(_baseAddress), json);
            }
            catch { }
        }

        public static void Write(SourceType source, string name, string message, string stackTrace, int statusCode)
        { 
            Write(new Data { SourceType = source, Name = name, Message = message, StatusCode = statusCode, StackTrace = stackTrace });
        }

        public static void Write(Data data)
        {
            try
            {
                GetInstance().Post(data);
            }
            catch { }
        }

        /// <summary>
        /// OptOut serializes every public field and property. SourceType is ignored and is sent
        /// instead through Source as its member name, such as plugin.
        /// </summary>
        [JsonObject(MemberSerialization.OptOut)]
        public class Data
        {
            [JsonIgnore]
            public SourceType SourceType;
            public string Source
            {
                get { return SourceType.ToString(); }
            }
            public string Version;
            public string Username = "Unable to fetch";
            public string AccountName = "Unable to fetch";
            public int UserID;
            public int OrganizationID;
            public string Name;
            public string Message;
            public int StatusCode;
            public string StackTrace;

            public Data() {
                // Version is the executing assembly's version with a v prefix, for example
                // v1.2.0.0.
                Version = $"v{Assembly.GetExecutingAssembly().GetName().Version}";
                // Without an account file, the account fields keep their placeholder text and zero
                // ids.
                if (!Utils.DefaultData.AccountFileInfo.Exists)
                {
                    return;
                }
                
                try
                {
                    // Each key is optional. If one read throws, fields set before it keep their
                    // values and the rest keep their defaults.
                    var accountJson = JsonConvert.DeserializeObject<JsonObject>(File.ReadAllText(Utils.DefaultData.AccountFileInfo.FullName));
                    if (accountJson.ContainsKey("UserName"))
                    {
                        Username = accountJson["UserName"].AsStringValue;
                    }

                    if (accountJson.ContainsKey("OrganizationAccountName"))
                    {
                        AccountName = accountJson["OrganizationAccountName"].AsStringValue;
                    }

                    if (accountJson.ContainsKey("UserId"))
                    {
                        UserID = accountJson["UserId"].AsIntValue;
                    }

                    if (accountJson.ContainsKey("OrganizationId"))
                    {
                        OrganizationID = accountJson["OrganizationId"].AsIntValue;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Member names are sent as-is through Source, so renaming one changes the reported text.
        /// </summary>
        public enum SourceType
        {
            launcher,
            viewer,
            plugin,
        }
    }
}
