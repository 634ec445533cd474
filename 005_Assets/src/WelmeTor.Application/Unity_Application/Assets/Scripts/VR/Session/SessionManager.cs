/*
 * Keeps a shared map of named session properties, each stored as Utf8Json bytes, and keeps it in
 * step across the network through NetworkManager. An outgoing change goes straight to one client,
 * is broadcast at once, or waits in a per-key throttle buffer that LateUpdate flushes.
 * SessionProperty itself changes only when a property message arrives or when a reactive getter
 * seeds a missing key. Each incoming message is merged into SessionProperty and then applied to
 * the scene: sun values go to the render control, layer, project and hidden-element setups go to
 * BIMManager, and "@RS_" keys go back into ReactiveStruct dictionaries. Changes made in those
 * dictionaries leave again through FastPropertySyncBackend. It also hands out per-user reactive
 * name and color values that follow users as they are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using NetworkManager = WelmeTor.UnityApp.Network.NetworkManager;
using UnityEngine.SceneManagement;
using UniRx;
using WelmeTor.UnityApp.Network;

namespace WelmeTor.UnityApp
{
    public class SessionManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake; a later instance logs an error and removes only its own
        /// component.
        /// </summary>
        public static SessionManager Instance;

        #region key values for session properties
        /// <summary>
        /// Keys into SessionProperty; each value is the Utf8Json encoding of its data.
        /// </summary>
        public static readonly string KEY_GROUP_IN_WELCOME_ROOM = "KeyGroupInWelcomeRoom";
        public static readonly string KEY_GROUP_DESTINATION = "KeyGroupDestination";
        public static readonly string KEY_PRESENTER_ID = "KeyPresenterID";
        public static readonly string KEY_GROUP_ORIENTATION = "KeyGroupOrientation";
        public static readonly string KEY_SUN_ELEVATION = "KeySunElevation";
        public static readonly string KEY_SUN_COMPASS = "KeySunCompass";
        public static readonly string KEY_LAYER_SETUP = "KeyLayerSetup";
        public static readonly string KEY_FILTER_SETUP = "KeyFilterSetup";
        public static readonly string KEY_UGC_SETUP = "KeyUGCSetup";
        public static readonly string KEY_PROJ_SETUP = "KeyProjSetup";
        public static readonly string KEY_HIDDEN_ELEMENTS = "KeyHiddenElements";
        #endregion key values for session properties

        public ReactiveCollection<User> UserList = new ReactiveCollection<User>();
        /// <summary>
        /// Latest value per key as JSON bytes, written when property messages arrive and when
        /// GetReactiveSessionProperty seeds a missing key.
        /// </summary>
        public Dictionary<string, byte[]> SessionProperty = new Dictionary<string, byte[]>();

        /// <summary>
        /// Set only on the host once the defaults have been sent; until then every new client
        /// connection retries initialization.
        /// </summary>
        private bool _propInitilized = false;

        //group of variables used for throlled property sharing
        private Dictionary<string, KeyValuePair<float, byte[]>> _throttleBuffer = new Dictionary<string, KeyValuePair<float, byte[]>>();
        /// <summary>
        /// Scratch map of throttled keys that are due, filled and emptied within one LateUpdate.
        /// The throttle buffer above maps each key to the time of its latest write and its newest
        /// bytes.
        /// </summary>
        private Dictionary<string, byte[]> _readyToSendBuffer = new Dictionary<string, byte[]>();
        /// <summary>
        /// A throttled key is sent once it has gone unwritten for longer than this. Each write
        /// resets its time, so a key written every frame waits until the writes stop, and only its
        /// last value is sent.
        /// </summary>
        [SerializeField] private float _throttleTime = 0.2f;//second

        #region debug dictionary for inspector
        [Serializable] private struct DebugDictionaryStruct
        {
            public string name;
            public string data;
        }

        /// <summary>
        /// Inspector-only mirror of the SessionProperty keys, refreshed in Update.
        /// </summary>
        [SerializeField] private List<DebugDictionaryStruct> debugStruct = new List<DebugDictionaryStruct>();
        #endregion debug dictionary for inspector

        /// <summary>
        /// One reactive value per user id, kept even for ids whose user has not been added yet, so
        /// AddUser can connect them later.
        /// </summary>
        private Dictionary<string, ReactiveProperty<string>> _rxNameLookup = new Dictionary<string, ReactiveProperty<string>>();
        private Dictionary<string, ReactiveProperty<string>> _rxColorLookup = new Dictionary<string, ReactiveProperty<string>>();

        #region unity function
        private void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("[VRC Session] Duplicate Session manager found");
                // Destroy(this) removes the component, not its GameObject.
                Destroy(this);
                return;
            }

            Instance = this;
            Debug.Log("[VRC Session] Session Awake");

            // Subscribed for the object's whole lifetime and removed in OnDestroy, while the
            // network handlers follow enable and disable.
            ReactiveStruct.FastPropertySyncBackend += FastPropertySyncBackend;
        }

        private void OnEnable()
        {
            // While the component is disabled, incoming property messages and client connections
            // are not handled.
            NetworkManager.NetworkMessageReceivedHandler += OnSessionPropertyChanged;
            NetworkManager.NewClientConnectedHandler += OnNewClientConnected;
        }
        
        private void OnDisable()
        {
            NetworkManager.NetworkMessageReceivedHandler -= OnSessionPropertyChanged;
            NetworkManager.NewClientConnectedHandler -= OnNewClientConnected;
        }

        private void OnDestroy()
        {
            ReactiveStruct.FastPropertySyncBackend -= FastPropertySyncBackend;
        }

        private void Update()
        {
            //debug dictionary for inspector
            foreach (KeyValuePair<string, byte[]> pair in SessionProperty)
            {
                bool thisKeyExist = false;
                for (int i = 0; i < debugStruct.Count; i++)
                {
                    // The list holds struct copies, so the changed copy has to be written back
                    // into the list.
                    DebugDictionaryStruct s = debugStruct[i];
                    if (s.name == pair.Key)
                    {
                        s.data = pair.Value.ToString();
                        thisKeyExist = true;
                        debugStruct[i] = s;
                        break;
                    }
                }

                if (!thisKeyExist)
                {
                    debugStruct.Add(new DebugDictionaryStruct
                    {
                        name = pair.Key,
                        data = pair.Value.ToString()
                    });
                }
            }
        }

        private void LateUpdate()
        {
            if (_throttleBuffer.Count == 0) return;

            foreach (KeyValuePair<string, KeyValuePair<float, byte[]>> pair in _throttleBuffer)
            {
                // With the 0.2 s default, a key written at 1.00 s is picked up by the first
                // LateUpdate whose Time.time is above 1.20 s.
                if (Time.time - pair.Value.Key > _throttleTime)
                {
                    _readyToSendBuffer[pair.Key] = pair.Value.Value;
                }
            }

            if (_readyToSendBuffer.Count == 0) return;
            
            // Removal happens in a second loop because removing from _throttleBuffer while
            // enumerating it would throw.
            foreach (KeyValuePair<string, byte[]> pair in _readyToSendBuffer)
            {
                _throttleBuffer.Remove(pair.Key);
            }

            // All due keys go out together in one broadcast.
            InternalUpdateSessionProprty(_readyToSendBuffer);
            _readyToSendBuffer.Clear();
        }
        #endregion unity function

        /// <summary>
        /// Returns a cached reactive name for the id that starts as the id itself until the user's
        /// name arrives. If the user is not in UserList yet, AddUser links it later.
        /// </summary>
        public ReactiveProperty<string> GetRxNameFromUserId(string id)
        {            
            if (_rxNameLookup.TryGetValue(id, out ReactiveProperty<string> rt)) return rt;
            
            ReactiveProperty<string> rxName = new ReactiveProperty<string>(id);
            var targetUsers = UserList.Where(a=>a.UserId==id);
            if (targetUsers.Count() > 0)
            {
                User targetUser = targetUsers.First();
                targetUser.RxUserName.Where(_=> targetUser!=null).Subscribe(a=>rxName.Value=a).AddTo(targetUser);
            }
            
            _rxNameLookup[id] = rxName;
            return _rxNameLookup[id];
        }

        public void AddUser(User _user)
        {
            UserList.Add(_user);
            // Only proxies already handed out are linked here; for an id never requested, the
            // getter finds the user in UserList later.
            if(_rxNameLookup.TryGetValue(_user.UserId, out ReactiveProperty<string> rxName))
            {
                _user.RxUserName.Where(_ => _user != null)
                                .Subscribe(a=>rxName.Value=a)
                                .AddTo(_user);
            }

            if(_rxColorLookup.TryGetValue(_user.UserId, out ReactiveProperty<string> rxColor))
            {
                _user.userColor.Where(_ => _user != null)
                               .Subscribe(a=>rxColor.Value=a)
                               .AddTo(_user);
            }
        }

        public ReactiveProperty<string> GetRxColorFromUserId(string id)
        {            
            if (_rxColorLookup.TryGetValue(id, out ReactiveProperty<string> rt)) return rt;
            
            // Color proxies start as the MANDARIN name until the user's own color is received.
            ReactiveProperty<string> rxColor = new ReactiveProperty<string>(UserColor.MANDARIN.ToString());
            var targetUsers = UserList.Where(a=>a.UserId==id);
            if (targetUsers.Count() > 0)
            {
                User targetUser = targetUsers.First();
                targetUser.userColor.Where(_=> targetUser!=null).Subscribe(a=>rxColor.Value=a).AddTo(targetUser);
            }
            
            _rxColorLookup[id] = rxColor;
            return _rxColorLookup[id];
        }

        /// <summary>
        /// Update server shared properties and send to room
        /// </summary>
        /// <param name="propertiesToChange"></param>
        /// <param name="ignoreThrottle"></param>
        /// <param name="id"> if id is assigned, only send data to that client </param>
        public void UpdateSessionProperty(Dictionary<string, byte[]> propertiesToChange, bool ignoreThrottle = false, int? id = null)
         {
             // A targeted send goes out at once to that client only, with no throttling whatever
             // ignoreThrottle says.
             if(id.HasValue)
             {
                 NetworkManager.Instance.NetworkTargetedMessage(propertiesToChange, id.Value);
                 return;
             }

             if (ignoreThrottle) InternalUpdateSessionProprty(propertiesToChange);
             else
             {
                // Each key's entry is replaced, so only the newest bytes per key are kept and its
                // timestamp restarts.
                foreach (var pair in propertiesToChange)
                {
                    _throttleBuffer[pair.Key] = new KeyValuePair<float, byte[]>(Time.time, pair.Value);
                }
             }
        }

        public void UpdateSessionProperty<T>(string key, T data, bool ignoreThrottle = false, int? id = null)
        {
            // Encoded with Utf8Json like Serialize, so readers must deserialize to a matching
            // type.
            var temp = new Dictionary<string, byte[]> { { key, Utf8Json.JsonSerializer.Serialize(data) } };
            UpdateSessionProperty(temp, ignoreThrottle, id);
        }

        public T GetSessionProperty<T>(string propertyName)
        {
            // A missing key and bytes that fail to deserialize both give default(T), so callers
            // cannot tell them from a real default value.
            if (!SessionProperty.TryGetValue(propertyName, out byte[] rawData))
            {
                Debug.LogWarning($"[VRC Session] Requested property does not have the key: '{propertyName}' yet, use default");
                return default(T);
            }
            else
            {
                try
                {
                    return Deserialize<T>(rawData);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[VRC Session] Casting error for {typeof(T)}\n{ex.Message}\n{ex.StackTrace}");
                    return default(T);
                }
            }
        }

        public ReactiveProperty<T> GetReactiveSessionProperty<T>(string propertyName)
        {
            // Polls SessionProperty every frame and emits only when the deserialized value differs
            // from the previous one.
            return Observable.EveryUpdate()
            .Select( _ =>
            {
                T output;
                if (!SessionProperty.TryGetValue(propertyName, out byte[] rawData))
                {
                    Debug.LogWarning($"[VRC Session] Requested property does not have the key: '{propertyName}' yet, creating one");
                    // rawData for this frame was read before seeding, so the seeded default is
                    // seen only from the next frame on.
                    SessionProperty[propertyName] = Serialize(default(T));
                }
                try
                {
                    output = Deserialize<T>(rawData);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[VRC Session] Casting error for {typeof(T)}\n{ex.Message}\n{ex.StackTrace}");
                    return default(T);
                }
                return output;
            })
            .DistinctUntilChanged()
            .ToReactiveProperty();
        }

        private void HandleSyncForReactiveProp(string propName, object value)
        {
            const string __RS_prefix = "@RS_";

            // Keys shorter than the four-character prefix are ignored before Substring could
            // throw.
            if (propName is null || propName.Length < 4) return;

            if (propName.Substring(0, 4) == __RS_prefix)
            {
                string uid = propName.Substring(4);
                // Expected form is "@RS_<dict>/<key>": "@RS_Camera/fov" gives dict Camera and key
                // fov. A key containing another '/' makes three chunks and is rejected.
                string[] chunks = uid.Split('/');
                if (chunks.Length == 2)
                {
                    ReactiveDict target = ReactiveStruct.GetGlobalDict(chunks[0]);
                    if (target is null) Debug.LogWarning($"OnPhotonCustomRoomPropertyChanged fail, no reactivestruct {chunks[0]} ({propName})");
                    else
                    {
                        if (value is double /*Deserialization will generate a double as default data type */)
                            value = System.Convert.ToSingle((double)value);
                        // Only keys already in the dictionary are set; unknown keys are logged.
                        if (target.ContainsKey(chunks[1])) target.SetValue(chunks[1], value);
                        else Debug.LogWarning($"OnPhotonCustomRoomPropertyChanged fail, no key {chunks[1]} ({propName})");
                    }
                }
                else Debug.LogWarning($"OnPhotonCustomRoomPropertyChanged fail, incorrect format: {propName}");
            }
        }        

#region Private Methods

        private void UpdateSessionScene(Dictionary<string, byte[]> propertiesChanged)
        {
            // Every received key is first offered to the reactive-struct path, which ignores keys
            // without the @RS_ prefix.
            foreach (string key in propertiesChanged.Keys)
            {
                if (key is null) continue;

                HandleSyncForReactiveProp(key, Deserialize<object>(propertiesChanged[key]));
            }

            if (propertiesChanged.TryGetValue(KEY_SUN_COMPASS, out byte[] compass_t))
            {
                // Each known key is decoded in its own try block, so one bad value does not stop
                // the others from being applied.
                try
                {
                    var compass = Deserialize<float>(compass_t);
                    if (!compass.Equals(WelmeTorRenderControl.GetGlobalInstance().Compass))
                        WelmeTorRenderControl.GetGlobalInstance().Compass = compass;
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[VRC Session] Update scene failed for {KEY_SUN_COMPASS}\n{ex.Message}\n{ex.StackTrace}");
                }
            }

            if (propertiesChanged.TryGetValue(KEY_SUN_ELEVATION, out byte[] sunElevation_t))
            {
                try
                {
                    var sunElevation = Deserialize<float>(sunElevation_t);
                    if (!sunElevation.Equals(WelmeTorRenderControl.GetGlobalInstance().SunElevation))
                        WelmeTorRenderControl.GetGlobalInstance().SunElevation = sunElevation;
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[VRC Session] Update scene failed for {KEY_SUN_ELEVATION}\n{ex.Message}\n{ex.StackTrace}");
                }
            }

            if (propertiesChanged.TryGetValue(KEY_LAYER_SETUP, out byte[] layers_t))
            {
                try
                {
                    var layers = Deserialize<Dictionary<string, bool>>(layers_t);
                    foreach (KeyValuePair<string, bool> pair in layers)
                    {
                        BIMManager.Instance.TrySetLayerState(pair.Key, pair.Value);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[VRC Session] Update scene failed for {KEY_LAYER_SETUP}\n{ex.Message}\n{ex.StackTrace}");
                }
            }
            
            if (propertiesChanged.TryGetValue(KEY_PROJ_SETUP, out byte[] proj_t))
            {
                try
                {
                    var projs = Deserialize<Dictionary<string, bool>>(proj_t);
                    foreach (KeyValuePair<string, bool> pair in projs)
                    {
                        BIMManager.Instance.TrySetProjectState(pair.Key, pair.Value);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[VRC Session] Update scene failed for {KEY_PROJ_SETUP}\n{ex.Message}\n{ex.StackTrace}");
                }
            }
            
            if (propertiesChanged.TryGetValue(KEY_HIDDEN_ELEMENTS, out byte[] hidden_t))
            {
                try
                {
                    var hiddenElements = Deserialize<HashSet<int>>(hidden_t);
                    // The whole set is handed over at once rather than element by element.
                    BIMManager.Instance.UpdateHiddenElements(hiddenElements);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[VRC Session] Update scene failed for {KEY_HIDDEN_ELEMENTS}\n{ex.Message}\n{ex.StackTrace}");
                }
            }
        }

        private void FastPropertySyncBackend(string reactiveStructPrefix, string propertyName, object data)
        {
            // Same "@RS_" form that HandleSyncForReactiveProp parses on receipt.
            string uid = $"@RS_{reactiveStructPrefix}/{propertyName}";
            byte[] serialized = Serialize(data);

            // Compared with the last received bytes, not with pending throttled values; a value
            // equal to what the session already holds is not sent.
            if (!SessionProperty.ContainsKey(uid) || SessionProperty[uid] == null || !serialized.SequenceEqual(SessionProperty[uid]))
            {
                var temp = new Dictionary<string, byte[]>();
                temp[uid] = serialized;
                // Goes through the throttle buffer, so rapid changes to one property collapse into
                // its last value.
                UpdateSessionProperty(temp);
            }
        }

        private void InitializeProperties()
        {
            // On a non-host nothing is sent and _propInitilized stays false.
            if (NetworkManager.Instance.IsHost)
            {
                Debug.Log("[VRC Session] Initialize session data");
                var newSession = new Dictionary<string, byte[]>
                {
                    {KEY_GROUP_DESTINATION, Serialize(Vector3.zero)},
                    {KEY_GROUP_ORIENTATION, Serialize(Quaternion.identity)},
                    {KEY_PRESENTER_ID, Serialize("")},
                    {KEY_GROUP_IN_WELCOME_ROOM, Serialize(true)}
                };

                // Sent at once instead of waiting in the throttle buffer, so the defaults are not
                // delayed by _throttleTime.
                UpdateSessionProperty(newSession, ignoreThrottle: true);
                _propInitilized = true;
            }
        }

        private void OnNewClientConnected(int id)
        {
            Debug.Log("[VRC Session] New client has connected, ready to broad cast current room property");
            // The first connection the host sees broadcasts the defaults; later connections get
            // the full current SessionProperty sent to that client alone.
            if (!_propInitilized)
            {
                InitializeProperties();
            }
            else
            {
                //client will receive property message from server
                UpdateSessionProperty(SessionProperty, ignoreThrottle:true, id:id);
            }
        }

        private void OnSessionPropertyChanged(Dictionary<string, byte[]> propertiesChanged)
        {
            // On a client, a SESSION_CLOSED key ends the session and loads the terminated scene;
            // nothing else in that message is merged or applied.
            if(propertiesChanged.ContainsKey("SESSION_CLOSED") && GlobalData.Options.IsClient)
            {
                NetworkManager.Instance.SessionTerminated();
                SceneManager.LoadScene("3.Terminated");
                return;
            }

            foreach (var pair in propertiesChanged)
            {
                // Merged before UpdateSessionScene runs, so code that reads SessionProperty during
                // the scene update sees the new values.
                SessionProperty[pair.Key] = pair.Value;
            }

            if (propertiesChanged.Count > 0)
            {
                UpdateSessionScene(propertiesChanged);
            }
        }

        /// <summary>
        /// Only sends; SessionProperty is not changed here.
        /// </summary>
        private void InternalUpdateSessionProprty(Dictionary<string, byte[]> propertiesToChange)
        {
            NetworkManager.Instance.NetworkBroadcastMessage(propertiesToChange);
        }

        private byte[] Serialize<T>(T data)
        {
            return Utf8Json.JsonSerializer.Serialize(data);
        }
        
        private T Deserialize<T>(byte[] rawData)
        {
            return Utf8Json.JsonSerializer.Deserialize<T>(rawData);
        }
#endregion Private Methods       
    }
}
