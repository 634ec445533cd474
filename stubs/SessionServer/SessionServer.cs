// Stand-in for the session's UGC server, which can't be had: an HttpListener that keeps each project's UGC records
// (the app's BaseProperties: _id, uid, type, parameters, disabled, updateTime) in memory. POST /project/{id}/ugc stores
// a record (stamped with the server's time); GET /project/{id}/ugc?timeout=MS[&afterUpdateTime=ISO] answers the records
// changed after that time, waiting up to the timeout for one, with the time to ask from next. POST
// /project/{id}/resource keeps an uploaded file (a multipart form's first file) and answers its uri and thumbnailUri,
// where GET serves it back.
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

namespace WelmeTor.SessionServer
{
    public class SessionServer : IDisposable
    {
        public readonly string BaseURL;
        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, Dictionary<string, JObject>> _projects = new Dictionary<string, Dictionary<string, JObject>>();
        readonly Dictionary<string, byte[]> _resources = new Dictionary<string, byte[]>();
        DateTime _last = DateTime.MinValue;

        public SessionServer(string address, int port)
        {
            BaseURL = "http://" + address + ":" + port;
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
                    // a thread each: a long poll waits up to its timeout
                    new Thread(() => Handle(context)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch { }
        }

        void Handle(HttpListenerContext context)
        {
            var status = 200;
            string reply;
            try
            {
                var request = context.Request;
                var m = Regex.Match(request.Url.AbsolutePath, "^/project/([^/]+)/ugc$");
                var resource = Regex.Match(request.Url.AbsolutePath, "^/project/[^/]+/resource(/[^/]+)?$");
                if (resource.Success) { Resource(context); return; }
                if (!m.Success) { status = 404; reply = "{\"Error\":\"Not found\"}"; }
                else if (request.HttpMethod == "POST")
                {
                    string body;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                    var record = JObject.Parse(body);
                    lock (_projects)
                    {
                        // each change gets a later time than the last, so that a poll never misses one
                        var now = DateTime.UtcNow;
                        _last = now > _last ? now : _last.AddTicks(10);
                        record["updateTime"] = _last;
                        Records(m.Groups[1].Value)[(string)record["_id"]] = record;
                        Monitor.PulseAll(_projects);
                    }
                    reply = record.ToString(Formatting.None);
                }
                else
                {
                    var after = DateTime.TryParse(request.QueryString["afterUpdateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out var t) ? t.ToUniversalTime() : DateTime.MinValue;
                    var timeout = int.TryParse(request.QueryString["timeout"], out var ms) ? ms : 0;
                    var until = DateTime.UtcNow.AddMilliseconds(timeout);
                    List<JObject> changed;
                    lock (_projects)
                    {
                        while (true)
                        {
                            changed = Records(m.Groups[1].Value).Values.Where(r => (DateTime)r["updateTime"] > after).OrderBy(r => (DateTime)r["updateTime"]).ToList();
                            var left = until - DateTime.UtcNow;
                            if (changed.Count > 0 || left <= TimeSpan.Zero) break;
                            Monitor.Wait(_projects, left);
                        }
                    }
                    var next = changed.Count > 0 ? (DateTime)changed.Last()["updateTime"] : after;
                    reply = new JObject { ["nextUpdateTime"] = next, ["ugcs"] = new JArray(changed) }.ToString(Formatting.None);
                }
            }
            catch (Exception e)
            {
                status = 500;
                reply = JsonConvert.SerializeObject(new { Error = e.Message });
            }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch { }
        }

        void Resource(HttpListenerContext context)
        {
            var request = context.Request;
            byte[] reply;
            if (request.HttpMethod == "POST")
            {
                // multipart/form-data: the first part's content, between its blank line and the next boundary
                var form = new MemoryStream();
                request.InputStream.CopyTo(form);
                var data = form.ToArray();
                var boundary = Encoding.ASCII.GetBytes("\r\n--" + request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1]);
                var start = IndexOf(data, Encoding.ASCII.GetBytes("\r\n\r\n"), 0) + 4;
                var file = data.Skip(start).Take(IndexOf(data, boundary, start) - start).ToArray();
                var fileName = Regex.Match(Encoding.UTF8.GetString(data, 0, start), "filename=\"([^\"]*)\"").Groups[1].Value;
                var uri = request.Url.GetLeftPart(UriPartial.Path) + "/" + Guid.NewGuid().ToString("N") + Path.GetExtension(fileName);
                lock (_resources) _resources[new Uri(uri).AbsolutePath] = file;
                reply = Encoding.UTF8.GetBytes(new JObject { ["uri"] = uri, ["thumbnailUri"] = uri }.ToString(Formatting.None));
                context.Response.ContentType = "application/json";
            }
            else
            {
                lock (_resources) _resources.TryGetValue(request.Url.AbsolutePath, out reply);
                context.Response.StatusCode = reply == null ? 404 : 200;
                reply = reply ?? new byte[0];
                context.Response.ContentType = "application/octet-stream";
            }
            context.Response.ContentLength64 = reply.Length;
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }

        static int IndexOf(byte[] data, byte[] part, int from)
        {
            for (var i = from; i <= data.Length - part.Length; i++)
            {
                var j = 0;
                while (j < part.Length && data[i + j] == part[j]) j++;
                if (j == part.Length) return i;
            }
            return -1;
        }

        Dictionary<string, JObject> Records(string project)
        {
            if (!_projects.TryGetValue(project, out var records)) _projects[project] = records = new Dictionary<string, JObject>();
            return records;
        }
    }
}
