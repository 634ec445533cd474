/*
 * Base component for networked behaviours. It registers itself with the IVRCNetViewAdapter found
 * on its own object or a parent and exchanges keyed byte payloads with it. SyncValue serializes a
 * value with Utf8Json under a key and raises OnLocalValueUpdatedHandler for the adapter to send.
 * Incoming data is buffered until the component becomes active, through Start or OnStartAuthority.
 * Start replays the buffer, and later data goes straight to the virtual OnRemoteReceiveUpdate.
 * Ownership is cached from the adapter once it is active, and subscriptions added with AddSub are
 * disposed when authority stops or the component is destroyed.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utf8Json;
using WelmeTor.UnityApp.Network.Adapter;

namespace WelmeTor.UnityApp.Network
{
    // Inherit from this to ease the creation of an adapter
    // Utilize logic of ownership
    public class VRCNetBehaviour : MonoBehaviour, INetworkView
    {
        /// <summary>
        /// Disposed and cleared by OnStopAuthority, which OnDestroy also calls.
        /// </summary>
        private List<IDisposable> _networkSubs = new List<IDisposable>();

        /// <summary>
        /// Later data for the same key overwrites earlier data, so only the newest value per key is
        /// replayed.
        /// </summary>
        protected Dictionary<string, byte[]> BufferedDataForInitialization = new Dictionary<string, byte[]>();

        /// <summary>
        /// Set from an active adapter or by OnStartAuthority; once true, IsMine returns it without
        /// asking the adapter.
        /// </summary>
        private bool _isMine = false;

        /// <summary>
        /// Separate flag so a cached "not mine" can be told apart from "not yet known".
        /// </summary>
        private bool _notMine = false;

        private bool _active;

        private WelmeTor.UnityApp.Network.Adapter.IVRCNetViewAdapter _adapter;
        /// <summary>
        /// Caches the first adapter found on this object or its parents.
        /// </summary>
        public WelmeTor.UnityApp.Network.Adapter.IVRCNetViewAdapter Adapter
        {
            get{
                if (_adapter != null) return _adapter;
                _adapter = GetComponentInParent<WelmeTor.UnityApp.Network.Adapter.IVRCNetViewAdapter>();
                return _adapter;
            }
        }

        protected virtual void Awake()
        {
            // Without an adapter the component removes itself, since it cannot send or receive
            // anything.
            if (GetComponentInParent<IVRCNetViewAdapter>() == null)
            {
                Debug.LogError("[VRCNetBehaviour] Unable to find adapter");
                Destroy(this);
                return;
            }

            GetComponentInParent<IVRCNetViewAdapter>().Observe(this);
        }

        protected virtual void Start()
        {
            _active = true;
            // Replays data that arrived before Start; the buffer is kept, not cleared.
            if (BufferedDataForInitialization.Count > 0)
                OnNetworkReceive(BufferedDataForInitialization);
        }

        protected virtual void OnDestroy()
        {
            // Subscriptions are disposed even when the adapter is already gone.
            OnStopAuthority();

            if (GetComponentInParent<WelmeTor.UnityApp.Network.Adapter.IVRCNetViewAdapter>() == null)
            {
                Debug.LogWarning("[VRCNetBehaviour] Unable to find adapter, might already be destroyed");
                Destroy(this);
                return;
            }
            GetComponentInParent<WelmeTor.UnityApp.Network.Adapter.IVRCNetViewAdapter>().UnObserve(this);
        }

        protected void AddSub(IDisposable subscription)
        {
            _networkSubs.Add(subscription);
        }

        public event OnLocalValueUpdated OnLocalValueUpdatedHandler;
        public void SyncValue<T>(string key, T value)
        {
            var deltaData = new Dictionary<string, byte[]>
            {
                { key, Serialize<T>(value) }
            };

            SyncValue(deltaData);
        }

        public void SyncValue(Dictionary<string, byte[]> deltaData)
        {
            try
            {
                // A subscriber's exception is logged by message only and does not reach the
                // caller, but subscribers after the failing one in the list are not invoked.
                OnLocalValueUpdatedHandler?.Invoke(deltaData, this);
            }
            catch(Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        // Currently overriden in MovableNetworkView to also include any other components missed in the hierarchy
        public virtual Dictionary<string, byte[]> GetNetInitData()
        {
            return new Dictionary<string, byte[]>();
        }


        /// <summary>
        /// Returns a cached answer when known. It caches only when the adapter exists and is
        /// active. Otherwise it asks the adapter without caching, or returns _isMine (false unless
        /// authority was granted) when no adapter is found.
        /// </summary>
        public virtual bool IsMine()
        {
            if (_isMine)
                return _isMine;

            if (_notMine)
                return !_notMine;

            if (GetComponentInParent<WelmeTor.UnityApp.Network.Adapter.IVRCNetViewAdapter>() != null &&
                GetComponentInParent<WelmeTor.UnityApp.Network.Adapter.IVRCNetViewAdapter>().IsActive())
            {
                _isMine = GetComponentInParent<WelmeTor.UnityApp.Network.Adapter.IVRCNetViewAdapter>().IsMine();
                _notMine = !_isMine;
                return _isMine;
            }
            // Default false the first time because it could override current state on all connections
            // causing all new connections to have the same config
            return GetComponentInParent<WelmeTor.UnityApp.Network.Adapter.IVRCNetViewAdapter>()?.IsMine() ?? _isMine;    // Fall back to that
        }

        public void OnNetworkReceive(Dictionary<string, byte[]> receivedData)
        {

            // Before activation the payload is merged into the buffer instead of being applied, so
            // early updates are not lost.
            if (!_active)
            {
                foreach (var data in receivedData)
                    BufferedDataForInitialization[data.Key] = data.Value;
                return;
            }
            
            OnRemoteReceiveUpdate(receivedData);
        }

        // Implement the action - targetted normal behaviours' update functions 
        public virtual void OnRemoteReceiveUpdate(Dictionary<string, byte[]> receivedData) { }

        protected byte[] Serialize<T>(T data)
        {
            return JsonSerializer.Serialize(data);
        }

        protected T Deserialize<T>(byte[] rawData)
        {
            return JsonSerializer.Deserialize<T>(rawData);
        }


        // Client Side
        public virtual void OnStartAuthority()
        {
            // Also marks the component active, so data received after this is applied at once even
            // before Start.
            _isMine = true;
            _active = true;
        }

        public virtual void OnStopAuthority()
        {
             
            // _notMine is left as is, so after authority stops IsMine asks the adapter again
            // unless "not mine" was already cached.
            foreach (var subscription in _networkSubs)
                subscription.Dispose();
            _networkSubs.Clear();
            _isMine = false;
        }
    }
}
