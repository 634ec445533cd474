/*
 * Unity component that serves as the single entry point for hub settings and live issue sync in
 * the scene. Awake keeps the first instance and runs Setup once; when a backend is configured, it
 * also keeps the object across scene loads, subscribes to network messages and sets up
 * HubColorManager. Setup loads backend data and auth tokens from Settings, initializes HubGlobal,
 * logs the resolved values and fires OnClientHubSetUp. Issue IDs are broadcast to peers as JSON
 * under ISSUE_ACTIVITY. A received ID that UGCManager does not yet hold is fetched from the hub
 * and turned into a local issue.
 */
using System;
using System.Globalization;
using System.Threading;
using UnityEngine;
using Utf8Json;
using WelmeTor.UnityApp.Network;
using WelmeTor.Common;
using WelmeTor.Common.Hub;
using WelmeTor.Common.HTTP;
using WelmeTor.Integration.Unity;
using UniRx;

namespace WelmeTor.UnityApp
{
    public class HttpClientHub : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake by the first instance; any later instance destroys its own GameObject.
        /// </summary>
        public static HttpClientHub Instance;

        [Header("Server Settings")] 
        private string _host = "";

        //if using under proxy
        [SerializeField] private string _proxy = "";

        bool _stagingUnused = false;

        public bool staging
        {
            get { return HubGlobal.IsStaging; }
            set
            {
                _stagingUnused = value;
            }
        }

        /// <summary>
        /// Copied from HubGlobal when the component is created, so later changes to the HubGlobal
        /// flags do not reach these fields.
        /// </summary>
        private bool islocalhost = HubGlobal.Debug_IsLocalHostHubs;
        private bool islocalhostOauth = HubGlobal.Debug_IsLocalHostOAuth;

        public bool continueIfTrue;
        public bool projectLoaded;

        [SerializeField] private readonly int Timeout = 5000;

        string _userEmail;
        string _refreshToken;
        public string _accessToken;

        /// <summary>
        /// This getter and the ones below it read HubGlobal on every access, so they reflect
        /// whatever HubGlobal.Setup has filled in.
        /// </summary>
        public string UserEmail
        {
            get
            {
                return HubGlobal.UserEmail;
            }
        }

        public string ScreenShotFolder
        {
            get { return HubGlobal.BIM360ScreenShotFolder; }
        }

        public string ProjectID
        {
            get
            {
                return HubGlobal.ProjectID;
            }
        }

        public string HubContainerID
        {
            get
            {
                return HubGlobal.BIM360ContainerID;
            }
        }

        public string ItemID
        {
            get
            {
                return HubGlobal.BackendItemID;
            }
        }

        public string BackEndID
        {
            get
            {
                return HubGlobal.BackendID.ToString();
            }
        }

        public string Organization
        {
            get
            {
                return HubGlobal.OrganizationID;
            }
        }

        public BackendData _backend;
        string _backendID;
        string _orgName;
        string _projname;
        string _hubContainer;
        string _itemID;
        string _screenshotFolder;

        public static Action OnClientHubSetUp;

        private string _hubVersion;

        /// <summary>
        /// Cached once it is non-empty. If setup has not yet run, Setup is called first. The
        /// manifest version is lowercased and stripped of leading and trailing 'v', so "V2.3"
        /// becomes "2.3". Without a versioned download the value is "" and is recomputed on every
        /// read. Setup reads this property while logging, but it has already set _setupInitialized
        /// by then, so the call does not recurse.
        /// </summary>
        public string HubVersion
        {
            get
            {
                if (string.IsNullOrEmpty(_hubVersion))
                {
                    if (!_setupInitialized)
                    {
                        Setup();
                    }

                    _hubVersion = GlobalData.isDownloadedWithVersion ? (GlobalData.Manifest.Source.Version.ToLower().Trim('v')) : "";
                }

                return _hubVersion;
            }
        }

        public static double MeasurementSystem = 0;


        #region VARIABLES

        /// <summary>
        /// Static, so Setup's body runs at most once across all instances. _setupComplete becomes
        /// true only when a backend is configured and Setup reaches its end.
        /// </summary>
        [SerializeField] public static bool _setupInitialized;
        public static bool _setupComplete;

        [SerializeField] private static string _trantalsaRix;
        [SerializeField] private static string _inverseMatrix;

        public static string GetTransformationMatrix
        {
            get
            {
                return HubGlobal.DB.TransformMatrix;
            }
        }

        public static string GetInverseMatrix
        {
            get
            {
                return HubGlobal.DB.InverseMatrix;
            }
        }

        #endregion

        public ReactiveProperty<bool> RXFailedToConnect = new ReactiveProperty<bool>();

        /// <summary>
        /// Filled on first read while _host is empty; the address kept is the staging or production
        /// one chosen by staging.
        /// </summary>
        public string Host
        {
            get {
                if (string.IsNullOrEmpty(_host))
                {
                    if (staging)
                        _host = "https://staging-api.issuehub.example/v1";
                    else
                        _host = "https://api.issuehub.example/v1";

                    if (islocalhost)
                    {
                        _host = "http://localhost:8081";
                    }

                    if (staging)
                        _host = "https://staging-api.issuehub.example/v1";
                    else
                        _host = "https://api.issuehub.example/v1";
                }

                return _host;
            }
        }


        /// <summary>
        /// A duplicate returns before Setup runs. Setup runs before Instance is assigned. With no
        /// backend the instance stays registered, but it is not kept across scenes and does not
        /// subscribe to network messages.
        /// </summary>
        private void Awake()
        {
            Debug.Log("Awake");
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Setup();

            Instance = this;
            if (HubGlobal.BackendID == HubGlobal.BackendType.None) return;
            DontDestroyOnLoad(Instance);
            NetworkManager.NetworkMessageReceivedHandler += OnIssueSentReceived;

            HubColorManager.SetUp();
        }

        /// <summary>
        /// The flag is set before any work, so a repeated call, including the one made from
        /// HubVersion, returns at once. With no backend, Setup stops after loading the backend
        /// data, leaves _setupComplete false and does not fire OnClientHubSetUp.
        /// </summary>
        public void Setup()
        {
            if (_setupInitialized)
            {
                return;
            }

            // With the invariant culture, number formatting and parsing on this thread use '.' as
            // the decimal separator whatever the device locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            _setupInitialized = true;
            _backend = Settings.GetBackendData(GlobalData.Options.FolderName);
            staging = _backend.Env == BackendData.EnvironmentType.Staging;
            Debug.Log(String.Format("[Setup] Backend: {0}", HubGlobal.BackendID));
            if (HubGlobal.BackendID == HubGlobal.BackendType.None) return;

            // Runs before the logging below, whose getters read HubGlobal values.
            HubGlobal.Setup();

            _refreshToken = Settings.GetAuthRefreshToken();
            _accessToken = Settings.GetAuthToken();
            staging = _backend.Env == BackendData.EnvironmentType.Staging || islocalhost || islocalhostOauth;
            staging = _backend.Env == BackendData.EnvironmentType.Staging;
            Debug.Log("[HttpClientHub] Project ID: " + ProjectID);
            Debug.Log("[HttpClientHub] BackEnd: " + BackEndID);
            Debug.Log("[HttpClientHub] Container: " + HubContainerID);
            Debug.Log("[HttpClientHub] version: " + HubVersion);
            Debug.Log("[HttpClientHub] Item: " + ItemID);
            Debug.Log("[HttpClientHub] Email: " + UserEmail);
            Debug.Log("[HttpClientHub] Host :" + Host);
            Debug.Log("[HttpClientHub] ScreenshotFolder :" + ScreenShotFolder);
            Debug.Log("[HttpClientHub] Account/Organization name :" + Organization);
            _setupComplete = true;
            // Subscribers to this static action are notified only after every setup step has run.
            OnClientHubSetUp?.Invoke();
        }

        /// <summary>
        /// Messages without the ISSUE_ACTIVITY key are ignored. The value is a JSON string ID, and
        /// IDs already in UGCManager's dictionary are skipped. Otherwise the issue is fetched with
        /// a forced refresh; a non-empty error message logs a warning and stops. The result goes
        /// through a JSON round trip to become a HubIssue, which is then generated locally.
        /// </summary>
        private async void OnIssueSentReceived(System.Collections.Generic.Dictionary<string, byte[]> propertiesChanged)
        {
            if(propertiesChanged.ContainsKey(HubStrings.ISSUE_ACTIVITY))
            {
                string latestIssueID = Deserialize<string>(propertiesChanged[HubStrings.ISSUE_ACTIVITY]);
                if(UGCManager.Instance.issueDictionary.ContainsKey(latestIssueID))
                {
                    return; // issue is already known locally
                }

                var resp = await HubGlobal.AppHubClient.GetIssue(HubGlobal.OrganizationID, HubGlobal.ProjectID, latestIssueID, null, true);
                if(!string.IsNullOrEmpty(resp.ErrorMessage))
                {
                    Debug.LogWarning(string.Format("[HubClient] GetIssue Failed. StatusCode: {0}. Error: {1}", resp.StatusCode, resp.ErrorMessage));
                    return;
                }
                HubIssue issue = HttpClient.ConvertJSON<HubIssue>(HubGlobal.SerializeJSON(resp.Results));
                
                UGCManager.Instance.GenerateSingleIssue(issue);
            }
        }



        /// <summary>
        /// Sends the ID as JSON under ISSUE_ACTIVITY to peers, where OnIssueSentReceived handles
        /// it; NetworkManager.Instance must already exist.
        /// </summary>
        public void SendIssue(string _issueID)
        {
            var nManager = NetworkManager.Instance;
            var msg = new System.Collections.Generic.Dictionary<string, byte[]>();
            msg.Add(HubStrings.ISSUE_ACTIVITY, Serialize(_issueID));
            nManager.NetworkBroadcastMessage(msg);
        }
        /// <summary>
        /// Utf8Json produces UTF-8 JSON bytes, so a string ID becomes a quoted JSON string that
        /// Deserialize&lt;string&gt; reads back on receipt.
        /// </summary>
        private byte[] Serialize<T>(T data)
        {
            return JsonSerializer.Serialize<T>(data);
        }

        private T Deserialize<T>(byte[] rawData)
        {
            return JsonSerializer.Deserialize<T>(rawData);
        }

    }//#end of class
}
