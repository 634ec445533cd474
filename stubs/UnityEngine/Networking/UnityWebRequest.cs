// Stand-in for UnityEngine.Networking.UnityWebRequest: a real HTTP request (HttpWebRequest) run on its own thread, as the
// engine runs it off the managed thread pool (a host's server in the same process answers from that pool);
// the AsyncOperation that SendWebRequest returns is done when the answer is in.
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        private byte[] m_Body;
        private string m_ContentType;

        /// <summary>
        /// Always attaches a buffer download handler; Unity's constructor attaches none, only Get,
        /// Post and the like do.
        /// </summary>
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; downloadHandler = new DownloadHandlerBuffer(); }

        public string url { get; set; }
        public string method { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public ulong downloadedBytes => (ulong)downloadHandler.m_Data.Length;

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private readonly Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();
        public Dictionary<string, string> GetResponseHeaders() => m_ResponseHeaders;
        public string GetResponseHeader(string name) => m_ResponseHeaders.TryGetValue(name, out var v) ? v : null;

        public static string EscapeURL(string s) => Uri.EscapeDataString(s);

        /// <summary>The requests that got an answer (or failed), in order: what a host shows of the network.</summary>
        public static readonly List<UnityWebRequest> Answered = new List<UnityWebRequest>();

        /// <summary>The requests sent and not yet answered (kept under the lock of <see cref="Answered"/>).</summary>
        public static readonly HashSet<UnityWebRequest> Pending = new HashSet<UnityWebRequest>();

        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public static UnityWebRequest Get(string url) => new UnityWebRequest(url, "GET");

        public static UnityWebRequest Post(string url, WWWForm formData) =>
            new UnityWebRequest(url, "POST") { m_Body = formData.data, m_ContentType = "application/x-www-form-urlencoded" };

        public static UnityWebRequest Post(string url, string postData) =>
            new UnityWebRequest(url, "POST") { m_Body = System.Text.Encoding.UTF8.GetBytes(postData), m_ContentType = "application/x-www-form-urlencoded" };

        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;

        /// <summary>
        /// Sending the same request twice starts a second request here; Unity throws
        /// InvalidOperationException.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation(this) { isDone = false };
            lock (Answered) Pending.Add(this);
            new Thread(() => { Send(); operation.Complete(); }) { IsBackground = true }.Start();
            return operation;
        }

        private void Send()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                if (timeout > 0) request.Timeout = timeout * 1000;
                foreach (var header in m_Headers) request.Headers[header.Key] = header.Value;
                if (m_Body == null && uploadHandler != null) { m_Body = uploadHandler.data; m_ContentType = uploadHandler.contentType; }
                if (m_Body != null)
                {
                    request.ContentType = m_ContentType;
                    using (var body = request.GetRequestStream()) body.Write(m_Body, 0, m_Body.Length);
                }
                using (var response = (HttpWebResponse)request.GetResponse()) Read(response);
                result = Result.Success;
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                using (response) Read(response);
                error = "HTTP/1.1 " + responseCode + " " + response.StatusDescription;
                result = Result.ProtocolError;
            }
            catch (Exception e)
            {
                error = e.Message;
                result = Result.ConnectionError;
            }
            lock (Answered) { Answered.Add(this); Pending.Remove(this); }
            isDone = true;
        }

        private void Read(HttpWebResponse response)
        {
            responseCode = (long)response.StatusCode;
            foreach (string key in response.Headers.AllKeys) m_ResponseHeaders[key] = response.Headers[key];
            using (var stream = response.GetResponseStream())
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                downloadHandler.m_Data = memory.ToArray();
            }
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose frees the request and, by default, its handlers.
        /// </summary>
        public void Dispose() { }
    }
}
