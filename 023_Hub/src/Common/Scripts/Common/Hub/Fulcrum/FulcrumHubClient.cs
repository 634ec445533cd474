/*
 * Connects the hub interface to a backend that offers token-auth REST endpoints and BCF 2.1
 * routes. It signs users in through an external OpenID provider and deep links, keeps the tenant
 * and organization-unit headers in step with a supplementary-data map, and maps the backend's
 * sessions, projects, stash files, form templates and issues onto the hub's own models. Most reads
 * share one pattern: reuse a cached raw response under a composite key unless forced, otherwise
 * call the API, parse the response envelope, and cache only when the HTTP status and the
 * envelope's success flag both pass. Issue work relies on correspondence, parent, item and
 * file-history IDs set beforehand through SetSupplementaryData or the SupplementaryData_
 * properties. Adding a viewpoint needs a fixed order: CreateIssue stores the issue,
 * UploadIssueViewportScreenshot holds the image, and CreateIssueViewport consumes both under the
 * same issue ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using WelmeTor.Common.HTTP;
using System.Text;
using WelmeTor.Common.IMF;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using HttpClient = WelmeTor.Common.HTTP.HttpClient;
using System.Text.RegularExpressions;

namespace WelmeTor.Common.Hub.Fulcrum
{
    public class FulcrumHubClient : HubClient
    {
        /// <summary>
        /// Header that carries the tenant. The SupplementaryData_TenantID setter writes it into the
        /// default request headers, and GetStash and GetFulcrumPlusExternalAuthenticate also set it
        /// on their own messages.
        /// </summary>
        public const string HeaderNameTenantId = "Abp-TenantId";
        /// <summary>
        /// Header that carries the organization unit, kept in the default headers by
        /// SupplementaryData_OrganizationUnitID and set per message by GetStash.
        /// </summary>
        public const string HeaderNameOrganizationUnitId = "Lt-Ou";
        public const string FulcrumProductionBaseURL = "https://portal.example";
        public const string FulcrumStagingBaseURL = "https://portal-uat.example";
        /// <summary>
        /// Name passed to the base constructor as this client's backend identifier.
        /// </summary>
        public const string BackendID = "fulcrum";
        /// <summary>
        /// Typed copies of the organization-unit and tenant IDs, where zero means unset. They
        /// change only through the SupplementaryData_ setters or the two Clear methods, which also
        /// keep the default headers in step.
        /// </summary>
        private int _organizationUnitId;
        private int _tenantId;
        /// <summary>
        /// Static, so every instance shares it: the last client constructed decides which base
        /// address FulcrumBaseURL returns when ServerURL is null.
        /// </summary>
        private static bool _isStaging = false;

        /// <summary>
        /// Screenshot bytes keyed by issue ID. UploadIssueViewportScreenshot fills this, and
        /// CreateIssueViewport removes the entry once the viewpoint and its comment are posted. The
        /// data lives only in memory for the life of this instance.
        /// </summary>
        protected readonly Dictionary<string, byte[]> _screenshotTempStorage = new Dictionary<string, byte[]>();
        /// <summary>
        /// JSON copies of issues made by CreateIssue, keyed by the issue GUID the backend returned.
        /// CreateIssueViewport needs the entry to build a viewpoint and removes it on success.
        /// </summary>
        protected readonly Dictionary<string, Issue> _issueStorage = new Dictionary<string, Issue>();

        /* Additional Data that is not defined in BCF Standards */
        protected int _correspondenceID;
        /// <summary>
        /// Parsed integer forms of the string supplementary values. When the parent or root-parent
        /// ID is zero, GetIssues and the CreateIssue payload fall back to the correspondence ID.
        /// </summary>
        protected int _parentID;
        protected int _rootParentID;
        /// <summary>
        /// File history ID sent with each new issue attachment and used to look up shared
        /// coordinates.
        /// </summary>
        protected int _fileRefHistoryID;
        /// <summary>
        /// Item (file reference) ID. GetIssues refuses to run while it is null or empty, and
        /// CreateIssue attaches it to each new issue.
        /// </summary>
        protected string _itemID;
        /* End of additional data */

        public FulcrumHubClient(string baseURL, string persistentDataPath, string proxyUrl = null) : base(ServerURL ?? (baseURL.Contains("staging") || baseURL.Contains("uat")? FulcrumStagingBaseURL : FulcrumProductionBaseURL), BackendID, persistentDataPath, proxyUrl)
        {
            // The same test as in the base call: a base URL containing "staging" or "uat" selects
            // the staging address, and any other URL selects production. The choice only matters
            // while ServerURL is null.
            _isStaging = baseURL.Contains("staging") || baseURL.Contains("uat");
            if (!string.IsNullOrEmpty(proxyUrl))
            {
                var proxyObject = new WebProxy(new Uri(proxyUrl));
            }
        }

        /// <summary>
        /// Returns the external sign-in providers, or null when the body could not be read as the
        /// envelope. A response already cached under the fixed key is reused unless forceRefresh is
        /// true.
        /// </summary>
        public virtual async UniTask<List<ExternalAuthenticationProvider>> GetExternalAuthenticationProviders(bool forceRefresh = false)
        {
            var key = "GetExternalAuthenticationProviders";
            HttpResponseMessage rawResp;
            if (!forceRefresh && IsKeyInCache(key))
            {
                rawResp = GetCachedResponse(key);
            }
            else
            {
                var message = new HttpRequestMessage(HttpMethod.Get, $"{FulcrumBaseURL}/api/TokenAuth/GetExternalAuthenticationProviders");
                rawResp = await HttpClient.Send(message);
            }
            var content = await rawResp.Content.ReadAsStringAsync();
            var resp = new HttpClient.Response<FulcrumDefaultResponse<List<ExternalAuthenticationProvider>>>(rawResp, content);
            List<ExternalAuthenticationProvider> items = null;
            // A null Results means the envelope did not parse. The caller then gets null rather
            // than an empty list.
            if (resp.Results != null)
            {
                items = resp.Results.Result;
            }
            return items;
        }

        /// <summary>
        /// Exchanges the stored refresh token for a new access token, keeping the same refresh
        /// token and passing both back into SetTokens. An HTTP error, a missing envelope or
        /// success=false returns false without touching either token.
        /// </summary>
        public override async UniTask<HttpClient.Response<bool>> Refresh()
        {
            Logger.Log($"[FulcrumHubClient][Refresh] Refreshing token");
            // Only whether each token exists is logged; the values themselves are replaced by a
            // placeholder.
            Logger.Log($"[FulcrumHubClient][Refresh] Current Access Token: {(string.IsNullOrEmpty(Token) ? "<none>" : "<redacted>")}");
            Logger.Log($"[FulcrumHubClient][Refresh] Current Refresh Token: {(string.IsNullOrEmpty(RefreshToken) ? "<none>" : "<redacted>")}");
            var refreshToken = RefreshToken;
            var postData = new Dictionary<string, string>()
            {
                {"refreshToken", refreshToken}
            };
            var rawResp = await HttpClient.Post($"/api/TokenAuth/RefreshToken", postData);
            var content = await rawResp.Content.ReadAsStringAsync();
            Logger.Log($"[FulcrumHubClient][Refresh] Status: {rawResp.StatusCode}");
            var resp = new HttpClient.Response<FulcrumDefaultResponse<Dictionary<string, string>>>(rawResp, content);
            if (!rawResp.IsSuccessStatusCode || resp.Results == null ||
                !resp.Results.success)
            {
                Logger.LogWarning("[FulcrumHubClient][Refresh] Refresh has failed");
                return new HttpClient.Response<bool>(rawResp, false);
            }

            // The envelope's result is a string map, and its "accessToken" entry becomes the new
            // access token.
            var newAccessToken = resp.Results.Result["accessToken"];
            SetTokens(newAccessToken, refreshToken);
            Logger.Log("[FulcrumHubClient][Refresh] Refresh successful");
            return new HttpClient.Response<bool>(rawResp, true);
        }

        /// <summary>
        /// Posts an external-provider sign-in and stores the returned tokens. The request needs a
        /// tenant ID, so when none is set the default-tenant session lookup runs first.
        /// GetSessionInfo(true) assigns SupplementaryData_TenantID from the returned tenant, which
        /// fills _tenantId before the header below is built.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<ExternalAuthenticationResult>> GetFulcrumPlusExternalAuthenticate(ExternalAuthenticationPayload payload)
        {
            var defaultTenantUsed = false;
            if (_tenantId == 0)
            {
                await GetSessionInfo(true);
            }
            var stringContent = new StringContent(JsonConvert.SerializeObject(payload));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            // The tenant header is put on this message directly, so the current _tenantId is sent
            // whatever the default headers hold.
            var message = new HttpRequestMessage(HttpMethod.Post, $"{FulcrumBaseURL}/api/TokenAuth/ExternalAuthenticate")
            {
                Headers =
                {
                    { HeaderNameTenantId, $"{_tenantId}" },
                },
                Content = stringContent
            };
            var rawResp = await HttpClient.Send(message);
            Logger.LogWarning($"[GetFulcrumPlusExternalAuthenticate] TenantId: {_tenantId}");
            Logger.LogWarning($"[GetFulcrumPlusExternalAuthenticate] Payload provider: {payload.authProvider}");
            Logger.LogWarning($"[GetFulcrumPlusExternalAuthenticate] RequestMessage: {rawResp.RequestMessage.ToString()}");
            var content = await rawResp.Content.ReadAsStringAsync();
            Logger.LogWarning($"[GetFulcrumPlusExternalAuthenticate] Status: {rawResp.StatusCode}");
            var resp = new HttpClient.Response<FulcrumDefaultResponse<ExternalAuthenticationResult>>(rawResp, content);
            if (defaultTenantUsed)
            {
                ClearTenantId();
            }
            // Failure returns the raw response with an empty JSON object body.
            // LoginViaExternalAuthenticate then finds no access token and reports the sign-in as
            // failed.
            if (resp.Results == null
                || !resp.Results.success
               || resp.Results.Result == null)
            {
                Logger.LogWarning("[GetFulcrumPlusExternalAuthenticate] Unable to pass Authentication");
                return new HttpClient.Response<ExternalAuthenticationResult>(rawResp, "{}");
            }
            var data = resp.Results.Result;
            // Tokens are replaced only when both are present. A result carrying just one of them
            // leaves the stored pair as it was.
            if (!string.IsNullOrEmpty(data.accessToken) && !string.IsNullOrEmpty(data.refreshToken))
            {
                SetTokens(data.accessToken, data.refreshToken);
            }
            return new HttpClient.Response<ExternalAuthenticationResult>(rawResp, data);
       }

        /// <summary>
        /// Fetches the current login information, or the default tenant's view of it through the
        /// tenantid query parameter. The two forms are cached under separate keys, and only
        /// successful responses are cached. On failure the result carries an empty JSON object body
        /// instead of session data.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<SessionInformation>> GetSessionInfo(bool getDefaultTenant = false, bool forceRefresh = false)
        {
            string keyName = "GetSessionInfo" + (getDefaultTenant? "::GetDefaultTenant" : "");
            HttpResponseMessage rawResp;
            if (!forceRefresh && IsKeyInCache(keyName))
            {
                rawResp = GetCachedResponse(keyName);
            }
            else
            {
                rawResp = await Get("/api/services/app/Session/GetCurrentLoginInformations" + (getDefaultTenant ? "?tenantid=portal": ""));
            }

            var content = await rawResp.Content.ReadAsStringAsync();
            var resp = new HttpClient.Response<FulcrumDefaultResponse<SessionInformation>>(rawResp, content);
            if (!rawResp.IsSuccessStatusCode || resp.Results == null || !resp.Results.success)
            {
                return new HttpClient.Response<SessionInformation>(rawResp, "{}");
            }
            SetCachedResponse(keyName, rawResp);
            // Only the default-tenant lookup changes client state. It records the returned
            // tenant's ID, and the property setter then puts the tenant header on later requests.
            if (getDefaultTenant && resp.Results.Result != null && resp.Results.Result.tenant != null)
            {
                SupplementaryData_TenantID = resp.Results.Result.tenant.id;
            }
            return new HttpClient.Response<SessionInformation>(resp.RawResponse, resp.Results.Result);
        }

        /// <summary>
        /// Resets tokens, both ID headers, the response cache and the supplementary data. The next
        /// sign-in therefore starts with no tenant, no organization unit and no cached answers from
        /// the previous user.
        /// </summary>
        public override async UniTask Logout()
        {
            SetTokens("", "");
            ClearOrganizationUnitId();
            ClearTenantId();
            ClearCache();
            ClearSupplementaryData();
            await UniTask.Run(() => { });
        }

        /// <summary>
        /// The tenant setter only adds the header for non-zero values, so setting zero through it
        /// alone would leave the old header in place. Removing the header here is what stops it
        /// being sent.
        /// </summary>
        public virtual void ClearTenantId()
        {
            SupplementaryData_TenantID = 0;
            HttpClient.DefaultRequestHeaders.Remove(HeaderNameTenantId);
        }

        /// <summary>
        /// Same reasoning as ClearTenantId: the zero assignment keeps the header, so it is removed
        /// explicitly.
        /// </summary>
        public virtual void ClearOrganizationUnitId()
        {
            SupplementaryData_OrganizationUnitID = 0;
            HttpClient.DefaultRequestHeaders.Remove(HeaderNameOrganizationUnitId);
        }

        /// <summary>
        /// Builds the hub user from the session information, which may come from cache. When there
        /// is no session or no user, the session response's status is set to BadRequest and its
        /// body becomes a serialized error message.
        /// </summary>
        public override async UniTask<HttpClient.Response<User>> GetUser()
        {
            var sessionInfoResp = await GetSessionInfo(false, false);
            if (sessionInfoResp.Results == null || sessionInfoResp.Results.user == null)
            {
                sessionInfoResp.RawResponse.StatusCode = HttpStatusCode.BadRequest;
                var error = new HttpClient.ErrorResponse()
                {
                    Error = "Unable to get user from fulcrum api"
                };
                return new HttpClient.Response<User>(sessionInfoResp.RawResponse, JsonConvert.SerializeObject(error));
            }

            SessionInformation sessionInfo = sessionInfoResp.Results;
            FulcrumUser user;
            // The user is already known to be present here, so this branch runs when the session
            // has no tenant. The token is refreshed and the session re-read bypassing the cache.
            // If either step fails, the client logs out and returns an error response with
            // BadRequest status.
            if (sessionInfo.user == null || sessionInfo.tenant == null)
            {
                Logger.Log("[GetUser] Attempting refresh");
                var refreshResult = await Refresh();
                var refreshSuccess = refreshResult == null? false: refreshResult.Results;
                if (refreshSuccess)
                {
                    sessionInfoResp = await GetSessionInfo(false, true);
                    sessionInfo = sessionInfoResp.Results;
                }
                if (!refreshSuccess || sessionInfo?.user == null || sessionInfo.tenant == null)
                {
                    await Logout();
                    return HttpClient.Response<User>.NewErrorResponse("[GetUser] Unauthorized", HttpStatusCode.BadRequest);
                }
            }
            user = sessionInfo.user;
            // First and last name come from name and surname. The email is stored in the OAuth map
            // under the backend enum's name.
            var currentUser = new User()
            {
                FirstName = user.name,
                LastName = user.surname,
                ID = user.id,
                OAuth = new Dictionary<string, OAuth>{
                    {global::WelmeTor.Common.Hub.Backend.Fulcrum.ToString(), new OAuth()
                    {
                        AppUserEmail = user.emailAddress
                    }}
                }
            };
            var resp = new HttpClient.Response<User>(sessionInfoResp.RawResponse, currentUser);
            return resp;
        }

        /// <summary>
        /// Maps each organization unit listed in the session to a hub Organization with its ID,
        /// internal name and display name. A missing session gives an empty body with the session
        /// response's status.
        /// </summary>
        public override async UniTask<HttpClient.Response<List<Organization>>> GetOrganizations(HttpClient.Query query = null)
        {
            var sessionInfoResp = await GetSessionInfo(false, false);
            if (sessionInfoResp.Results == null)
            {
                return new HttpClient.Response<List<Organization>>(sessionInfoResp.RawResponse, "");
            }
            var fulcrumOrganizations = sessionInfoResp.Results.userOrganizationUnits;
            var organizations = new List<Organization>();
            foreach (var fulcrumOrganization in fulcrumOrganizations)
            {
                var organization = new Organization()
                {
                    ID = fulcrumOrganization.id,
                    AccountName = fulcrumOrganization.internalName,
                    DisplayName = fulcrumOrganization.displayName
                };
                // Extensions is filled with the organization's own serialized properties as a
                // string map. If that round trip throws, the exception is swallowed and the
                // organization is still added.
                try
                {
                    organization.Extensions = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(organization));
                }
                catch
                {
                }
                organizations.Add(organization);
            }
            return new HttpClient.Response<List<Organization>>(sessionInfoResp.RawResponse, organizations);
        }

        /// <summary>
        /// Always bypasses the cache for the project list, and does not use accountName or query.
        /// Numeric project IDs become strings here, so GetProject and GetProjectUsers receive IDs
        /// that must parse back to integers.
        /// </summary>
        public override async UniTask<HttpClient.Response<List<Project>>> GetProjects(string accountName, HttpClient.Query query = null)
        {
            var fulcrumProjectsResp = await GetFulcrumProjects(true);
            if (!fulcrumProjectsResp.RawResponse.IsSuccessStatusCode)
            {
                // On an HTTP failure the result is an empty JSON array body carrying the failing
                // status.
                return new HttpClient.Response<List<Project>>(fulcrumProjectsResp.RawResponse, "[]");
            }
            var fulcrumProjects = fulcrumProjectsResp.Results;
            var projects = new List<Project>();
            foreach (var fulcrumProject in fulcrumProjects)
            {
                projects.Add(new Project()
                {
                    ID = fulcrumProject.id.ToString(),
                    Name = fulcrumProject.name
                });
            }
            return new HttpClient.Response<List<Project>>(fulcrumProjectsResp.RawResponse, projects);
        }

        /// <summary>
        /// int.Parse throws on a non-numeric projectId, so callers must pass IDs in the form
        /// GetProjects produces.
        /// </summary>
        public override async UniTask<HttpClient.Response<List<ProjectUser>>> GetProjectUsers(string accountName, string projectId, HttpClient.Query query = null)
        {
            var projectIdValue = int.Parse(projectId);
            var extensionsResp = await GetProjectExtensions(projectIdValue, false);
            if (!extensionsResp.RawResponse.IsSuccessStatusCode)
            {
                return new HttpClient.Response<List<ProjectUser>>(extensionsResp.RawResponse, new List<ProjectUser>());
            }
            var userExtensions = extensionsResp.Results.user_id_type_extension;
            var projectUsers = new List<ProjectUser>();
            // Every user listed in the project extensions gets create, read, update and delete
            // permissions; nothing in the response narrows them.
            foreach (var userExtension in userExtensions)
            {
                projectUsers.Add(new ProjectUser()
                {
                    Email = userExtension.emailAddress,
                    FirstName = userExtension.name,
                    LastName = userExtension.surname,
                    Permissions = new Permission()
                    {
                        Create = true,
                        Read = true,
                        Update = true,
                        Delete = true
                    }
                });
            }
            return new HttpClient.Response<List<ProjectUser>>(extensionsResp.RawResponse, projectUsers);
        }

        /// <summary>
        /// Finds one project by ID in the full list from GetProjects. When the ID is absent, the
        /// list call's status is kept, so a success status can arrive with no project and callers
        /// should check Results.
        /// </summary>
        public override async UniTask<HttpClient.Response<Project>> GetProject(string accountName, string projectID, HttpClient.Query query = null)
        {
            var projectsResp = await GetProjects(accountName, query);
            if (!projectsResp.RawResponse.IsSuccessStatusCode || projectsResp.Results == null || !projectsResp.Results.Exists(p => p.ID == projectID))
            {
                return new HttpClient.Response<Project>(projectsResp.RawResponse, "");
            }
            var project = projectsResp.Results.Find(p => p.ID == projectID);
            return new HttpClient.Response<Project>(projectsResp.RawResponse, project);
        }

        /// <summary>
        /// Presents a stash as a one-level tree: a made-up root directory whose ID is the given
        /// fileID, with one file child per stash entry. Each child's ID is its file reference ID
        /// and its path is the file's name. The stash is read with the client's current
        /// organization unit and tenant and may come from cache.
        /// </summary>
        public override async UniTask<HttpClient.Response<FileObject>> GetFile(string accountName, string projectID, string fileID, HttpClient.Query query = null)
        {
            var stashResp = await GetStash(fileID, _organizationUnitId, _tenantId, false);
            if (!stashResp.RawResponse.IsSuccessStatusCode)
            {
                return new HttpClient.Response<FileObject>(stashResp.RawResponse, "");
            }
            var files = stashResp.Results.files;
            var root = new FileObject()
            {
                ID = fileID,
                ProjectID = projectID,
                IsDirectory = true,
                ParentID = null,
                FileName = "Root",
                FilePath = "root",
                URL = FulcrumBaseURL,
                Children = new List<FileObject>()
            };
            foreach (var file in files)
            {
                root.Children.Add(new FileObject()
                {
                    ID = file.fileRefId,
                    ProjectID = projectID,
                    IsDirectory = false,
                    ParentID = fileID,
                    FileName = file.displayName,
                    FilePath = file.name,
                    URL = file.url
                });
            }
            return new HttpClient.Response<FileObject>(stashResp.RawResponse, root);
        }

        /// <summary>
        /// Returns an OK response with an empty JSON array and contacts no server.
        /// </summary>
        public override async UniTask<HttpClient.Response<List<string>>> GetProjectInfo(string accountName, string projectID, HttpClient.Query query = null)
        {
            return await UniTask.FromResult(new HttpClient.Response<List<string>>(new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            }, "[]"));
        }

        /// <summary>
        /// Issue types come from the organization unit's issue form. GetFormTemplate finds the
        /// issue definition, GetFormBuilder loads its fields, and the options of the first
        /// DynamicDropdown field whose text is "Type" become the types, each converted with its
        /// list index. A missing template returns that response's raw body. A missing field or any
        /// exception returns an empty JSON array with the form builder's status.
        /// </summary>
        public override async UniTask<HttpClient.Response<List<IssueType>>> GetIssueTypes(string accountName, string projectID, HttpClient.Query query = null, bool forceRefresh = false)
        {
            var formTemplateResp = await GetFormTemplate(_organizationUnitId, false);
            if (formTemplateResp.Results == null || formTemplateResp.Results.issueDefinition == null)
            {
                Logger.LogWarning("[FulcrumHubClient][GetIssueTypes] Unable to get form template from Fulcrum api.");
                var rawResponse = formTemplateResp.RawResponse;
                var rawContent = await formTemplateResp.RawResponse.Content.ReadAsStringAsync();
                return new HttpClient.Response<List<IssueType>>(rawResponse, rawContent);
            }
            int formTemplateId = formTemplateResp.Results.issueDefinition.id;
            var formBuilderResp = await GetFormBuilder(_organizationUnitId, formTemplateId, false);
            var resp = new HttpClient.Response<List<IssueType>>(formBuilderResp.RawResponse, "[]");
            try
            {
                var issueTypeFields = formBuilderResp.Results.formFieldsList.Where(x => x.element == "DynamicDropdown" && x.text == "Type").ToList();
                if (issueTypeFields.Count == 0)
                {
                    Logger.LogWarning("[FulcrumHubClient][GetIssueTypes] Unable to get issue Type element from form builder.");
                    return resp;
                }
                var issueTypeField = issueTypeFields[0];
                var options = issueTypeField.options;
                var issueTypes = new List<IssueType>();
                for (int i = 0; i < options.Count; i++)
                {
                    var issueType = FulcrumExtensions.ToWelmeTorIssueType(options[i], i, true, "ffffff");
                    try
                    {
                        // Extensions record which form field, form template and organization unit
                        // an option came from. A failure here is logged, and the type is added
                        // without them.
                        issueType.Extensions = JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(new Dictionary<string, object>()
                        {
                            {"formFieldId", issueTypeField.id},
                            {"formTemplateId", formTemplateId},
                            {"organizationUnitId", _organizationUnitId}
                        }));
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning($"[FulcrumHubClient][GetIssueTypes][{i}]  Unable to add Extensions. {e}");
                    }
                    issueTypes.Add(issueType);
                }
                resp = new HttpClient.Response<List<IssueType>>(formBuilderResp.RawResponse, issueTypes);
            }
            catch (Exception e)
            {
                Logger.LogError($"[FulcrumHubClient][GetIssueTypes] Error {e}");
            }
            return resp;
        }

        /// <summary>
        /// Statuses come from the Workflow field labelled "Topic Status". Its transition rules map
        /// a state to the states reachable from it, and the list reachable from the field's default
        /// value becomes the set of statuses. Example: default "open" with transitions {"open": [A,
        /// B]} yields A at index 0 and B at index 1.
        /// </summary>
        public override async UniTask<HttpClient.Response<List<IssueStatus>>> GetIssueStatuses(string accountName, string projectID, HttpClient.Query query = null, bool forceRefresh = false)
        {
            var formTemplateResp = await GetFormTemplate(_organizationUnitId, false);
            if (formTemplateResp.Results == null || formTemplateResp.Results.issueDefinition == null)
            {
                Logger.LogWarning("[FulcrumHubClient][GetIssueStatuses] Unable to get form template from Fulcrum api.");
                var rawResponse = formTemplateResp.RawResponse;
                var rawContent = await formTemplateResp.RawResponse.Content.ReadAsStringAsync();
                return new HttpClient.Response<List<IssueStatus>>(rawResponse, rawContent);
            }
            int formTemplateId = formTemplateResp.Results.issueDefinition.id;
            var formBuilderResp = await GetFormBuilder(_organizationUnitId, formTemplateId, false);
            var resp = new HttpClient.Response<List<IssueStatus>>(formBuilderResp.RawResponse, "[]");
            try
            {
                var workflowFields = formBuilderResp.Results.formFieldsList.Where(x => x.element == "Workflow" && x.label == "Topic Status").ToList();
                if (workflowFields.Count == 0)
                {
                    Logger.LogWarning("[FulcrumHubClient][GetIssueStatuses] Unable to get workflow element from form builder.");
                    return resp;
                }
                var workflowField = workflowFields[0];
                var transitions = workflowField.properties.transitionRules.transitions;
                // A default value with no transitions entry, or with an empty list, returns the
                // empty-array response rather than an empty status list.
                if (!transitions.TryGetValue(workflowField.defaultValue, out var statusOptions) || statusOptions.Count == 0)
                {
                    Logger.LogWarning("[FulcrumHubClient][GetIssueStatuses] Unable to parse list of transitions for default transition. Transition: " + JsonConvert.SerializeObject(transitions));
                    return resp;
                }
                var issueStatuses = new List<IssueStatus>();
                for (int i = 0; i < statusOptions.Count; i++)
                {
                    var item = statusOptions[i];
                    var issueStatus = FulcrumExtensions.ToWelmeTorIssueStatus(item, i, true);
                    try
                    {
                        // The "raw" extension keeps the full workflow option whose id matches the
                        // transition item, or null when none matches.
                        issueStatus.Extensions = JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(new Dictionary<string, object>()
                        {
                            {"raw", workflowField.options.Find(o => o.id == item.id)},
                            {"formFieldId", workflowField.id},
                            {"formTemplateId", formTemplateId},
                            {"organizationUnitId", _organizationUnitId}
                        }));
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning($"[FulcrumHubClient][GetIssueStatuses][{i}]  Unable to add Extensions. {e}");
                    }
                    issueStatuses.Add(issueStatus);
                }
                resp = new HttpClient.Response<List<IssueStatus>>(formBuilderResp.RawResponse, issueStatuses);
            }
            catch (Exception e)
            {
                Logger.LogError($"[FulcrumHubClient][GetIssueStatuses] Error {e}");
            }
            return resp;
        }

        /// <summary>
        /// Lists issues of the current correspondence for the attached items. Supplementary data
        /// must hold a non-zero correspondence ID and a non-empty item ID. If either is missing, or
        /// projectID is not an integer, a BadRequest response with an empty object body is returned
        /// and no request is made.
        /// </summary>
        public override async UniTask<HttpClient.Response<Pagination<Issue>>> GetIssues(string accountName, string projectID, HttpClient.Query query = null, bool forceRefresh = true)
        {
            var badRequestResp = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.BadRequest
            };
            var fullQuery = AddSupplementaryData(query);
            if (!int.TryParse(projectID, out var projectIdValue))
            {
                Logger.LogError("[FulcrumHubClient][GetIssues] Unable to convert projectID to integer");
                return new HttpClient.Response<Pagination<Issue>>(badRequestResp, "{}");
            }
            var hasCorrespondenceID = _correspondenceID != 0;
            var hasRootParentID = _rootParentID != 0;
            var hasItemID = !string.IsNullOrEmpty(_itemID);
            if (fullQuery == null || !hasCorrespondenceID || !hasItemID)
            {
                Logger.LogError($"[FulcrumHubClient][GetIssues] Query is invalid [correspondenceID:{hasCorrespondenceID}, rootParentID:{hasRootParentID}, itemID:{hasItemID}]");
                return new HttpClient.Response<Pagination<Issue>>(badRequestResp, "{}");
            }
            int limit = 0;
            int offset = 0;
            // A non-zero root parent ID takes precedence over the correspondence ID as the
            // container whose issues are listed.
            var correspondenceID = _rootParentID == 0 ? _correspondenceID : _rootParentID;
            // The itemID values of the merged query become attachment filters in GetFulcrumIssues.
            var attachmentIDs = fullQuery.Get("itemID");
            var fulcrumQuery = new HttpClient.Query();
            // Only three hub query keys are translated and every other key is dropped. Example:
            // limit=20 and offset=40 become $top=20 and $skip=40, and filter[status] values pass
            // through as $topic_status.
            foreach (var key in fullQuery.Keys)
            {
                switch (key)
                {
                    case "filter[status]":
                        fulcrumQuery.Add("$topic_status", fullQuery.Get(key));
                        break;
                    case "limit":
                        var limitValues = fullQuery.Get(key);
                        if (limitValues.Count > 0)
                        {
                            // An unparseable value leaves the number at zero, and "0" is still
                            // sent.
                            int.TryParse(limitValues[0], out limit);
                        }
                        fulcrumQuery.Add("$top", limit.ToString());
                        break;
                    case "offset":
                        var offsetValues = fullQuery.Get(key);
                        if (offsetValues.Count > 0)
                        {
                            int.TryParse(offsetValues[0], out offset);
                        }
                        fulcrumQuery.Add("$skip", offset.ToString());
                        break;
                }
            }
            var issuesResp = await GetFulcrumIssues(projectIdValue, correspondenceID, attachmentIDs, fulcrumQuery, forceRefresh);
            if (issuesResp.Results == null)
            {
                Logger.LogWarning("[FulcrumHubClient][GetIssues] Unable to get issues from Fulcrum api.");
                return new HttpClient.Response<Pagination<Issue>>(issuesResp.RawResponse, "{}");
            }
            var pagination = new Pagination<Issue>()
            {
                Count = issuesResp.Results.Count,
                Limit = limit,
                Offset = offset,
                Results = new List<Issue>()
            };
            foreach (var fulcrumIssue in issuesResp.Results)
            {
                pagination.Results.Add(FulcrumExtensions.ToWelmeTor(fulcrumIssue, projectID));
            }
            Logger.Log($"[FulcrumHubClient][GetIssues] Issue count {pagination.Count}");
            return new HttpClient.Response<Pagination<Issue>>(issuesResp.RawResponse, pagination);
        }

        /// <summary>
        /// Loads the whole issue list with the same query and picks the issue whose ID matches. An
        /// ID not in the list gives null Results with the list call's status. forceRefresh defaults
        /// to true, so each call normally reaches the server.
        /// </summary>
        public override async UniTask<HttpClient.Response<Issue>> GetIssue(string accountName, string projectID, string issueID, HttpClient.Query query = null, bool forceRefresh = true)
        {
            var issuesResp = await GetIssues(accountName, projectID, query, forceRefresh);
            if (issuesResp.Results == null)
            {
                Logger.LogWarning($"[FulcrumHubClient][GetIssue] Unable to get issue [ID:{issueID}]");
                return new HttpClient.Response<Issue>(issuesResp.RawResponse, "{}");
            }
            try
            {
                var issue = issuesResp.Results.Results.Find(i => i.ID == issueID.ToString());
                Logger.LogWarning($"[FulcrumHubClient][GetIssue] Get issue [{issueID}]: {JsonConvert.SerializeObject(issue)}");
                return new HttpClient.Response<Issue>(issuesResp.RawResponse, issue);
            }
            catch (Exception e)
            {
                var message = $"[FulcrumHubClient][GetIssue] Unable to find issue. {e}";
                Logger.LogWarning(message);
                return HttpClient.Response<Issue>.NewErrorResponse(message, HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Creates an issue, or edits it when issue.ID is set, by posting extension data built from
        /// the organization unit's issue form. Unset parent and root parent fall back to the
        /// correspondence ID. After the post, a new issue (or one whose returned GUID differs) gets
        /// the current item and file history attached. The issue is then re-read by GUID and a copy
        /// stored for CreateIssueViewport. The caller's own issue object is updated and returned.
        /// </summary>
        public override async UniTask<HttpClient.Response<Issue>> CreateIssue(string accountName, string projectID, Issue issue, HttpClient.Query query = null)
        {
            if (issue == null)
            {
                return HttpClient.Response<Issue>.NewErrorResponse("[FulcrumHubClient][CreateIssue] Issue is null or invalid", HttpStatusCode.BadRequest);
            }
            var hasIssueID = !string.IsNullOrEmpty(issue.ID);
            var formTemplateResp = await GetFormTemplate(_organizationUnitId, false);
            if (formTemplateResp.Results == null || formTemplateResp.Results.issueDefinition == null)
            {
                Logger.LogWarning("[FulcrumHubClient][CreateIssue] Unable to get form template from Fulcrum api.");
                return new HttpClient.Response<Issue>(formTemplateResp.RawResponse, "{}");
            }
            int formTemplateId = formTemplateResp.Results.issueDefinition.id;
            var formBuilderResp = await GetFormBuilder(_organizationUnitId, formTemplateId, false);
            var formFields = formBuilderResp.Results.formFieldsList;
            var payload = new FulcrumCreateIssuePayload()
            {
                id = null,
                sequenceType = 0,
                issueDefinitionId = formTemplateId,
                organizationUnitId = _organizationUnitId,
                parentId = _parentID == 0 ? _correspondenceID : _parentID,
                rootParentId = _rootParentID == 0 ? _correspondenceID : _rootParentID,
                extensionData = CreateExtensionDataStringForCreateIssue(issue, formFields)
            };
            // In edit mode the backend's numeric ID is read from the issue's
            // Extensions["raw"]["id"]. If that lookup throws, the payload keeps a null id.
            if (hasIssueID)
            {
                try
                {
                    payload.id = (int)issue.Extensions["raw"]["id"];
                }
                catch (Exception e)
                {
                    Logger.LogWarning($"[FulcrumHubClient][CreateIssue] Edit mode, but unable to get raw issue id. {e}");
                }
            }
            // A null or empty string means a required form field or option was not found while
            // building the extension data.
            if (string.IsNullOrEmpty(payload.extensionData))
            {
                var message = "[FulcrumHubClient][CreateIssue] Unable to create extensionData. " + JsonConvert.SerializeObject(payload);
                Logger.LogWarning(message);
                return HttpClient.Response<Issue>.NewErrorResponse(message, HttpStatusCode.BadRequest);
            }
            var createIssueResp = await CreateOrEditFulcrumIssue(payload);
            if (createIssueResp.Results == null)
            {
                Logger.LogWarning("[FulcrumHubClient][CreateIssue] Extension data is invalid.");
                return new HttpClient.Response<Issue>(createIssueResp.RawResponse, "{}");
            }
            // The response carries a numeric id, used for the attachment, and a GUID, used as the
            // hub issue ID.
            var issueID = createIssueResp.Results.issueGuid;
            if (!hasIssueID || issue.ID != issueID)
            {
                await CreateFulcrumIssueAttachment(new FulcrumCreateIssueAttachmentPayload()
                {
                    issueId = createIssueResp.Results.id,
                    fileRefHistoryId = new List<int>() { _fileRefHistoryID },
                    fileRefId = _itemID
                });
            }
            // Re-reading through GetIssue with forceRefresh confirms the issue is listed under the
            // current correspondence and item filters, and supplies its hub ID.
            var issueResp = await GetIssue(accountName, projectID, issueID, null, true);
            if (issueResp.Results == null)
            {
                Logger.LogWarning($"[FulcrumHubClient][CreateIssue] Unable to get returned issue for {issueID}");
                return new HttpClient.Response<Issue>(issueResp.RawResponse, "{}");
            }
            if (!hasIssueID || issue.ID != issueID)
            {
                var createdIssue = issueResp.Results;
                issue.ID = createdIssue.ID;
                // The copy is made by a JSON round trip, so later changes to the caller's issue do
                // not reach the stored one. It is keyed by the GUID that CreateIssueViewport will
                // receive as issueID.
                _issueStorage[issueID] = JsonConvert.DeserializeObject<Issue>(JsonConvert.SerializeObject(issue));
            }
            // The returned response wraps the create call's raw response, not the re-read's.
            return new HttpClient.Response<Issue>(createIssueResp.RawResponse, issue);
        }

        /// <summary>
        /// Edits run through CreateIssue, which treats a non-empty ID as edit mode. This method
        /// only rejects null issues and issues without an ID.
        /// </summary>
        public override async UniTask<HttpClient.Response<Issue>> EditIssue(string accountName, string projectID, Issue issue, HttpClient.Query query = null)
        {
            if (issue == null)
            {
                return HttpClient.Response<Issue>.NewErrorResponse("[FulcrumHubClient][EditIssue] Issue is null or invalid", HttpStatusCode.BadRequest);
            }
            if (string.IsNullOrEmpty(issue.ID))
            {
                return HttpClient.Response<Issue>.NewErrorResponse("[FulcrumHubClient][EditIssue] Issue has no ID", HttpStatusCode.BadRequest);
            }
            return await CreateIssue(accountName, projectID, issue, query);
        }

        /// <summary>
        /// Answers at once with a BadRequest error response and sends nothing; the other methods
        /// returning the same message behave alike.
        /// </summary>
        public override async UniTask<HttpClient.Response<bool>> DeleteIssue(string accountName, string projectID, string issueID, HttpClient.Query query = null)
        {
            return await UniTask.FromResult(HttpClient.Response<bool>.NewErrorResponse("[FulcrumHubClient] This api is not supported", HttpStatusCode.BadRequest));
        }

        public override async UniTask<HttpClient.Response<List<IssueComment>>> GetIssueComments(string accountName, string projectID, string issueID, HttpClient.Query query = null)
        {
            return await UniTask.FromResult(HttpClient.Response<List<IssueComment>>.NewErrorResponse("[FulcrumHubClient] This api is not supported", HttpStatusCode.BadRequest));
        }

        public override async UniTask<HttpClient.Response<IssueComment>> CreateIssueComment(string accountName, string projectID, string issueID, IssueComment comment, HttpClient.Query query = null)
        {
            return await UniTask.FromResult(HttpClient.Response<IssueComment>.NewErrorResponse("[FulcrumHubClient] This api is not supported", HttpStatusCode.BadRequest));
        }

        /// <summary>
        /// Returns the given content with an Accepted status and sends nothing to the server.
        /// </summary>
        public override async UniTask<HttpClient.Response<JObject>> CreateIssueUGC(string accountName, string projectID, string issueID, JObject ugc, HttpClient.Query query = null)
        {
            return await UniTask.FromResult(new HttpClient.Response<JObject>(new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.Accepted
            }, ugc));
        }

        public override async UniTask<HttpClient.Response<List<Viewport>>> GetIssueViewports(string accountName, string projectID, string issueID, HttpClient.Query query = null)
        {
            return await UniTask.FromResult(HttpClient.Response<List<Viewport>>.NewErrorResponse("[FulcrumHubClient] This api is not supported", HttpStatusCode.BadRequest));
        }

        public override async UniTask<HttpClient.Response<Viewport>> GetIssueViewport(string accountName, string projectID, string issueID, string viewportID, HttpClient.Query query = null)
        {
            return await UniTask.FromResult(HttpClient.Response<Viewport>.NewErrorResponse("[FulcrumHubClient] This api is not supported", HttpStatusCode.BadRequest));
        }

        /// <summary>
        /// Posts a viewpoint for an issue created earlier by this instance. It needs the screenshot
        /// from UploadIssueViewportScreenshot and the issue copy from CreateIssue, both keyed by
        /// issueID; if either is missing it returns a BadRequest error. The viewpoint is posted
        /// first, then a comment referencing the viewpoint's GUID. The two stored entries are
        /// removed only when both posts succeed, so a failed attempt can be retried with the same
        /// data.
        /// </summary>
        public override async UniTask<HttpClient.Response<Viewport>> CreateIssueViewport(string accountName, string projectID, string issueID, Viewport viewport, HttpClient.Query query = null)
        {
            if (!_screenshotTempStorage.TryGetValue(issueID, out var image))
            {
                var message = "[FulcrumHubClient][CreateIssueViewport] Unable to get screenshot data";
                Logger.LogError(message);
                return HttpClient.Response<Viewport>.NewErrorResponse(message, HttpStatusCode.BadRequest);
            }
            if (!_issueStorage.TryGetValue(issueID, out var issue))
            {
                var message = "[FulcrumHubClient][CreateIssueViewport] Unable to get cached issue";
                Logger.LogError(message);
                return HttpClient.Response<Viewport>.NewErrorResponse(message, HttpStatusCode.BadRequest);
            }
            var coordinatesResp = await GetSharedCoordinates(_organizationUnitId, _fileRefHistoryID, false);
            if (coordinatesResp.Results == null)
            {
                var message = "[FulcrumHubClient][CreateIssueViewport] Unable to get shared coordinates. " + coordinatesResp.ErrorMessage;
                Logger.LogError(message);
                return HttpClient.Response<Viewport>.NewErrorResponse(message, HttpStatusCode.BadRequest);
            }
            // The hub viewport, the stored issue, the shared coordinates and the screenshot bytes
            // are combined into the backend's viewpoint, with the image labelled jpg.
            var fulcrumViewpoint = FulcrumExtensions.ToFulcrum(viewport, issue, coordinatesResp.Results.coordinates, image, "jpg");
            var resp = await CreateFulcrumViewport(projectID, issueID, fulcrumViewpoint);
            if (resp.Results == null)
            {
                Logger.LogError("[FulcrumHubClient][CreateIssueViewport] Unable to create viewport. " + await resp.RawResponse.Content.ReadAsStringAsync());
                return new HttpClient.Response<Viewport>(resp.RawResponse, "");
            }
            var commentResp = await CreateFulcrumComment(projectID, issueID, new FulcrumCreateIssueCommentPayload()
            {
                comment = "WelmeTor Viewpoint",
                viewpoint_guid = resp.Results.guid
            });
            if (commentResp.Results == null)
            {
                Logger.LogError("[FulcrumHubClient][CreateIssueViewport] Unable to create comment for viewpoint");
                return new HttpClient.Response<Viewport>(resp.RawResponse, "");
            }
            _screenshotTempStorage.Remove(issueID);
            _issueStorage.Remove(issueID);
            return new HttpClient.Response<Viewport>(resp.RawResponse, FulcrumExtensions.ToWelmeTor(resp.Results, projectID, issueID));
        }

        public override async UniTask<HttpClient.Response<Viewport>> EditIssueViewport(string accountName, string projectID, string issueID, Viewport viewport, HttpClient.Query query = null)
        {
            return await UniTask.FromResult(HttpClient.Response<Viewport>.NewErrorResponse("[FulcrumHubClient] This api is not supported", HttpStatusCode.BadRequest));
        }

        /// <summary>
        /// Returns false and sends no request.
        /// </summary>
        public override async UniTask<bool> DeleteIssueViewport(string accountName, string projectID, string issueID, string viewportID, HttpClient.Query query = null)
        {
            return await UniTask.FromResult(false);
        }

        /// <summary>
        /// Keeps the screenshot bytes in memory under issueID, replacing any earlier bytes, and
        /// makes no upload request. The returned asset has a new GUID file name with imageType as
        /// its extension and a URL built from that name. The bytes reach the server only when
        /// CreateIssueViewport posts the viewpoint.
        /// </summary>
        public override async UniTask<HttpClient.Response<FileAsset>> UploadIssueViewportScreenshot(string accountName, string projectID, string issueID, byte[] rawBytes, HttpClient.Query query = null, string imageType = "jpg")
        {
            var okResp = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };
            _screenshotTempStorage[issueID] = rawBytes;
            var fileName = $"{Guid.NewGuid()}.{imageType}";
            var fileAsset = new FileAsset()
            {
                FileName = fileName,
                URL = "https://assets.example/images/temp/" + fileName
            };
            return await UniTask.FromResult(new HttpClient.Response<FileAsset>(okResp, fileAsset));
        }

        public override async UniTask<HttpClient.Response<bool>> UpdateIssueViewportScreenshot(string accountName, string projectID, string issueID, Viewport viewport, HttpClient.Query query = null)
        {
            return await UniTask.FromResult(HttpClient.Response<bool>.NewErrorResponse("[FulcrumHubClient] This api is not supported", HttpStatusCode.BadRequest));
        }

        public override async UniTask<HttpClient.Response<List<Viewport>>> GetProjectViewports(string accountName, string projectID, HttpClient.Query query = null)
        {
            return await UniTask.FromResult(HttpClient.Response<List<Viewport>>.NewErrorResponse("[FulcrumHubClient] This api is not supported", HttpStatusCode.BadRequest));
        }

        public override async UniTask<HttpClient.Response<Viewport>> GetProjectViewport(string accountName, string projectID, string viewportID, HttpClient.Query query = null)
        {
            return await UniTask.FromResult(HttpClient.Response<Viewport>.NewErrorResponse("[FulcrumHubClient] This api is not supported", HttpStatusCode.BadRequest));
        }

        public override async UniTask<HttpClient.Response<Viewport>> CreateProjectViewport(string accountName, string projectID, Viewport viewport, HttpClient.Query query = null)
        {
            return await UniTask.FromResult(HttpClient.Response<Viewport>.NewErrorResponse("[FulcrumHubClient] This api is not supported", HttpStatusCode.BadRequest));
        }

        public override async UniTask<HttpClient.Response<Viewport>> EditProjectViewport(string accountName, string projectID, Viewport viewport, HttpClient.Query query = null)
        {
            return await UniTask.FromResult(HttpClient.Response<Viewport>.NewErrorResponse("[FulcrumHubClient] This api is not supported", HttpStatusCode.BadRequest));
        }

        public override async UniTask<bool> DeleteProjectViewport(string accountName, string projectID, string viewportID, HttpClient.Query query = null)
        {
            return await UniTask.FromResult(false);
        }

        public override async UniTask<HttpClient.Response<FileAsset>> UploadProjectViewportScreenshot(string accountName, string projectID, byte[] rawBytes, HttpClient.Query query = null)
        {
            return await UniTask.FromResult(HttpClient.Response<FileAsset>.NewErrorResponse("[FulcrumHubClient] This api is not supported", HttpStatusCode.BadRequest));
        }

        /// <summary>
        /// Reads a stash by its token for an explicit organization unit and tenant. Those IDs and
        /// the bearer token are set on the message itself rather than taken from the default
        /// headers, so a deep link can fetch a stash for a unit other than the current one. The
        /// cache key covers tenant, unit and stash, and only successful responses are cached.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<FulcrumStash>> GetStash(string stashId, int organizationUnitId, int tenantId, bool forceRefresh = false)
        {
            var keyName = $"GetStash::TenantId::{tenantId}::OrganizationUnitId::{organizationUnitId}::StashId::{stashId}";
            HttpResponseMessage rawResp;
            if (!forceRefresh && IsKeyInCache(keyName))
            {
                rawResp = GetCachedResponse(keyName);
            }
            else
            {
                var message = new HttpRequestMessage(HttpMethod.Get, $"{FulcrumBaseURL}/api/services/app/Stash/Get?Token={stashId}")
                {
                    Headers =
                    {
                        { HeaderNameOrganizationUnitId, $"{organizationUnitId}" },
                        { HeaderNameTenantId, $"{tenantId}" },
                        { "Authorization", $"Bearer {Token}" }
                    },
                };
                rawResp = await HttpClient.Send(message);
            }

            var content = await rawResp.Content.ReadAsStringAsync();
            var resp = new HttpClient.Response<FulcrumDefaultResponse<FulcrumStash>>(rawResp, content);
            if (!rawResp.IsSuccessStatusCode || resp.Results == null || !resp.Results.success)
            {
                return new HttpClient.Response<FulcrumStash>(rawResp, "{}");
            }
            SetCachedResponse(keyName, rawResp);
            // The stash payload is a JSON string holding the file list. When present it is parsed
            // into files; a parse failure is logged and leaves files unset.
            if (resp.Results.Result != null && !string.IsNullOrEmpty(resp.Results.Result.payload))
            {
                try
                {
                    resp.Results.Result.files = JsonConvert.DeserializeObject<List<FulcrumFile>>(resp.Results.Result.payload);
                }
                catch (Exception e)
                {
                    Logger.LogWarning($"[Fulcrum][GetStash] Unable to automatically deserialize payload. {e}");
                }
            }
            return new HttpClient.Response<FulcrumStash>(resp.RawResponse, resp.Results.Result);
        }

        /// <summary>
        /// Finds the issue definition used for topics. It first asks for definitions with status
        /// filter 1 and intent "BCFTopic". If that fails or comes back empty, it asks again with
        /// only the status filter. The first item of whichever list succeeds is returned, and that
        /// list's raw response is cached.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<FormTemplate>> GetFormTemplate(int organizationUnitId, bool forceRefresh = false)
        {
            int issueDefinitionStatusFilter = 1;
            string intentFilter = "BCFTopic";
            var key = $"GetFormTemplate::OrganizationUnitId::{_organizationUnitId}";
            HttpResponseMessage rawResp;
            if (!forceRefresh && IsKeyInCache(key))
            {
                rawResp = GetCachedResponse(key);
            }
            else
            {
                rawResp = await Get($"/api/services/app/IssueDefinitions/GetAll?IssueDefinitionStatusFilter={issueDefinitionStatusFilter}&IntentFilter={intentFilter}&OrganizationUnitId={_organizationUnitId}");
            }
            var content = await rawResp.Content.ReadAsStringAsync();
            var resp = new HttpClient.Response<FulcrumDefaultResponse<FulcrumDefaultList<FormTemplate>>>(rawResp, content);
            // An empty list counts as failure too, so the second request drops only the intent
            // filter.
            if (!rawResp.IsSuccessStatusCode || resp.Results == null || !resp.Results.success || resp.Results.Result.totalCount == 0)
            {
                rawResp = await Get($"/api/services/app/IssueDefinitions/GetAll?IssueDefinitionStatusFilter={issueDefinitionStatusFilter}&OrganizationUnitId={_organizationUnitId}");
                content = await rawResp.Content.ReadAsStringAsync();
                resp = new HttpClient.Response<FulcrumDefaultResponse<FulcrumDefaultList<FormTemplate>>>(rawResp, content);
                if (!rawResp.IsSuccessStatusCode || resp.Results == null || !resp.Results.success || resp.Results.Result.totalCount == 0)
                {
                    Logger.LogWarning($"[Fulcrum][GetFormTemplate] Invalid response. Content: {content}");
                    return new HttpClient.Response<FormTemplate>(rawResp, "{}");
                }
            }
            SetCachedResponse(key, rawResp);
            return new HttpClient.Response<FormTemplate>(resp.RawResponse, resp.Results.Result.items[0]);
        }

        /// <summary>
        /// Loads the form definition for a template. The fields arrive as a JSON string inside the
        /// result and are parsed into formFieldsList. If a direct parse throws, parsing is retried
        /// after Regex.Unescape, which handles a string whose quotes are still escaped. If both
        /// attempts fail, formFieldsList stays unset.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<FormBuilder>> GetFormBuilder(int organizationUnitId, int formTemplateId, bool forceRefresh = false)
        {
            var key = $"GetFormBuilder::OrganizationUnitId::{organizationUnitId}::FormTemplateId::{formTemplateId}";
            HttpResponseMessage rawResp;
            if (!forceRefresh && IsKeyInCache(key))
            {
                rawResp = GetCachedResponse(key);
            }
            else
            {
                rawResp = await Get($"/api/services/app/FormBuilder/GetForEdit?Id={formTemplateId}&OrganizationUnitId={organizationUnitId}");
            }
            var content = await rawResp.Content.ReadAsStringAsync();
            var resp = new HttpClient.Response<FulcrumDefaultResponse<FormBuilder>>(rawResp, content);
            if (!rawResp.IsSuccessStatusCode || resp.Results == null || !resp.Results.success)
            {
                return new HttpClient.Response<FormBuilder>(rawResp, "{}");
            }
            SetCachedResponse(key, rawResp);
            if (resp.Results.Result != null)
            {
                try
                {
                    resp.Results.Result.formFieldsList = JsonConvert.DeserializeObject<List<FormField>>(resp.Results.Result.formFields);
                }
                catch (Exception e)
                {
                    Logger.LogWarning($"[Fulcrum][GetStash] Unable to automatically deserialize payload. {e}");
                    try
                    {
                        resp.Results.Result.formFieldsList = JsonConvert.DeserializeObject<List<FormField>>(Regex.Unescape(resp.Results.Result.formFields));
                    }
                    catch (Exception e2)
                    {
                        Logger.LogWarning($"[Fulcrum][GetStash] Unable to automatically deserialize payload. {e2}");
                    }
                }
            }
            return new HttpClient.Response<FormBuilder>(resp.RawResponse, resp.Results.Result);
        }
        
        /// <summary>
        /// Reads the library jobs for a file history entry and returns the first one with jobType
        /// 1. That job's extensionData string is unescaped and parsed into fileExtensionData. An
        /// empty list or no matching job gives a BadRequest error response. The raw list is cached
        /// before the job is searched for.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<FulcrumFileRefHistoryData>> GetFileMetadata(int organizationUnitId, int fileRefId, bool forceRefresh = false)
        {
            var key = $"GetFileMetadata::OrganizationUnitId::{organizationUnitId}::FileRefHistoryId={fileRefId}";
            HttpResponseMessage rawResp;
            if (!forceRefresh && IsKeyInCache(key))
            {
                rawResp = GetCachedResponse(key);
            }
            else
            {
                rawResp = await Get($"/api/services/app/LibraryFiles/Job/GetAll?OrganizationUnitId={organizationUnitId}&FileRefHistoryId={fileRefId}");
            }
            var content = await rawResp.Content.ReadAsStringAsync();
            var resp = new HttpClient.Response<FulcrumDefaultResponse<FulcrumDefaultList<FulcrumFileRefHistoryData>>>(rawResp, content);
            if (!rawResp.IsSuccessStatusCode || resp.Results == null || !resp.Results.success || resp.Results.Result == null 
                || resp.Results.Result.items.Count == 0
               )
            {
                return HttpClient.Response<FulcrumFileRefHistoryData>.NewErrorResponse($"[Fulcrum][GetFileMetadata] Invalid response. IsSuccess? {rawResp.IsSuccessStatusCode}", HttpStatusCode.BadRequest);
            }
            SetCachedResponse(key, rawResp);
            var selectedItem = resp.Results.Result.items.Find(x => x.jobType == 1);
            if (selectedItem == null)
            {
                return HttpClient.Response<FulcrumFileRefHistoryData>.NewErrorResponse($"[Fulcrum][GetFileMetadata] Unable to find item of [jobType == 1]. Item Count: {resp.Results.Result.items.Count}", HttpStatusCode.BadRequest);
            }
            try
            {
                selectedItem.fileExtensionData = JsonConvert.DeserializeObject<FulcrumFileExtensionData>(Regex.Unescape(selectedItem.extensionData));
            }
            catch (Exception e)
            {
                Logger.LogWarning($"[Fulcrum][GetFileMetadata] Unable to automatically deserialize payload. {e}");
            }
            
            return new HttpClient.Response<FulcrumFileRefHistoryData>(resp.RawResponse, selectedItem);
        }

        /// <summary>
        /// Project list from the BCF 2.1 projects route. The cache key carries the current
        /// organization unit, so lists fetched under different units are kept apart.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<List<FulcrumProject>>> GetFulcrumProjects(bool forceRefresh = false)
        {
            var key = $"GetFulcrumProjects::OrganizationUnitId::{_organizationUnitId}";
            HttpResponseMessage rawResp;
            if (!forceRefresh && IsKeyInCache(key))
            {
                rawResp = GetCachedResponse(key);
            }
            else
            {
                rawResp = await Get($"/bcf/2.1/projects");
            }
            var content = await rawResp.Content.ReadAsStringAsync();
            var resp = new HttpClient.Response<FulcrumDefaultResponse<List<FulcrumProject>>>(rawResp, content);
            if (!rawResp.IsSuccessStatusCode || resp.Results == null || !resp.Results.success)
            {
                return new HttpClient.Response<List<FulcrumProject>>(rawResp, "[]");
            }
            SetCachedResponse(key, rawResp);
            return new HttpClient.Response<List<FulcrumProject>>(resp.RawResponse, resp.Results.Result);
        }

        /// <summary>
        /// Requests project extensions, including the user list used by GetProjectUsers, for one
        /// issue parent. The parent is the raw parent ID string when it is non-empty, otherwise the
        /// correspondence ID string.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<ProjectExtensions>> GetProjectExtensions(int projectId, bool forceRefresh = false)
        {
            var key = $"GetProjectExtensions::ProjectId::{projectId}";
            HttpResponseMessage rawResp;
            if (!forceRefresh && IsKeyInCache(key))
            {
                rawResp = GetCachedResponse(key);
            }
            else
            {
                Logger.Log(SupplementaryData_ParentID + " " + SupplementaryData_RootParentID + " " + SupplementaryData_CorrespondenceID);
                var correspondenceClean = string.IsNullOrEmpty(SupplementaryData_ParentID)
                    ? SupplementaryData_CorrespondenceID
                    : SupplementaryData_ParentID;
                Logger.Log(correspondenceClean);
                rawResp = await Get($"/bcf/2.1/projects/{projectId}/extensions?issueParentId={correspondenceClean}");
            }
            var content = await rawResp.Content.ReadAsStringAsync();
            var resp = new HttpClient.Response<FulcrumDefaultResponse<ProjectExtensions>>(rawResp, content);
            if (!rawResp.IsSuccessStatusCode || resp.Results == null || !resp.Results.success)
            {
                Logger.LogWarning($"[Fulcrum][GetProjectExtensions] Invalid response. Content: {content}");
                return new HttpClient.Response<ProjectExtensions>(rawResp, "{}");
            }
            SetCachedResponse(key, rawResp);
            return new HttpClient.Response<ProjectExtensions>(resp.RawResponse, resp.Results.Result);
        }

        /// <summary>
        /// Lists issues with their viewpoints inside one correspondence. Each attachment ID is
        /// added to the query as a repeated attachments parameter, and this changes the query
        /// object the caller passed in. The cache key combines project, correspondence, attachment
        /// list and final query string, so any change in filters or paging gets its own entry.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<List<FulcrumIssue>>> GetFulcrumIssues(int projectID, int correspondenceID, List<string> attachmentIDs, HttpClient.Query query = null, bool forceRefresh = false)
        {
            if (query == null) query = new HttpClient.Query();
			foreach (var attachmentID in attachmentIDs)
			{
				query.Add("attachments", attachmentID);
			}
            var queryString = query == null ? "" : "?" + query.ToQueryString();
            var attachmentIDsStr = JsonConvert.SerializeObject(attachmentIDs);
            var key = $"GetFulcrumIssues::ProjectId::{projectID}::CorrespondenceID::{correspondenceID}::AttachmentId::{attachmentIDsStr}::Query::{queryString}";
            HttpResponseMessage rawResp;
            if (!forceRefresh && IsKeyInCache(key))
            {
                rawResp = GetCachedResponse(key);
            }
            else
            {
                var uri = $"/bcf/2.1/projects/{projectID}/issues/getwithviewpoints/{correspondenceID}{queryString}";
                Logger.Log($"[GetFulcrumIssues] URI: {uri}");
                rawResp = await Get(uri);
            }
            var content = await rawResp.Content.ReadAsStringAsync();
            var resp = new HttpClient.Response<FulcrumDefaultResponse<List<FulcrumIssue>>>(rawResp, content);
            if (!rawResp.IsSuccessStatusCode || resp.Results == null || !resp.Results.success)
            {
                Logger.LogWarning($"[Fulcrum][GetFulcrumIssues] Invalid response. \n[IsSuccessStatusCode?: {rawResp.IsSuccessStatusCode}, IsNull: {resp.Results == null}, IsResponseSuccess: {resp.Results?.success}] \nContent: {content}");
                return new HttpClient.Response<List<FulcrumIssue>>(rawResp, "{}");
            }
            SetCachedResponse(key, rawResp);
            Logger.Log("[GetFulcrumIssues] Issues: " + JsonConvert.SerializeObject(resp.Results.Result));
            return new HttpClient.Response<List<FulcrumIssue>>(resp.RawResponse, resp.Results.Result);
        }

        /// <summary>
        /// One call serves both create and edit; CreateIssue sets payload.id only in edit mode.
        /// Failure returns an empty JSON object body.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<FulcrumCreateIssueResponse>> CreateOrEditFulcrumIssue(FulcrumCreateIssuePayload issue)
        {
            var rawResp = await Post($"/api/services/app/Issues/CreateOrEdit", issue);
            var content = await rawResp.Content.ReadAsStringAsync();
            Logger.LogWarning($"[FulcrumHubClient][CreateOrEditFulcrumIssue] Content: {content}");
            var resp = new HttpClient.Response<FulcrumDefaultResponse<FulcrumCreateIssueResponse>>(rawResp, content);
            if (!rawResp.IsSuccessStatusCode || resp.Results == null || !resp.Results.success)
            {
                Logger.LogWarning($"[Fulcrum][CreateOrEditFulcrumIssue] Invalid response. \n[IsSuccessStatusCode?: {rawResp.IsSuccessStatusCode}, IsNull: {resp.Results == null}, IsResponseSuccess: {resp.Results?.success}] \nContent: {content}");
                return new HttpClient.Response<FulcrumCreateIssueResponse>(rawResp, "{}");
            }
            return new HttpClient.Response<FulcrumCreateIssueResponse>(resp.RawResponse, resp.Results.Result);
        }

		/// <summary>
		/// Links the payload's item and file history to an issue by its numeric id. The result is
		/// the envelope's list of integers, or an empty array body on failure.
		/// </summary>
		public virtual async UniTask<HttpClient.Response<List<int>>> CreateFulcrumIssueAttachment(FulcrumCreateIssueAttachmentPayload payload)
        {
            var rawResp = await Post($"/api/services/app/IssueAttachments/Create", payload);
            var content = await rawResp.Content.ReadAsStringAsync();
            Logger.LogWarning($"[FulcrumHubClient][CreateFulcrumIssueAttachment] Content: {content}");
            var resp = new HttpClient.Response<FulcrumDefaultResponse<List<int>>>(rawResp, content);
            if (!rawResp.IsSuccessStatusCode || resp.Results == null || !resp.Results.success)
            {
                Logger.LogWarning($"[Fulcrum][CreateFulcrumIssueAttachment] Invalid response. \n[IsSuccessStatusCode?: {rawResp.IsSuccessStatusCode}, IsNull: {resp.Results == null}, IsResponseSuccess: {resp.Results?.success}] \nContent: {content}");
                return new HttpClient.Response<List<int>>(rawResp, "[]");
            }
            return new HttpClient.Response<List<int>>(resp.RawResponse, resp.Results.Result);
        }

        /// <summary>
        /// Posts a viewpoint on the BCF 2.1 topic route, using the issue GUID as the topic ID.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<FulcrumIssueViewpoint>> CreateFulcrumViewport(string projectID, string issueID, FulcrumIssueViewpoint payload)
        {
            var rawResp = await Post($"/bcf/2.1/projects/{projectID}/topics/{issueID}/viewpoints", payload);
            var content = await rawResp.Content.ReadAsStringAsync();
            Logger.LogWarning($"[FulcrumHubClient][CreateFulcrumViewport] Content: {content}");
            var resp = new HttpClient.Response<FulcrumDefaultResponse<FulcrumIssueViewpoint>>(rawResp, content);
            if (!rawResp.IsSuccessStatusCode || resp.Results == null || !resp.Results.success)
            {
                Logger.LogWarning($"[Fulcrum][CreateFulcrumViewport] Invalid response. \n[IsSuccessStatusCode?: {rawResp.IsSuccessStatusCode}, IsNull: {resp.Results == null}, IsResponseSuccess: {resp.Results?.success}] \nContent: {content}");
                return new HttpClient.Response<FulcrumIssueViewpoint>(rawResp, "[]");
            }
            return new HttpClient.Response<FulcrumIssueViewpoint>(resp.RawResponse, resp.Results.Result);
        }

        /// <summary>
        /// Adds a comment to a topic; CreateIssueViewport uses this to tie a viewpoint GUID to the
        /// issue.
        /// </summary>
        public virtual async UniTask<HttpClient.Response<FulcrumCreateIssueCommentResponse>> CreateFulcrumComment(string projectID, string issueID, FulcrumCreateIssueCommentPayload payload)
        {
            var rawResp = await Post($"/bcf/2.1/projects/{projectID}/topics/{issueID}/comments", payload);
            var content = await rawResp.Content.ReadAsStringAsync();
            Logger.LogWarning($"[FulcrumHubClient][CreateFulcrumComment] Content: {content}");
            var resp = new HttpClient.Response<FulcrumDefaultResponse<FulcrumCreateIssueCommentResponse>>(rawResp, content);
            if (!rawResp.IsSuccessStatusCode || resp.Results == null || !resp.Results.success)
            {
                Logger.LogWarning($"[Fulcrum][CreateFulcrumComment] Invalid response. \n[IsSuccessStatusCode?: {rawResp.IsSuccessStatusCode}, IsNull: {resp.Results == null}, IsResponseSuccess: {resp.Results?.success}] \nContent: {content}");
                return new HttpClient.Response<FulcrumCreateIssueCommentResponse>(rawResp, "[]");
            }
            return new HttpClient.Response<FulcrumCreateIssueCommentResponse>(resp.RawResponse, resp.Results.Result);
        }

        #region IssueOperations
        public virtual async UniTask<HttpClient.Response<FulcrumCoordinates>> GetSharedCoordinates(int organizationUnitId, int fileRefId, bool forceRefresh = false)
        {
            var coordinatesObj = "{\"coordinates\":[50.0, 100.0, 25.0]}";
            return new HttpClient.Response<FulcrumCoordinates>(new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.Accepted
            }, Regex.Unescape(coordinatesObj));
        }

        #endregion IssueOperations
        #region HttpClient Supplementary Data

        /// <summary>
        /// Each write goes to three places: the supplementary-data string map, the typed field,
        /// and, for non-zero values, the default tenant header, which is replaced rather than
        /// duplicated. Setting zero updates the map and the field but leaves any existing header,
        /// which ClearTenantId removes.
        /// </summary>
        public int SupplementaryData_TenantID
        {
            get => _tenantId;
            set
            {
                SupplementaryData["tenantID"] = value.ToString();
                _tenantId = value;
                if (value != 0)
                {
                    HttpClient.DefaultRequestHeaders.Remove(HeaderNameTenantId);
                    HttpClient.DefaultRequestHeaders.Add(HeaderNameTenantId, value.ToString());
                }
            }
        }

        /// <summary>
        /// Same pattern as SupplementaryData_TenantID, applied to the organization-unit header.
        /// </summary>
        public int SupplementaryData_OrganizationUnitID
        {
            get => _organizationUnitId;
            set
            {
                SupplementaryData["organizationUnitID"] = value.ToString();
                _organizationUnitId = value;
                if (value != 0)
                {
                    HttpClient.DefaultRequestHeaders.Remove(HeaderNameOrganizationUnitId);
                    HttpClient.DefaultRequestHeaders.Add(HeaderNameOrganizationUnitId, value.ToString());
                }
            }
        }

        /// <summary>
        /// Keeps the string map and _itemID in step; GetIssues checks _itemID.
        /// </summary>
        public string SupplementaryData_ItemID
        {
            get => SupplementaryData["itemID"];
            set
            {
                SupplementaryData["itemID"] = value;
                _itemID = value;
            }
        }

        /// <summary>
        /// Adds one item ID to the itemID list in the array-valued supplementary data. The list is
        /// created on first use, and an ID already present is ignored.
        /// </summary>
        public void SupplementaryData_AdditionalItemID(string itemID)
        {
			if (!SupplementaryDataArray.ContainsKey("itemID"))
			{
				SupplementaryDataArray.Add("itemID", new List<string>());
			}

			if (SupplementaryDataArray["itemID"].Contains(itemID))
			{
				return;
			}
			SupplementaryDataArray["itemID"].Add(itemID);
		}

		/// <summary>
		/// Appends a batch of item IDs, then removes duplicates. Example: existing [a, b] plus
		/// input [b, c] ends holding a, b and c once each.
		/// </summary>
		public void SupplementaryData_AdditionalItemID(List<string> itemIDs)
		{
			if (!SupplementaryDataArray.ContainsKey("itemID"))
			{
				SupplementaryDataArray.Add("itemID", new List<string>());
			}
			SupplementaryDataArray["itemID"].AddRange(itemIDs);
			SupplementaryDataArray["itemID"] = SupplementaryDataArray["itemID"].Distinct().ToList();
        }

        /// <summary>
        /// The string is stored as given. The integer copy is its parsed value, or zero when it
        /// does not parse, and GetIssues treats zero as missing.
        /// </summary>
        public string SupplementaryData_CorrespondenceID
        {
            get => SupplementaryData["correspondenceID"];
            set
            {
                SupplementaryData["correspondenceID"] = value;
                _correspondenceID = 0;
                int.TryParse(value, out _correspondenceID);
            }
        }

        /// <summary>
        /// Parsed the same way as the correspondence ID. A zero value makes CreateIssue use the
        /// correspondence ID as parent, while GetProjectExtensions checks the raw string instead.
        /// </summary>
        public string SupplementaryData_ParentID
        {
            get => SupplementaryData["parentID"];
            set
            {
                SupplementaryData["parentID"] = value;
                _parentID = 0;
                int.TryParse(value, out _parentID);
            }
        }

        /// <summary>
        /// A zero value makes GetIssues list, and CreateIssue file, under the correspondence ID.
        /// </summary>
        public string SupplementaryData_RootParentID
        {
            get => SupplementaryData["rootParentID"];
            set
            {
                SupplementaryData["rootParentID"] = value;
                _rootParentID = 0;
                int.TryParse(value, out _rootParentID);
            }
        }

        public int SupplementaryData_FileRefHistoryID
        {
            get => _fileRefHistoryID;
            set
            {
                SupplementaryData["fileRefHistoryID"] = value.ToString();
                _fileRefHistoryID = value;
            }
        }

        /// <summary>
        /// The string is always stored, but the shared FulcrumExtensions.Measurement changes only
        /// when the value parses as a float. An invalid value keeps the previous measurement.
        /// </summary>
        public string SupplementaryData_Measurement
        {
            get => SupplementaryData["measurement"];
            set
            {
                SupplementaryData["measurement"] = value;
                if (float.TryParse(value, out var floatValue))
                {
                    FulcrumExtensions.Measurement = floatValue;
                }
            }
        }

        /// <summary>
        /// Expects a JSON 2D array such as [[1,0,0,0],[0,1,0,0],[0,0,1,0],[5,6,7,1]]. The full
        /// matrix goes into the shared transform matrix and into the rotation matrix. The rotation
        /// matrix then has row 3, columns 0 to 2, set to zero, which in the example removes 5, 6
        /// and 7 and leaves the identity. A parse failure is logged and leaves both matrices as
        /// they were.
        /// </summary>
        public string SupplementaryData_TransformMatrix
        {
            get => SupplementaryData["transformMatrix"];
            set
            {
                SupplementaryData["transformMatrix"] = value;
                try
                {
                    var value2d = JsonConvert.DeserializeObject<float[,]>(value);
                    FulcrumExtensions.TransformMatrix.Set(value2d);
                    FulcrumExtensions.RotationMatrix.Set(value2d);
                    FulcrumExtensions.RotationMatrix[3, 0] = 0;
                    FulcrumExtensions.RotationMatrix[3, 1] = 0;
                    FulcrumExtensions.RotationMatrix[3, 2] = 0;
                }
                catch (Exception e)
                {
                    Logger.LogError($"[SupplementaryData_TransformMatrix] Convert Error: {e}");
                }
            }
        }

        /// <summary>
        /// Same treatment for the inverse matrices, except that a parse failure is dropped without
        /// logging.
        /// </summary>
        public string SupplementaryData_InverseMatrix
        {
            get => SupplementaryData["inverseMatrix"];
            set
            {
                SupplementaryData["inverseMatrix"] = value;
                try
                {
                    var value2d = JsonConvert.DeserializeObject<float[,]>(value);
                    FulcrumExtensions.InverseTransformMatrix.Set(value2d);
                    FulcrumExtensions.InverseRotationMatrix.Set(value2d);
                    FulcrumExtensions.InverseRotationMatrix[3, 0] = 0;
                    FulcrumExtensions.InverseRotationMatrix[3, 1] = 0;
                    FulcrumExtensions.InverseRotationMatrix[3, 2] = 0;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Stored only in the string map; nothing in this class parses it.
        /// </summary>
        public string SupplementaryData_ModelType
        {
            get => SupplementaryData["modelType"];
            set => SupplementaryData["modelType"] = value;
        }

        public string SupplementaryData_CenterOffset
        {
            get => SupplementaryData["centerOffset"];
            set => SupplementaryData["centerOffset"] = value;
        }

        /// <summary>
        /// After the base stores the new map, each known key is pushed through its property setter
        /// so the typed fields, headers and shared matrices follow. The assignments run in order.
        /// The first one that throws, such as int.Parse on a non-numeric ID, stops the rest, and
        /// the values set before it stay. Model type and center offset have no typed form and are
        /// not re-applied.
        /// </summary>
        public override void SetSupplementaryData(Dictionary<string, string> newData, bool clearAllFirst = true)
        {
            base.SetSupplementaryData(newData, clearAllFirst);
            try
            {
                SupplementaryData_TenantID = int.Parse(SupplementaryData["tenantID"]);
                SupplementaryData_OrganizationUnitID = int.Parse(SupplementaryData["organizationUnitID"]);
                SupplementaryData_FileRefHistoryID = int.Parse(SupplementaryData["fileRefHistoryID"]);
                SupplementaryData_ItemID = SupplementaryData["itemID"];
                SupplementaryData_CorrespondenceID = SupplementaryData["correspondenceID"];
                SupplementaryData_ParentID = SupplementaryData["parentID"];
                SupplementaryData_RootParentID = SupplementaryData["rootParentID"];
                SupplementaryData_Measurement = SupplementaryData["measurement"];
                SupplementaryData_TransformMatrix = SupplementaryData["transformMatrix"];
                SupplementaryData_InverseMatrix = SupplementaryData["inverseMatrix"];
            }
            catch (Exception e)
            {
                Logger.LogError($"[{GetType()}] Set supplementaryData failed {e.Message}\n{e.StackTrace}");
            }
        }

        /// <summary>
        /// Resets the parsed IDs and returns the four shared matrices to identity. Tenant and
        /// organization unit are cleared separately by ClearTenantId and ClearOrganizationUnitId,
        /// both of which Logout also calls.
        /// </summary>
        public override void ClearSupplementaryData()
        {
            base.ClearSupplementaryData();
            _correspondenceID = 0;
            _parentID = 0;
            _rootParentID = 0;
            _fileRefHistoryID = 0;
            _itemID = null;
            FulcrumExtensions.TransformMatrix = Matrix4.Identity;
            FulcrumExtensions.InverseTransformMatrix = Matrix4.Identity;
            FulcrumExtensions.RotationMatrix = Matrix4.Identity;
            FulcrumExtensions.InverseRotationMatrix = Matrix4.Identity;
        }

        /// <summary>
        /// A non-null ServerURL wins; otherwise the shared staging flag picks between the two base
        /// addresses.
        /// </summary>
        public static string FulcrumBaseURL { get => ServerURL ?? (_isStaging? FulcrumStagingBaseURL: FulcrumProductionBaseURL); }

        #endregion HttpClient Supplementary Data

        #region URI_Processing

        /// <summary>
        /// Splits a query string into a map without URL-decoding it. A leading "?" is dropped, and
        /// an empty result returns null. Each entry splits at its first "=", so "?a=1&amp;b=x=y"
        /// yields a → "1" and b → "x=y". A repeated key keeps its last value, and an entry without
        /// "=" makes the parts[1] access throw.
        /// </summary>
        public static Dictionary<string, string> ParseQuery(string query)
        {
            if (query.StartsWith("?"))
            {
                query = query.Substring(1);
            }
            if (string.IsNullOrEmpty(query))
            {
                return null;
            }

            var queryDict = new Dictionary<string, string>();
            foreach (var entry in query.Split('&'))
            {
                var parts = entry.Split(new[] { '=' }, 2);
                queryDict[parts[0]] = parts[1];
            }
            return queryDict;
        }

        public string UrlScheme { get => "oauth/fulcrumplus"; }

        /// <summary>
        /// Builds an OpenID Connect authorization URL that asks for an id_token directly. The state
        /// parameter carries the whole provider, serialized as JSON and Base64-encoded, so
        /// ProcessFulcrumLogin can rebuild the provider from the deep link without stored state.
        /// The nonce is the absolute value of a fresh GUID's hash code.
        /// </summary>
        public virtual string GetLoginUrl(ExternalAuthenticationProvider provider, string appUrlScheme = "welmetor")
        {
            int guid = Math.Abs(Guid.NewGuid().GetHashCode());
            var redirectUrl = $"{appUrlScheme}://{UrlScheme}";
            var stateValue = JsonConvert.SerializeObject(provider);
            var state64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(stateValue));
            var url =
                $"{provider.additionalParams.LoginUrl}?response_type=id_token&scope=openid%20profile%20email&client_id={provider.clientId}&redirect_uri={Uri.EscapeUriString(redirectUrl)}&nonce={guid}&state={Uri.EscapeUriString(state64)}";
            return url;
        }

        public virtual bool IsDeeplinkForFulcrum(Uri uri)
        {
            return uri.Host == "oauth" && uri.AbsolutePath.Contains("fulcrumplus");
        }

        /// <summary>
        /// Completes the browser sign-in from the deep link. It reads id_token and state from the
        /// query, which is parsed from the URI unless a map is given, decodes the state back into
        /// the provider, and passes both to LoginViaExternalAuthenticate. It returns false for
        /// other URIs, a missing token or state, or any exception while decoding or signing in.
        /// </summary>
        public virtual async UniTask<bool> ProcessFulcrumLogin(Uri uri, Dictionary<string, string> query = null)
        {
            if (!IsDeeplinkForFulcrum(uri))
            {
                return false;
            }
            Logger.LogWarning($"[ProcessFulcrumLogin] QueryString: {uri.Query}");
            Logger.LogWarning($"[ProcessFulcrumLogin] AbsoluteUri: {uri.AbsoluteUri}");
            if (query == null)
            {
                query = ParseQuery(uri.Query);
            }
            if (query == null)
            {
                return false;
            }
            Logger.Log($"[ProcessFulcrumLogin] Query keys: {JsonConvert.SerializeObject(query.Keys)}");
            string jwtToken;
            string state;
            var hasToken = query.TryGetValue("id_token", out jwtToken);
            var hasState = query.TryGetValue("state", out state);
            // If no key is exactly id_token, the value of the first key containing that text is
            // used, so a key with extra characters around the name still yields the token.
            if (!hasToken)
            {
                jwtToken = query.FirstOrDefault(x => x.Key.Contains("id_token")).Value;
                hasToken = !string.IsNullOrEmpty(jwtToken);
            }
            if (!hasToken || !hasState)
            {
                return false;
            }
            try
            {
                // GetLoginUrl URL-escaped and Base64-encoded the state; undoing both yields the
                // provider JSON.
                var unescapedData = Uri.UnescapeDataString(state);
                Logger.Log($"[ProcessFulcrumLogin] State: {unescapedData}");
                var providerData = JsonConvert.DeserializeObject<ExternalAuthenticationProvider>(Encoding.UTF8.GetString(Convert.FromBase64String(unescapedData))); 
                return await LoginViaExternalAuthenticate(providerData, jwtToken);
            }
            catch (Exception e)
            {
                Logger.LogWarning($"[ProcessURI] Login via Fulcrum has failed. Error: {e}\n{state}");
            }
            return false;
        }
        
        /// <summary>
        /// Reads stash, organizationUnitId and TenantId from the query under exactly these names.
        /// It returns true only when all three are present. The integer outputs are filled even
        /// when the result is false, and a non-numeric ID makes int.Parse throw.
        /// </summary>
        public virtual bool TryGetFulcrumDownloadModelParams(Uri uri, out string stashId, out int organizationUnitId, out int tenantId, Dictionary<string, string> query = null)
        {
            stashId = null;
            organizationUnitId = 0;
            tenantId = 0;
            if (query == null)
            {
                query = ParseQuery(uri.Query);
            }
            if (query == null)
            {
                return false;
            }
            var hasStash = query.TryGetValue("stash", out stashId);
            var hasOrgId = query.TryGetValue("organizationUnitId", out var organizationUnitIdRaw);
            var hasTenantUnitId = query.TryGetValue("TenantId", out var tenantIdRaw);
            if (hasOrgId)
            {
                organizationUnitId = int.Parse(organizationUnitIdRaw);
            }
            if (hasTenantUnitId)
            {
                tenantId = int.Parse(tenantIdRaw);
            }
            return hasStash && hasOrgId && hasTenantUnitId;
        }

        /// <summary>
        /// Fetches the stash named by a model deep link, using the organization unit and tenant
        /// from the link without changing the client's own IDs or headers. It returns null for
        /// other URIs, missing parameters, a failed fetch or an exception. GetStash may answer from
        /// cache.
        /// </summary>
        public virtual async UniTask<FulcrumStash> ProcessFulcrumModel(Uri uri, Dictionary<string, string> query = null)
        {
            if (!IsDeeplinkForFulcrum(uri))
            {
                return null;
            }
            if (!TryGetFulcrumDownloadModelParams(uri, out var stashId, out var organizationUnitId, out var tenantId, query))
            {
                return null;
            }

            try
            {
                var resp = await GetStash(stashId, organizationUnitId, tenantId);
                if (resp.Results != null)
                {
                    return resp.Results;
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning($"[ProcessURI] Download files via Fulcrum has failed. Error: {e}");
            }
            return null;
        }

        /// <summary>
        /// Signs in with an identity token from an external provider. The token's payload is
        /// decoded locally only to read its subject, which is sent as the provider key alongside
        /// the raw token as the access code. Success means the call returned an access token;
        /// GetFulcrumPlusExternalAuthenticate has already stored the tokens by then.
        /// </summary>
        public virtual async UniTask<bool> LoginViaExternalAuthenticate(ExternalAuthenticationProvider provider,
            string jwtToken, string appUrlScheme = "welmetor")
        {
            if (provider == null)
            {
                Logger.LogWarning("[GetFulcrumPlusExternalAuthenticate] Provider is null.");
                return false;
            }
            if (string.IsNullOrEmpty(provider.name)
                || string.IsNullOrEmpty(jwtToken))
            {
                Logger.LogWarning($"[GetFulcrumPlusExternalAuthenticate] Provider or jwtToken is invalid. [provider.name:{provider.name}, hasJwtToken: {!string.IsNullOrEmpty(jwtToken)}]");
                return false;
            }

            var decodedData = GetDecodedJwtToken(jwtToken);
            if (decodedData == null)
            {
                Logger.LogWarning($"[GetFulcrumPlusExternalAuthenticate] JwtToken is invalid");
                return false;
            }
            var payload = new ExternalAuthenticationPayload
            {
                authProvider = provider.name,
                providerAccessCode = jwtToken,
                singleSignIn = false,
                providerKey = decodedData.sub,
                returnUrl = $"{appUrlScheme}://{UrlScheme}"
            };
            Logger.LogWarning(payload.returnUrl);
            var authResp = await GetFulcrumPlusExternalAuthenticate(payload);
            if (authResp == null || authResp.Results == null || string.IsNullOrEmpty(authResp.Results.accessToken))
            {
                Logger.LogWarning($"[GetFulcrumPlusExternalAuthenticate] Login with [{provider.name}] was not successful");
                return false;
            }
            Logger.Log($"Logged into Fulcrum with [{provider.name}]");
            return true;
        }

        #endregion URI_Processing

        #region Helper_Functions
        /// <summary>
        /// Builds the JSON extension data for an issue from the form definition. Fields are found
        /// by element type and label or text, and the issue's Status and Type must each match an
        /// option label exactly. It returns null when the workflow field, the comment code field or
        /// either option is missing, or when the lookups throw.
        /// </summary>
        public string CreateExtensionDataStringForCreateIssue(Issue issue, List<FormField> formFields)
        {
            string output = null;
            FormField workflowField = null;
            FormField issueTypeField = null;
            FormField commentCodeField = null;
            FormField titleField = null;
            FormField descriptionField = null;
            FormFieldOptions issueStatusRaw = null;
            FormFieldOptions issueTypeRaw = null;
            try
            {
                 workflowField = formFields.Find(x => x.element == "Workflow" && x.label == "Topic Status");
                 issueTypeField = formFields.Find(x => x.element == "DynamicDropdown" && x.text == "Type");
                 commentCodeField = formFields.Find(x => x.element == "DynamicDropdown" && x.label == "Comment Code");
                 titleField = formFields.Find(x => x.element == "TextInput" && x.label == "Title");
                 descriptionField = formFields.Find(x => x.element == "TextInput" && x.label == "Description (Optional)");
                 // A missing workflow or type field throws on .options here, and the catch below
                 // then returns null.
                 issueStatusRaw = workflowField.options.Find(o => o.label == issue.Status);
                 issueTypeRaw = issueTypeField.options.Find(o => o.label == issue.Type);
            }
            catch (Exception e)
            {
                Logger.LogWarning($"[FulcrumHubClient][CreateExtensionDataStringForCreateIssue] Unable to get data from formFields. {e}");
                return null;
            }
            if (workflowField == null || commentCodeField == null || issueTypeRaw == null || issueStatusRaw == null)
            {
                Logger.LogWarning($"[FulcrumHubClient][CreateExtensionDataStringForCreateIssue] Unable to get expected data from formFields. Success status: [workflow? {workflowField != null}, commentCode? {commentCodeField != null}, issueTypeRaw? {issueTypeRaw != null}, issueStatusRaw? {issueStatusRaw != null}]");
                return null;
            }
            // The map mixes fixed keys (Title, Description, workflow_, topic_type) with entries
            // keyed by each form field's id, each holding a value and its option data.
            var dictObj = new Dictionary<string, object>() {
                {"Title", issue.Title },
                {"Description", issue.Description },
                {"workflow_", workflowField.defaultValue},
            };
            try
            {
                dictObj["workflow_"] = workflowField.defaultValue;
                // The status entry keeps its option inside a one-element list, while the type
                // entry below keeps the option object itself.
                dictObj[workflowField.id] = new FulcrumCreateIssueExtensionData
                {
                    value = issueStatusRaw.value,
                    valueData = new List<object>() { issueStatusRaw },
                };

                dictObj[issueTypeField.id] = new FulcrumCreateIssueExtensionData
                {
                    value = issueTypeRaw.value,
                    valueData = issueTypeRaw,
                };
                // topic_type repeats the chosen type option as a one-element array of label, text,
                // display value, value and id, with the label reused as the display value.
                var topic_type = new JObject();
                topic_type.Add("label", issueTypeRaw.label);
                topic_type.Add("text", issueTypeRaw.text);
                topic_type.Add("displayValue", issueTypeRaw.label);
                topic_type.Add("value", issueTypeRaw.value);
                topic_type.Add("id", issueTypeRaw.id);
                dictObj["topic_type"] = new List<JObject>(){topic_type};

                // The title and description fields can still be missing at this point. Reading
                // their id then throws, and the catch serializes whatever was added before.
                dictObj[titleField.id] = new FulcrumCreateIssueExtensionData
                {
                    value = issue.Title,
                    valueData = null
                };
                dictObj[descriptionField.id] = new FulcrumCreateIssueExtensionData
                {
                    value = issue.Description,
                    valueData = null
                };
                output = JsonConvert.SerializeObject(dictObj);
            }
            catch (Exception e)
            {
                // On failure the partly filled map is still returned as JSON, so callers get a
                // non-empty string even when the title or description entries are absent.
                output = JsonConvert.SerializeObject(dictObj);
                Logger.LogWarning($"[FulcrumHubClient][CreateExtensionDataStringForCreateIssue] Unable to construct. {e}");
            }
            return output;
        }

        /// <summary>
        /// Decodes only the payload segment of a JWT; the signature segment is not used. Base64url
        /// characters are mapped back to standard Base64 and the padding is restored: a segment of
        /// length 22 (22 mod 4 = 2) gets "==" and one of length 23 gets "=". Any failure, including
        /// a token with no second segment, returns null.
        /// </summary>
        public JwtTokenPayload GetDecodedJwtToken(string token)
        {
            try
            {
                var tokenPayload = token.Split('.')[1];
                tokenPayload = tokenPayload.Replace('-', '+').Replace('_', '/');
                var modulus = tokenPayload.Length % 4;
                switch (modulus) // Padding Part
                {
                    case 2: tokenPayload += "=="; break;
                    case 3: tokenPayload += "="; break;
                }
                var decodedPayload = Convert.FromBase64String(tokenPayload);
                var jsonString = Encoding.UTF8.GetString(decodedPayload);
                Logger.LogWarning($"[GetDecodedJwtToken] JsonString: {jsonString}");
                return JsonConvert.DeserializeObject<JwtTokenPayload>(jsonString);
            }
            catch (Exception e)
            {
                Logger.LogWarning($"[GetDecodedJwtToken] JwtToken Error: {e}");
                return null;
            }
        }
        #endregion Helper_Functions
    }
}
