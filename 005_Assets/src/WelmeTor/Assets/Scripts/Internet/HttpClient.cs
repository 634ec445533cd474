/*
 * Scene-persistent singleton that sends project-scoped JSON requests with BestHTTP to a local or
 * multi-user server on port 9524. UpdateStream starts a long-polling chain: each GET reply goes to
 * HandleUpdateCallback, which pushes any UGC batch into a shared subject. It then issues the next
 * GET with the reply's nextUpdateTime as afterUpdateTime. The chain stops on an empty or non-2xx
 * reply, or after too many consecutive failures. ResumeLongPolling restarts it from the last
 * endpoint. SendAnalytic posts separately to a fixed analytics URL and ignores the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using WelmeTor.Format.Util;
using WelmeTor.UGC;

namespace WelmeTor.UnityApp
{
    public class HttpClient : MonoBehaviour
    {
        /// <summary>
        /// Multi-valued parameter map: one key can hold several values, and each value becomes its
        /// own key=value pair.
        /// </summary>
        public class Query
        {
            private readonly Dictionary<string, List<string>> _params = new Dictionary<string, List<string>>();

            public bool Contains(string key)
            {
                return _params.ContainsKey(key);
            }

            /// <summary>
            /// A duplicate key appends another value instead of replacing the earlier ones.
            /// </summary>
            public void Add(string key, string value)
            {
                if (!_params.ContainsKey(key))
                {
                    _params[key] = new List<string>();
                }
                _params[key].Add(value);
            }

            /// <summary>
            /// Removes the key together with all of its values.
            /// </summary>
            public bool Remove(string key)
            {
                if (!_params.ContainsKey(key))
                {
                    return false;
                }
                return _params.Remove(key);
            }

            /// <summary>
            /// Returns the stored list itself, so changes to it alter the query; a missing key gets
            /// a new empty list that is not stored.
            /// </summary>
            public List<string> Get(string key)
            {
                if(_params.ContainsKey(key))
                {
                    return _params[key];
                }
                return new List<string>();
            }

            public string ToQueryString() 
            {
                // Only values are URI-escaped. For example, Add("a","x y") then Add("a","z") gives
                // "a=x%20y&a=z"; pair order follows the dictionary's enumeration.
                var jointStrings = _params.SelectMany(param => param.Value, (param, arg) => $"{param.Key}={Uri.EscapeUriString(arg)}")
                    .ToList();

                return string.Join("&", jointStrings);
            }
        }

        /// <summary>
        /// Shape of a long-poll reply body, filled by ConvertJSON in HandleUpdateCallback.
        /// </summary>
        private struct UpdateResponse
        {
            public DateTime nextUpdateTime;
            public BaseProperties[] ugcs;
        }
        
        public static HttpClient Instance;
        /// <summary>
        /// When left empty in the inspector, ProjectID derives and caches the value on first read.
        /// </summary>
        [SerializeField]
        private string _projectId = "";

        private string _uid;
        [Header("Server Settings")]
        [SerializeField]
        private string _host;
        
        [SerializeField]
        private bool _setupDone;

        [SerializeField] 
        private bool _longPollingStarted;

        [SerializeField] 
        private readonly int Timeout = 30000;

        [SerializeField]
        private string _updateEndpint;
        
        /// <summary>
        /// Static, so every subscriber from UpdateStream shares one stream fed by the polling
        /// chain.
        /// </summary>
        private static Subject<BaseProperties[]> _updateSubject = new Subject<BaseProperties[]>();

        private readonly string _analyticAddress = "https://analytics.example/write";
        /// <summary>
        /// Counts consecutive failed poll replies; reset to zero after each successful parse.
        /// </summary>
        private int _fatalErrorsSinceLastSuccess;
        private int _maxFatalErrors = 10;

        public string UserId
        {
            get
            {
                // Cached on first non-empty read, so later changes to the user-name option are not
                // picked up.
                if (String.IsNullOrEmpty(_uid))
                {
                    _uid = GlobalData.Options.UserName;
                }
                return _uid;
            }
        }
        
        public string ProjectID
        {
            get
            {
                // Without a manifest, the folder's last segment is used after trailing separators
                // are trimmed, e.g. "D:/data/p1/" gives "p1".
                if (String.IsNullOrEmpty(_projectId))
                {
                    // a data-layer folder (the live link's, no manifest) is named by its project's GUID
                    _projectId = GlobalData.Manifest?.GUID ?? System.IO.Path.GetFileName(GlobalData.Options.FolderName.TrimEnd('/', '\\'));
                }
                return _projectId;
            }
        }

        public string Host
        {
            get
            {
                if (String.IsNullOrEmpty(_host))
                {
                    var ip = GlobalData.Options.MultiUser ? GlobalData.Options.ServerAddress : "127.0.0.1";
                    _host = "http://" + (String.IsNullOrEmpty(ip) ? "127.0.0.1" : ip) + ":9524/";
                }

                return _host;
            }
        }

        private void Awake()
        {
            Debug.Log("Awake");
            // A second copy destroys its own GameObject, so only the first instance persists
            // across scene loads.
            if (Instance != null)
            {
                Destroy(this.gameObject);
                return;
            }
            Instance = this;
        
            DontDestroyOnLoad(Instance);
        }

        /// <summary>
        /// Reading the three properties here forces their lazy values to resolve and be cached
        /// before any request is made.
        /// </summary>
        public void Setup()
        {
            Debug.Log("Setting up httpclient");
            Debug.Log("Project ID: " + ProjectID);
            Debug.Log("User ID: " + UserId);
            Debug.Log("Host :" + Host);
            _setupDone = true;
        }
        
        /// <summary>
        /// Writes default tags into the caller's dictionary, overwriting any keys with the same
        /// names. session_id is a fresh push ID on every call, and the request has no callback.
        /// </summary>
        public void SendAnalytic(string measurement, Dictionary<string,string> tags, Dictionary<string, object> fields)
        {
            var req = new HTTPRequest(new Uri(_analyticAddress))
            {
                MethodType = HTTPMethods.Post,
            };

            req.AddHeader("Content-Type", "application/json");

            if (tags == null)
            {
                tags = new Dictionary<string, string>();
            }

            if (fields == null)
            {
                fields = new Dictionary<string, object>();
            }

            // Adding default tags
            tags["client_type"] = "viewer";
            tags["owner"] = GlobalData.Options.UserName;
            tags["version"] = Application.version;
            tags["session_id"] = FirebasePushIDGenerator.GeneratePushID();
            
            var body = new Dictionary<string, object>();
            body["measurement"] = measurement;
            body["tags"] = tags;
            body["fields"] = fields;

            // The body is serialized as {"measurement":…,"tags":{…},"fields":{…}} in UTF-8.
            req.RawData = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            req.Send();
        }
        
        public void Get(string path, Action<HTTPRequest, HTTPResponse> callback)
        {
            Request(HTTPMethods.Get, path, null, callback);
        }

        /// <summary>
        /// Multipart upload through AddBinaryData to the project's resource path; it bypasses
        /// Request, so no JSON content type is set.
        /// </summary>
        public void Upload(string fieldName, byte[] content, string fileName, Action<HTTPRequest, HTTPResponse> callback)
        {
            var req = CreateRequest(HTTPMethods.Post, "/project/" + ProjectID + "/resource", callback);
            req.AddBinaryData(fieldName, content, fileName);
            req.Send();
        }
        

        
        
        /// <summary>
        /// The ref parameter makes the uid stamp visible to the caller. The callback receives the
        /// _id read before sending and runs whatever the response status.
        /// </summary>
        public void CreateOrUpdate(ref BaseProperties baseProperties, Action<string> callback = null, bool assignUid = true)
        {
            if (assignUid)
            {
                baseProperties.uid = UserId;
            }
            var guid = baseProperties._id;
            Post("/project/" + ProjectID + "/ugc", baseProperties, (req, resp) =>
            {

                callback?.Invoke(guid);
            });
        }
        
        /// <summary>
        /// Repeated calls return the same subject without sending another request; only the first
        /// call starts the chain.
        /// </summary>
        public IObservable<BaseProperties[]> UpdateStream()
        {
            
            if (_longPollingStarted)
            {
                return _updateSubject;
            }
            Debug.Log("Starting long polling");

            // For ProjectID "p1" this gives "/project/p1/ugc?timeout=30000".
            _updateEndpint = $"/project/{ProjectID}/ugc?timeout={Timeout}";
            Instance.Get(_updateEndpint, HandleUpdateCallback);
            _longPollingStarted = true;

            return _updateSubject;
        }

        

        #region private methods
        private HTTPRequest CreateRequest(HTTPMethods method, string path, Action<HTTPRequest, HTTPResponse> callback)
        {
            return new HTTPRequest(new Uri(new Uri(Host), path), (req, resp) =>
            {
                    callback(req, resp);
            }) { MethodType = method };
        }

        private void Request(HTTPMethods method, string path, byte[] rawData, Action<HTTPRequest, HTTPResponse> callback)
        {
            var req = CreateRequest(method, path, callback);
            // A body is attached only to non-GET requests that carry data, but the JSON content
            // type is set on every request.
            if (method != HTTPMethods.Get && rawData != null)
            {
                req.RawData = rawData;
            }
            req.AddHeader("Content-Type", "application/json");
            req.Send();
        }

        private void Post(string path, byte[] rawData, Action<HTTPRequest, HTTPResponse> callback)
        {
            Request(HTTPMethods.Post, path, rawData, callback);
        }
        /// <summary>
        /// UTF-8 encodes the text, then logs the payload after the request is sent.
        /// </summary>
        private void Post(string path, string stringData, Action<HTTPRequest, HTTPResponse> callback)
        {
            if (stringData == null)
            {
                Post(path, (byte[])null, callback);
            }
            else
            {
                Post(path, System.Text.Encoding.UTF8.GetBytes(stringData), callback);
            }
            Debug.Log(stringData);
        }

        /// <summary>
        /// A null object is sent with no body; otherwise it is serialized with Newtonsoft's default
        /// settings.
        /// </summary>
        private void Post(string path, object obj, Action<HTTPRequest, HTTPResponse> callback)
        {
            if (obj == null)
            {
                Post(path, (byte[])null, callback);
                return;
            }

            Post(path, JsonConvert.SerializeObject(obj), callback);
        }

        private void Put(string path, byte[] rawData, Action<HTTPRequest, HTTPResponse> callback)
        {
            Request(HTTPMethods.Put, path, rawData, callback);
        }

        private void Put(string path, string stringData, Action<HTTPRequest, HTTPResponse> callback)
        {
            if (stringData == null)
            {
                Put(path, (byte[]) null, callback);
            }
            else
            {
                Put(path, System.Text.Encoding.UTF8.GetBytes(stringData), callback);
            }
        }

        /// <summary>
        /// Same null and serialization handling as the object overload of Post, but using PUT.
        /// </summary>
        private void Put(string path, object obj, Action<HTTPRequest, HTTPResponse> callback)
        {
            if (obj == null)
            {
                Put(path, (byte[]) null, callback);
                return;
            }
            
            Put(path, JsonConvert.SerializeObject(obj), callback);
        }


        #endregion



        #region private methods

        /// <summary>
        /// Restarts a chain that stopped, reusing the last endpoint so polling continues from the
        /// last afterUpdateTime. It does nothing if UpdateStream was never called.
        /// </summary>
        public void ResumeLongPolling()
        {
            if (!_longPollingStarted)
            {
                return;
            }
            Instance.Get(_updateEndpint, HandleUpdateCallback);
        }

        /// <summary>
        /// Null values and unknown members are ignored. On a parse error it logs, submits the error
        /// with the content and code 500, then returns default: null for classes, a zeroed struct
        /// for UpdateResponse.
        /// </summary>
        public static T ConvertJSON<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                });
            }
            catch (Exception e)
            {
                string error = "[ConvertJSON][Error][Message:" + e.Message + "]\n[Content:" + json + "]";
                Debug.Log(error);
                ExceptionsLogManager.Instance.SubmitException(error, e.StackTrace, LogType.Exception, 500);
            }
            return default;
        }
        
        
        
        
        private void HandleUpdateCallback(HTTPRequest httpRequest, HTTPResponse httpResponse)
        {
            Debug.Log("[HTTPClient] Recieved call back update ");
            // Integer division checks the status class, e.g. 504/100 is 5, not 2. Returning here
            // skips the re-issue at the end, so the chain stops until ResumeLongPolling.
            if (httpResponse == null || string.IsNullOrEmpty(httpResponse.DataAsText) || httpResponse.StatusCode / 100 != 2)
            {
                    Debug.Log("VRCHttpClient.HandleUpdateCallback Data IsNullOrEmpty");
                    return;
            }
            else
            {
                
                try
                {
                    Debug.Log(httpResponse.DataAsText);
                    var response = ConvertJSON<UpdateResponse>(httpResponse.DataAsText);
                    // Only non-null batches reach subscribers.
                    if (response.ugcs != null)
                        _updateSubject.OnNext(response.ugcs);
                    // The "o" round-trip format puts the full timestamp with its offset into the
                    // next request's query.
                    _updateEndpint = $"/project/{ProjectID}/ugc?timeout={Timeout}&afterUpdateTime={response.nextUpdateTime:o}";
                    _fatalErrorsSinceLastSuccess = 0;
                }
                catch (Exception e)
                {
                    _fatalErrorsSinceLastSuccess++;
                    // More than 10 failures means the eleventh consecutive failure returns early,
                    // skipping the next request and ending the chain.
                    if (_fatalErrorsSinceLastSuccess > _maxFatalErrors)
                    {
                        Debug.LogError("VRCHttpClient.HandleUpdateCallback Tried " + _maxFatalErrors + " times without success, giving up..." + e.Message);
                        return;
                    }
                    Debug.LogWarning("VRCHttpClient.HandleUpdateCallback Exception:" + e.Message + "\n\n" + e.StackTrace + "\n\n\nhttpcontent:"+ httpResponse.DataAsText);
                }
            }
            Debug.Log($"Start next request with: {_updateEndpint}");
            // Runs after both a success and a tolerated failure, keeping exactly one poll
            // outstanding per chain.
            Get(_updateEndpint, HandleUpdateCallback);
        }
        #endregion
    }
}
