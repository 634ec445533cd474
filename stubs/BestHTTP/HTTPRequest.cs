// Stand-in for BestHTTP's HTTPRequest: sends the request with HttpWebRequest on a worker thread (raw data, or a
// multipart form of binary fields) and calls the callback with the response on the engine stand-in's main thread;
// a request that reaches no server gets a null response, as BestHTTP gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPRequest
    {
        private readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        private readonly List<Tuple<string, byte[], string>> m_Fields = new List<Tuple<string, byte[], string>>();
        public Uri Uri { get; }
        public HTTPMethods MethodType { get; set; } = HTTPMethods.Get;
        public byte[] RawData { get; set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }

        public HTTPRequest(Uri uri) { Uri = uri; }
        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) { Uri = uri; Callback = callback; }

        public void AddHeader(string name, string value) => m_Headers[name] = value;

        public void AddBinaryData(string fieldName, byte[] content, string fileName) => m_Fields.Add(Tuple.Create(fieldName, content, fileName));

        public HTTPRequest Send()
        {
            var context = SynchronizationContext.Current;
            Task.Run(() =>
            {
                Response = Run();
                if (context != null) context.Post(_ => Callback?.Invoke(this, Response), null);
                else Callback?.Invoke(this, Response);
            });
            return this;
        }

        private HTTPResponse Run()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(Uri);
                request.Method = MethodType.ToString().ToUpperInvariant();
                // BestHTTP keeps up to 6 connections to a server (a long poll holds one), not the framework's 2
                request.ServicePoint.ConnectionLimit = Math.Max(request.ServicePoint.ConnectionLimit, 6);
                if (HTTPManager.Proxy != null) request.Proxy = new WebProxy(HTTPManager.Proxy.Address);
                var body = RawData;
                foreach (var header in m_Headers)
                {
                    if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) request.ContentType = header.Value;
                    else request.Headers[header.Key] = header.Value;
                }
                if (m_Fields.Count > 0)
                {
                    var boundary = "----BestHTTP" + Guid.NewGuid().ToString("N");
                    request.ContentType = "multipart/form-data; boundary=" + boundary;
                    var form = new MemoryStream();
                    foreach (var field in m_Fields)
                    {
                        var head = Encoding.UTF8.GetBytes($"--{boundary}\r\nContent-Disposition: form-data; name=\"{field.Item1}\"; filename=\"{field.Item3}\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                        form.Write(head, 0, head.Length);
                        form.Write(field.Item2, 0, field.Item2.Length);
                        form.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
                    }
                    var tail = Encoding.UTF8.GetBytes($"--{boundary}--\r\n");
                    form.Write(tail, 0, tail.Length);
                    body = form.ToArray();
                }
                if (body != null && MethodType != HTTPMethods.Get)
                {
                    request.ContentLength = body.Length;
                    using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
                }
                HttpWebResponse response;
                try { response = (HttpWebResponse)request.GetResponse(); }
                catch (WebException e) when (e.Response is HttpWebResponse errorResponse) { response = errorResponse; }
                using (response)
                using (var stream = response.GetResponseStream())
                {
                    var data = new MemoryStream();
                    stream.CopyTo(data);
                    return new HTTPResponse { StatusCode = (int)response.StatusCode, Message = response.StatusDescription, Data = data.ToArray() };
                }
            }
            catch (Exception e)
            {
                Exception = e;
                return null;
            }
        }
    }
}
