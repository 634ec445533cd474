/*
 * HTTP client for debug use that can send relative requests to local servers instead of the base
 * URL, depending on two HubGlobal debug flags. Both constructors log the base URL and both flags.
 * GET responses have their body logged, and every other verb goes straight to the base client.
 */
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using WelmeTor.Common;
using WelmeTor.Common.HTTP;
using WelmeTor.UnityApp;

namespace WelmeTor.UnityApp
{
    using Logger = WelmeTor.Common.Logger;

    public class DebugHttpClient : WelmeTor.Common.HTTP.HttpClient
    {
        /// <summary>
        /// No proxy is used; the cast selects the WebProxy overload of the base constructor.
        /// </summary>
        public DebugHttpClient(string baseURL) : base(baseURL, (WebProxy)null)
        {
            Logger.Log("[DebugHttpClient] Debug Mode. BaseURL: " + baseURL);
            Logger.Log(string.Format("[DebugHttpClient] Debug_LocalHostHubs: {0}. URL: {1}", HubGlobal.Debug_IsLocalHostHubs, "http://localhost:8081"));
            Logger.Log(string.Format("[DebugHttpClient] Debug_LocalHostOAuth: {0}. URL: {1}", HubGlobal.Debug_IsLocalHostOAuth, "http://localhost:8080"));
        }

        public DebugHttpClient(string baseURL, HttpMessageHandler handler) : base(baseURL, handler)
        {
            Logger.Log("[DebugHttpClient] Debug Mode. BaseURL: " + baseURL);
            Logger.Log(string.Format("[DebugHttpClient] Debug_LocalHostHubs: {0}. URL: {1}", HubGlobal.Debug_IsLocalHostHubs, "http://localhost:8081"));
            Logger.Log(string.Format("[DebugHttpClient] Debug_LocalHostOAuth: {0}. URL: {1}", HubGlobal.Debug_IsLocalHostOAuth, "http://localhost:8080"));
        }

        /// <summary>
        /// Absolute http or https URLs pass through unchanged. Paths that start with /hubs go to
        /// the local hubs server when that flag is on, and any other path goes to the local OAuth
        /// server when its flag is on; in every other case BaseURL is prefixed. Example: with only
        /// the OAuth flag on, "/hubs/x" matches neither local branch and becomes BaseURL +
        /// "/hubs/x".
        /// </summary>
        protected override string GetAbsURL(string url)
        {
            if (url.StartsWith("http://") || url.StartsWith("https://"))
                return url;
            if (HubGlobal.Debug_IsLocalHostHubs && url.StartsWith("/hubs"))
                url = "http://localhost:8081" + url;
            else if (HubGlobal.Debug_IsLocalHostOAuth && !url.StartsWith("/hubs"))
                url = "http://localhost:8080" + url;
            else
                url = BaseURL + url;
            return url;
        }

        public override async UniTask<HttpResponseMessage> Get(string url)
        {
            // The logged URL is BaseURL plus the path as given, not the address that GetAbsURL
            // routes to.
            Logger.Log("[Get] URL: " + BaseURL + url);
            var resp = await base.Get(url);
            // The whole response body is read as a string for the log before the response is
            // returned to the caller.
            Logger.Log("[Response] " + await resp.Content.ReadAsStringAsync());
            return resp;
        }

        public override async UniTask<HttpResponseMessage> Post(string url, object body)
        {
            return await base.Post(url, body);
        }

        public override async UniTask<HttpResponseMessage> Patch(string url, object body)
        {
            return await base.Patch(url, body);
        }

        public override async UniTask<HttpResponseMessage> Delete(string url)
        {
            return await base.Delete(url);
        }

        public override async UniTask<HttpResponseMessage> Send(HttpRequestMessage req)
        {
            return await base.Send(req);
        }

        public override async UniTask<HttpResponseMessage> Send(HttpMethod method, string url, byte[] rawData, Dictionary<string, string> requestHeaders = null, Dictionary<string, string> contentHeaders = null)
        {
            return await base.Send(method, url, rawData, requestHeaders, contentHeaders);
        }
    }
}
