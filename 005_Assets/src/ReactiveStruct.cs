/*
 * Holds a named set of reactive values built from the Inspector's StartValues list into a
 * ReactiveDict, and can register itself in a static name map so static helpers can read, set,
 * observe and reset values by struct name and key. The dictionary is built lazily on first use,
 * and the starting values are also kept as defaults. OnEnable registers the name and, with
 * PhotonSync, forwards each key's changes to a static backend; OnDisable undoes both and disposes
 * the hooks. Update keeps an Inspector debug list in step with the dictionary both ways, and when
 * Synchronizing is set it installs a throttled hook that sends all values as JSON text to another
 * static backend.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UniRx;
using UnityEngine;

public class ReactiveStruct : MonoBehaviour {

    [Serializable]
    public class ValueUI {
        public string Key = "";
        public string Value = ""; 
        [HideInInspector] public string PrevValue = "";

        public bool IsNumber = true;
    }

    /// <summary>
    /// An empty name keeps this instance out of the static name map; any other name makes it
    /// reachable through the static helpers while enabled.
    /// </summary>
    public string GlobalContextName = "";
    public List<ValueUI> StartValues = new List<ValueUI>();

    // Synchronization
    [Space]
    [Header("Json Serialization")]
    public bool Synchronize;
    /// <summary>
    /// Seconds without further changes that the sync hook waits before building and sending the
    /// JSON text.
    /// </summary>
    public float SynchronizeThrottleTime = 2;
    public string SynchronizeType = "";
    [NonSerialized] public string SynchronizeGuid = "";
    /// <summary>
    /// Checked each Update. Once it is true, the next Update installs the JSON hook, which stays
    /// until OnDisable even if the flag is cleared.
    /// </summary>
    [NonSerialized] public bool Synchronizing;

    public delegate void JsonSyncDelegate(string SynchronizeType, string SynchronizeGuid, string jsonstr);
    /// <summary>
    /// Static, so one backend receives the JSON of every instance, along with that instance's
    /// SynchronizeType and SynchronizeGuid.
    /// </summary>
    [NonSerialized] static public JsonSyncDelegate JsonSyncBackend;

    [Space]
    [Header("Photon Serialization")]
    public bool PhotonSync;
    public string PhotonSyncPrefix = "";

    public delegate void FastPropertySyncDelegate(string reactiveStructPrefix, string propertyName, object data);
    /// <summary>
    /// Static receiver for single-value changes of every instance with PhotonSync on. It is called
    /// with PhotonSyncPrefix, the key and the new value.
    /// </summary>
    [NonSerialized] static public FastPropertySyncDelegate FastPropertySyncBackend;

    [Space]
    public bool DebugInUnity;
    /// <summary>
    /// The value DebugInUnity had at the end of the last Update, used to detect when the flag is
    /// switched on or off.
    /// </summary>
    bool prevDebugInUnity;
    public List<ValueUI> DebugValues = new List<ValueUI>();

    /// <summary>
    /// The value each key had when the dictionary was built; ResetGlobalValue writes these back.
    /// </summary>
    Dictionary<string, object> _defaults = new Dictionary<string, object>();

    ReactiveDict _dict;
    ReactiveDict.MultiChangeResult _debugHook;
    ReactiveDict.MultiChangeResult _syncHook;
    ReactiveDict.SubscriptionContext _photonSyncCtx;


    /// <summary>
    /// Stands in for the change set on frames with no changes, so Update does not allocate an empty
    /// set every frame.
    /// </summary>
    HashSet<string> _emptyHashSet = new HashSet<string>();

    public static Dictionary<string, ReactiveStruct> GetGlobalStructs() {
        return _globalNameSpace;
    }

    public static ReactiveDict GetGlobalDict(string name) {
        var s = GetGlobalStruct(name);
        if (s == null) {
            return null;
        }
        return s.GetDict();
    }

    /// <summary>
    /// Returns null for an unknown name. A found struct gets its dictionary built if it does not
    /// have one yet.
    /// </summary>
    public static ReactiveStruct GetGlobalStruct(string name) {
        ReactiveStruct selectedStruct = null;
        _globalNameSpace.TryGetValue(name, out selectedStruct);
        if (selectedStruct != null) {
            selectedStruct.CheckDict();
        }
        return selectedStruct;
    }


    public ReactiveDict.SubscriptionContext createSubscriptionContext() {
        CheckDict();
        return new ReactiveDict.SubscriptionContext(_dict);
    }

    public ReactiveDict GetDict() {
        CheckDict();
        return _dict;
    }

    public object GetDefault(string key) {
        object val;
        _defaults.TryGetValue(key, out val);
        return val;
    }

    /// <summary>
    /// Requires the exact stored type. A key stored as 0.5f and read with GetDefault&lt;double&gt;
    /// logs a mismatch and returns 0. A missing key logs and returns default(T).
    /// </summary>
    public T GetDefault<T>(string key) {
        T val = default(T);
        object ovalue;
        if ( _defaults.TryGetValue(key, out ovalue) ) {
            if  (ovalue.GetType() == typeof(T) ) {
                val = (T)ovalue;
            } else {
                Debug.LogError("GetDefault type mismatch !!! key:" + key + " " + typeof(T).FullName + " vs " + ovalue.GetType().FullName);
            }
        } else {
            Debug.LogError("GetDefault no such key:" + key);
        }
        return val;
    }

    static Dictionary<string, ReactiveStruct> _globalNameSpace = new Dictionary<string, ReactiveStruct>();

    /// <summary>
    /// Builds the dictionary once, on the first call from OnEnable, an accessor or a global lookup.
    /// Later calls do nothing, so StartValues edited afterwards are not picked up.
    /// </summary>
    private void CheckDict() {
        if (_dict == null) {
            prevDebugInUnity = DebugInUnity;
            _dict = new ReactiveDict();
            foreach (var pair in StartValues) {
                try {
                    // With IsNumber, "2.5" becomes 2.5f using the invariant culture, while text
                    // such as "abc" throws and falls to the catch. Without IsNumber, only the
                    // exact lowercase "true" and "false" become bools, so "True" stays a string.
                    object obj = pair.IsNumber ? float.Parse(pair.Value, CultureInfo.InvariantCulture) : pair.Value == "true" ? true : pair.Value == "false" ? false : (object)pair.Value;
                    _dict.Add(pair.Key, obj);

                    _defaults.Add(pair.Key, obj);
                } catch (Exception e) {
                    Debug.LogError("Fatal Error in Reactive Struct spec !!! key:" + pair.Key + " " + e.Message);
                    // Add as empty custom type for half typed coding
                    object obj =  pair.IsNumber ? (object)0.0f : pair.Value == "true" ? true : pair.Value == "false" ? false : (object)pair.Value;
                    _dict.Add(pair.Key, obj);

                    _defaults.Add(pair.Key, obj);
                }
            }
        }
    }

    /// <summary>
    /// Skip(1) drops the current value the property sends on subscription, so f runs only on later
    /// changes. Returns null when the struct or key is missing.
    /// </summary>
    public static IDisposable OnChangeGlobalValue<T>(string structName, string propertyName, Action<T> f) {
        return ReactiveStruct.ObserveGlobalValue<T>(structName, propertyName)
                    ?.Skip(1)
                    .Subscribe<T>( f );
    }

    public static IObservable<T> ObserveGlobalValue<T>(string structName, string propertyName) {
        var dict = GetGlobalDict(structName);
        if (dict != null && dict.ContainsKey(propertyName)) {
            return dict.GetValueAsObservable<T>(propertyName);
        }
        Debug.LogWarning("ObserveGlobalValue failed " + structName + " " + propertyName);
        return null;
    }

    /// <summary>
    /// Writes back the value CheckDict captured for this key; a missing struct or key only logs a
    /// warning.
    /// </summary>
    public static void ResetGlobalValue(string structName, string propertyName) {
        var s = GetGlobalStruct(structName);
        if (s != null) {
            var dict = s.GetDict();
            if ( dict.ContainsKey(propertyName)) {
                dict.SetValue(propertyName, s.GetDefault(propertyName) );
                return;
            }
        }
        Debug.LogWarning("ResetGlobalValue failed " + structName + " " + propertyName);
    }

    public static T GetGlobalValue<T>(string structName, string propertyName) {
        var dict = GetGlobalDict(structName);
        if (dict != null && dict.ContainsKey(propertyName)) {
            return dict.GetValue<T>(propertyName);
        }
        Debug.LogWarning("GetGlobalValue failed " + structName + " " + propertyName);
        return default(T);
    }

    /// <summary>
    /// Numbers from StartValues are stored as float, so an int such as 3 is stored as 3f. Other
    /// types are stored as given, and a missing struct or key only logs.
    /// </summary>
    public static void SetGlobalValue(string structName, string propertyName, object value) {
        if (value is int) {
            Debug.LogWarning("Type not supported (int), using float " + structName + " " + propertyName);
            value = (float)(int)value;
        }
        var dict = GetGlobalDict(structName);
        if (dict != null && dict.ContainsKey(propertyName)) {
            dict.SetValue(propertyName, value);
        } else {
            Debug.LogWarning("SetGlobalValue failed " + structName + " " + propertyName);
        }
    }

    /// <summary>
    /// Builds the dictionary before registering, so a struct found by name already has it. A
    /// duplicate name logs an error, but the later-enabled instance replaces the earlier one in the
    /// map.
    /// </summary>
    void OnEnable() {
        CheckDict();
        if (GlobalContextName != "") {
            if (_globalNameSpace.ContainsKey(GlobalContextName)) {
                Debug.LogError("GlobalContextName Duplication! " + GlobalContextName);
            }
            _globalNameSpace[GlobalContextName] = this;
        }

        // Forwarding covers only StartValues keys. OnChange skips each key's current value, so
        // nothing is sent until a value actually changes.
        if ( PhotonSync && ( _photonSyncCtx == null ) ) {
            _photonSyncCtx = createSubscriptionContext();
            for (int i = 0; i < StartValues.Count; i++) {
                var item = StartValues[i];
                _photonSyncCtx.OnChange(item.Key, (object x) => {
                    
                    // Re-checked on every change, so turning PhotonSync off at runtime stops
                    // forwarding without unsubscribing.
                    if (!PhotonSync) {
                        return;
                    }

                    if (FastPropertySyncBackend != null) {
                        ReactiveStruct.FastPropertySyncBackend(PhotonSyncPrefix, item.Key, x);
                    } else {
                        Debug.LogWarning("ReactiveStruct missing FastPropertySyncBackend");
                    }
                });
            }
        }
    }

    /// <summary>
    /// Unregisters the name and disposes the hooks. If DebugInUnity or Synchronizing is still on
    /// when the component is enabled again, Update recreates the matching hook.
    /// </summary>
    void OnDisable() {
        if (GlobalContextName != "") {
            _globalNameSpace.Remove(GlobalContextName);
        }
        if (_photonSyncCtx != null) {
            _photonSyncCtx.DisposeAll();
            _photonSyncCtx = null;
        }
    
        if (_debugHook != null) {
            _debugHook.StopAndDispose();
            _debugHook = null;
        }

        if (_syncHook != null) {
            _syncHook.StopAndDispose();
            _syncHook = null;
        }
    }

    void Update() {

        // Creates the debug hook when the flag turns on, or when it is on but the hook is gone, as
        // after OnDisable. With doInitiation, every key enters the change set at once, while
        // WasAnyChanged turns true only after 0.3 seconds without further changes.
        if ((DebugInUnity != prevDebugInUnity) || ( DebugInUnity && (_debugHook == null) )) {
            if (DebugInUnity) {
                _debugHook = _dict.listenToAnyChange(needSetOfChanges: true, throttleTime: 0.3f, doInitiation: true);
            } else {
                // Turning the flag off empties the Inspector list, so the next switch-on rebuilds
                // it from the dictionary.
                DebugValues.Clear();
                if (_debugHook != null) {
                    _debugHook.StopAndDispose();
                    _debugHook = null;
                }
            }
        }
        prevDebugInUnity = DebugInUnity;

        if (Synchronizing && ( _syncHook == null )) {
            // Skips the current values and waits SynchronizeThrottleTime seconds after the last
            // change, so a burst of changes produces one JSON send.
            _syncHook = _dict.listenToAnyChange(needSetOfChanges: false, throttleTime: SynchronizeThrottleTime, doInitiation: false);
            _syncHook.ThrottledCallback = () => {
                // Writes keys in StartValues order. For example, keys speed = 1.5 and on = true
                // give "{", "\"speed\" : 1.5,", "\"on\" : true" and "}" on separate lines,
                // followed by a blank line.
                var jsonList = new List<string>();
                jsonList.Add("{\n");
                for (int i = 0; i < StartValues.Count; i++) {
                    var item = StartValues[i];
                    jsonList.Add("\"");
                    jsonList.Add(item.Key);
                    jsonList.Add("\" : ");

                    jsonList.Add(Newtonsoft.Json.JsonConvert.SerializeObject(_dict.GetValueAsObject(item.Key)));

                    if (i != (StartValues.Count - 1) ) {
                        jsonList.Add(",\n");
                    }
                }
                jsonList.Add("\n}\n\n");
                
                var jsonstr = string.Join("", jsonList.ToArray() );

                if (ReactiveStruct.JsonSyncBackend != null) {
                    ReactiveStruct.JsonSyncBackend(SynchronizeType, SynchronizeGuid, jsonstr);
                } else {
                    Debug.LogWarning("ReactiveStruct missing JsonSyncBackend");
                }  
            };
        }

        if (DebugInUnity) {
            // GetChanges also resets the hook's flag and set, so each reported change is applied
            // to DebugValues once.
            var debugHookChanges = _debugHook.WasAnyChanged() ? _debugHook.GetChanges() : _emptyHashSet;
           
            // Differing counts, as on the first debug frame when DebugValues is empty, cause a
            // full rebuild from the dictionary instead of a row-by-row sync.
            var rebuildAll = StartValues.Count != DebugValues.Count;

            if (!rebuildAll) {
                for (int i = 0; i < DebugValues.Count; i++)
                {
                    var item    = DebugValues[i];
                    var key     = item.Key;

                    // A Value that differs from PrevValue was edited in the Inspector. It is
                    // converted to the runtime type of the stored value, so "2.5" on a float key
                    // becomes 2.5f, and text that cannot convert is ignored. PrevValue is updated
                    // either way, so a bad entry is not retried every frame.
                    if (item.Value != item.PrevValue ) {
                        // Editable
                        object newValue = null;
                        try {
                            newValue = Convert.ChangeType(item.Value, _dict.GetValueAsObject(key).GetType() );
                            _dict.SetValue(key, newValue);
                        } catch {
                            // type error
                        }
                        item.PrevValue = item.Value;
                    }

                    // Changes reported by the hook overwrite the row text with the stored value,
                    // including a value set by the edit above once the throttle has passed.
                    if (debugHookChanges.Contains(key)) {
                        item.Value = _dict.GetValueAsObject(key).ToString();
                        item.PrevValue = item.Value;
                    }
                }
            }

            

            if (rebuildAll) {
                DebugValues.Clear();

                // Add them
                foreach (var obj in StartValues) {
                    var key = obj.Key;
                    var item = new ValueUI();
                    item.Key = key;
                    item.Value = _dict.GetValueAsObject(key).ToString();
                    item.PrevValue = item.Value;
                    // IsNumber in the debug rows only reflects whether the stored value is a
                    // float.
                    item.IsNumber = (_dict.GetValueAsObject(key).GetType() == typeof(float));
                    DebugValues.Add(item);
                }
            }
        }
    }


    
    

}
