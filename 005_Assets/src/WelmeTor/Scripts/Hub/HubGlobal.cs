/*
 * Holds the app-wide backend state for hub access. It loads the project's backend record from
 * settings, reads extra backend rows and model metadata from the local SQLite file, and uses the
 * backend type to pick which hub client singleton serves requests. Setup runs once: it fixes the
 * culture, wires the logger, hands stored tokens to the active client, applies the proxy and fills
 * each client's supplementary data from the metadata. Values load lazily and are cached in static
 * fields for the life of the process. The WelmeTor client singleton also writes any tokens it is
 * given back into settings through HubGlobal.SetTokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using WelmeTor.Common.Hub;
using WelmeTor.Common.HTTP;
using System.Globalization;
using System.Threading;
using Cysharp.Threading.Tasks;
using WelmeTor.Common;

namespace WelmeTor.UnityApp
{
    public static class HubGlobal
    {

        public const string Debug_LocalHostOAuth = "http://localhost:8080";
        public const string Debug_LocalHostHubs = "http://localhost:8081";
        /// <summary>
        /// The numeric values matter because BackendID casts the stored integer straight to this
        /// enum. None is 0 and the rest count up from 1, so a stored 4 means Fulcrum. Reordering or
        /// inserting members changes how existing records are read.
        /// </summary>
        public enum BackendType
        {
            None = 0,
            WelmeTor,
            BIM360,
            BIMTrack,
            Fulcrum,
            Local,
            Public,
            Confluence
        }

        /// <summary>
        /// This is resolved again on every access from BackendID, so it follows whatever
        /// BackendData holds. BIM360, BIMTrack and Fulcrum get their own singletons. None,
        /// WelmeTor, Local, Public, Confluence and any number outside the enum fall through to the
        /// WelmeTor client.
        /// </summary>
        public static WelmeTor.Common.Hub.HubClient AppHubClient
        {
            get
            {
                switch(BackendID)
                {
                    case BackendType.BIM360: return BIM360HubClient.Instance;
                    case BackendType.BIMTrack: return BIMTrackHubClient.Instance;
                    case BackendType.Fulcrum: return FulcrumHubClient.Instance;
                    default: return WelmeTorHubClient.Instance;
                }
            }
        }
        
        #region GENERAL

        public static readonly bool Debug_IsLocalHostHubs = false;
        public static readonly bool Debug_IsLocalHostOAuth = false;

        /// <summary>
        /// Makes Setup idempotent, so repeated calls from different entry points do nothing.
        /// </summary>
        private static bool _setupDone = false;

        /// <summary>
        /// Cache for the BackendData property. It stays null when loading fails, so the next access
        /// tries again.
        /// </summary>
        static WelmeTor.Integration.Unity.BackendData _backendData = null;
        
        public static void Setup()
        {
            // The flag is set before any work is done, so if a later step throws, Setup will not
            // run again.
            if (_setupDone)
                return;
            _setupDone = true;

            // Only the calling thread gets the invariant culture. The offset strings built later
            // rely on it to write decimals with a dot, and the TryParse calls in DB use it to read
            // them. Under a comma-decimal culture, "[1,5,0,2]" could not be told apart from a list
            // of separate values.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            WelmeTor.Common.Logger.AddLogger(Debug.Log, Debug.LogError, Debug.LogWarning);

            // Only the presence of each token is logged, never its value.
            WelmeTor.Common.Logger.Log($"[HubGlobal] AccessToken: {(string.IsNullOrEmpty(AccessToken) ? "missing" : "present")}");
            WelmeTor.Common.Logger.Log($"[HubGlobal] RefreshToken: {(string.IsNullOrEmpty(RefreshToken) ? "missing" : "present")}");

            // When the active client is the WelmeTor one, its override also writes these same
            // values back into settings.
            AppHubClient.SetTokens(AccessToken, RefreshToken);

            // Reading the count forces the lazy load of the backend table here, so a load failure
            // appears during setup rather than later.
            WelmeTor.Common.Logger.Log(
                $"[HubGlobal] BackendDBData Count: {DB.BackendDBData.Count}"
            );

            SetupProxy();

            SetupSupplementaryData();

            WelmeTor.Common.Logger.Log($"[HubGlobal] {BackendID} Setup complete");
        }

        /// <summary>
        /// This is public so it can be run again after the model or backend changes. Each branch
        /// clears the client's old data before refilling it. Backend types without a case only log.
        /// </summary>
        public static void SetupSupplementaryData()
        {
            switch(BackendID)
            {
                case BackendType.BIMTrack:
                    {
                        var bimTrackHub = BIMTrackHubClient.Instance;
                        bimTrackHub.ClearSupplementaryData();
                        bimTrackHub.SupplementaryData_Measurement = DB.ModelUnit;
                        bimTrackHub.SupplementaryData_TransformMatrix = DB.TransformMatrix;
                        bimTrackHub.SupplementaryData_InverseMatrix = DB.InverseMatrix;
                        bimTrackHub.SupplementaryData_ModelType = GlobalData.Manifest.Source.Type.ToString();
                        // Written as a bracketed x,y,z list. For example, a scene offset of (1.5,
                        // 0, -2) becomes "[1.5,0,-2]".
                        bimTrackHub.SupplementaryData_CenterOffset = $"[{BIMManager.SceneOffSet.x},{BIMManager.SceneOffSet.y},{BIMManager.SceneOffSet.z}]";
                        bimTrackHub.SupplementaryData_TrueNorth = DB.TrueNorth.ToString();
                        // The order here is east-west, elevation, then north-south. When the
                        // metadata is missing, every part defaults to "0.0", giving
                        // "[0.0,0.0,0.0]".
                        bimTrackHub.SupplementaryData_SiteOffset = $"[{DB.EWOffset},{DB.Elevation},{DB.NSOffset}]";
                        break;
                    }
                case BackendType.BIM360:
                    {
                        var bim360Hub = BIM360HubClient.Instance;
                        bim360Hub.ClearSupplementaryData();
                        bim360Hub.SupplementaryData_ContainerID = BIM360ContainerID;
                        bim360Hub.SupplementaryData_ItemID = BackendItemID;
                        bim360Hub.SupplementaryData_FolderID = BIM360ScreenShotFolder;
                        bim360Hub.SupplementaryData_Measurement = DB.ModelUnit;
                        bim360Hub.SupplementaryData_TransformMatrix = DB.TransformMatrix;
                        bim360Hub.SupplementaryData_InverseMatrix = DB.InverseMatrix;
                        bim360Hub.SupplementaryData_ModelType = GlobalData.Manifest.Source.Type.ToString();
                        bim360Hub.SupplementaryData_CenterOffset = $"[{BIMManager.SceneOffSet.x},{BIMManager.SceneOffSet.y},{BIMManager.SceneOffSet.z}]";
                        break;
                    }
                case BackendType.Fulcrum:
                    {
                        // The empty string stands for the app's own project, and each GUID key in
                        // the database adds one more client. With two stored GUIDs, three clients
                        // are configured.
                        var instanceOwners = new List<string>();
                        instanceOwners.Add(""); //Adding an empty item for the default instance
                        var dataOwners = DB.BackendDBData.Keys.ToList();
                        instanceOwners.AddRange(dataOwners);

                        // The instance fetched with a null key is cleared, and all additional
                        // instances are dropped, so clients left from an earlier run cannot keep
                        // stale data.
                        var primaryInstance = FulcrumHubClient.GetOrCreateInstance(null);
                        primaryInstance.ClearSupplementaryData();
                        FulcrumHubClient.ClearAllAdditionalInstances();

                        var additionalItemIDs = new List<string>();
                        foreach (var instanceOwner in instanceOwners)
                        {
                            var client = FulcrumHubClient.GetOrCreateInstance(instanceOwner);
                            // The empty owner takes the BackendData loaded from settings. Every
                            // other owner takes its row from the database, which is null if the
                            // GUID has no entry.
                            var backendData = string.IsNullOrEmpty(instanceOwner) ? BackendData : GetDBBackendData(instanceOwner);
                            
                            // The tenant and organization ids are stored as text and must be
                            // decimal integers for Int32.Parse. Any other text throws out of this
                            // method.
                            var tenantID = Int32.Parse(backendData.FulcrumData.StashParams.TenantId);
                            var organizationID = Int32.Parse(backendData.FulcrumData.StashParams.OrganizationUnitId);

                            client.SetTokens(AccessToken, RefreshToken);
                            client.SupplementaryData_TenantID = tenantID;
                            client.SupplementaryData_OrganizationUnitID = organizationID;

                            client.SupplementaryData_ItemID = backendData.BackendItemID;
                            client.SupplementaryData_CorrespondenceID = backendData.FulcrumCorrespondenceID;
                            client.SupplementaryData_ParentID = backendData.FulcrumParentID;
                            client.SupplementaryData_RootParentID = backendData.FulcrumRootParentID;
                            // This becomes 0 when the record has no usable fileRefHistoryId
                            // extension.
                            client.SupplementaryData_FileRefHistoryID = GetFulcrumFileRefHistoryId(backendData);
                            
                            additionalItemIDs.Add(backendData.BackendItemID);
                            client.SupplementaryData_Measurement = DB.ModelUnit;
                            client.SupplementaryData_TransformMatrix = DB.TransformMatrix;
                            client.SupplementaryData_InverseMatrix = DB.InverseMatrix;
                            client.SupplementaryData_ModelType = GlobalData.Manifest.Source.Type.ToString();
                            client.SupplementaryData_CenterOffset = $"[{BIMManager.SceneOffSet.x},{BIMManager.SceneOffSet.y},{BIMManager.SceneOffSet.z}]";
                        }

                        // Duplicate item ids are merged. For example, ids A, B, A become [A, B].
                        List<string> allItems =  additionalItemIDs.Distinct().ToList();

                        // A second pass is needed because the full list only exists after the
                        // first loop. Every client, including the one that owns an id, gets the
                        // same combined list.
                        foreach (var instanceOwner in instanceOwners)
                        {
                            var client = FulcrumHubClient.GetOrCreateInstance(instanceOwner);
                            client.SupplementaryData_AdditionalItemID(allItems);
                        }

                        break;
                    }
            }

            WelmeTor.Common.Logger.Log($"[HubGlobal] Backend ({BackendID}) Setup complete");
        }

        /// <summary>
        /// The proxy is applied only when a proxy string is configured and the build is a beta. Any
        /// exception, such as a malformed URI, is logged as a warning and not rethrown, so setup
        /// carries on without a proxy.
        /// </summary>
        static void SetupProxy()
        {
            string proxyURI = null; //Store the configured URI outside of the scope so its accessible in the logger message in case of failure

            try
            {
                proxyURI = Proxy;

                if (string.IsNullOrEmpty(proxyURI) == false && GlobalData.Options.IsBeta)
                {
                    // This sets BestHTTP's global proxy, so it affects every request made through
                    // that library from here on.
                    BestHTTP.HTTPManager.Proxy = new BestHTTP.HTTPProxy(new Uri(proxyURI));
                    WelmeTor.Common.Logger.Log("[HubGlobal][SetupProxy] Create proxy successful");
                }
            }
            catch (Exception e)
            {
                WelmeTor.Common.Logger.LogWarning($"[HubGlobal][SetupProxy] Create proxy failed for '{proxyURI}'. Error: {e.Message}");
            }
        }

        #endregion

        #region AUTHENTICATION

        /// <summary>
        /// Fulcrum keeps its tokens in separate settings entries. All other backends share the
        /// generic token storage.
        /// </summary>
        public static string AccessToken
        {
            get
            {
                if (BackendID == BackendType.Fulcrum)
                    return WelmeTor.Integration.Unity.Settings.GetFulcrumAuthToken();
                return WelmeTor.Integration.Unity.Settings.GetAuthToken();
            }
        }

        public static string RefreshToken
        {
            get
            {
                if(BackendID == BackendType.Fulcrum)
                    return WelmeTor.Integration.Unity.Settings.GetFulcrumAuthRefreshToken();
                return WelmeTor.Integration.Unity.Settings.GetAuthRefreshToken();
            }
        }

        public static string Proxy
        {
            get
            {
                return WelmeTor.Integration.Unity.Settings.GetProxy();
            }
        }

        /// <summary>
        /// Fulcrum tokens are stored and the method returns early, so the generic tokens stay
        /// untouched. Every other backend writes the generic pair.
        /// </summary>
        public static void SetTokens(string accessToken, string refreshToken)
        {
            switch(BackendID)
            {
                case BackendType.Fulcrum:
                    {
                        WelmeTor.Integration.Unity.Settings.SetFulcrumAuthTokens(accessToken, refreshToken);
                        return;
                    }
            }
            WelmeTor.Integration.Unity.Settings.SetAuthTokens(accessToken, refreshToken);
        }

        /// <summary>
        /// Null JSON values and members with no matching property are ignored instead of failing.
        /// On any deserialization error, the message and the raw JSON are logged and submitted with
        /// code 500. The method then returns default(T), which is null for reference types and 0
        /// for numbers.
        /// </summary>
        public static T ConvertJSON<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                });
            }
            catch (Exception e)
            {
                var debugMessage = "[ConvertJSON][Error][Message:" + e.Message + "]\n[Content:" + json + "]";
                Debug.Log(debugMessage);
                ExceptionsLogManager.Instance.SubmitException(debugMessage, e.StackTrace, LogType.Exception, 500);
            }
            return default(T);
        }

        /// <summary>
        /// This uses the default settings, so nulls are written out, unlike the lenient reading in
        /// ConvertJSON.
        /// </summary>
        public static string SerializeJSON(System.Object obj )
        {
            return JsonConvert.SerializeObject(obj);
        }
        #endregion

        #region ISSUES
        /// <summary>
        /// Uploads through the active backend client, scoped to the current organization and
        /// project. A non-empty ErrorMessage marks failure and becomes a thrown exception.
        /// Otherwise the URL from the results is returned.
        /// </summary>
        public static async UniTask<string> UploadScreenshotAndGetURL(string issueID, byte[] bytes, string imageType = "jpg", bool isPano = false)
        {
            var response = await AppHubClient.UploadIssueViewportScreenshot(OrganizationID, ProjectID, issueID, bytes, null, imageType);
            if(string.IsNullOrEmpty(response.ErrorMessage) == false)
            {
                Debug.LogWarning(string.Format(
                    "[HubClient] UploadIssueViewportScreenshot Failed. StatusCode: {0}. Error: {1}", response.StatusCode,
                    response.ErrorMessage));
                throw new Exception(response.ErrorMessage);
            }

            return response.Results.URL;
        }

        /// <summary>
        /// The response is returned as is, with no error check, so the caller must inspect it.
        /// </summary>
        public static async UniTask<WelmeTor.Common.HTTP.HttpClient.Response<Issue>> CreateIssue(Issue issue)
        {
            return await AppHubClient.CreateIssue(OrganizationID, ProjectID, issue, null);
        }

        #endregion

        #region BACKEND
        /// <summary>
        /// The record is loaded from settings by the options folder name and cached. A failure is
        /// logged and null is returned, and the next access tries again.
        /// </summary>
        public static WelmeTor.Integration.Unity.BackendData BackendData
        {
            get
            {
                if(_backendData == null)
                {
                    try
                    {
                        _backendData = WelmeTor.Integration.Unity.Settings.GetBackendData(GlobalData.Options.FolderName);
                    }
                    catch (Exception e)
                    {
                        Debug.Log($"[HubGlobal] Unable to get Backend. Error: {e}");
                    }
                }
                return _backendData;
            }
        }

        /// <summary>
        /// Returns null for a null project or an empty GUID. Otherwise it looks the project up by
        /// GUID.
        /// </summary>
        public static WelmeTor.Integration.Unity.BackendData GetDBBackendData(WelmeTor.Format.Manifest project)
        {
            if (project == null || string.IsNullOrEmpty(project.GUID))
                return null;

            return GetDBBackendData(project.GUID);
        }

        /// <summary>
        /// Returns null when the table could not be built or the GUID has no row. A null guid makes
        /// TryGetValue throw, which is logged and also ends in null.
        /// </summary>
        public static WelmeTor.Integration.Unity.BackendData GetDBBackendData(string guid)
        {
            try
            {
                if (DB.BackendDBData == null || DB.BackendDBData.TryGetValue(guid, out var d) == false)
                    return null;
                return d;
            }
            catch (Exception e)
            {
                WelmeTor.Common.Logger.LogWarning($"[GetBackendData] Unable to get data for project guid [{guid}]. {e}");
            }

            return null;
        }

        /// <summary>
        /// Reads tables from data.vrc in the options folder. Each table is read once and then
        /// served from a static cache.
        /// </summary>
        public static class DB
        {

            /// <summary>
            /// Maps a row of the backend table. GUID is the primary key, and BackendData holds the
            /// raw text that the BackendData constructor parses.
            /// </summary>
            public class BackendTable
            {
                [WelmeTor.SQLite.PrimaryKey]
                public string GUID { get; set; }
                public string BackendData { get; set; }
            }

            static Dictionary<string, WelmeTor.Integration.Unity.BackendData> _databaseBackendData;
            public static Dictionary<string, WelmeTor.Integration.Unity.BackendData> BackendDBData
            {
                get
                {
                    if (_databaseBackendData != null)
                        return _databaseBackendData;

                    try
                    {
                        using (var conn = new WelmeTor.SQLite.SQLiteConnection(System.IO.Path.Combine(GlobalData.Options.FolderName, "data.vrc"), true))
                        {
                            // If opening or reading the table throws, the catch replaces the cache
                            // with an empty dictionary. That empty result is then kept, and the
                            // file is not read again.
                            _databaseBackendData = new Dictionary<string, WelmeTor.Integration.Unity.BackendData>();
                            var backendList = conn.Table<BackendTable>().ToList();
                            Debug.Log($"[BackendDBData] List size: {backendList.Count}");
                            backendList.ForEach(x =>
                            {
                                if(x != null && string.IsNullOrEmpty(x.GUID) == false)
                                {
                                    try
                                    {
                                        // The indexer lets a later row with the same GUID
                                        // overwrite an earlier one. A row that fails to parse is
                                        // logged and skipped without affecting the others.
                                        _databaseBackendData[x.GUID] = new WelmeTor.Integration.Unity.BackendData(x.BackendData);
                                        // The full parsed record is logged for every row.
                                        Debug.Log("[BackendDBData][ProjectID:" + x.GUID +  "][Data:" + Newtonsoft.Json.JsonConvert.SerializeObject(_databaseBackendData[x.GUID]) + "]");
                                    }
                                    catch(Exception e)
                                    {
                                        WelmeTor.Common.Logger.LogError($"[DB][BackendData] Unable to get data for {x.GUID}. {e}");
                                    }
                                }
                            });
                        }
                    }
                    catch
                    {
                        _databaseBackendData = new Dictionary<string, WelmeTor.Integration.Unity.BackendData>();
                    }
                    return _databaseBackendData;
                }
            }

            static Dictionary<string, string> _databaseMetaData;
            public static Dictionary<string, string> MetaData
            {
                get
                {
                    if (_databaseMetaData != null)
                        return _databaseMetaData;

                    try
                    {
                        using (var conn = new WelmeTor.SQLite.SQLiteConnection(System.IO.Path.Combine(GlobalData.Options.FolderName, "data.vrc"), true))
                        {
                            _databaseMetaData = new Dictionary<string, string>();
                            var metaList = conn.Table<WelmeTor.Format.Resources.MetaTable>().ToList();
                            // A repeated key keeps the last value. A null key throws here, and the
                            // outer catch then leaves the whole cache empty.
                            metaList.ForEach(x => { _databaseMetaData[x.Key] = x.Value; });
                        }
                    }
                    catch
                    {
                        _databaseMetaData = new Dictionary<string, string>();
                    }
                    return _databaseMetaData;
                }
            }

            /// <summary>
            /// A missing matrix or unit key gives an empty string. The geographic values below
            /// default to "0.0" instead.
            /// </summary>
            public static string TransformMatrix
            {
                get
                {
                    if (MetaData.ContainsKey("TransformMatrix"))
                        return MetaData["TransformMatrix"];
                    return "";
                }
            }

            public static string InverseMatrix
            {
                get
                {
                    if (MetaData.ContainsKey("InverseMatrix"))
                        return MetaData["InverseMatrix"];
                    return "";
                }
            }

            public static string ModelUnit
            {
                get
                {
                    if (MetaData.ContainsKey("ModelUnit"))
                        return MetaData["ModelUnit"];
                    return "";
                }
            }

            public static string Altitude
            {
                get
                {
                    if (MetaData.ContainsKey("Altitude"))
                        return MetaData["Altitude"];
                    return "0.0";
                }
            }

            public static string Latitude
            {
                get
                {
                    if (MetaData.ContainsKey("Latitude"))
                        return MetaData["Latitude"];
                    return "0.0";
                }
            }

            public static string Longitude
            {
                get
                {
                    if (MetaData.ContainsKey("Longitude"))
                        return MetaData["Longitude"];
                    return "0.0";
                }
            }

            public static string Elevation
            {
                get
                {
                    if (MetaData.ContainsKey("Elevation"))
                        return MetaData["Elevation"];
                    return "0.0";
                }
            }

            public static string NSOffset
            {
                get
                {
                    if (MetaData.ContainsKey("NSOffset"))
                        return MetaData["NSOffset"];
                    return "0.0";
                }
            }

            public static string EWOffset
            {
                get
                {
                    if (MetaData.ContainsKey("EWOffset"))
                        return MetaData["EWOffset"];
                    return "0.0";
                }
            }

            static bool _projectNorthAssigned = false;
            static double _projectNorth = 0;
            /// <summary>
            /// Parsed at most once. The flag is set even when the key is missing, so later reads
            /// return the cached value. A failed TryParse leaves 0.
            /// </summary>
            public static double ProjectNorth
            {
                get
                {
                    if(MetaData.ContainsKey("ProjectNorth") && !_projectNorthAssigned)
                    {
                        double.TryParse(MetaData["ProjectNorth"], out _projectNorth);
                    }
                    _projectNorthAssigned = true;

                    return _projectNorth;
                }
            }

            static bool _trueNorthAssigned = false;
            static double _trueNorth = 0;
            /// <summary>
            /// A stored TrueNorth value takes precedence. Otherwise it is derived from
            /// ProjectNorth, but only when that value is positive. A zero or negative ProjectNorth
            /// leaves 0, as does a failed parse.
            /// </summary>
            public static double TrueNorth
            {
                get
                {
                    if(!_trueNorthAssigned)
                    {
                        if(MetaData.ContainsKey("TrueNorth"))
                        {
                            double.TryParse(MetaData["TrueNorth"], out _trueNorth);
                        }
                        else
                        {
                            if(ProjectNorth > 0)
                            {
                                // For example, a ProjectNorth of π gives (π − π/2) × −1 = −π/2 ≈
                                // −1.5708, and a ProjectNorth of π/2 gives 0.
                                _trueNorth = (ProjectNorth - Math.PI * 0.5) * -1.0; //Change sign of rotation from CW to CCW, then correct the rotation offset value
                            }
                        }
                    }
                    _trueNorthAssigned = true;

                    return _trueNorth;
                }
            }
        }
        #endregion
        /// <summary>
        /// Holds -1 until FulcrumFileRefHistoryId computes a value.
        /// </summary>
        static int _fulcrumFileRefHistoryId = -1;
        /// <summary>
        /// Each of these shortcuts dereferences BackendData, so a failed load surfaces here as a
        /// NullReferenceException.
        /// </summary>
        public static string UserEmail => BackendData.Email;
        /// <summary>
        /// A stored number with no enum member still casts without error and routes to the default
        /// clients.
        /// </summary>
        public static BackendType BackendID => (BackendType)BackendData.Backend;
        public static string OrganizationID => BackendData.AccountName;
        public static string ProjectID => BackendData.ProjectID;
        public static bool IsStaging => BackendData.Env == WelmeTor.Integration.Unity.BackendData.EnvironmentType.Staging;
        public static string BackendItemID => BackendData.BackendItemID;
        public static string BIM360ContainerID => BackendData.BIM360ContainerID;
        public static string BIM360ScreenShotFolder => BackendData.BIM360ScreenshotFolderID;

        public static WelmeTor.Integration.Unity.FulcrumData FulcrumData => BackendData.FulcrumData;

        public static string FulcrumCorrespondenceID => BackendData.FulcrumCorrespondenceID;
        public static string FulcrumParentID => BackendData.FulcrumParentID;
        public static string FulcrumRootParentID => BackendData.FulcrumRootParentID;

        /// <summary>
        /// Calling ToString before int.TryParse accepts both a numeric 42 and a string "42", either
        /// of which returns 42. A missing, null or non-numeric value returns 0. Any exception, such
        /// as a null record, is logged and also gives 0.
        /// </summary>
        public static int GetFulcrumFileRefHistoryId(WelmeTor.Integration.Unity.BackendData backendData)
        {
            try
            {
                if (backendData.Extensions != null && backendData.Extensions.TryGetValue("fileRefHistoryId", out var value) && int.TryParse(value.ToString(), out var fileRefHistoryId))
                {
                    return fileRefHistoryId;
                }
            }
            catch (Exception e)
            {
                WelmeTor.Common.Logger.LogWarning($"[GetFulcrumFileRefHistoryId] Unable to get FulcrumFileRefHistoryId. {e}");
            }
            return 0;
        }

        /// <summary>
        /// The value is computed once and cached. Because the check is "&gt;= 0", a stored negative
        /// id is not cached and is recomputed on every read.
        /// </summary>
        public static int FulcrumFileRefHistoryId
        {
            get
            {
                if (_fulcrumFileRefHistoryId >= 0)
                {
                    return _fulcrumFileRefHistoryId;
                }
                _fulcrumFileRefHistoryId = GetFulcrumFileRefHistoryId(BackendData);               
                return _fulcrumFileRefHistoryId;
            }
        }
    }

    /// <summary>
    /// A process-wide singleton for the WelmeTor backend. The private constructor makes Instance
    /// the only way to create it.
    /// </summary>
    public class WelmeTorHubClient : WelmeTor.Common.Hub.WelmeTor.WelmeTorHubClient
    {
        private static WelmeTorHubClient _instance;
        /// <summary>
        /// The persistent data path and the proxy string are read once, when the singleton is
        /// built, so later proxy changes do not reach it.
        /// </summary>
        private WelmeTorHubClient(string baseURL) : base(baseURL, UnityEngine.Application.persistentDataPath, WelmeTor.UnityApp.HubGlobal.Proxy)
        {
        }

        public static WelmeTorHubClient Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                // ServerURL is used when it is not null. Otherwise IsStaging chooses between the
                // staging and production addresses, which means BackendData must already load
                // here.
                _instance = new WelmeTorHubClient(ServerURL ?? (HubGlobal.IsStaging ? "https://staging-api.welmetor.example/v1" : "https://api.welmetor.example/v1"));
                return _instance;
            }
        }

        /// <summary>
        /// After the base client takes the tokens, they are also saved to settings through
        /// HubGlobal.SetTokens, so any token passed to this client is persisted.
        /// </summary>
        public override void SetTokens(string token, string refreshToken)
        {
            base.SetTokens(token, refreshToken);
            HubGlobal.SetTokens(token, refreshToken);
        }
    }

}
