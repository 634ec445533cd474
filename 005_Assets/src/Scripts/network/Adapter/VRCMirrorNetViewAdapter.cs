/*
 * Mirrors the keyed byte data of every child network view through one synced dictionary whose keys
 * are "viewId|valueKey" strings. Awake gives each view found under this object an id in discovery
 * order, so a key names the same view on every peer only if all peers find the children in the
 * same order. The side with authority pushes each view's initial data when it gains authority and
 * later deltas through OnLocalDataUpdated. The server writes these straight into the dictionary,
 * and a client sends them in one JSON-encoded command. Other peers replay the dictionary in Start,
 * then apply each change through the sync callback, which routes the bytes to the view by id.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

namespace WelmeTor.UnityApp.Network.Adapter
{
    public class VRCMirrorNetViewAdapter : NetworkBehaviour, IVRCNetViewAdapter
    {
        /// <summary>
        /// 0.033 seconds between NetworkTransform updates is about 30 updates per second.
        /// </summary>
        private const float TRANSFORM_SYNC_INTERVAL = 0.033f;

        [SerializeField]
        [Range(0, 2.0f)]
        private float transformSyncInterval = TRANSFORM_SYNC_INTERVAL;

        // record networkingViews across all  Clients
        private Dictionary<INetworkView, int> observedNetworkViews = new Dictionary<INetworkView, int>();

        // reverse map for lookupby id
        private Dictionary<int, INetworkView> inverseNetworkViewMap = new Dictionary<int, INetworkView>();

        // ids are never reused, so a view observed after another is unobserved keeps its own
        private int nextViewId;

        [SerializeField]
        private int dataCount;

        private float lastClientSendTime;

        /// <summary>
        /// Keys are written as strings and values as length-prefixed byte arrays, so arrays of any
        /// length round-trip.
        /// </summary>
        public class SyncDictionaryRaw : SyncDictionary<string, byte[]>
        {
            public override void SerializeKey(NetworkWriter writer, string item)
            {
                writer.WriteString(item);
            }

            public override string DeserializeKey(NetworkReader reader)
            {
                return reader.ReadString();
            }

            public override void SerializeItem(NetworkWriter writer, byte[] item)
            {
                writer.WriteBytesAndSize(item);
            }

            public override byte[] DeserializeItem(NetworkReader reader)
            {
                return reader.ReadBytesAndSize();
            }
        }

        /// <summary>
        /// Registers the dictionary with Mirror's sync objects so its changes are sent to clients.
        /// Field initializers run before the constructor body, so _rawSyncDict is already non-null
        /// here even though it is declared further down.
        /// </summary>
        public VRCMirrorNetViewAdapter()
        {
            InitSyncObject(_rawSyncDict);
        }

        public SyncDictionaryRaw _rawSyncDict = new SyncDictionaryRaw();

        /// <summary>
        /// The true argument also collects inactive children, so their views get ids as well. A
        /// view found twice is only logged by Observe.
        /// </summary>
        private void Awake()
        {
            foreach (var networkView in GetComponentsInChildren<INetworkView>(true).ToList())
            {
                Observe(networkView);
            }

            foreach (var netTransform in GetComponents<NetworkTransform>())
            {
                netTransform.syncInterval = transformSyncInterval;
            }
        }

        /// <summary>
        /// The replay runs only on a peer that is neither server nor owner. It catches up on
        /// entries that arrived before the sync callback was subscribed, and the callback then
        /// handles later changes.
        /// </summary>
        private void Start()
        {
            // if local client,
            if (!hasAuthority && !isServer)
            {
                // first time we always start fresh. so  we call up till now apply raw-Data
                // to apply to observed network views. 
                foreach (var pair in _rawSyncDict)
                {
                    ParseAndApplyData(pair.Key, pair.Value);
                }
            }

            active = true;
        }

        private bool active;

        /// <summary>
        /// Authority here is Mirror's client authority over this object, so only the owning client
        /// returns true.
        /// </summary>
        public bool IsMine()
        {
            return hasAuthority;
        }

        public bool IsActive()
        {
            return active;
        }

        /// <summary>
        /// Ids come from a counter that only grows, so the first view gets 0 and the second gets 1.
        /// If the first is unobserved and observed again, it gets 2.
        /// </summary>
        public void Observe(INetworkView view)
        {
            if (!observedNetworkViews.TryGetValue(view, out var newViewId))
            {
                newViewId = nextViewId++;
                observedNetworkViews[view] = newViewId;
                inverseNetworkViewMap[newViewId] = view;
            }
            else
            {
                Debug.Log("[VRCNet.NetViewAdapter] Already observed");
            }
        }

        /// <summary>
        /// Both maps are cleared for the view. Entries already in the synced dictionary keep the
        /// old id, and they will no longer resolve to any view.
        /// </summary>
        public void UnObserve(INetworkView view)
        {
            if (observedNetworkViews.TryGetValue(view, out var newViewId))
            {
                observedNetworkViews.Remove(view);
                inverseNetworkViewMap.Remove(newViewId);
            }
            else
            {
                Debug.LogError("[VRCNet.NetViewAdapter] Not obeserved");
            }
        }


        /// <summary>
        /// Views with null values are skipped here, but empty arrays are kept, unlike in
        /// OnLocalDataUpdated. The subscription at the end of the loop is what feeds later deltas;
        /// OnStopAuthority removes it.
        /// </summary>
        public override void OnStartAuthority()
        {
            Debug.Log("[VRCNet.NetViewAdapter] Gained authority", this);
            // collect all rawData together
            var accumClientData = new Dictionary<string, byte[]>();
            foreach (var viewPair in observedNetworkViews)
            {
                var networkView = viewPair.Key;
                var id = viewPair.Value;
                networkView.OnStartAuthority();
                var initData = networkView.GetNetInitData();
                foreach (var entry in initData)
                {
                    var valueKey = entry.Key;
                    var value = entry.Value;
                    if (value != null)
                    {
                        // For example, view id 3 and value key "pos" give the key "3|pos".
                        var key = id + DELIMITER.ToString() + valueKey;
                        var data = value;
                        if (isServer)
                        {
                            _rawSyncDict[key] = data;
                        }
                        else
                        {
                            accumClientData[key] = data;
                        }
                    }
                }

                // to accquire updated value. 
                networkView.OnLocalValueUpdatedHandler += OnLocalDataUpdated;
            }

            // then at once, only push to server once
            if (!isServer)
            {
                var ser = Utf8Json.JsonSerializer.Serialize(accumClientData);
                CmdClientToServerSync(ser);
            }
        }

        public override void OnStopAuthority()
        {
            Debug.Log("[VRCNet.NetViewAdapter] Lost authority", this);
            foreach (var networkView in observedNetworkViews.Keys)
            {
                networkView.OnStopAuthority();
                networkView.OnLocalValueUpdatedHandler -= OnLocalDataUpdated;
            }
        }

        public override void OnStartClient()
        {
            _rawSyncDict.Callback += OnRawDictChanged;
        }

        private static readonly char DELIMITER = '|';

        // called every time VRNetObserved Package updated
        private void OnRawDictChanged(SyncIDictionary<string, byte[]>.Operation op, string key, byte[] item)
        {
            if (hasAuthority) return;
            ParseAndApplyData(key, item);
        }

        /// <summary>
        /// "3|pos" splits into "3" and "pos" and goes to view 3. A value key that contains '|'
        /// splits into more than two parts and is dropped without a log, as is a non-numeric id.
        /// tempData is reused, so the view receives a one-entry dictionary whose contents are
        /// replaced on the next call.
        /// </summary>
        private void ParseAndApplyData(string key, byte[] item)
        {
            var parsedKeys = key.Split(DELIMITER);
            if (parsedKeys.Count() == 2)
            {
                if (int.TryParse(parsedKeys[0], out var identID))
                {
                    if (!inverseNetworkViewMap.TryGetValue(identID, out var v))
                    {
                        Debug.LogWarning("[VRCNet.NetViewAdapter] Unable to find network view");
                        return;
                    }

                    tempData.Clear();
                    tempData[parsedKeys[1]] = item;
                    v.OnNetworkReceive(tempData);
                }
            }
        }


        private Dictionary<string, byte[]> tempData = new Dictionary<string, byte[]>();

        /// <summary>
        /// Null and zero-length values are skipped. A client still sends a command when every entry
        /// was skipped, and it then carries an empty dictionary.
        /// </summary>
        public void OnLocalDataUpdated(Dictionary<string, byte[]> dataDelta, INetworkView view)
        {
            if (!observedNetworkViews.TryGetValue(view, out var networkViewId))
            {
                Debug.LogError("[VRCNet.NetViewAdapter] this view is not observed");
                return;
            }

            var accumClientData = new Dictionary<string, byte[]>();
            foreach (var entry in dataDelta)
            {
                var valueKey = entry.Key;
                var value = entry.Value;
                if (value != null && value.Length != 0)
                {
                    // delimited key for uniqueness
                    var key = networkViewId + DELIMITER.ToString() + valueKey;
                    var data = value;
                    if (isServer)
                    {
                        _rawSyncDict[key] = data;
                    }
                    else
                    {
                        accumClientData[key] = data;
                    }
                }
            }


            if (!isServer)
            {
                var ser = Utf8Json.JsonSerializer.Serialize(accumClientData);
                CmdClientToServerSync(ser);
            }
        }

        /// <summary>
        /// Runs on the server. Each decoded entry overwrites the matching key in the synced
        /// dictionary, and that change then reaches every client through OnRawDictChanged.
        /// </summary>
        [Command]
        private void CmdClientToServerSync(byte[] payload)
        {
            var dataDict = Utf8Json.JsonSerializer.Deserialize<Dictionary<string, byte[]>>(payload);
            foreach (var entry in dataDict)
            {
                _rawSyncDict[entry.Key] = entry.Value;
            }
        }
    }
}
