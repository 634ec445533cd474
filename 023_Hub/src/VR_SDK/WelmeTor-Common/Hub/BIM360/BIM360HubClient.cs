/*
 * Wraps a hub backend and the BIM360 model-derivative API in one client. Hub calls go through the
 * inherited Get, while model-derivative calls go through a second HttpClient that carries a bearer
 * token fetched from the hub. Derivative downloads fall back to ranged multi-part requests when
 * the API answers 413, and metadata requests poll until the content stops reporting a status or
 * two minutes pass. Region is read on every derivative call to choose the EU or default route.
 * Issue and viewport writes are enriched with type extensions, a ModelType tag and supplementary
 * data before being handed to the base class.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using WelmeTor.Common.HTTP;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using HttpClient = WelmeTor.Common.HTTP.HttpClient;

namespace WelmeTor.Common.Hub.BIM360
{
    public class BIM360HubClient : HubClient
    {
        /// <summary>
        /// Only two routes exist: EU selects the "/regions/eu" path variants below, and US uses the
        /// unprefixed paths.
        /// </summary>
        public enum Region { US, EU }
        private const string BIM360BaseURL = "https://developer.api.autodesk.com";
        /// <summary>
        /// Separate from the inherited hub client. Its Authorization header holds the current
        /// bearer token and is replaced by GetAccessToken.
        /// </summary>
        protected readonly HttpClient BIM360APIHttpClient = null;

        /// <summary>
        /// Public and mutable, so changing it redirects later manifest, metadata and derivative
        /// calls to the other regional path.
        /// </summary>
        public Region CurrentRegion;
        /// <summary>
        /// Pause between metadata polls while the response still carries a status message.
        /// </summary>
        public const int LOOP_AWAIT_IN_MILLISECONDS = 400;
        /// <summary>
        /// Upper bound, 120000 ms or two minutes, on the polling loop in GetMetadata.
        /// </summary>
        public const int RETRY_TIME_IN_MILLISECONDS = 120000;
        /// <summary>
        /// Chunk size for ranged downloads: 26214400 = 25 × 1024 × 1024 bytes.
        /// </summary>
        public const int BYTE_LIMIT = 26214400;  //25MB

        /// <summary>
        /// Only "EU" and "EMEA" map to EU. Every other string, including null, empty or lower-case
        /// "eu", falls back to US.
        /// </summary>
        public static Region GetRegion(string regionStr)
        {
            if (regionStr == "EU" || regionStr == "EMEA")
                return Region.EU;
            return Region.US;
        }

        public BIM360HubClient(string baseURL, string persistentDataPath, Region region = Region.US, string proxyUrl = null) : base(baseURL, "bim360", persistentDataPath, proxyUrl) 
        {
            // An empty or null proxyUrl leaves webProxy null, so the API client is built without a
            // proxy.
            WebProxy webProxy = null; if (!string.IsNullOrEmpty(proxyUrl)) webProxy = new WebProxy(new Uri(proxyUrl));

            // The base class's ServerURL wins when it is non-null, otherwise the fixed API host is
            // used.
            BIM360APIHttpClient = new HttpClient(ServerURL ?? BIM360BaseURL, webProxy);
            CurrentRegion = region;
            Logger.Log($"[BIM360HubClient] Region: _{CurrentRegion}_");
        }

        #region API Calls
        /// <summary>
        /// Asks the hub for a token and installs it as the API client's default bearer header, so
        /// every later API request carries it. Throws when the hub reports an error, returns no
        /// body or omits the "Token" key, leaving any previous header untouched.
        /// </summary>
        private async UniTask GetAccessToken()
        {
            // Goes through the inherited hub Get, not the API client, so the token comes from the
            // hub server.
            var rawResp = await Get("/oauth/bim360/token");
            var rawContent = await rawResp.Content.ReadAsStringAsync();
            var resp = new HttpClient.Response<Dictionary<string, string>>(rawResp, rawContent);

            if (!string.IsNullOrEmpty(resp.ErrorMessage) || resp.Results == null || !resp.Results.ContainsKey("Token"))
                throw new Exception("BIM360 Token cannot be obtained");

            BIM360APIHttpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue ("Bearer", resp.Results["Token"]);
        }
        
        /// If Unauthorized, Net Http Client oesnt allow resending request by creating new token, might be due to security. 
        /// To have a workaround, this code is used, which gets a new token for every unauthenticated request
        private async UniTask<HttpResponseMessage> BIM360API_Get(string url)
        {
            // The token is fetched lazily on the first API call only. Afterwards the existing
            // header is reused until a 401 arrives.
            if (BIM360APIHttpClient.DefaultRequestHeaders.Authorization == null)
                await GetAccessToken();

            var resp = await BIM360APIHttpClient.Get(url);
            if (resp.StatusCode != HttpStatusCode.Unauthorized) return resp;

            // Reload Token and try again
            await GetAccessToken();
            // Only one refresh-and-retry is made. The second response is returned whatever its
            // status, so a second 401 reaches the caller.
            return await BIM360APIHttpClient.Get(url);
        }

        /// <summary>
        /// Sends request to BIM360 API for manifest
        /// If error occurs, status code is not successful and Results is undefined
        /// </summary>
        /// <param name="urn"></param>
        /// <returns>The Manifest</returns>
        public async UniTask<HttpClient.Response<DerivativeManifest>> GetManifest(string urn)
        {
            // Manifest route for the default region. Callers check the wrapped response's status
            // code rather than catching errors.
            var url = $"/modelderivative/v2/designdata/{urn}/manifest";

            if (CurrentRegion == Region.EU) url = $"/modelderivative/v2/regions/eu/designdata/{urn}/manifest"; //API updated for EU

            var resp = await BIM360API_Get(url);
            var rawContent = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<DerivativeManifest>(resp, rawContent);
        }

        /// <summary>
        /// Sends request to BIM360 API for metadata
        /// If error occurs, status code is not successful and Results is undefined
        /// </summary>
        /// <param name="urn"></param>
        /// <param name="svfNodeGuid"></param>
        /// <returns>The Metadata</returns>
        public async UniTask<HttpClient.Response<JObject>> GetMetadata(string urn, string svfNodeGuid, string additional = "", HttpClient.Query query = null)
        {
            // The caller's Query object is mutated, so a reused query loses its forceget entry
            // after this call.
            if (query == null) query = new HttpClient.Query();
            // forceget is stripped here because only the multi-part download adds it, as "true".
            query.Remove("forceget");
            var queryString = "?" + query.ToQueryString();
            HttpClient.Response<JObject> response; 
            // Example: region EU, urn "X", guid "G" gives
            // "/modelderivative/v2/regions/eu/designdata/X/metadata/G".
            var regionString = CurrentRegion == Region.EU ? "/regions/eu" : ""; //EU uses different API in BIM360
            var url = $"/modelderivative/v2{regionString}/designdata/{urn}/metadata/{svfNodeGuid}{additional}";
            Logger.Log($"[GetMetadata] URL: {url}");

            // Deadline fixed once before the loop. Each request's own duration counts against the
            // two minutes.
            var timeToWaitUntil = DateTime.Now.AddMilliseconds(RETRY_TIME_IN_MILLISECONDS);
            while (timeToWaitUntil > DateTime.Now)
            {
                var resp = await BIM360API_Get(url + queryString);
                var rawContent = "";

                // Special process
                if (resp.StatusCode == HttpStatusCode.RequestEntityTooLarge)
                {
                    Logger.Log("[GetMetadata] Getting data by parts");
                    var buffer = await GetBIM360APIByParts(url, resp.Headers);
                    if (buffer == null)
                        return new HttpClient.Response<JObject>(resp, "{\"Error\":\"Unable to get data by parts\"}");
                    rawContent = Encoding.UTF8.GetString(buffer);
                    // A synthetic 200 response replaces the 413 so callers see success with the
                    // reassembled UTF-8 body.
                    resp = new HttpResponseMessage(HttpStatusCode.OK);

                    return new HttpClient.Response<JObject>(resp, rawContent);
                }

                // Any other non-success status ends polling at once with a fixed error JSON body
                // and the real status.
                if (resp.IsSuccessStatusCode)
                    rawContent = await resp.Content.ReadAsStringAsync();
                else
                    return new HttpClient.Response<JObject>(resp, "{\"Error\":\"Unexpected status code encountered.\"}");

                try
                {
                    // The body is read as a status message only to look at its Result field. A
                    // non-empty Result is treated as not ready: wait 400 ms and poll again. An
                    // empty or missing Result means the body is the real data and it is returned.
                    var make_readable_preview = new HttpClient.Response<BIM360StatusMessage>(resp, rawContent);
                    if (make_readable_preview.Results != null && !string.IsNullOrEmpty(make_readable_preview.Results.Result))
                        await UniTask.Delay(LOOP_AWAIT_IN_MILLISECONDS);
                    else
                        return new HttpClient.Response<JObject>(resp, rawContent);
                }
                catch (Exception e)
                {
                    // A parse failure is logged and the loop continues immediately, without the
                    // 400 ms delay.
                    Logger.LogError($"[GetMetadata] Error: {e}");
                }
            }

            // Reached only when the deadline passes. The response message is null, so callers must
            // not rely on a status code here.
            response = new HttpClient.Response<JObject>(null, "{\"Error\":\"Error: Unable to get data\"}");
            return response;
        }

        /// <summary>
        /// Reuses the metadata polling path with "/properties" appended. Any objectid already in
        /// the query is replaced, and it is dropped entirely when objectID is null.
        /// </summary>
        public async UniTask<HttpClient.Response<JObject>> GetProperties(string urn, string svfNodeGuid, int? objectID = null, HttpClient.Query query = null)
        {
            var additional = $"/properties";
            if (query == null) query = new HttpClient.Query();
            query.Remove("objectid");
            if (objectID != null) query.Add("objectid", objectID.ToString());
            return await GetMetadata(urn, svfNodeGuid, additional, query);
        }
        /// <summary>
        /// Function determines if the file is too large, and consequently decides if the file needs to be downloaded in parts or not
        /// Reference to code: https://github.com/Autodesk-Forge/forge-unity-explorer/blob/7fe375e19dd53f5b9f4fa05171f87f8fea6c9e0b/Assets/Script/BIM360/UtilityBIM360.cs#L57
        /// </summary>
        public async UniTask<byte[]> GetDerivative(string urn, string derivativeUrn)
        {
            // derivativeUrn is inserted as given. GetSvfReader escapes it before calling.
            var url = $"/modelderivative/v2/designdata/{urn}/manifest/{derivativeUrn}";
            if (CurrentRegion == Region.EU) url = $"/modelderivative/v2/regions/eu/designdata/{urn}/manifest/{derivativeUrn}"; //EU uses different API in BIM360

            var resp = await BIM360API_Get(url);
            // Returns the whole body on success, the reassembled parts on 413, and null for any
            // other status or a failed parts download.
            if (resp.IsSuccessStatusCode)
            {
                var rawContent = await resp.Content.ReadAsByteArrayAsync();
                return rawContent;
            }
            else if (resp.StatusCode == HttpStatusCode.RequestEntityTooLarge)
            {
                // Indication that the file is too big
                Logger.Log("[GetDerivative] Getting data by parts");
                return await GetBIM360APIByParts(url, resp.Headers);
            }
            return null;
        }

        /// <summary>
        /// This code checks the length of the content, then separates requests into managable chunks
        /// It does this by using "Range" under HTTP Headers, which can be used to fetch a portion of data
        /// Reference to code: https://github.com/Autodesk-Forge/forge-unity-explorer/blob/a560c071616c41cce49b1e8d6f3b0e1f9c10cde8/Assets/Script/Download/DownloadService.cs#L150
        /// </summary>
        private async UniTask<byte[]> GetBIM360APIByParts(string url, System.Net.Http.Headers.HttpResponseHeaders respHeaders, HttpClient.Query query = null)
        {
            // Requests built below use BaseURL + url directly and go through Send, not
            // BIM360API_Get, so a 401 on any part is not retried with a fresh token.
            Logger.Log("[GetBIM360APIByParts] URL: " + BIM360APIHttpClient.BaseURL + url);

            // At least one of the two size-bearing headers must be present, otherwise there is no
            // way to plan ranges.
            if ((respHeaders.Contains("x-ads-troubleshooting") == false) && (respHeaders.Contains("x-ads-size") == false))
            {
                // FAIL-SAFETY: No headers
                Logger.LogWarning("[GetBIM360APIByParts] Expected Headers not detected. Returning null.");
                return null;
            }

            var length = 0;
            try
            {
                string strLength = "";
                // x-ads-size is preferred. Otherwise the size is the text between the first "("
                // and ")" of the troubleshooting header, e.g. "... (123456) ..." gives "123456". A
                // header without parentheses throws IndexOutOfRange and lands in the catch.
                if (respHeaders.Contains("x-ads-size"))
                    strLength = respHeaders.GetValues("x-ads-size").ToList()[0];
                else
                    strLength = respHeaders.GetValues("x-ads-troubleshooting").ToList()[0].Split('(', ')')[1];
                // A non-numeric value leaves length at 0, which still yields one open-ended range
                // request for the whole body.
                int.TryParse(strLength, out length);
            }
            catch (Exception e)
            {
                Logger.LogError($"[GetBIM360APIByParts] Cannot fetch length of file. {e}");
                return null;
            }

            if (query == null) query = new HttpClient.Query();
            // Remove before Add guarantees exactly one forceget=true entry.
            query.Remove("forceget");
            query.Add("forceget", "true");
            var queryString = "?" + query.ToQueryString();

            Logger.Log($"[GetBIM360APIByParts] Length of file = {length}.");
            // Example: length 60000000 gives 60000000 / 26214400 = 2, so 3 parts. An exact
            // multiple such as 26214400 still gives 2 parts, the last starting at the end of the
            // data.
            int loopTimes = length / BYTE_LIMIT + 1;

            List<byte[]> buffer = new List<byte[]>();
            // Placeholders keep one slot per part so each download is stored at its own index.
            // Each slot is overwritten below.
            buffer.AddRange(Enumerable.Repeat(new byte[0], loopTimes));

            for (int i = 0; i < loopTimes; i++)
            {
                int current = i;
                var start = $"{BYTE_LIMIT * current}";
                // Every part but the last has an inclusive end, start + 26214399. The last range
                // is open-ended ("bytes=52428800-") so it reads to the real end even if the
                // reported size was short.
                var end = (current != loopTimes - 1) ? (BYTE_LIMIT * (current + 1) - 1).ToString() : "";

                // Create request per range
                var request = new HttpRequestMessage(HttpMethod.Get, BIM360APIHttpClient.BaseURL + url + queryString);
                request.Headers.Add("Range", "bytes=" + start + "-" + end);

                Logger.Log($"[GetBIM360APIByParts] Awaiting Part [{current + 1}/{loopTimes}]");
                var resp = await BIM360APIHttpClient.Send(request);
                // Any failed part aborts the whole download and discards the parts already
                // fetched.
                if (!resp.IsSuccessStatusCode) 
                {
                Logger.LogWarning($"[GetBIM360APIByParts] Failed. Response code is {resp.StatusCode}. Response text is " +
                                    $"[{await resp.Content.ReadAsStringAsync()}]" );
                    return null;
                }

                var rawContent = await resp.Content.ReadAsByteArrayAsync();
                buffer[current] = rawContent;
                Logger.Log($"[GetBIM360APIByParts] Added to buffer [{current + 1}/{loopTimes}]");
            }

            Logger.Log("[GetBIM360APIByParts] Download done");

            // Parts are joined in index order. The total is the sum of received lengths, not the
            // reported length.
            byte[] resultBuffer = new byte[buffer.Sum(b => b.Length)];
            int offset = 0;
            foreach (byte[] b in buffer)
            {
                Buffer.BlockCopy(b, 0, resultBuffer, offset, b.Length);
                offset += b.Length;
            }
            return resultBuffer;
        }
        #endregion //API Calls
        #region DerivativeAPIWrappers
        /// <summary>
        /// Gets List of Svf Nodes 
        /// </summary>
        public async UniTask<List<DerivativeChild>> GetSvfNodes(string urn)
        {
            // Any status other than exactly 200 yields an empty list instead of an exception.
            var manifestResp = await GetManifest(urn);

            if (manifestResp.StatusCode != HttpStatusCode.OK)
                return new List<DerivativeChild>();

            var manifest = manifestResp.Results;
            return manifest.FindSvfNodes();
        }

        public async UniTask<SvfReader> GetSvfReader(string urn, string svfNodeUrn, string svfNodeGuid = null)
        {
            // The node URN is escaped for the path, but the unescaped URN is used for the base
            // path below. A failed download passes null data on to the reader.
            var data = await GetDerivative(urn, Uri.EscapeUriString(svfNodeUrn));
            return new SvfReader(
                urn,
                svfNodeUrn.Substring(0, svfNodeUrn.LastIndexOf("/", StringComparison.Ordinal)),
                data,
                this,
                svfNodeGuid
            );
        }
        #endregion //DerivativeAPIWrappers

        public async UniTask<SvfScene> GetSvfScene(string urn, string svfNodeUrn, IProgress<(float progress, string info)> progress = null, string svfNodeGuid = null, string modelName = null)
        {
            progress?.Report((0, "Downloading file"));
            var svfReader = await GetSvfReader(urn, svfNodeUrn, svfNodeGuid);
            progress?.Report((0.1f, "Downloading model resources"));
            // Reader progress p in 0..1 is mapped onto 0.1 + 0.9p, e.g. 0.5 reports 0.55 and 1
            // reports 1.0, after the 0 and 0.1 steps above.
            return await svfReader.Read(Progress.Create<float>((data) => progress?.Report((data * 90 / 100 + 0.1f, "Downloading model resources")))
            , modelName);
        }

        public async UniTask<HttpClient.Response<BIM360Project>> GetBIM360Project(string accountName, string projectID, HttpClient.Query query = null)
        {
            // With no query, no "?" is appended at all.
            string queryString = query == null? "": "?" + query.ToQueryString();
            var resp = await Get($"/hubs/{Backend}/organizations/{accountName}/projects/{projectID}{queryString}");
            var rawContent = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<BIM360Project>(resp, rawContent);
        }
        public async UniTask<Folder> GetRootFolderContents(string accountName, string projectID)
        {
            var query = new HttpClient.Query();
            query.Add("getRoot", "true");
            var rootExtension = await GetBIM360Project(accountName, projectID,query);
            // The root folder is built from the project's Extensions block returned for
            // getRoot=true.
            return new Folder(rootExtension.Results.Extensions);
        }
        public async UniTask<Folder> GetFolderContents(string accountName, string projectID, string folderID)
        {
            // Get root if folder is not provided
            if (String.IsNullOrEmpty(folderID)) return await GetRootFolderContents(accountName, projectID);

            var query = new HttpClient.Query();
            query.Add("folderID", folderID);
            var resp = await GetBIM360Project(accountName, projectID, query);
            var folder = new Folder(resp.Results.Extensions);
            // Returns null when the backend returns a folder other than the one requested.
            return (folder.ID == folderID? folder: null);
        }
        public async UniTask<BIM360Object> GetItem(string accountName, string projectID, string itemID)
        {
            var query = new HttpClient.Query();
            query.Add("itemID", itemID);
            var resp = await GetBIM360Project(accountName, projectID, query);
            // Only the first item in the project's Extensions.Items is checked, and null is
            // returned if its ID differs from itemID.
            var item = resp.Results.Extensions.Items[0];
            return (item.ID == itemID? item: null);
        }

        public override async UniTask<HttpClient.Response<Issue>> CreateIssue(string accountName, string projectID, Issue issue, HttpClient.Query query = null)
        {
            // Enforce Issue Type Extensions
            var issueTypeMap = await GetIssueTypeMap(accountName, projectID);
            // Every extension of the matching issue type, except CustomAttributes, overwrites the
            // issue's own value under the same key. Issue types missing from the map are sent
            // unchanged.
            if (issueTypeMap.ContainsKey(issue.Type)){
                foreach( var KVP in issueTypeMap[issue.Type].Extensions)
                    if (KVP.Key != "CustomAttributes")
                        issue.Extensions[KVP.Key] = KVP.Value;
            }
            // Enforce ModelType:BIM360
            if (issue.Extensions != null && issue.Extensions["ModelType"] == null) issue.Extensions["ModelType"] = new JValue("BIM360");

            return await base.CreateIssue(accountName, projectID, issue, query);
        }
        public override async UniTask<HttpClient.Response<Issue>> EditIssue(string accountName, string projectID, Issue issue, HttpClient.Query query = null)
        {
            // Enforce Issue Type Extensions
            var issueTypeMap = await GetIssueTypeMap(accountName, projectID);
            // Same enrichment as CreateIssue, so edits also restore type-defined extensions over
            // any the caller changed.
            if (issueTypeMap.ContainsKey(issue.Type)){
                foreach( var KVP in issueTypeMap[issue.Type].Extensions)
                    if (KVP.Key != "CustomAttributes")
                        issue.Extensions[KVP.Key] = KVP.Value;
            }
            // Enforce ModelType:BIM360
            if (issue.Extensions != null && issue.Extensions["ModelType"] == null) issue.Extensions["ModelType"] = new JValue("BIM360");

            return await base.EditIssue(accountName, projectID, issue, query);
        }
        public virtual async UniTask<HttpClient.Response<List<CustomAttributeDefinitions>>> GetProjectCustomAttributeDefinitions(string accountName, string projectID, HttpClient.Query query = null)
        {
            // Supplementary data is merged into the query by the base class helper, and a "?" is
            // always appended even when it ends up empty.
            var newQuery = AddSupplementaryData(query);

            var queryString = "?" + newQuery.ToQueryString();
            var resp = await Get($"/hubs/{Backend}/organizations/{accountName}/projects/{projectID}/info/customAttributeDefinitions{queryString}");
            var rawContent = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<List<CustomAttributeDefinitions>>(resp, rawContent);
        }
        public virtual async UniTask<HttpClient.Response<List<RootCause>>> GetProjectRootCauses(string accountName, string projectID, HttpClient.Query query = null)
        {
            // Same query handling as the custom-attribute call, against the rootCauses route.
            var newQuery = AddSupplementaryData(query);

            var queryString = "?" + newQuery.ToQueryString();
            var resp = await Get($"/hubs/{Backend}/organizations/{accountName}/projects/{projectID}/info/rootCauses{queryString}");
            var rawContent = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<List<RootCause>>(resp, rawContent);
        }

        public override async UniTask<HttpClient.Response<Viewport>> CreateIssueViewport(string accountName, string projectID, string issueID, Viewport viewport, HttpClient.Query query = null)
        {
            // Enforce ModelType:BIM360
            if (viewport.Extensions != null && viewport.Extensions["ModelType"] == null) viewport.Extensions["ModelType"] = new JValue("BIM360");
            var newQuery = AddSupplementaryData(query);
            return await base.CreateIssueViewport(accountName, projectID, issueID, viewport, newQuery);
        }

        #region Extensions
        /// <summary>
        /// Typed views over the inherited SupplementaryData store. Each getter and setter reads or
        /// writes one fixed key, so setting a property changes that store for every later call that
        /// reads it.
        /// </summary>
        public string SupplementaryData_ContainerID 
        { 
            get { return SupplementaryData["containerID"]; }
            set { SupplementaryData["containerID"] = value; }
        }
        public string SupplementaryData_ItemID 
        { 
            get { return SupplementaryData["itemID"]; }
            set { SupplementaryData["itemID"] = value; }
        }
        public string SupplementaryData_FolderID 
        { 
            get { return SupplementaryData["folderID"]; }
            set { SupplementaryData["folderID"] = value; }
        }
        public string SupplementaryData_Measurement 
        { 
            get { return SupplementaryData["measurement"]; }
            set { SupplementaryData["measurement"] = value; }
        }
        public string SupplementaryData_TransformMatrix 
        { 
            get { return SupplementaryData["transformMatrix"]; }
            set { SupplementaryData["transformMatrix"] = value; }
        }
        public string SupplementaryData_InverseMatrix 
        { 
            get { return SupplementaryData["inverseMatrix"]; }
            set { SupplementaryData["inverseMatrix"] = value; }
        }
        public string SupplementaryData_ModelType 
        { 
            get { return SupplementaryData["modelType"]; }
            set { SupplementaryData["modelType"] = value; }
        }
        public string SupplementaryData_CenterOffset 
        { 
            get { return SupplementaryData["centerOffset"]; }
            set { SupplementaryData["centerOffset"] = value; }
        }
        #endregion //SupplementaryData Wrappers
        /// <summary>
        /// Used only by GetMetadata to peek at the Result field of a polled response.
        /// </summary>
        private class BIM360StatusMessage
        {
            public string Result;
        }
    }
}
