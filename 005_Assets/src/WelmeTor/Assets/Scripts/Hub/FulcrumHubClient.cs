/*
 * Keeps a default hub client and one client per sub-project key. Issue creation is routed to the
 * client of the sub-project that owns the issue's first highlighted element. Instance resolves
 * through the static CurrentProject, which CreateIssue updates, so later Instance calls reach the
 * client used last. Each client's base URL is picked from HubGlobal.IsStaging when that client is
 * built.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using WelmeTor.Common.HTTP;
using WelmeTor.Common.Hub;
using WelmeTor.Format.Resources;
using WelmeTor.Format.Util;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    public class FulcrumHubClient : WelmeTor.Common.Hub.Fulcrum.FulcrumHubClient
    {
        protected static Dictionary<string, FulcrumHubClient> _instances = new Dictionary<string, FulcrumHubClient>();
        private static FulcrumHubClient _instance;
        /// <summary>
        /// Private, so clients come only from GetInstance; each one passes the app's persistent
        /// data folder and the global proxy to the base client.
        /// </summary>
        private FulcrumHubClient(string baseURL) : base(baseURL, Application.persistentDataPath, HubGlobal.Proxy)
        {
        }
        protected static string CurrentProject { get; set; }
        public new static FulcrumHubClient Instance
        {
            get { return GetOrCreateInstance(CurrentProject); }
        }
        public static FulcrumHubClient GetOrCreateInstance(string guid)
        {
            return GetInstance(guid, true);
        }
        /// <summary>
        /// A null or empty guid yields the lazily built default client, kept in _instance rather
        /// than the dictionary, so it is never null and survives ClearAllAdditionalInstances. An
        /// unknown non-empty guid returns null unless createIfNull is set, in which case a client
        /// is built and stored under it.
        /// </summary>
        protected static FulcrumHubClient GetInstance(string guid, bool createIfNull = false)
        {
            if (string.IsNullOrEmpty(guid))
            {
                //default instance
                if (_instance == null)
                {
                    _instance = new FulcrumHubClient(HubGlobal.IsStaging ? "https://portal-staging.fulcrum.example" : "https://portal.fulcrum.example");
                }
                return _instance;
            }
            else
            {
                //additional instance
                if (!_instances.ContainsKey(guid))
                {
                    if (createIfNull)
                    {
                        _instances[guid] = new FulcrumHubClient(HubGlobal.IsStaging ? "https://portal-staging.fulcrum.example" : "https://portal.fulcrum.example");
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            return _instances[guid];
        }

        /// <summary>
        /// Only keyed clients are dropped; CurrentProject is left unchanged, so the next Instance
        /// access builds a fresh client for that key.
        /// </summary>
        public static void ClearAllAdditionalInstances()
        {
            _instances.Clear();
        }
        #region override methods

        public override void SetTokens(string token, string refreshToken)
        {
            base.SetTokens(token, refreshToken);
            // Mirrors the tokens into HubGlobal as well as the base client.
            HubGlobal.SetTokens(token, refreshToken);
        }

        protected string GetProjectIDFromIssueUGC(Issue issue)
        {
            // Round-trips the issue through JSON into HubIssue to reach its UGC highlighted
            // elements; only the first element is used, and null is returned when any lookup in
            // the chain fails.
            HubIssue hubIssue = HubGlobal.ConvertJSON<HubIssue>(HubGlobal.SerializeJSON(issue));
            if (hubIssue != null && hubIssue.UGC != null && hubIssue.UGC.HighlightedElements != null && hubIssue.UGC.HighlightedElements.Count > 0)
            {
                string ifcGuid = hubIssue.UGC.HighlightedElements[0].IfcGuid;
                int elementID;
                Property prop;
                if (BIMManager.Instance.TryGetElementIDFromIFCGuid(ifcGuid, out elementID) && BIMManager.Instance.TryGetProperty(elementID, out prop))
                {
                    string projectID = prop.ProjectId.ToString();
                    Debug.Log("[GetProjectIDFromIssueUGC] Get projectID from IfcGuid. [SubProjectID:" + projectID + "]");
                    return projectID;
                }
            }
            return null;
        }

        /// <summary>
        /// Calls the base implementation directly, so CreateIssue can run it on another client
        /// without re-entering its own override.
        /// </summary>
        public async UniTask<WelmeTor.Common.HTTP.HttpClient.Response<Issue>> InternalCreateIssue(string accountName, string projectID, WelmeTor.Common.Hub.Issue issue, WelmeTor.Common.HTTP.HttpClient.Query query = null)
        {
            return await base.CreateIssue(accountName, projectID, issue, query);
        }
        public override async UniTask<WelmeTor.Common.HTTP.HttpClient.Response<Issue>> CreateIssue(string accountName, string projectID, WelmeTor.Common.Hub.Issue issue, WelmeTor.Common.HTTP.HttpClient.Query query = null)
        {
            if (HubGlobal.DB.BackendDBData.Count == 0)
            {
                return await InternalCreateIssue(accountName, projectID, issue, query);
            }

            // A null sub-project id selects the default client. A non-empty id with no registered
            // client gives a BadRequest error response instead of creating a client.
            string subProjectId = GetProjectIDFromIssueUGC(issue);
            var instance = GetInstance(subProjectId);
            if (instance == null)
            {
                return WelmeTor.Common.HTTP.HttpClient.Response<Issue>.NewErrorResponse(
                    $"[FulcrumHubClient][CreateIssue] Instance obtained from [{subProjectId}] is null.", System.Net.HttpStatusCode.BadRequest);
            }
            // Set before the request so later Instance calls target this sub-project's client.
            CurrentProject = subProjectId;
            var res = await instance.InternalCreateIssue(accountName, projectID, issue, query);
            return res;
        }
        #endregion

    }
}
