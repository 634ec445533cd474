/*
 * An abstract client for a hub REST API. It signs in, holds a bearer token and a refresh token,
 * and saves both to an auth.json file under the persistent data path. Typed calls for
 * organizations, projects, files, issues, comments, viewports and screenshots build a relative
 * path, mostly under "/hubs/{Backend}/organizations/...", and add an optional query string. They
 * send through the Get/Post/Patch/Delete/Send wrappers, which call Refresh and retry once when the
 * server answers 401, and then wrap the body string in HttpClient.Response<T>. Issue and viewport
 * calls first merge the caller-set supplementary data into their query. SetTokens only raises a
 * flag; a background thread started in the constructor checks it every 3 seconds and writes the
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using WelmeTor.Common.HTTP;
using HttpClient = WelmeTor.Common.HTTP.HttpClient;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Threading;
using WelmeTor.FileStream;

namespace WelmeTor.Common.Hub
{
    /// <summary>
    /// Derived classes supply the base URL, backend name, data directory and optional proxy through
    /// the protected constructor. The inherited Cache members IsKeyInCache and GetCachedResponse
    /// serve repeat issue type and status requests.
    /// </summary>
    public abstract class HubClient : Cache
    {
        protected const string HubServerProd = "https://api.hub.example/v1";
        protected const string HubServerStaging = "https://staging-api.hub.example/v1";

        /// <summary>
        /// One base address for the hub, Forge, Fulcrum and the token exchange, when they are served elsewhere than
        /// their own hosts (a local stand-in server); from the WELMETOR_SERVER_URL environment variable.
        /// </summary>
        public static string ServerURL = Environment.GetEnvironmentVariable("WELMETOR_SERVER_URL");

        /// <summary>
        /// Backend name inserted as the path segment after "/hubs/" in the hub calls and after
        /// "/oauth/" in GetOAuthRedirectURL.
        /// </summary>
        public readonly string Backend;
        /// <summary>
        /// Passed to the HttpClient constructor, and prepended as is in GetOAuthRedirectURL.
        /// </summary>
        public readonly string BaseURL;

        /// <summary>
        /// Keyed by a string built from account name and project ID; each inner map is keyed by
        /// IssueType.ID. GetIssueTypeMap fills it, and entries live as long as this instance.
        /// </summary>
        protected readonly Dictionary<string, Dictionary<string, IssueType>> _issueTypeMapCache =
            new Dictionary<string, Dictionary<string, IssueType>>();

        /// <summary>
        /// Same shape as _issueTypeMapCache, holding IssueStatus entries by ID for
        /// GetIssueStatusMap.
        /// </summary>
        protected readonly Dictionary<string, Dictionary<string, IssueStatus>> _issueStatusMapCache =
            new Dictionary<string, Dictionary<string, IssueStatus>>();

        /// <summary>
        /// Extra single-valued query parameters that AddSupplementaryData adds to issue, issue
        /// type/status and viewport requests. Entries with an empty value are skipped there.
        /// </summary>
        protected readonly Dictionary<string, string> SupplementaryData = new Dictionary<string, string>();
        /// <summary>
        /// Multi-valued query parameters, added as whole lists by AddSupplementaryData.
        /// ClearSupplementaryData and SetSupplementaryData do not touch this map.
        /// </summary>
        protected readonly Dictionary<string, List<string>> SupplementaryDataArray = new Dictionary<string, List<string>>();

        /// <summary>
        /// Holds the Authorization header that SetTokens sets, so every request sent through it
        /// after SetTokens carries the current bearer token.
        /// </summary>
        protected HttpClient HttpClient;
        /// <summary>
        /// Created in the constructor if it does not exist, and holds auth.json.
        /// </summary>
        public readonly string PersistentDataPath;
        /// <summary>
        /// Only the combined path is computed here; this class does not create that directory.
        /// </summary>
        public readonly string SceneCachesDataPath;

        /// <summary>
        /// Public and writable: assigning this or Token directly skips SetTokens, so the
        /// Authorization header and auth.json are not updated.
        /// </summary>
        public string RefreshToken;
        public string Token;

        /// <summary>
        /// Set true by SetTokens and set back to false by the background thread after it writes the
        /// tokens.
        /// </summary>
        private ConcurrentValue<bool> _saveTokenFlag;
        /// <summary>
        /// Besides naming auth.json, this instance serves as the lock object for both the
        /// constructor's read and WriteTokensToFile.
        /// </summary>
        private FileInfo _authJson;

        /// <summary>
        /// Only checks that both strings are non-empty; it makes no server call and does not look
        /// at expiry. After Logout both are "" so this returns false.
        /// </summary>
        public bool IsLoggedIn()
        {
            if (string.IsNullOrEmpty(Token) || string.IsNullOrEmpty(RefreshToken))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Posts the credentials directly on HttpClient, not through the Post wrapper, so a 401
        /// here does not trigger Refresh. When the response carries an error message it is returned
        /// unchanged and the stored tokens are left alone.
        /// </summary>
        public async UniTask<HttpClient.Response<Dictionary<string, string>>> Login(string username, string password)
        {
            var rawResp = await HttpClient.Post("/auth/login",
                new Dictionary<string, string>()
                {
                    {"Credential", username},
                    {"Password", password},
                }
            );
            var rawString = await rawResp.Content.ReadAsStringAsync();
            var res = new HttpClient.Response<Dictionary<string, string>>(rawResp, rawString);

            if (!string.IsNullOrEmpty(res.ErrorMessage))
                return res;

            // On success the result must contain "Token" and "RefreshToken" keys (capitalised
            // here, unlike the token exchange), or the dictionary indexer throws
            // KeyNotFoundException.
            SetTokens(res.Results["Token"], res.Results["RefreshToken"]);

            return res;
        }

        /// <summary>
        /// Exchanges a guid and secret for a token pair with a GET request. It goes to ServerURL
        /// when that environment value is set and otherwise to the fixed token-exchange host.
        /// </summary>
        public async UniTask<HttpClient.Response<Dictionary<string, string>>> GetTokenExchangeTokens(string guid,
            string secret)
        {
            // The guid and secret are concatenated into the query as given; nothing here escapes
            // them.
            var rawResp = await HttpClient.Get((ServerURL ?? "https://tokenexchange.hub.example") + "?guid=" + guid + "&secret=" + secret);
            var rawString = await rawResp.Content.ReadAsStringAsync();
            var res = new HttpClient.Response<Dictionary<string, string>>(rawResp, rawString);

            if (!string.IsNullOrEmpty(res.ErrorMessage))
                return res;

            // This endpoint's result uses lower-camel keys "token" and "refreshToken".
            SetTokens(res.Results["token"], res.Results["refreshToken"]);

            return res;
        }

        /// <summary>
        /// Posts the refresh token's "jti" claim, which is null if it cannot be decoded, then
        /// clears both tokens whatever the server answered. The cleared pair is also scheduled for
        /// writing, so a later construction reads empty tokens and IsLoggedIn stays false.
        /// </summary>
        public virtual async UniTask Logout()
        {
            await HttpClient.Post("/auth/logout", new Dictionary<string, string>() {{"RefreshTokenID", GetRefreshTokenID()}});
            SetTokens("", "");
        }

        /// <summary>
        /// Trades the stored RefreshToken for a new pair. It uses HttpClient directly rather than
        /// the wrappers, so a 401 from this endpoint is returned as an error instead of starting
        /// another refresh.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<bool>> Refresh()
        {
            var rawResp = await HttpClient.Post("/auth/refresh", new Dictionary<string, string>() {{"RefreshToken", RefreshToken}});
            var rawString = await rawResp.Content.ReadAsStringAsync();
            var res = new HttpClient.Response<Dictionary<string, string>>(rawResp, rawString);

            //if theres an error message, return that
            if (!string.IsNullOrEmpty(res.ErrorMessage))
            {
                // The error response keeps the server's message and status code so callers can
                // tell a rejected refresh token from other failures.
                return HttpClient.Response<bool>.NewErrorResponse(res.ErrorMessage, res.RawResponse.StatusCode);
            }

            SetTokens(res.Results["Token"], res.Results["RefreshToken"]);
            // Success is reported by building a Response<bool> from the raw text "true"; the new
            // tokens are already stored by SetTokens.
            return new HttpClient.Response<bool>(res.RawResponse, "true");
        }

        /// <summary>
        /// The steps run in order: make sure the data directory exists, build the HTTP client, try
        /// to load saved tokens, then start the token-saving thread.
        /// </summary>
        protected HubClient(string baseURL, string backend, string persistentDataPath, string proxyUrl)
        {
            BaseURL = baseURL;
            Backend = backend;
            PersistentDataPath = persistentDataPath;

            if (!Directory.Exists(PersistentDataPath))
                Directory.CreateDirectory(PersistentDataPath);

            SceneCachesDataPath = Path.Combine(PersistentDataPath, "SceneCaches");

            WebProxy proxy = null;
            // A null or empty proxyUrl means no proxy; a string that is not an absolute URI makes
            // the Uri constructor throw, and construction fails.
            if (!string.IsNullOrEmpty(proxyUrl))
            {
                proxy = new WebProxy(new Uri(proxyUrl));
            }

            HttpClient = new HttpClient(baseURL, proxy);
            _authJson = new FileInfo(Path.Combine(PersistentDataPath, "auth.json"));
            _saveTokenFlag = new ConcurrentValue<bool>(false);

            // A missing file, malformed JSON or a missing key is swallowed, leaving the tokens
            // null so IsLoggedIn returns false. If "Token" loads but "RefreshToken" is missing,
            // Token keeps the loaded value.
            try
            {
                lock (_authJson)
                {
                    var auth = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(_authJson.FullName));
                    // The tokens are assigned directly, so this constructor does not set the
                    // Authorization header from them.
                    Token = auth["Token"];
                    RefreshToken = auth["RefreshToken"];
                }
            }
            catch
            {
            }

            // One background thread per instance polls the flag every 3000 ms and writes when it
            // is set. Several SetTokens calls within one interval collapse into a single write of
            // the latest values. IsBackground keeps the thread from holding the process open, and
            // the loop has no exit.
            var backgroundThread = new Thread(() =>
            {
                while (true)
                {
                    if (_saveTokenFlag.Value)
                    {
                        WriteTokensToFile();
                        _saveTokenFlag.Value = false;
                    }

                    Thread.Sleep(3000);
                }
            }) {IsBackground = true};
            backgroundThread.Start();
        }

        /// <summary>
        /// Writes the current fields as a JSON object with "Token" and "RefreshToken" keys, the
        /// same keys the constructor reads. An I/O or serialization failure is logged and not
        /// rethrown. It is virtual so a subclass can persist the tokens differently.
        /// </summary>
        protected virtual void WriteTokensToFile()
        {
            try
            {
                lock (_authJson)
                {
                    File.WriteAllText(_authJson.FullName, JsonConvert.SerializeObject(new Dictionary<string, string>() {{"Token", Token}, {"RefreshToken", RefreshToken}}));
                }
            }
            catch (Exception e)
            {
                Logger.LogError($"[HubClient] Unable to write tokens to file. {e}");
            }
        }

        /// <summary>
        /// The one place that keeps the fields, the bearer header and the saved file together.
        /// Every later request carries "Bearer {token}", and the file write happens on the
        /// background thread within about 3 seconds.
        /// </summary>
        public virtual void SetTokens(string token, string refreshToken)
        {
            Token = token;
            RefreshToken = refreshToken;

            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            _saveTokenFlag.Value = true;
        }

        /// <summary>
        /// Reads the refresh token as a JWT: it takes the second dot-separated part (the payload)
        /// and decodes it from base64url to JSON. It returns the "jti" claim, or null on any
        /// failure, such as a null token, fewer than two parts, invalid base64, JSON that does not
        /// map to string values, or no "jti" key.
        /// </summary>
        public string GetRefreshTokenID()
        {
            try
            {
                var split = RefreshToken.Split('.');
                // Base64url uses '-' and '_' where standard base64 uses '+' and '/', and
                // Convert.FromBase64String accepts only the standard alphabet.
                var payloadPart = split[1].Replace('-', '+').Replace('_', '/');
                // Base64url drops the '=' padding, so it is restored up to a multiple of 4. For
                // example, length 10 gives 10 % 4 = 2 and (4 - 2) % 4 = 2, so two '=' are added to
                // make 12; length 12 gives (4 - 0) % 4 = 0 and no padding.
                payloadPart = payloadPart.PadRight(payloadPart.Length + (4 - payloadPart.Length % 4) % 4, '=');
                var decoded = Convert.FromBase64String(payloadPart);
                var json = System.Text.Encoding.UTF8.GetString(decoded);
                var payload = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                return payload["jti"];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a browser URL for OAuth sign-in under BaseURL. The whole
        /// "/login/app?method=...&amp;target=..." string is escaped as one data value, so its '/',
        /// '?', '&amp;' and '=' become percent codes inside redirectPath. For example, method "m"
        /// and target "t" give "?redirectPath=%2Flogin%2Fapp%3Fmethod%3Dm%26target%3Dt".
        /// </summary>
        public virtual string GetOAuthRedirectURL(string method, string target)
        {
            var redirectPath = Uri.EscapeDataString($"/login/app?method={method}&target={target}");
            return BaseURL + "/oauth/" + Backend + "?redirectPath=" + redirectPath;
        }

        /// <summary>
        /// Sends the caller's query only; supplementary data is not added to organization, user,
        /// project or file calls.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<List<Organization>>> GetOrganizations(
            HttpClient.Query query = null)
        {
            // A null query yields no '?' at all, so the path is sent bare.
            var suffix = query == null ? "" : "?" + query.ToQueryString();
            var resp = await Get("/hubs/" + Backend + "/organizations" + suffix);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<List<Organization>>(resp, rawString);
        }

        /// <summary>
        /// The only account-level read here that is not under "/hubs/{Backend}".
        /// </summary>
        public virtual async UniTask<HttpClient.Response<User>> GetUser()
        {
            var resp = await Get("/user");
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<User>(resp, rawString);
        }

        /// <summary>
        /// accountName is the organization segment of the path.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<List<Project>>> GetProjects(string accountName,
            HttpClient.Query query = null)
        {
            var suffix = query == null ? "" : "?" + query.ToQueryString();
            var resp = await Get("/hubs/" + Backend + "/organizations/" + accountName + "/projects" + suffix);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<List<Project>>(resp, rawString);
        }

        /// <summary>
        /// Lists the users of one project, parsed as a list of ProjectUser.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<List<ProjectUser>>> GetProjectUsers(string accountName,
            string projectId, HttpClient.Query query = null)
        {
            var suffix = query == null ? "" : "?" + query.ToQueryString();
            var resp = await Get("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectId + "/users" + suffix);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<List<ProjectUser>>(resp, rawString);
        }

        /// <summary>
        /// Fetches one project by ID; the body is parsed as a single Project.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<Project>> GetProject(string accountName, string projectID, HttpClient.Query query = null)
        {
            var suffix = query == null ? "" : "?" + query.ToQueryString();
            var resp = await Get("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + suffix);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Project>(resp, rawString);
        }

        /// <summary>
        /// A null or empty fileID drops the "/{fileID}" segment, so the request goes to ".../files"
        /// itself; the body is still parsed as one FileObject.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<FileObject>> GetFile(string accountName, string projectID,
            string fileID, HttpClient.Query query = null)
        {
            var suffix = query == null ? "" : "?" + query.ToQueryString();
            var fileSuffix = string.IsNullOrEmpty(fileID) ? "" : "/" + fileID;
            var resp = await Get("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/files" + fileSuffix + suffix);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<FileObject>(resp, rawString);
        }

        /// <summary>
        /// The info endpoint's body is parsed as a plain list of strings.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<List<string>>> GetProjectInfo(string accountName, string projectID, HttpClient.Query query = null)
        {
            var suffix = query == null ? "" : "?" + query.ToQueryString();
            var resp = await Get("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/info" + suffix);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<List<string>>(resp, rawString);
        }

        /// <summary>
        /// Looks up a shortened link by its ID under "/redirects", outside the hub path.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<ShortenedURLData>> GetShortenedURL(string shortID, HttpClient.Query query = null)
        {
            var suffix = query == null ? "" : "?" + query.ToQueryString();
            var resp = await Get("/redirects/" + shortID + suffix);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<ShortenedURLData>(resp, rawString);
        }

        /// <summary>
        /// Posts a ShortenedURLData with only URL set; the server's reply, parsed as
        /// ShortenedURLData, carries whatever other fields it fills in.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<ShortenedURLData>> CreateShortenedURL(string fullURL, HttpClient.Query query = null)
        {
            var suffix = query == null ? "" : "?" + query.ToQueryString();

            var data = new ShortenedURLData()
            {
                URL = fullURL
            };

            var resp = await Post("/redirects" + suffix, data);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<ShortenedURLData>(resp, rawString);
        }

        /// <summary>
        /// The cache key holds the account, project and the full query suffix, including
        /// supplementary data, so each filter combination is cached on its own. forceRefresh skips
        /// the cache lookup and always goes to the server.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<List<IssueType>>> GetIssueTypes(string accountName, string projectID, HttpClient.Query query = null, bool forceRefresh = false)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var keyName = "GetIssueTypes::AccountName::" + accountName + "::ProjectID::" + projectID + "::Query::" + suffix;
            HttpResponseMessage resp;
            if (!forceRefresh && IsKeyInCache(keyName))
            {
                resp = GetCachedResponse(keyName);
            }
            else
            {
                resp = await Get("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/issueTypes" + suffix);
            }
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<List<IssueType>>(resp, rawString);
        }

        /// <summary>
        /// Same flow as GetIssueTypes for the issue statuses endpoint, with its own key prefix.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<List<IssueStatus>>> GetIssueStatuses(string accountName, string projectID, HttpClient.Query query = null, bool forceRefresh = false)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var keyName = "GetIssueStatuses::AccountName::" + accountName + "::ProjectID::" + projectID + "::Query::" + suffix;
            HttpResponseMessage resp;
            if (!forceRefresh && IsKeyInCache(keyName))
            {
                resp = GetCachedResponse(keyName);
            }
            else
            {
                resp = await Get("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/issueStatuses" + suffix);
            }
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<List<IssueStatus>>(resp, rawString);
        }

        /// <summary>
        /// Returns issue types keyed by ID. It fetches only when forced or when no map exists for
        /// the key, passing forceRefresh down to GetIssueTypes.
        /// </summary>
        public virtual async UniTask<Dictionary<string, IssueType>> GetIssueTypeMap(string accountName, string projectID, bool forceRefresh = false)
        {
            var query = AddSupplementaryData(null);
            var suffix = query == null ? "" : "?" + query.ToQueryString();
            var keyName = "GetIssueTypeMap::AccountName::" + accountName + "::ProjectID::" + projectID;

            if (forceRefresh || !_issueTypeMapCache.ContainsKey(keyName))
            {
                var resp = await GetIssueTypes(accountName, projectID, null, forceRefresh);
                // A failed or empty result leaves any existing map as it was, so a forced refresh
                // that fails keeps the earlier entries. If no map was ever stored, a new empty
                // dictionary is returned.
                if (resp.Results != null && resp.Results.Count > 0)
                {
                    // An existing map is cleared in place, not replaced, so a dictionary handed to
                    // a caller earlier sees the new contents.
                    if (_issueTypeMapCache.ContainsKey(keyName))
                    {
                        _issueTypeMapCache[keyName].Clear();
                    }
                    else
                    {
                        _issueTypeMapCache[keyName] = new Dictionary<string, IssueType>();
                    }

                    // Add throws ArgumentException if the server returns two entries with the same
                    // ID.
                    foreach (var issueType in resp.Results)
                        _issueTypeMapCache[keyName].Add(issueType.ID, issueType);
                }
            }

            // The stored dictionary itself is returned, so caller changes to it alter the cache.
            return _issueTypeMapCache.TryGetValue(keyName, out var typeMap) ? typeMap : new Dictionary<string, IssueType>();
        }

        /// <summary>
        /// Mirrors GetIssueTypeMap for statuses: fill on demand or when forced, keep the old map on
        /// an empty result, and return the cached instance.
        /// </summary>
        public virtual async UniTask<Dictionary<string, IssueStatus>> GetIssueStatusMap(string accountName,
            string projectID, bool forceRefresh = false)
        {
            var query = AddSupplementaryData(null);
            var suffix = query == null ? "" : "?" + query.ToQueryString();
            var keyName = "::AccountName::" + accountName + "::ProjectID::" + projectID;

            if (forceRefresh || !_issueStatusMapCache.ContainsKey(keyName))
            {
                var resp = await GetIssueStatuses(accountName, projectID, null, forceRefresh);
                if (resp.Results != null && resp.Results.Count > 0)
                {
                    if (_issueStatusMapCache.ContainsKey(keyName))
                    {
                        _issueStatusMapCache[keyName].Clear();
                    }
                    else
                    {
                        _issueStatusMapCache[keyName] = new Dictionary<string, IssueStatus>();
                    }

                    foreach (var issueStatus in resp.Results)
                        _issueStatusMapCache[keyName].Add(issueStatus.ID, issueStatus);
                }
            }

            return _issueStatusMapCache.TryGetValue(keyName, out var statusMap) ? statusMap : new Dictionary<string, IssueStatus>();
        }

        /// <summary>
        /// A shallow copy, so changing the returned dictionary does not affect the stored
        /// supplementary data.
        /// </summary>
        public virtual Dictionary<string, string> GetCopyOfSupplementaryData()
        {
            var ret = new Dictionary<string, string>();
            foreach (var kvp in SupplementaryData)
            {
                ret[kvp.Key] = kvp.Value;
            }

            return ret;
        }

        /// <summary>
        /// With clearAllFirst true (the default) newData replaces all scalar entries; with false it
        /// merges, and keys already present take the new value. A null newData throws in the
        /// foreach.
        /// </summary>
        public virtual void SetSupplementaryData(Dictionary<string, string> newData, bool clearAllFirst = true)
        {
            if (clearAllFirst)
            {
                SupplementaryData.Clear();
            }

            foreach (var kvp in newData)
            {
                SupplementaryData[kvp.Key] = kvp.Value;
            }
        }

        /// <summary>
        /// When both maps are empty the caller's query, possibly null, is returned untouched.
        /// Otherwise entries are added into the passed Query instance itself, not a copy, and a new
        /// Query is created only when none was given.
        /// </summary>
        protected virtual HttpClient.Query AddSupplementaryData(HttpClient.Query query)
        {
            //dont do any extra work if we dont need to
            if (SupplementaryData.Count == 0 && SupplementaryDataArray.Count == 0)
            {
                return query;
            }

            if (query == null)
            {
                query = new HttpClient.Query();
            }

            foreach (var data in SupplementaryData)
            {
                // An empty value is skipped, so setting a key to "" keeps it out of requests
                // without removing it.
                if (!string.IsNullOrEmpty(data.Value))
                {
                    query.Add(data.Key, data.Value);
                }
            }

            // Each array entry is added as its full list of values.
            foreach (var data in SupplementaryDataArray)
            {
                query.Add(data.Key, data.Value);
            }

            return query;
        }

        /// <summary>
        /// Builds a new query holding only offset and limit, defaulting to 0 and 10. For example,
        /// offset 20 and limit 10 give entries "offset" = "20" and "limit" = "10".
        /// </summary>
        public HttpClient.Query GetPaginationQuery(int offset = 0, int limit = 10)
        {
            var query = new HttpClient.Query();
            query.Remove("offset");
            query.Add("offset", offset.ToString());
            query.Remove("limit");
            query.Add("limit", limit.ToString());
            return query;
        }

        /// <summary>
        /// Clears only the single-valued map; SupplementaryDataArray keeps its entries.
        /// </summary>
        public virtual void ClearSupplementaryData()
        {
            SupplementaryData.Clear();
        }

        /// <summary>
        /// Always requests from the server; no cache is consulted for issue lists. The body is
        /// parsed as a Pagination&lt;Issue&gt;.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<Pagination<Issue>>> GetIssues(string accountName, string projectID, HttpClient.Query query = null, bool forceRefresh = true)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var resp = await Get("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/issues" + suffix);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Pagination<Issue>>(resp, rawString);
        }

        /// <summary>
        /// Puts offset and limit first, then copies every value of every key from the caller's
        /// query into the same Query, and delegates to the query-based overload.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<Pagination<Issue>>> GetIssues(string accountName,
            string projectID, int offset = 0, int limit = 10, HttpClient.Query query = null, bool forceRefresh = true)
        {
            var paginateQuery = GetPaginationQuery(offset, limit);
            if (query != null)
            {
                foreach (var key in query.Keys)
                {
                    foreach (var value in query[key])
                    {
                        paginateQuery.Add(key, value);
                    }
                }
            }

            var modifiedQuery = AddSupplementaryData(paginateQuery);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            // The call goes through the other overload, which runs AddSupplementaryData on this
            // query again before sending.
            return await GetIssues(accountName, projectID, modifiedQuery, forceRefresh);
        }

        /// <summary>
        /// Fetches a single issue by ID with supplementary data in the query.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<Issue>> GetIssue(string accountName, string projectID, string issueID, HttpClient.Query query = null, bool forceRefresh = true)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var resp = await Get("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/issues/" + issueID + suffix);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Issue>(resp, rawString);
        }

        /// <summary>
        /// The Issue object is serialized as the POST body by the Post wrapper.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<Issue>> CreateIssue(string accountName, string projectID, Issue issue, HttpClient.Query query = null)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var resp = await Post("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/issues" + suffix, issue);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Issue>(resp, rawString);
        }

        public virtual async UniTask<HttpClient.Response<Issue>> EditIssue(string accountName, string projectID, Issue issue, HttpClient.Query query = null)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            // The path takes issue.ID, so the issue passed in must already carry the server's ID.
            var resp = await Patch("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/issues/" + issue.ID + suffix, issue);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Issue>(resp, rawString);
        }

        /// <summary>
        /// Only status 200 counts as success and skips reading the body. Any other status,
        /// including 204, passes the body text to Response&lt;bool&gt; so that its error handling
        /// applies.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<bool>> DeleteIssue(string accountName, string projectID,
            string issueID, HttpClient.Query query = null)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var resp = await Delete("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/issues/" + issueID + suffix);
            if (resp.StatusCode == HttpStatusCode.OK)
            {
                return new HttpClient.Response<bool>(resp, "true");
            }
            var rawStr = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<bool>(resp, rawStr);
        }

        /// <summary>
        /// Lists the comments of one issue.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<List<IssueComment>>> GetIssueComments(string accountName,
            string projectID, string issueID, HttpClient.Query query = null)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var resp = await Get("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/issues/" + issueID + "/comments" + suffix);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<List<IssueComment>>(resp, rawString);
        }

        /// <summary>
        /// Posts a new IssueComment under the given issue.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<IssueComment>> CreateIssueComment(string accountName,
            string projectID, string issueID, IssueComment comment, HttpClient.Query query = null)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var resp = await Post("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/issues/" + issueID + "/comments" + suffix, comment);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<IssueComment>(resp, rawString);
        }

        /// <summary>
        /// Posts the JObject body as given and returns the reply as a JObject, with no typed model
        /// on either side.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<JObject>> CreateIssueUGC(string accountName,
            string projectID, string issueID, JObject ugc, HttpClient.Query query = null)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var resp = await Post("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/issues/" + issueID + "/ugc" + suffix, ugc);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<JObject>(resp, rawString);
        }

        /// <summary>
        /// Lists the viewports attached to one issue.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<List<Viewport>>> GetIssueViewports(string accountName,
            string projectID, string issueID, HttpClient.Query query = null)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var resp = await Get("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/issues/" + issueID + "/viewports" + suffix);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<List<Viewport>>(resp, rawString);
        }

        /// <summary>
        /// Fetches one issue viewport by its ID.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<Viewport>> GetIssueViewport(string accountName,
            string projectID, string issueID, string viewportID, HttpClient.Query query = null)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var resp = await Get("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/issues/" + issueID + "/viewports/" + viewportID + suffix);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Viewport>(resp, rawString);
        }

        /// <summary>
        /// Posts a new viewport under the issue; the reply is the created Viewport.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<Viewport>> CreateIssueViewport(string accountName, string projectID, string issueID, Viewport viewport, HttpClient.Query query = null)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var resp = await Post("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/issues/" + issueID + "/viewports" + suffix, viewport);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Viewport>(resp, rawString);
        }

        public virtual async UniTask<HttpClient.Response<Viewport>> EditIssueViewport(string accountName, string projectID, string issueID, Viewport viewport, HttpClient.Query query = null)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            // The target is taken from viewport.ID, so the viewport must already exist on the
            // server.
            var resp = await Patch("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/issues/" + issueID + "/viewports/" + viewport.ID + suffix, viewport);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Viewport>(resp, rawString);
        }

        /// <summary>
        /// Returns a plain bool: true only for status 200, with no error details for any other
        /// status.
        /// </summary>
        public virtual async UniTask<bool> DeleteIssueViewport(string accountName, string projectID,
            string issueID, string viewportID, HttpClient.Query query = null)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var resp = await Delete("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/issues/" + issueID + "/viewports/" + viewportID + suffix);
            return resp.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Sends raw image bytes rather than JSON through Send. Content-Type goes in the content
        /// headers as "image/" plus imageType, which defaults to "jpg", and no extra request
        /// headers are set.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<FileAsset>> UploadIssueViewportScreenshot(string accountName,
            string projectID, string issueID, byte[] rawBytes, HttpClient.Query query = null, string imageType = "jpg")
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "image/" + imageType);
            var resp = await Send(HttpMethod.Post, "/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/issues/" + issueID + "/screenshots" + suffix, rawBytes, null, headers);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<FileAsset>(resp, rawString);
        }

        /// <summary>
        /// Patches the viewport JSON to the viewport's screenshots sub-resource. Status 200 yields
        /// true without reading the body; other statuses pass the body to Response&lt;bool&gt;.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<bool>> UpdateIssueViewportScreenshot(string accountName,
            string projectID, string issueID, Viewport viewport, HttpClient.Query query = null)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var resp = await Patch("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/issues/" + issueID + "/viewports/" + viewport.ID + "/screenshots" + suffix, viewport);
            if (resp.StatusCode == HttpStatusCode.OK)
            {
                return new HttpClient.Response<bool>(resp, "true");
            }

            var rawStr = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<bool>(resp, rawStr);
        }

        /// <summary>
        /// Project-level viewports are reached without an issue segment in the path.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<List<Viewport>>> GetProjectViewports(string accountName,
            string projectID, HttpClient.Query query = null)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var resp = await Get("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/viewports" + suffix);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<List<Viewport>>(resp, rawString);
        }

        /// <summary>
        /// Fetches one project viewport by ID.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<Viewport>> GetProjectViewport(string accountName,
            string projectID, string viewportID, HttpClient.Query query = null)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var resp = await Get("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/viewports/" + viewportID + suffix);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Viewport>(resp, rawString);
        }

        /// <summary>
        /// Posts a new viewport directly under the project.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<Viewport>> CreateProjectViewport(string accountName,
            string projectID, Viewport viewport, HttpClient.Query query = null)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var resp = await Post("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/viewports" + suffix, viewport);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Viewport>(resp, rawString);
        }

        /// <summary>
        /// Like EditIssueViewport, the path uses viewport.ID, so the viewport must already have
        /// one.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<Viewport>> EditProjectViewport(string accountName, string projectID, Viewport viewport, HttpClient.Query query = null)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var resp = await Patch("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/viewports/" + viewport.ID + suffix, viewport);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<Viewport>(resp, rawString);
        }

        /// <summary>
        /// True only for status 200; any other status gives false with no message.
        /// </summary>
        public virtual async UniTask<bool> DeleteProjectViewport(string accountName, string projectID, string viewportID, HttpClient.Query query = null)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var resp = await Delete("/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/viewports/" + viewportID + suffix);
            return resp.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Same raw-bytes upload as the issue variant, but the content type is always "image/jpg".
        /// </summary>
        public virtual async UniTask<HttpClient.Response<FileAsset>> UploadProjectViewportScreenshot(string accountName,
            string projectID, byte[] rawBytes, HttpClient.Query query = null)
        {
            var modifiedQuery = AddSupplementaryData(query);
            var suffix = modifiedQuery == null ? "" : "?" + modifiedQuery.ToQueryString();
            var headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "image/jpg");
            var resp = await Send(HttpMethod.Post, "/hubs/" + Backend + "/organizations/" + accountName + "/projects/" + projectID + "/screenshots" + suffix, rawBytes, null, headers);
            var rawString = await resp.Content.ReadAsStringAsync();
            return new HttpClient.Response<FileAsset>(resp, rawString);
        }

        #region WrappedMethods

        /// <summary>
        /// Each wrapper sends once and, on 401 only, awaits Refresh and sends the same request
        /// again. The retry happens whatever Refresh returns, and its response is returned as is,
        /// so a second 401 reaches the caller. Any other status, including other errors, is
        /// returned without a retry.
        /// </summary>
        public async UniTask<HttpResponseMessage> Get(string url)
        {
            var resp = await HttpClient.Get(url);
            if (resp.StatusCode != HttpStatusCode.Unauthorized)
                return resp;
            await Refresh();
            return await HttpClient.Get(url);
        }

        /// <summary>
        /// On a retry the same body object is serialized and sent again.
        /// </summary>
        public async UniTask<HttpResponseMessage> Post(string url, object body)
        {
            var resp = await HttpClient.Post(url, body);
            if (resp.StatusCode != HttpStatusCode.Unauthorized)
                return resp;
            await Refresh();
            return await HttpClient.Post(url, body);
        }


        /// <summary>
        /// Same single refresh-and-retry on 401 as Get.
        /// </summary>
        public async UniTask<HttpResponseMessage> Patch(string url, object body)
        {
            var resp = await HttpClient.Patch(url, body);
            if (resp.StatusCode != HttpStatusCode.Unauthorized)
                return resp;
            await Refresh();
            return await HttpClient.Patch(url, body);
        }

        /// <summary>
        /// Same single refresh-and-retry on 401 as Get.
        /// </summary>
        public async UniTask<HttpResponseMessage> Delete(string url)
        {
            var resp = await HttpClient.Delete(url);
            if (resp.StatusCode != HttpStatusCode.Unauthorized)
                return resp;
            await Refresh();
            return await HttpClient.Delete(url);
        }

        /// <summary>
        /// Sends a raw byte payload with optional request and content headers. On a 401 the same
        /// byte array and header dictionaries are reused for the single retry after Refresh.
        /// </summary>
        public async UniTask<HttpResponseMessage> Send(HttpMethod method, string url, byte[] rawData, Dictionary<string,string> requestHeaders = null, Dictionary<string,string> contentHeaders = null)
        {
            var resp = await HttpClient.Send(method, url, rawData, requestHeaders, contentHeaders);
            if (resp.StatusCode != HttpStatusCode.Unauthorized)
                return resp;
            await Refresh();
            return await HttpClient.Send(method, url, rawData, requestHeaders, contentHeaders);
        }

        #endregion
    }
}
