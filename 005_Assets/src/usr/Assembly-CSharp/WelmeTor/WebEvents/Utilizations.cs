/*
 * Sends usage records carrying a duration, model name, model size and VR flag, tagged with a
 * source, as JSON to a fixed telemetry endpoint. It follows the exception reporter's pattern: one
 * lazily created instance holds the client, Write builds a Data record and passes it to Post, and
 * Data reads the version and account details on construction. Failures inside Post are swallowed,
 * while a failure getting the instance is itself reported as a plugin exception.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using WelmeTor.Json;

namespace WelmeTor.WebEvents
{
    public class Utilizations
    {
        private const string _baseAddress = "https://events.telemetry.example/utilizations";
        public static Utilizations _instance;
        
        readonly WC _client;

        private Utilizations()
        {
            _client = new WC();
            _client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
        }

        private static Utilizations GetInstance()
        {
            if (_instance == null)
                _instance = new Utilizations();
            return _instance;
        }

        private void Post(object data)
        {
            try
            {
                var json = JsonConvert.SerializeObject(data);
                _client.UploadStringAsync(new Uri(_baseAddress), json);
            }
            catch { }
        }

        /// <summary>
        /// Duration and model size are sent exactly as given, so their units are whatever the
        /// caller uses.
        /// </summary>
        public static void Write(SourceType source, int duration, string modelName, int modelSize, bool isVR)
        { 
            Write(new Data { SourceType = source, Duration = duration, ModelName = modelName, ModelSize = modelSize, IsVR = isVR });
        }

        public static void Write(Data data)
        {
            try
            {
                GetInstance().Post(data);
            }
            catch (Exception e)
            {
                // Post already swallows its own errors, so this catch only sees failures from
                // creating the instance, which are reported with status 500.
                Exceptions.Write(Exceptions.SourceType.plugin, "Utilizations", e.Message, e.StackTrace, 500);
            }
        }

        /// <summary>
        /// Member names become the Source text as-is.
        /// </summary>
        public enum SourceType
        {
            viewer,
            loading,
            exportation,
        }

        /// <summary>
        /// As in the exception record, SourceType is sent only as its name through Source, and
        /// every other public member is serialized.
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
            public int Duration;
            public int ModelSize;
            public string ModelName;
            public bool IsVR;

            public Data() {
                // Account fields follow the same rules as in the exception record: they keep
                // placeholders and zero ids unless the account file supplies values.
                Version = $"v{Assembly.GetExecutingAssembly().GetName().Version}";
                if (!Utils.DefaultData.AccountFileInfo.Exists)
                {
                    return;
                }
                
                try
                {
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
    }
}
