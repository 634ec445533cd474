/*
 * Abstract client for a hub REST service that signs in, holds a bearer token and a refresh token,
 * and wraps each endpoint's reply in HttpClient.Response<T>. SetTokens is the shared entry point
 * for credentials: it updates the token fields and the Authorization header, and raises a flag
 * that a background thread polls every three seconds to write the pair to auth.json. Endpoint
 * methods build paths under /hubs/{Backend}/organizations/... and send them through the Get, Post,
 * Patch, Delete and Send wrappers, which call Refresh once on a 401 and repeat the request.
 * Issue-tracker calls also merge SupplementaryData into their query. Issue types and statuses are
 * cached for the most recent account and project pair.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelmeTor.Common.HTTP;
using HttpClient = WelmeTor.Common.HTTP.HttpClient;

namespace WelmeTor.Common.Hub
{
    /// <summary>
    /// Hub client used to provide functionality against the hub REST API.
    /// </summary>
    public abstract class HubClient
    {
        protected const string HubServerProd = "https://api.hub.example/v1";
        protected const string HubServerStaging = "https://staging-api.hub.example/v1";

        /// <summary>
        /// Used as the hub segment of every /hubs/... path and as the provider segment of the OAuth
        /// redirect URL.
        /// </summary>
        public readonly string Backend;
        /// <summary>
        /// Passed to the underlying HttpClient, so relative paths such as /auth/login resolve
        /// against it; also the prefix of the OAuth redirect URL.
        /// </summary>
        public readonly string BaseURL;
        /// <summary>
        /// The Authorization header on this client is set only by SetTokens in this class.
        /// </summary>
        protected HttpClient HttpClient;
        /// <summary>
        /// The constructor creates this directory if it is absent; auth.json lives directly inside
        /// it.
        /// </summary>
        public readonly string PersistentDataPath;
        /// <summary>
        /// Only the path is computed here; this class does not create the directory.
        /// </summary>
        public readonly string SceneCachesDataPath;
        /// <summary>
        /// Assigning this field directly skips the header update and the file write that SetTokens
        /// performs.
        /// </summary>
        public string RefreshToken;
        /// <summary>
        /// Sent as the Bearer value once SetTokens has run; tokens loaded from auth.json in the
        /// constructor go into this field only.
        /// </summary>
        public string Token;
        /// <summary>
        /// Raised by SetTokens and cleared by the background saver thread once the file has been
        /// written.
        /// </summary>
        ConcurrentValue<bool> _saveTokenFlag;
        /// <summary>
        /// Locked around both the read in the constructor and every write, so the file is never
        /// read and written at the same time.
        /// </summary>
        private readonly FileInfo _authJson;

        /// <summary>
        /// Checks only that both strings are non-empty, not whether the token has expired; after
        /// Logout both are empty, so this returns false.
        /// </summary>
        public bool IsLoggedIn() {
            if (string.IsNullOrEmpty(this.Token) || string.IsNullOrEmpty(this.RefreshToken)) {
                return false;
            }

            return true;
        }

        public async UniTask<HttpClient.Response<Dictionary<string, string>>> Login(string username, string password) {
            // Calls the raw HttpClient instead of the retrying Post wrapper, so a 401 here is
            // returned as is and does not trigger a refresh.
            HttpResponseMessage rawResp = await this.HttpClient.Post("/auth/login", new Dictionary<string, string>
            {
                { "Credential", username },
                { "Password", password },
            });

            string rawJson = await rawResp.Content.ReadAsStringAsync();
            HttpClient.Response<Dictionary<string, string>> resp =
                new HttpClient.Response<Dictionary<string, string>>(rawResp, rawJson);

            // On an error the tokens are left untouched and the caller reads ErrorMessage from the
            // returned response.
            if (!string.IsNullOrEmpty(resp.ErrorMessage))
                return resp;

            // A successful reply must contain both the "Token" and "RefreshToken" keys; a missing
            // key makes the dictionary indexer throw.
            this.SetTokens(resp.Results["Token"], resp.Results["RefreshToken"]);
            return resp;
        }

        public async UniTask<HttpClient.Response<Dictionary<string, string>>> GetTokenExchangeTokens(string guid,
            string secret) {
            // An absolute URL, so this request does not go through BaseURL; guid and secret are
            // inserted into the query string as given.
            HttpResponseMessage rawResp = await HttpClient.Get($"https://tokenexchange.hub.example?guid={guid}&secret={secret}");

            string rawJson = await rawResp.Content.ReadAsStringAsync();
            HttpClient.Response<Dictionary<string, string>> resp =
                new HttpClient.Response<Dictionary<string, string>>(rawResp, rawJson);

            if (!string.IsNullOrEmpty(resp.ErrorMessage))
                return resp;

            // This endpoint's keys are lower camel case ("token", "refreshToken"), unlike the
            // capitalised keys read after login and refresh.
            this.SetTokens(resp.Results["token"], resp.Results["refreshToken"]);
            return resp;
        }

        public virtual async UniTask Logout() {
            // GetRefreshTokenID returns null when the refresh token cannot be parsed, and then
            // null is sent as the ID.
            await this.HttpClient.Post("/auth/logout", new Dictionary<string, string>
            {
                { "RefreshTokenID", this.GetRefreshTokenID() }
            });
            
            // Tokens are cleared whatever the server answered; if the Post throws, this line is
            // not reached and the tokens stay.
            this.SetTokens("", "");
        }

        /// <summary>
        /// The wrappers call this method on a 401. It posts through the raw HttpClient, so a 401
        /// from the refresh endpoint does not recurse into another refresh.
        /// </summary>
        public async UniTask<HttpClient.Response<Dictionary<string, string>>> Refresh() {
            HttpResponseMessage rawResp = await this.HttpClient.Post("/auth/refresh", new Dictionary<string, string>
            {
                { "RefreshToken", this.RefreshToken }
            });

            string rawJson = await rawResp.Content.ReadAsStringAsync();
            HttpClient.Response<Dictionary<string, string>> resp =
                new HttpClient.Response<Dictionary<string, string>>(rawResp, rawJson);

            if (!string.IsNullOrEmpty(resp.ErrorMessage))
                return resp;

            // Stores the new pair, which also updates the header used when the wrapper retries.
            this.SetTokens(resp.Results["Token"], resp.Results["RefreshToken"]);
            return resp;
        }

        public virtual string GetOAuthRedirectURL(string method, string target) {
            // The whole path and query are escaped into one value, so ?, & and = do not split the
            // outer query. Example: method "google", target "app" gives
            // %2Flogin%2Fapp%3Fmethod%3Dgoogle%26target%3Dapp, appended as redirectPath.
            string path = Uri.EscapeDataString($"/login/app?method={method}&target={target}");
            return $"{this.BaseURL}/oauth/{this.Backend}?redirectPath={path}";
        }

        public virtual async UniTask<HttpClient.Response<List<Organization>>>
            GetOrganizations(HttpClient.Query query = null) {
            // A null query adds nothing to the path. Otherwise "?" plus the query string is
            // appended; these non-issue endpoints do not merge SupplementaryData.
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp = await this.Get($"/hubs/{this.Backend}/organizations{queryStr}");
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<List<Organization>>(resp, json);
        }
        
        public virtual async UniTask<HttpClient.Response<User>>
            GetUser() {
            // Goes through the retrying Get, so an expired token is refreshed once before the
            // result is parsed.
            HttpResponseMessage resp = await this.Get($"/user");
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<User>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<List<Project>>>
            GetProjects(string accountName, HttpClient.Query query = null) {
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Get($"/hubs/{this.Backend}/organizations/{accountName}/projects{queryStr}");
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<List<Project>>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<List<ProjectUser>>> GetProjectUsers(string accountName, string projectId,
            HttpClient.Query query = null) {
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Get($"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectId}/users{queryStr}");
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<List<ProjectUser>>(resp, json);
        }


        public virtual async UniTask<HttpClient.Response<Project>> GetProject(string accountName, string projectID,
            HttpClient.Query query = null) {
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Get($"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}{queryStr}");
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Project>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<FileObject>> GetFile(string accountName, string projectID,
            string fileID, HttpClient.Query query = null) {
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            // A null or empty fileID drops the segment, so the request goes to .../files and the
            // reply is still parsed as a single FileObject.
            string fileIDStr = string.IsNullOrEmpty(fileID) ? "" : $"/{fileID}";
            HttpResponseMessage resp =
                await this.Get($"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/files{fileIDStr}{queryStr}");
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<FileObject>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<List<string>>> GetProjectInfo(string accountName,
            string projectID,
            HttpClient.Query query = null) {
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Get($"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/info{queryStr}");
            string json = await resp.Content.ReadAsStringAsync();
            // The info endpoint's body is parsed as a flat list of strings.
            return new HttpClient.Response<List<string>>(resp, json);
        }
        
        public virtual async UniTask<HttpClient.Response<ShortenedURLData>> GetShortenedURL(string shortID,
            HttpClient.Query query = null) {
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            // Redirect lookups sit outside the /hubs/{Backend} tree.
            HttpResponseMessage resp = await this.Get($"/redirects/{shortID}{queryStr}");
            
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<ShortenedURLData>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<ShortenedURLData>> CreateShortenedURL(string fullURL,
            HttpClient.Query query = null)
        {
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            // Only URL is set on the body; any other ShortenedURLData fields are serialised with
            // their default values.
            ShortenedURLData body = new ShortenedURLData() { URL = fullURL };
            HttpResponseMessage resp = await this.Post($"/redirects{queryStr}", body);
            
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<ShortenedURLData>(resp, json);
        }

        #region Issue Tracker

        /// <summary>
        /// Holds the accountName and projectID of the last issue-type fetch under those literal
        /// keys. Only one pair is cached at a time, and the query is not part of the cache key.
        /// </summary>
        readonly Dictionary<string, string> _issueTypeParamsCache = new Dictionary<string, string>();
        readonly Dictionary<string, string> _issueStatusParamsCache = new Dictionary<string, string>();
        /// <summary>
        /// Rebuilt from the cached response after each fetch; GetIssueTypeMap hands out this same
        /// instance, so holders see it cleared and refilled by later fetches.
        /// </summary>
        readonly Dictionary<string, IssueType> _issueTypeMapCache = new Dictionary<string, IssueType>();
        readonly Dictionary<string, IssueStatus> _issueStatusMapCache = new Dictionary<string, IssueStatus>();
        /// <summary>
        /// Each entry is added to the query of issue-tracker calls unless the caller's query
        /// already has that key.
        /// </summary>
        public readonly Dictionary<string, string> SupplementaryData = new Dictionary<string, string>();

        /// <summary>
        /// Stores whatever the last fetch returned, so an error response is also replayed by later
        /// calls with the same account and project.
        /// </summary>
        HttpClient.Response<List<IssueType>> _issueTypeResponseCache;
        HttpClient.Response<List<IssueStatus>> _issueStatusResponseCache;

        public virtual async UniTask<HttpClient.Response<List<IssueType>>> GetIssueTypes(string accountName,
            string projectID, HttpClient.Query query = null, bool forceRefresh = false) {
            // A cache hit needs both keys present and both values equal to the arguments;
            // forceRefresh skips the check.
            if (!forceRefresh && _issueTypeParamsCache.ContainsKey("accountName")
                              && _issueTypeParamsCache.ContainsKey("projectID")
                              && _issueTypeParamsCache["accountName"] == accountName
                              && _issueTypeParamsCache["projectID"] == projectID) {
                return _issueTypeResponseCache;
            }

            // This may add entries to the caller's Query instance in place.
            query = AddSupplementaryData(query);

            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Get(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/issueTypes{queryStr}");
            string json = await resp.Content.ReadAsStringAsync();
            // The response and both parameters are stored before the map is rebuilt, so the cache
            // key always describes the response stored here.
            _issueTypeResponseCache = new HttpClient.Response<List<IssueType>>(resp, json);
            _issueTypeParamsCache["accountName"] = accountName;
            _issueTypeParamsCache["projectID"] = projectID;

            // Cleared even when the new response has no results, so an empty or failed fetch
            // leaves an empty map.
            _issueTypeMapCache.Clear();
            if (_issueTypeResponseCache.Results != null && _issueTypeResponseCache.Results.Count > 0) {
                foreach (IssueType type in _issueTypeResponseCache.Results) {
                    // Dictionary.Add throws if two types in the reply share an ID.
                    _issueTypeMapCache.Add(type.ID, type);
                }
            }
            
            return _issueTypeResponseCache;
        }
        
        public virtual async UniTask<HttpClient.Response<List<IssueStatus>>> GetIssueStatuses(string accountName,
            string projectID, HttpClient.Query query = null, bool forceRefresh = false) {
            // Same hit rule as for issue types, but against the status cache, which is tracked
            // separately.
            if (!forceRefresh && _issueStatusParamsCache.ContainsKey("accountName")
                              && _issueStatusParamsCache.ContainsKey("projectID")
                              && _issueStatusParamsCache["accountName"] == accountName
                              && _issueStatusParamsCache["projectID"] == projectID) {
                return _issueStatusResponseCache;
            }
            
            query = AddSupplementaryData(query);
            
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Get(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/issueStatuses{queryStr}");
            string json = await resp.Content.ReadAsStringAsync();
            _issueStatusResponseCache = new HttpClient.Response<List<IssueStatus>>(resp, json);
            _issueStatusParamsCache["accountName"] = accountName;
            _issueStatusParamsCache["projectID"] = projectID;

            // Emptied on every fetch; refilled only from a non-empty result list.
            _issueStatusMapCache.Clear();
            if (_issueStatusResponseCache.Results != null && _issueStatusResponseCache.Results.Count > 0) {
                foreach (IssueStatus status in _issueStatusResponseCache.Results) {
                    _issueStatusMapCache.Add(status.ID, status);
                }
            }
            
            return _issueStatusResponseCache;
        }

        public virtual async UniTask<Dictionary<string, IssueType>> GetIssueTypeMap(string accountName,
            string projectID, HttpClient.Query query = null, bool forceRefresh = false) {
            // This is the inverse of GetIssueTypes' hit test. Passing true below avoids repeating
            // the test inside GetIssueTypes.
            if (forceRefresh || !_issueTypeParamsCache.ContainsKey("accountName")
                             || !_issueTypeParamsCache.ContainsKey("projectID")
                             || _issueTypeParamsCache["accountName"] != accountName
                             || _issueTypeParamsCache["projectID"] != projectID) {
                await GetIssueTypes(accountName, projectID, query, true);
            }

            // On a cache hit no request is made and the current map is returned.
            return _issueTypeMapCache;
        }
        
        public virtual async UniTask<Dictionary<string, IssueStatus>> GetIssueStatusMap(string accountName,
            string projectID, HttpClient.Query query = null, bool forceRefresh = false) {
            if (forceRefresh || !_issueStatusParamsCache.ContainsKey("accountName")
                             || !_issueStatusParamsCache.ContainsKey("projectID")
                             || _issueStatusParamsCache["accountName"] != accountName
                             || _issueStatusParamsCache["projectID"] != projectID) {
                // Fills _issueStatusMapCache as a side effect; the response itself is not used
                // here.
                await GetIssueStatuses(accountName, projectID, query, true);
            }

            return _issueStatusMapCache;
        }

        protected virtual HttpClient.Query AddSupplementaryData(HttpClient.Query query)
        {
            // With no supplementary data the same reference, possibly null, is returned unchanged.
            if (SupplementaryData.Count == 0)
                return query;
            
            if (query == null)
                query = new HttpClient.Query();

            // Keys already in the query win. Example: SupplementaryData {lang: en} with query
            // {lang: fr} keeps lang=fr; with a null query it gives a new Query holding lang=en.
            foreach (var kvp in SupplementaryData)
            {
                if (!query.Contains(kvp.Key))
                    query.Add(kvp.Key, kvp.Value);
            }
            
            return query;
        }
        
        public HttpClient.Query GetPaginationQuery(int offset = 0, int limit = 10)
        {
            // Builds a new Query holding offset and limit as decimal strings; the defaults give
            // offset=0 and limit=10.
            HttpClient.Query query = new HttpClient.Query();
            query.Remove("offset");
            query.Add("offset", offset.ToString());
            query.Remove("limit");
            query.Add("limit", limit.ToString());
            return query;
        }
        
        public virtual async UniTask<HttpClient.Response<Pagination<Issue>>> GetIssues(string accountName,
            string projectID, HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Get(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/issues{queryStr}");
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Pagination<Issue>>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<Pagination<Issue>>> GetIssues(string accountName, string projectID,
            int offset = 0, int limit = 10, HttpClient.Query query = null) {
            // Pagination keys go into a fresh query, so the caller's query object is not changed
            // by this overload.
            HttpClient.Query q = GetPaginationQuery(offset, limit);
            if (query != null)
            {
                // Every value of every key is copied, so keys with several values keep all of
                // them.
                foreach (string k in query.Keys)
                {
                    foreach (string v in query[k])
                    {
                        q.Add(k, v);
                    }
                }
            }
            // Supplementary data is merged here, and again inside the called overload; the second
            // pass adds nothing because Contains finds the keys already present.
            query = AddSupplementaryData(q);
            // The argument is typed Query, so this resolves to the Query overload and not back to
            // this one.
            return await GetIssues(accountName, projectID, query);
        }

        public virtual async UniTask<HttpClient.Response<Issue>> GetIssue(string accountName, string projectID,
            string issueID,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Get(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/issues/{issueID}{queryStr}");
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Issue>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<Issue>> CreateIssue(string accountName, string projectID,
            Issue issue,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Post(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/issues{queryStr}", issue);
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Issue>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<Issue>> EditIssue(string accountName, string projectID,
            Issue issue,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Patch(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/issues/{issue.ID}{queryStr}",
                    issue);
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Issue>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<bool>> DeleteIssue(string accountName, string projectID,
            string issueID,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Delete(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/issues/{issueID}{queryStr}");
            // Only exactly 200 counts as success; the body is then not read and the literal "true"
            // is parsed instead.
            if (resp.StatusCode == HttpStatusCode.OK) {
                return new HttpClient.Response<bool>(resp, "true");
            }

            string json = await resp.Content.ReadAsStringAsync();
            // Any other status, including other 2xx codes, is parsed from the server's body, which
            // usually fills ErrorMessage.
            return new HttpClient.Response<bool>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<List<IssueComment>>> GetIssueComments(string accountName,
            string projectID, string issueID,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Get(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/issues/{issueID}/comments{queryStr}");
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<List<IssueComment>>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<IssueComment>> CreateIssueComment(string accountName,
            string projectID, string issueID, IssueComment comment,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Post(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/issues/{issueID}/comments{queryStr}",
                    comment);
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<IssueComment>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<JObject>> CreateIssueUGC(string accountName,
            string projectID, string issueID, JObject ugc,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Post(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/issues/{issueID}/ugc{queryStr}",
                    ugc);
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<JObject>(resp, json);
        }


        public virtual async UniTask<HttpClient.Response<List<Viewport>>> GetIssueViewports(string accountName,
            string projectID, string issueID,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Get(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/issues/{issueID}/viewports{queryStr}");
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<List<Viewport>>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<Viewport>> GetIssueViewport(string accountName,
            string projectID, string issueID, string viewportID,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Get(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/issues/{issueID}/viewports/{viewportID}{queryStr}");
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Viewport>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<Viewport>> CreateIssueViewport(string accountName,
            string projectID, string issueID, Viewport viewport,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Post(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/issues/{issueID}/viewports{queryStr}",
                    viewport);
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Viewport>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<Viewport>> EditIssueViewport(string accountName,
            string projectID, string issueID, Viewport viewport,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Patch(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/issues/{issueID}/viewports/{viewport.ID}{queryStr}",
                    viewport);
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Viewport>(resp, json);
        }

        public virtual async UniTask<bool> DeleteIssueViewport(string accountName, string projectID,
            string issueID, string viewportID,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Delete(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/issues/{issueID}/viewports/{viewportID}{queryStr}");
            // Reports only whether the status was exactly 200; the body and any error text are
            // discarded.
            return resp.StatusCode == HttpStatusCode.OK;
        }

        public virtual async UniTask<HttpClient.Response<FileAsset>> UploadIssueViewportScreenshot(
            string accountName, string projectID, string issueID, byte[] rawBytes,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            Dictionary<string, string> contentHeaders = new Dictionary<string, string>();
            // Goes into the content headers, because Content-Type belongs to the body and not to
            // the request.
            contentHeaders.Add("Content-Type", "image/jpg");
            HttpResponseMessage resp =
                await this.Send(HttpMethod.Post,
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/issues/{issueID}/screenshots{queryStr}",
                    rawBytes, contentHeaders: contentHeaders);
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<FileAsset>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<bool>> UpdateIssueViewportScreenshot(
            string accountName, string projectID, string issueID, Viewport viewport,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Patch(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/issues/{issueID}/viewports/{viewport.ID}/screenshots{queryStr}",
                    viewport);
            // The same 200-only shortcut as DeleteIssue.
            if (resp.StatusCode == HttpStatusCode.OK) {
                return new HttpClient.Response<bool>(resp, "true");
            }

            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<bool>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<List<Viewport>>> GetProjectViewports(string accountName,
            string projectID,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Get(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/viewports{queryStr}");
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<List<Viewport>>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<Viewport>> GetProjectViewport(string accountName,
            string projectID, string viewportID,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Get(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/viewports/{viewportID}{queryStr}");
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Viewport>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<Viewport>> CreateProjectViewport(string accountName,
            string projectID, Viewport viewport,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Post(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/viewports{queryStr}",
                    viewport);
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Viewport>(resp, json);
        }

        public virtual async UniTask<HttpClient.Response<Viewport>> EditProjectViewport(string accountName,
            string projectID, Viewport viewport,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Patch(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/viewports/{viewport.ID}{queryStr}",
                    viewport);
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Viewport>(resp, json);
        }

        public virtual async UniTask<bool> DeleteProjectViewport(string accountName, string projectID,
            string viewportID,
            HttpClient.Query query = null) {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            HttpResponseMessage resp =
                await this.Delete(
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/viewports/{viewportID}{queryStr}");
            // As with issue viewports, any status other than 200 yields false.
            return resp.StatusCode == HttpStatusCode.OK;
        }

        public virtual async UniTask<HttpClient.Response<FileAsset>> UploadProjectViewportScreenshot(
            string accountName, string projectID, byte[] rawBytes,
            HttpClient.Query query = null)
        {
            query = AddSupplementaryData(query);
            string queryStr = query == null ? "" : $"?{query.ToQueryString()}";
            var contentHeaders = new Dictionary<string, string>();
            // Same JPEG content header as the issue screenshot upload.
            contentHeaders.Add("Content-Type", "image/jpg");
            var resp =
                await this.Send(HttpMethod.Post,
                    $"/hubs/{this.Backend}/organizations/{accountName}/projects/{projectID}/screenshots{queryStr}",
                    rawBytes, contentHeaders: contentHeaders);
            string json = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<FileAsset>(resp, json);
            
        }

        #endregion

        /// <summary>
        /// The steps run in order: set paths, make sure the data directory exists, create the HTTP
        /// client, load any saved tokens, then start the saver thread.
        /// </summary>
        protected HubClient(string baseURL, string backend, string persistentDataPath, string proxyUrl) {
            this.BaseURL = baseURL;
            this.Backend = backend;

            this.PersistentDataPath = persistentDataPath;
            // The directory must exist before auth.json is read here or written by the saver
            // thread.
            if (!Directory.Exists(this.PersistentDataPath))
            {
                Directory.CreateDirectory(this.PersistentDataPath);
            }

            this.SceneCachesDataPath = Path.Combine(this.PersistentDataPath, "SceneCaches");
            
            WebProxy proxy = null;
            // A null or empty proxyUrl means no proxy; a malformed URL makes new Uri throw, and
            // construction fails.
            if (!string.IsNullOrEmpty(proxyUrl))
                proxy = new WebProxy(new Uri(proxyUrl));
            this.HttpClient = new HttpClient(baseURL, proxy);

            this._authJson = new FileInfo(Path.Combine(this.PersistentDataPath, "auth.json"));
            this._saveTokenFlag = new ConcurrentValue<bool>(false);
            // A missing file, invalid JSON or a missing key is swallowed. If "Token" loads but
            // "RefreshToken" is missing, Token keeps its value and IsLoggedIn stays false.
            try {
                lock (this._authJson) {
                    Dictionary<string, string> authObj =
                        JsonConvert.DeserializeObject<Dictionary<string, string>>(
                            File.ReadAllText(this._authJson.FullName));
                    // Loaded values go into the fields only; the Authorization header stays unset
                    // until SetTokens runs.
                    this.Token = authObj["Token"];
                    this.RefreshToken = authObj["RefreshToken"];
                }
            }
            catch {
                // ignored
            }

            // One thread per instance polls the flag every 3000 ms for the life of the process.
            // Several SetTokens calls within one interval produce a single write of the latest
            // pair.
            Thread tokenSaverThread = new Thread(() =>
            {
                while (true) {
                    if (this._saveTokenFlag.Value) {
                        this.WriteTokensToFile();
                        this._saveTokenFlag.Value = false;
                    }

                    Thread.Sleep(3000);
                }
            }) { IsBackground = true };
            tokenSaverThread.Start();
        }

        protected virtual void WriteTokensToFile() {
            // Writes the current field values, not a snapshot from when the flag was raised.
            try {
                lock (this._authJson)
                    File.WriteAllText(this._authJson.FullName, JsonConvert.SerializeObject(new Dictionary<string, string>{
                        { "Token", this.Token }, { "RefreshToken", this.RefreshToken }}));
            }
            catch (Exception e) {
                // Failures are logged and not rethrown, so the saver thread keeps running.
                Logger.LogError($"[HubClient] Unable to write tokens to file. {e}");
            }
        }

        public virtual void SetTokens(string token, string refreshToken) {
            this.Token = token;
            this.RefreshToken = refreshToken;
            // On logout this becomes "Bearer" with an empty value, because Logout passes empty
            // strings.
            HttpClient.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            // The file write is left to the saver thread, so the disk I/O happens off the calling
            // thread within about three seconds.
            this._saveTokenFlag.Value = true;
        }

        public string GetRefreshTokenID() {
            try {
                // Treats the refresh token as a JWT: the second dot-separated segment is the
                // payload.
                var refreshTokenBits = RefreshToken.Split('.');
                // Converts base64url characters to standard base64 so that
                // Convert.FromBase64String accepts them.
                var payload = refreshTokenBits[1].Replace('-', '+').Replace('_', '/');
                // Pads to a multiple of 4. Example: length 22 gives 22 % 4 = 2, then (4 - 2) % 4 =
                // 2, so two "=" are added; length 24 adds none.
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                var payloadJson = Encoding.UTF8.GetString(Convert.FromBase64String(payload));
                // Reads the "jti" claim. A null token, fewer than two segments, bad base64,
                // non-object JSON or a missing "jti" all end in the catch and give null.
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(payloadJson)["jti"];
            } catch { return null; }
        }

        /// <summary>
        /// Automatically attempts to refresh the bearer token if expired.
        /// </summary>
        public async UniTask<HttpResponseMessage> Get(string url) {
            // Only a 401 starts the refresh path; any other status, errors included, is returned
            // directly.
            HttpResponseMessage resp = await this.HttpClient.Get(url);
            if (resp.StatusCode != HttpStatusCode.Unauthorized)
                return resp;
            await this.Refresh();
            // The request is repeated once, whether or not Refresh succeeded, and the second
            // response is returned as is.
            return await this.HttpClient.Get(url);
        }

        /// <summary>
        /// Automatically attempts to refresh the bearer token if expired.
        /// </summary>
        public async UniTask<HttpResponseMessage> Post(string url, object body) {
            // The same body object is serialised again for the retry.
            HttpResponseMessage resp = await this.HttpClient.Post(url, body);
            if (resp.StatusCode != HttpStatusCode.Unauthorized)
                return resp;
            await this.Refresh();
            return await this.HttpClient.Post(url, body);
        }

        /// <summary>
        /// Automatically attempts to refresh the bearer token if expired.
        /// </summary>
        public async UniTask<HttpResponseMessage> Patch(string url, object body) {
            // Same single retry as Post, with PATCH.
            HttpResponseMessage resp = await this.HttpClient.Patch(url, body);
            if (resp.StatusCode != HttpStatusCode.Unauthorized)
                return resp;
            await this.Refresh();
            return await this.HttpClient.Patch(url, body);
        }

        /// <summary>
        /// Automatically attempts to refresh the bearer token if expired.
        /// </summary>
        public async UniTask<HttpResponseMessage> Delete(string url) {
            // A 401 on delete also triggers one refresh and a repeat.
            HttpResponseMessage resp = await this.HttpClient.Delete(url);
            if (resp.StatusCode != HttpStatusCode.Unauthorized)
                return resp;
            await this.Refresh();
            return await this.HttpClient.Delete(url);
        }

        /// <summary>
        /// Automatically attempts to refresh the bearer token if expired.
        /// </summary>
        public async UniTask<HttpResponseMessage> Send(HttpMethod method, string url, byte[] rawData,
            Dictionary<string, string> requestHeaders = null, Dictionary<string, string> contentHeaders = null)
        {
            // The retry resends the same byte array and header dictionaries.
            HttpResponseMessage resp = await this.HttpClient.Send(method, url, rawData, requestHeaders, contentHeaders);
            if (resp.StatusCode != HttpStatusCode.Unauthorized)
                return resp;
            await this.Refresh();
            return await this.HttpClient.Send(method, url, rawData, requestHeaders, contentHeaders);
        }
    }
}
