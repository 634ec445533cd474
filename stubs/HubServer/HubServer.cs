// Stand-in for the WelmeTor hub server and the Forge model-derivative service (which can't be had here): an
// HttpListener on 127.0.0.1 that keeps accounts, tokens, issues, comments, viewports and screenshots in memory and
// serves models and SVF derivatives from a data folder. Fulcrum's routes are in FulcrumRoutes.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelmeTor.HubServer
{
    public partial class HubServer : IDisposable
    {
        public readonly string BaseURL;
        public readonly string DataPath;

        /// <summary>How long an access token lives.</summary>
        public TimeSpan TokenLifetime = TimeSpan.FromHours(1);

        /// <summary>Derivatives larger than this are refused whole (413) and must be fetched by ranges, as Forge does.</summary>
        public long DerivativeLimit = 26214400;

        readonly HttpListener _listener = new HttpListener();
        readonly object _lock = new object();
        readonly string _credential, _password;
        readonly Dictionary<string, DateTime> _accessTokens = new Dictionary<string, DateTime>();
        readonly HashSet<string> _refreshTokenIds = new HashSet<string>();
        readonly HashSet<string> _forgeTokens = new HashSet<string>();
        readonly Dictionary<string, List<JObject>> _collections = new Dictionary<string, List<JObject>>();
        readonly Dictionary<string, byte[]> _uploads = new Dictionary<string, byte[]>();
        readonly Dictionary<string, JObject> _redirects = new Dictionary<string, JObject>();
        readonly Dictionary<string, string> _exchanges = new Dictionary<string, string>();
        int _nextId = 1;

        public HubServer(int port, string dataPath, string credential = "demo", string password = "demo")
        {
            BaseURL = "http://127.0.0.1:" + port;
            DataPath = Path.GetFullPath(dataPath);
            _credential = credential;
            _password = password;
            _listener.Prefixes.Add(BaseURL + "/");
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch { }
        }

        // ---- requests ----

        protected class Request
        {
            public HttpListenerRequest Raw;
            public string Method;
            public string Path;
            public Dictionary<string, string> Query;
            public byte[] Body;
            public string Text => Encoding.UTF8.GetString(Body);
            public JToken Json => Body.Length == 0 ? new JObject() : JToken.Parse(Text);
        }

        protected class Reply
        {
            public int Status = 200;
            public byte[] Body = new byte[0];
            public string ContentType = "application/json";
            public Dictionary<string, string> Headers = new Dictionary<string, string>();

            public static Reply Json(object value, int status = 200) =>
                new Reply { Status = status, Body = Encoding.UTF8.GetBytes(value is JToken t ? t.ToString(Formatting.None) : JsonConvert.SerializeObject(value)) };

            public static Reply Error(int status, string message) => Json(new JObject { ["Error"] = message }, status);

            public static Reply Bytes(byte[] bytes, int status = 200) => new Reply { Status = status, Body = bytes, ContentType = "application/octet-stream" };
        }

        void Handle(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                var raw = context.Request;
                byte[] body;
                using (var ms = new MemoryStream()) { raw.InputStream.CopyTo(ms); body = ms.ToArray(); }
                var request = new Request
                {
                    Raw = raw,
                    Method = raw.HttpMethod.ToUpperInvariant(),
                    Path = Uri.UnescapeDataString(raw.Url.AbsolutePath),
                    Query = raw.QueryString.AllKeys.Where(k => k != null).ToDictionary(k => k, k => raw.QueryString[k]),
                    Body = body,
                };
                lock (_lock) reply = Route(request) ?? Reply.Error(404, "Not found: " + request.Method + " " + request.Path);
            }
            catch (Exception e)
            {
                reply = Reply.Error(500, e.Message);
            }
            try
            {
                var response = context.Response;
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                foreach (var header in reply.Headers) response.Headers[header.Key] = header.Value;
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch { }
        }

        Reply Route(Request r)
        {
            Match m;
            if (r.Method == "POST" && r.Path == "/auth/login") return Login(r.Json);
            if (r.Method == "POST" && r.Path == "/auth/refresh") return RefreshTokens((string)r.Json["RefreshToken"]);
            if (r.Method == "GET" && r.Path.StartsWith("/files/")) return ServeFile(r.Path.Substring("/files/".Length));
            if (r.Method == "GET" && r.Path == "/" && r.Query.TryGetValue("guid", out var guid)) return ExchangeTokens(guid, r.Query.TryGetValue("secret", out var s) ? s : null);
            if (r.Path.StartsWith("/api/") || r.Path.StartsWith("/bcf/")) return RouteFulcrum(r);

            if ((m = Regex.Match(r.Path, "^/modelderivative/v2(?:/regions/eu)?/designdata/([^/]+)/(.*)$")).Success)
                return _forgeTokens.Contains(Bearer(r)) ? Forge(r, m.Groups[1].Value, m.Groups[2].Value) : Reply.Error(401, "Invalid Forge token");

            if (!IsSignedIn(r)) return Reply.Error(401, "Unauthorized");

            if (r.Method == "POST" && r.Path == "/auth/logout")
            {
                _refreshTokenIds.Remove((string)r.Json["RefreshTokenID"] ?? "");
                _accessTokens.Remove(Bearer(r));
                return Reply.Json(new JObject());
            }
            if (r.Method == "GET" && r.Path == "/user")
                return Reply.Json(new JObject { ["FirstName"] = _credential, ["LastName"] = "", ["ID"] = 1, ["OAuth"] = new JObject { ["WelmeTor"] = new JObject { ["UserID"] = 1, ["AppUserEmail"] = _credential } } });
            if (r.Method == "POST" && r.Path == "/tokenexchange")
            {
                var exchange = new JObject { ["guid"] = Guid.NewGuid().ToString(), ["secret"] = Guid.NewGuid().ToString("N") };
                _exchanges[(string)exchange["guid"]] = (string)exchange["secret"];
                return Reply.Json(exchange);
            }
            if (r.Method == "GET" && r.Path == "/oauth/bim360/token")
            {
                var token = "forge-" + Guid.NewGuid().ToString("N");
                _forgeTokens.Add(token);
                return Reply.Json(new JObject { ["Token"] = token });
            }
            if (r.Method == "POST" && r.Path == "/redirects")
            {
                var data = new JObject { ["ID"] = (_nextId++).ToString(), ["URL"] = r.Json["URL"] };
                _redirects[(string)data["ID"]] = data;
                return Reply.Json(data);
            }
            if (r.Method == "GET" && (m = Regex.Match(r.Path, "^/redirects/([^/]+)$")).Success)
                return _redirects.TryGetValue(m.Groups[1].Value, out var redirect) ? Reply.Json(redirect) : Reply.Error(404, "No such link");
            if ((m = Regex.Match(r.Path, "^/hubs/([^/]+)/organizations(?:/([^/]+)(?:/projects(?:/([^/]+)(/.*)?)?)?)?$")).Success)
                return Hub(r, m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value);
            return null;
        }

        // ---- sign-in ----

        Reply Login(JToken body)
        {
            if ((string)body["Credential"] != _credential || (string)body["Password"] != _password)
                return Reply.Error(401, "Wrong user name or password");
            var jti = Guid.NewGuid().ToString("N");
            _refreshTokenIds.Add(jti);
            return IssueTokens(jti);
        }

        Reply RefreshTokens(string refreshToken)
        {
            var jti = RefreshTokenId(refreshToken);
            if (jti == null || !_refreshTokenIds.Contains(jti)) return Reply.Error(401, "Invalid refresh token");
            return IssueTokens(jti);
        }

        Reply IssueTokens(string jti)
        {
            var token = Guid.NewGuid().ToString("N");
            _accessTokens[token] = DateTime.UtcNow + TokenLifetime;
            var payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { jti })));
            return Reply.Json(new JObject { ["Token"] = token, ["RefreshToken"] = "rt." + payload + ".stub" });
        }

        // The token exchange: a signed-in page (POST /tokenexchange) leaves a guid and secret that the app trades once for tokens.
        Reply ExchangeTokens(string guid, string secret)
        {
            if (secret == null || !_exchanges.TryGetValue(guid, out var expected) || expected != secret) return Reply.Error(401, "Unknown token exchange");
            _exchanges.Remove(guid);
            var jti = Guid.NewGuid().ToString("N");
            _refreshTokenIds.Add(jti);
            var tokens = JObject.Parse(Encoding.UTF8.GetString(IssueTokens(jti).Body));
            return Reply.Json(new JObject { ["token"] = tokens["Token"], ["refreshToken"] = tokens["RefreshToken"] });
        }

        static string RefreshTokenId(string refreshToken)
        {
            try { return (string)JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(refreshToken.Split('.')[1])))["jti"]; }
            catch { return null; }
        }

        static string Bearer(Request r)
        {
            var header = r.Raw.Headers["Authorization"] ?? "";
            return header.StartsWith("Bearer ") ? header.Substring(7) : "";
        }

        bool IsSignedIn(Request r) => _accessTokens.TryGetValue(Bearer(r), out var expires) && expires > DateTime.UtcNow;

        // ---- hub data ----

        static readonly string[] Statuses = { "open", "answered", "closed" };
        static readonly string[] Types = { "clash", "design", "safety" };

        Reply Hub(Request r, string backend, string org, string project, string rest)
        {
            if (r.Method == "GET" && org == "")
                return Reply.Json(new JArray(new JObject { ["ID"] = 1, ["AccountName"] = "acme", ["DisplayName"] = "Acme Construction", ["Extensions"] = new JObject { ["Backend"] = backend } }));
            if (org != "acme") return Reply.Error(404, "No such organization");
            var projectJson = new JObject { ["ID"] = "tower", ["Name"] = "Tower", ["CodeName"] = "TWR", ["Client"] = "Acme", ["Description"] = "Office tower", ["CreationDate"] = "2024-01-15T00:00:00Z" };
            if (r.Method == "GET" && project == "") return Reply.Json(new JArray(projectJson));
            if (project != "tower") return Reply.Error(404, "No such project");
            if (rest == "" && r.Method == "GET") return Reply.Json(projectJson);

            var key = backend + "/" + org + "/" + project;
            Match m;
            if (r.Method == "GET" && rest == "/users")
                return Reply.Json(new JArray(new JObject { ["Email"] = _credential + "@example.test", ["FirstName"] = _credential, ["LastName"] = "", ["Permissions"] = new JObject() }));
            if (r.Method == "GET" && rest == "/info")
                return Reply.Json(new JArray("levels", "issues", "viewports"));
            if (r.Method == "GET" && rest == "/issueTypes")
                return Reply.Json(new JArray(Types.Select((t, i) => new JObject { ["ID"] = t, ["Name"] = char.ToUpper(t[0]) + t.Substring(1), ["OrderIndex"] = i, ["ColorCode"] = "#FF0000", ["IsAllowed"] = true, ["Extensions"] = new JObject() })));
            if (r.Method == "GET" && rest == "/issueStatuses")
                return Reply.Json(new JArray(Statuses.Select((s, i) => new JObject { ["ID"] = s, ["Name"] = char.ToUpper(s[0]) + s.Substring(1), ["OrderIndex"] = i, ["ColorCode"] = "#00FF00", ["IsDefaultActive"] = s != "closed", ["Extensions"] = new JObject() })));
            if (r.Method == "GET" && (m = Regex.Match(rest, "^/files(?:/(.+))?$")).Success)
                return Files(project, m.Groups[1].Value);
            if (r.Method == "POST" && (m = Regex.Match(rest, "^(/issues/[^/]+)?/screenshots$")).Success)
            {
                var name = Guid.NewGuid().ToString("N") + "." + (r.Raw.ContentType ?? "image/jpg").Split('/').Last();
                _uploads[name] = r.Body;
                return Reply.Json(new JObject { ["FileName"] = name, ["URL"] = BaseURL + "/files/uploads/" + name });
            }
            if (r.Method == "PATCH" && Regex.IsMatch(rest, "^/issues/[^/]+/viewports/[^/]+/screenshots$"))
                return Find(key + rest.Substring(0, rest.Length - "/screenshots".Length)) != null ? Reply.Json(true) : Reply.Error(404, "No such viewport");
            if (r.Method == "POST" && (m = Regex.Match(rest, "^/issues/([^/]+)/ugc$")).Success)
            {
                var issue = Find(key + "/issues/" + m.Groups[1].Value);
                if (issue == null) return Reply.Error(404, "No such issue");
                issue["UGC"] = r.Json;
                return Reply.Json(r.Json);
            }
            if ((m = Regex.Match(rest, "^(/issues(?:/[^/]+/(?:comments|viewports))?|/viewports)(?:/([^/]+))?$")).Success)
                return Collection(r, key + m.Groups[1].Value, m.Groups[2].Value);
            return null;
        }

        // The issues, comments and viewports: one list each, kept apart by the query's scope (a BIMtrack folder, a BIM360 container...).
        // A listing's filter[FIELD] keys keep the items whose field has one of the key's values (BIM360's filter[status]).
        Reply Collection(Request r, string path, string id)
        {
            var filters = r.Query.Keys.Where(k => k.StartsWith("filter[") && k.EndsWith("]")).ToList();
            var scope = string.Join("&", r.Query.Where(q => q.Key != "offset" && q.Key != "limit" && !filters.Contains(q.Key)).OrderBy(q => q.Key).Select(q => q.Key + "=" + q.Value));
            if (!_collections.TryGetValue(path, out var items)) _collections[path] = items = new List<JObject>();
            if (id == "")
            {
                if (r.Method == "POST")
                {
                    var item = (JObject)r.Json;
                    item["ID"] = (_nextId++).ToString();
                    item["CreationDate"] = item["ModifiedDate"] = DateTime.UtcNow;
                    if (path.EndsWith("/issues")) item["Index"] = items.Count + 1;
                    if (path.EndsWith("/comments")) item["IssueID"] = path.Split('/').Reverse().Skip(1).First();
                    item["$scope"] = scope;
                    items.Add(item);
                    return Reply.Json(Public(item), 201);
                }
                if (r.Method != "GET") return null;
                var visible = items.Where(i => (string)i["$scope"] == scope && filters.All(f => r.Raw.QueryString.GetValues(f)
                    .Contains((string)i.GetValue(f.Substring(7, f.Length - 8), StringComparison.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase))).Select(i => WithViewports(path, i)).ToList();
                if (!path.EndsWith("/issues")) return Reply.Json(visible);
                int offset = r.Query.TryGetValue("offset", out var o) ? int.Parse(o) : 0;
                int limit = r.Query.TryGetValue("limit", out var l) ? int.Parse(l) : 10;
                return Reply.Json(new JObject { ["Count"] = visible.Count, ["Offset"] = offset, ["Limit"] = limit, ["Results"] = new JArray(visible.Skip(offset).Take(limit)) });
            }
            var found = items.FirstOrDefault(i => (string)i["ID"] == id);
            if (found == null) return Reply.Error(404, "Not found");
            switch (r.Method)
            {
                case "GET": return Reply.Json(WithViewports(path, found));
                case "PATCH":
                    foreach (var property in ((JObject)r.Json).Properties().Where(p => p.Name != "ID" && p.Name != "CreationDate"))
                        found[property.Name] = property.Value;
                    found["ModifiedDate"] = DateTime.UtcNow;
                    return Reply.Json(Public(found));
                case "DELETE":
                    items.Remove(found);
                    foreach (var child in _collections.Keys.Where(k => k.StartsWith(path + "/" + id + "/")).ToList()) _collections.Remove(child);
                    return Reply.Json(true);
            }
            return null;
        }

        // An issue is served with its viewports, as the hub lists them with it.
        JObject WithViewports(string path, JObject item)
        {
            var copy = Public(item);
            if (path.EndsWith("/issues") && _collections.TryGetValue(path + "/" + (string)item["ID"] + "/viewports", out var viewports))
                copy["Viewports"] = new JArray(viewports.Select(Public));
            return copy;
        }

        JObject Find(string path)
        {
            var cut = path.LastIndexOf('/');
            return _collections.TryGetValue(path.Substring(0, cut), out var items) ? items.FirstOrDefault(i => (string)i["ID"] == path.Substring(cut + 1)) : null;
        }

        static JObject Public(JObject item)
        {
            var copy = (JObject)item.DeepClone();
            copy.Remove("$scope");
            return copy;
        }

        // The project's files: the data folder's models/ folder; each file is served under /files/.
        Reply Files(string project, string fileId)
        {
            var folder = Path.Combine(DataPath, "models");
            var names = Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToList() : new List<string>();
            Func<string, JObject> file = name => new JObject
            {
                ["ID"] = name, ["ProjectID"] = project, ["IsDirectory"] = false, ["ParentID"] = "models",
                ["FileName"] = name, ["FilePath"] = "/models/" + name, ["URL"] = BaseURL + "/files/models/" + Uri.EscapeDataString(name),
            };
            if (fileId == "")
                return Reply.Json(new JObject { ["ID"] = "models", ["ProjectID"] = project, ["IsDirectory"] = true, ["FileName"] = "models", ["FilePath"] = "/models", ["Children"] = new JArray(names.Select(file)) });
            return names.Contains(fileId) ? Reply.Json(file(fileId)) : Reply.Error(404, "No such file");
        }

        Reply ServeFile(string relative)
        {
            if (relative.StartsWith("uploads/"))
                return _uploads.TryGetValue(relative.Substring(8), out var bytes) ? Reply.Bytes(bytes) : Reply.Error(404, "No such upload");
            var path = DataFile(relative);
            return path != null && File.Exists(path) ? Reply.Bytes(File.ReadAllBytes(path)) : Reply.Error(404, "No such file");
        }

        string DataFile(string relative)
        {
            var path = Path.GetFullPath(Path.Combine(DataPath, relative));
            return path.StartsWith(DataPath + Path.DirectorySeparatorChar) ? path : null;
        }

        // ---- Forge model derivative: <data>/<urn>/manifest.json, metadata.json, metadata/<guid>.json, properties/<guid>.json;
        // a derivative urn "urn:...:<urn>/output/..." is the file <data>/<urn>/output/... ----

        Reply Forge(Request r, string urn, string rest)
        {
            if (r.Method != "GET") return null;
            string file;
            Match m;
            if (rest == "manifest") file = DataFile(urn + "/manifest.json");
            else if (rest.StartsWith("manifest/"))
            {
                var derivative = rest.Substring("manifest/".Length);
                var slash = derivative.IndexOf('/');
                var colon = derivative.LastIndexOf(':', slash < 0 ? derivative.Length - 1 : slash);
                file = DataFile(derivative.Substring(colon + 1));
            }
            else if (rest == "metadata") file = DataFile(urn + "/metadata.json");
            else if ((m = Regex.Match(rest, "^metadata/([^/]+)$")).Success) file = DataFile(urn + "/metadata/" + m.Groups[1].Value + ".json");
            else if ((m = Regex.Match(rest, "^metadata/([^/]+)/properties$")).Success) file = DataFile(urn + "/properties/" + m.Groups[1].Value + ".json");
            else return null;
            if (file == null || !File.Exists(file)) return Reply.Error(404, "No such derivative");

            if (file.EndsWith(".json") && rest.StartsWith("metadata/") && rest.EndsWith("/properties") && r.Query.TryGetValue("objectid", out var objectId))
            {
                var all = JObject.Parse(File.ReadAllText(file));
                var collection = new JArray(((JArray)all.SelectToken("data.collection") ?? new JArray()).Where(p => (string)p["objectid"] == objectId));
                return Reply.Json(new JObject { ["data"] = new JObject { ["type"] = "properties", ["collection"] = collection } });
            }

            var bytes = File.ReadAllBytes(file);
            var range = Regex.Match(r.Raw.Headers["Range"] ?? "", @"^bytes=(\d+)-(\d*)$");
            if (range.Success)
            {
                var start = Math.Min(long.Parse(range.Groups[1].Value), bytes.Length);
                var end = range.Groups[2].Value == "" ? bytes.Length - 1 : Math.Min(long.Parse(range.Groups[2].Value), bytes.Length - 1);
                var part = bytes.Skip((int)start).Take((int)Math.Max(0, end - start + 1)).ToArray();
                var reply = Reply.Bytes(part, 206);
                reply.Headers["Content-Range"] = $"bytes {start}-{end}/{bytes.Length}";
                return reply;
            }
            if (bytes.Length > DerivativeLimit && !r.Query.ContainsKey("forceget"))
            {
                var reply = Reply.Error(413, "Derivative too large; fetch it by ranges");
                reply.Headers["x-ads-size"] = bytes.Length.ToString();
                return reply;
            }
            return file.EndsWith(".json") ? new Reply { Body = bytes } : Reply.Bytes(bytes);
        }
    }
}
