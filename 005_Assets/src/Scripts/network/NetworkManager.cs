/*
 * Singleton that starts and ends a networked session through an IVRCNetManagerAdapter found on
 * AdapterObject, and re-raises the adapter's callbacks as static events. BeginSession activates
 * the adapter object, subscribes to the adapter's events (server ones only when IsHost), raises
 * OnStartFirstTimeConnection once, and then asks the adapter to begin. EndSession ends and
 * unsubscribes, so repeated begin/end cycles do not stack handlers. On a disconnect the session is
 * ended and BeginSession is retried after a delay, up to MAX_RETRY_COUNT times, unless
 * SessionTerminated was called. A successful connection resets the count, spawns the user and
 * resumes long polling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WelmeTor.UnityApp.Network.Adapter;

namespace WelmeTor.UnityApp.Network
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Instance;

        [Header("VRC Network Arguments")]
        public bool IsHost;
        public string ServerAddress;
        public bool AutoStart;

        [Header("Network Adapter")]
        public GameObject AdapterObject;

        /// <summary>
        /// When true, the next disconnect skips retrying and this flag is cleared again.
        /// </summary>
        private bool _manuallyDisconnected = false;
        private int _retryCount = 0;
        /// <summary>
        /// Set in Awake and cleared by the first BeginSession, so retries after a disconnect do not
        /// raise OnStartFirstTimeConnection again.
        /// </summary>
        private bool _firstConnection;
        
        // Fires on start, but is false if session was already started and reconnection.
        // For a clean way to initialize things
        public static Action OnStartFirstTimeConnection;

        /// <summary>
        /// Seconds waited before each reconnect attempt.
        /// </summary>
        private float _retryInterval = 2;
        private readonly int MAX_RETRY_COUNT = 5;

        private IVRCNetManagerAdapter _netAdapter;
        /// <summary>
        /// Looked up lazily and cached only when AdapterObject belongs to a loaded scene (non-empty
        /// scene name); otherwise it stays null and is looked up again on each access.
        /// </summary>
        private IVRCNetManagerAdapter NetworkAdapter
        {
            get
            {
                if (_netAdapter == null && AdapterObject != null && AdapterObject.GetComponent<IVRCNetManagerAdapter>() != null)
                {
                    if (!string.IsNullOrEmpty(AdapterObject.scene.name))
                    {
                        _netAdapter = AdapterObject.GetComponent<IVRCNetManagerAdapter>();
                    }
                }
                return _netAdapter;
            }
        }

        [Header("Network User")]
        public GameObject UserPrefab;

        private void Awake()
        {
            if (Instance != null)
            {
                Debug.LogWarning("[VRCNet.Manager] Duplicate network manager found!");
                // Destroy(this) removes only this component, leaving the duplicate's GameObject in
                // place.
                Destroy(this);
                return;
            }

            Instance = this;

            Debug.Log("[VRCNet.Manager] Manager awake");
            _firstConnection = true;
        }

        private void Start()
        {
        }

        public void BeginSession()
        {
            if (NetworkAdapter == null)
            {
                Debug.LogError("[VRCNet.Manager] Network Adapter is not found");
                return;
            }

            AdapterObject.SetActive(true);

            // Handlers are attached before the adapter begins so an early connect callback is not
            // missed; each retry re-attaches them after EndSession removed them.
            RegisterEventHandlers();

            if (_firstConnection)
            {
                OnStartFirstTimeConnection?.Invoke();
                _firstConnection = false;
            }
            
                

            NetworkAdapter.BeginSession(IsHost, ServerAddress, UserPrefab);
        }

        // Setup for starting locally 
        public void BeginOfflineSession()
        {
            // Offline play hosts on the loopback address through the normal session path.
            IsHost = true;
            ServerAddress = "127.0.0.1";
            BeginSession();
        }

        public void EndSession()
        {
            if (NetworkAdapter == null)
            {
                Debug.LogError("[VRCNet.Manager] Network Adapter is not found");
                return;
            }
            NetworkAdapter.EndSession(IsHost);
            UnregisterEventHandlers();
        }

        private void RegisterEventHandlers()
        {
            // All 
            NetworkAdapter.DisconnectFromServerHandler += OnDisconnectedFromServer;
            NetworkAdapter.ConnectedToServerHandler += OnConnectedToServer;
            NetworkAdapter.BroadcastMessageReceivedHandler += OnNetworkMessageReceived;
            // Client-connect and user-added callbacks are only subscribed on the host.
            if (IsHost)
            {
                // Server Side
                NetworkAdapter.ClientConnectedHandler += OnClientConnected;
                NetworkAdapter.UserAddedHandler += OnNewUserAdded;
            }
        }

        private void UnregisterEventHandlers()
        {
            // All 
            NetworkAdapter.DisconnectFromServerHandler -= OnDisconnectedFromServer;
            NetworkAdapter.ConnectedToServerHandler -= OnConnectedToServer;
            NetworkAdapter.BroadcastMessageReceivedHandler -= OnNetworkMessageReceived;
            if (IsHost)
            {
                // Server Side
                NetworkAdapter.ClientConnectedHandler -= OnClientConnected;
                NetworkAdapter.UserAddedHandler -= OnNewUserAdded;
            }
        }

        // Server side callback
        private void OnServerStarted()
        {
            
        }

        private void OnServerStoped()
        {

        }

        // Server Side
        public static event OnNewClientConnected NewClientConnectedHandler;
        private void OnClientConnected(int connecitonId)
        {
            Debug.Log("[VRCNet.Server] New client connected");
            if (IsHost)
            {
                // The IsHost check repeats the subscription rule, so clients never raise the
                // server events.
                NewClientConnectedHandler?.Invoke(connecitonId);
            }
        }

        public static event OnNewUserAdded NewUserJoinedHandler;
        private void OnNewUserAdded()
        {
            Debug.Log("[VRCNet.Server] A User added");
            if (IsHost)
            {
                NewUserJoinedHandler?.Invoke();
            }
        }

        // Client Side
        public static event OnConnectedToServer ConnectedToServerHandler;
        private void OnConnectedToServer()
        {
            Debug.Log("[VRCNet.Client] Connected to server");
            // A successful connection restores the full retry budget.
            _retryCount = 0;
            ConnectedToServerHandler?.Invoke();
            NetworkAdapter.SpawnUser();
            HttpClient.Instance.ResumeLongPolling();
        }

        // Client Side
        public static event OnDisconnectedFromServer DisconnectedFromServerHandler;
        private void OnDisconnectedFromServer()
        {
            Debug.Log("[VRCNet.Client] Disconnected from server");
            // Ending first removes the handlers so the retried BeginSession can add them again
            // without duplicates.
            EndSession();

            // After SessionTerminated, disconnects neither retry nor raise
            // DisconnectedFromServerHandler.
            if (_terminated)
                return;

            // Disconnect retry handler
            if (!_manuallyDisconnected && _retryCount < MAX_RETRY_COUNT)
            {
                Debug.Log("[VRCNet.Client] Retry Connection");
                _retryCount++;
                DisconnectedFromServerHandler?.Invoke(true, _retryCount);
                Invoke("BeginSession", _retryInterval);
            }
            else
            {
                _manuallyDisconnected = false;
                _retryCount = 0;
                DisconnectedFromServerHandler?.Invoke(false, _retryCount);
            }
        }

        private bool _terminated;
        /// <summary>
        /// Nothing shown clears this flag, so once set, later disconnects never retry.
        /// </summary>
        public void SessionTerminated()
        {
            _terminated = true;
        }

        /// <summary>
        /// Each message maps string keys to serialized byte payloads and is passed to the adapter
        /// unchanged.
        /// </summary>
        public void NetworkBroadcastMessage(Dictionary<string, byte[]> message)
        {
            NetworkAdapter.BroadcastMessage(message);
        }

        public void NetworkTargetedMessage(Dictionary<string, byte[]> message, int connecitionId)
        {
            NetworkAdapter.TargetMessage(message, connecitionId);
        }

        // Server side here
        public static event OnNetworkMessageReceived NetworkMessageReceivedHandler;
        private void OnNetworkMessageReceived(Dictionary<string, byte[]> message)
        {
            NetworkMessageReceivedHandler?.Invoke(message); 
        }


        // Called usually to tell current client to gracefully end own client, 
        // as the session should no longer be valid to keep anymore 
        public void SendTerminationMessage()
        {
            NetworkAdapter.SendTerminationMessage();
        }
    }
}
