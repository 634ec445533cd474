/*
 * Keeps string-keyed values as objects, where a null value means the key is absent. Every Add, Set
 * and Remove goes through _set, which turns it into an Add, Remove or Change event. Events go to
 * ObserverHandler objects registered in the dictionary-wide add/remove list, the dictionary-wide
 * change list, or a per-key list inside each InternalProperty. A handler stores the latest event
 * per key for polling with GetChanges, calls its callback at once, or both. Key order follows
 * insertion; a removal drops the cached key list, which ValidateKeysAndOrder rebuilds on the next
 * add or GetKeys.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/**
 * This code is something i use to extend to make scripting easier.
 * I dont know how well the code itself is, but the main benefit is that is was so damn easy to make globals and listen to changes that
 * i couldnt refuse to use it when required to do net communication
 */
public class ObsDict
{
    /// <summary>
    /// Receives events one at a time, either as they happen when DirectNotification is set or in a
    /// batch from FlushAndSendEvents.
    /// </summary>
    public interface IObserverCallback
    {
        void OnChange(Event e);
    }

    public class Event
    {
        public enum EventType
        {
            Add,
            Remove,
            Change
        }
        public EventType Type;
        public string Key;
        public object Data;

        public Event(EventType type, string key, object data)
        {
            Type = type;
            Key = key;
            Data = data;
        }
    }
    /// <summary>
    /// StoreChanges and DirectNotification are independent; with both false, only the WasChanged
    /// flag reports that something happened.
    /// </summary>
    public class ObserverHandler
    {
        public bool StoreChanges = true;
        public bool DirectNotification;
        /// <summary>
        /// Called without a null check from _injectChange and FlushAndSendEvents, so it must be set
        /// when DirectNotification is true or flushing is used.
        /// </summary>
        public IObserverCallback ObserverCallback;

        bool _wasChanged = false;
        /// <summary>
        /// Keyed by property key, so only the latest event per key survives; an Add followed by a
        /// Change of "hp" leaves just the Change.
        /// </summary>
        Dictionary<string, Event> _changes = new Dictionary<string, Event>();
        /// <summary>
        /// Used as a set of the observer lists this handler joined; it prevents double registration
        /// and tells StopListening which lists to leave.
        /// </summary>
        Dictionary<List<ObserverHandler>, bool> _references = new Dictionary<List<ObserverHandler>, bool>();

        public ObserverHandler(bool storeChanges = true, bool directNotification = false, IObserverCallback observerCallback = null)
        {
            StoreChanges = storeChanges;
            DirectNotification = directNotification;
            ObserverCallback = observerCallback;
        }
        public bool WasChanged()
        {
            return _wasChanged;
        }

        /// <summary>
        /// Replaces the dictionary instead of clearing it, so a batch already handed out by
        /// GetChanges stays intact.
        /// </summary>
        public void ResetChangedState()
        {
            _wasChanged = false;
            _changes = new Dictionary<string, Event>();
        }

        /**
         * Retrieves the latest changes, optionally resets and clears the cache
         */
        public Dictionary<string, Event> GetChanges(bool peekOnly = false)
        {
            // With peekOnly the caller gets the live dictionary that later events keep writing
            // into; otherwise a new one is swapped in and the returned one no longer changes.
            Dictionary<string, Event> ret = _changes;
            if (peekOnly == false)
            {
                _wasChanged = false;
                _changes = new Dictionary<string, Event>();
            }
            return ret;
        }

        public void FlushAndSendEvents()
        {
            if (_changes.Count > 0)
            {
                // GetChanges detaches the batch before any callback runs, so events raised from
                // inside a callback land in the new dictionary, not the one being iterated.
                foreach (var e in GetChanges())
                {
                    ObserverCallback.OnChange(e.Value);
                }
            }
        }

        public void _injectChange(Event ev)
        {
            _wasChanged = true;
            if (StoreChanges)
                _changes[ev.Key] = ev;
            if (DirectNotification)
                ObserverCallback.OnChange(ev);
        }

        public void _addToList(List<ObserverHandler> observerList)
        {
            if (_references.ContainsKey(observerList) == false)
            {
                observerList.Add(this);
                _references.Add(observerList, true);
            }
        }

        public void StopListening()
        {
            foreach (var list in _references.Keys)
            {
                list.Remove(this);
            }
            _references.Clear();
        }
    }

    /// <summary>
    /// With injectEventToInit, every present value is replayed as an Add event so a new listener
    /// starts from the current state; entries kept with null data are skipped.
    /// </summary>
    public void AddListener(ObserverHandler o, bool AddAndRemoves = true, bool PropertyChanges = true, bool injectEventToInit = true)
    {
        if (AddAndRemoves)
        {
            o._addToList(_addRemoveObservers);
        }
        if (PropertyChanges)
        {
            o._addToList(_changeObservers);
        }

        if (injectEventToInit)
        {
            foreach(var p in _db.Values)
            {
                if (p.Data != null)
                {
                    o._injectChange(new Event(Event.EventType.Add, p.Key, p.Data));
                }
            }
        }
    }

    public void AddListener(ObserverHandler o, string key, bool injectEventToInit = true)
    {
        // Creating the entry lets a listener subscribe before the key has a value; the entry stays
        // in _db so it receives the later Add.
        var p = GetOrCreateProperty(key);
        o._addToList(p.Observers);
        if (injectEventToInit && p.Data != null)
        {
            o._injectChange(new Event(Event.EventType.Add, p.Key, p.Data));
        }
    }

    private InternalProperty GetOrCreateProperty(string key)
    {
        if (_db.TryGetValue(key,out var ret))
        {
            return ret;
        }

        ret = new InternalProperty();
        ret.Key = key;
        _db.Add(key,ret);
        return ret;
    }

    /// <summary>
    /// Unlike Get(string), this creates an empty entry for an unknown key. The type test is exact
    /// for boxed values: a stored float read as double returns the fallback.
    /// </summary>
    public T Get<T>(string key, T fallback)
    {
        var tt = GetOrCreateProperty(key);
        if (!(tt.Data is T))
        {
            return fallback;
        }
        return (T)tt.Data;
    }

    public string GetAsString(string key)
    {
        if (_db.TryGetValue(key, out var ret) && ret.Data != null)
        {
            return ret.Data.ToString();
        }
        return "<missing>";
    }

    public object Get(string key)
    {
        if (_db.TryGetValue(key, out var ret) && ret.Data != null)
        {
            return ret.Data;
        }
        return null;
    }

    public bool TryGetValue<T>(string key, out T ret)
    {
        // Does not create an entry; a null value fails the type test and returns false.
        if (_db.TryGetValue(key, out var db))
        {
            if (db.Data is T)
            {
                ret = (T)db.Data;
                return true;
            }
        }
        ret = default(T);
        return false;
    }

    public bool ContainsKey(string key)
    {
        return _db.TryGetValue(key, out var db) && db.Data != null;
    }

    public void SetOrAdd<T>(string key, T data)
    {
        if (ContainsKey(key))
            Set(key, data);
        else
            Add(key, data);
    }

    /// <summary>
    /// Only changes a present value; passing null removes the key through _set.
    /// </summary>
    public void Set<T>(string key, T data)
    {
        if (!_db.TryGetValue(key, out var p) || p.Data == null)
        {
            Debug.LogWarning("Set<T>(string key, T data) no such key " + key);
            return;
        }
        _set(p, data);
    }

    public void Set(string key, object data)
    {
        if (!_db.TryGetValue(key, out var p) || p.Data == null)
        {
            Debug.LogWarning("Set(string key, object data) no such key " + key);
            return;
        }
        _set(p, data);
    }

    /// <summary>
    /// Adding null creates an empty entry but raises no event, since _set ignores null to null.
    /// </summary>
    public void Add<T>(string key, T data)
    {
        var p = GetOrCreateProperty(key);

        if (p.Data == null)
        {
            _set(p, data);
        }
        else
        {
            Debug.LogWarning("Add<T>(string key, object data) key already exists " + key);
        }
    }

    public void Add(string key, object data)
    {
        var p = GetOrCreateProperty(key);

        if (p.Data == null)
        {
            _set(p, data);
        }
        else
        {
            Debug.LogWarning("Add<T>(string key, object data) key already exists " + key);
        }
    }

    public bool Remove(string key)
    {
        if (!_db.TryGetValue(key, out var p) || p.Data == null)
        {
            return false;
        }
        _set(p, null);
        return true;
    }

    /// <summary>
    /// Getters match the exact stored type, so SetFloat followed by GetDouble yields the fallback.
    /// </summary>
    public void SetDict(string key, ObsDict v) { Set<ObsDict>(key, v); }
    public void SetVector3(string key, Vector3 v) { Set<Vector3>(key, v); }
    public void SetString(string key, string s) { Set<string>(key, s); }
    public void SetDouble(string key, double f) { Set<double>(key, f); }
    public void SetFloat(string key, float f) { Set<float>(key, f); }
    public void SetBool(string key, bool b) { Set<bool>(key, b); }
    public ObsDict GetDict(string key, ObsDict fallback = null) { return Get<ObsDict>(key, fallback);  }
    public Vector3 GetVector3(string key, Vector3 fallback = default(Vector3)) { return Get<Vector3>(key, fallback); }
    public string GetString(string key, string fallback = null) { return Get<string>(key, fallback); }
    public double GetDouble(string key, double fallback = 0) { return Get<double>(key, fallback); }
    public float GetFloat(string key, float fallback = 0) { return Get<float>(key, fallback); }
    public bool GetBool(string key, bool fallback = false) { return Get<bool>(key, fallback); }

    /// <summary>
    /// The case is chosen by nullness: null to value is Add, value to null is Remove, and value to
    /// an unequal value is Change; an equal value or null to null does nothing.
    /// </summary>
    private void _set(InternalProperty p, object data)
    {
        // ADD
        if (p.Data == null && data != null)
        {
            if (doLog)
            {
                Debug.Log("ADDED " + p.Key + " " + data.ToString());
            }
            // Rebuilds _keys first if a removal dropped it, so the new key is appended after the
            // existing ones in order.
            ValidateKeysAndOrder();
            var ev = new Event(Event.EventType.Add, p.Key, data);
            // store property values
            p.Data = data;
            _keys.Add(p.Key);
            p.index = _count;
            _count++;
            // Notify observers
            foreach(var o in _addRemoveObservers)
            {
                o._injectChange(ev);
            }
            foreach (var o in p.Observers)
            {
                o._injectChange(ev);
            }
        }
        else
        // REMOVE
        if (p.Data != null && data == null)
        {
            if (doLog)
            {
                Debug.Log("REMOVED " + p.Key);
            }
            // The key list is rebuilt by the next add or GetKeys instead of being edited here.
            _keys = null;
            // Notify observers
            Event ev = new Event(Event.EventType.Remove, p.Key, null);
            // store property values
            p.Data = null;
            _count--;

            foreach (var o in _addRemoveObservers)
            {
                o._injectChange(ev);
            }
            // An entry with per-key observers stays in _db with null data so those observers
            // remain attached and receive a later Add; otherwise the entry is deleted.
            if (p.Observers.Count > 0)
            {
                foreach (var o in p.Observers)
                {
                    o._injectChange(ev);
                }
            }
            else
            {
                _db.Remove(p.Key);
            }
        }
        else
        // SET
        if (data != null && data.Equals(p.Data) == false)
        {
            if (doLog)
            {
                Debug.Log("CHANGED " + p.Key + " " + data.ToString());
            }
            // Reached only when Equals finds the stored boxed value different, so setting 1f over
            // a stored 1f raises nothing. Change events go to the change list, not the add/remove
            // list.
            Event ev = new Event(Event.EventType.Change, p.Key, data);
            // store property values
            p.Data = data;
            // Notify observers
            foreach (var o in _changeObservers)
            {
                o._injectChange(ev);
            }
            foreach (var o in p.Observers)
            {
                o._injectChange(ev);
            }
        }
    }

    public int Count { get { return _count; } }

    /// <summary>
    /// Static, so it switches logging for every instance.
    /// </summary>
    static bool doLog = false;
    int _count = 0;
    /// <summary>
    /// Sorts the non-empty entries by their old index and renumbers them from 0. With a(0), b(1),
    /// c(2) and b removed, the rebuild gives a(0), c(1), and the next add gets index 2 from _count.
    /// </summary>
    void ValidateKeysAndOrder()
    {
        if (_keys == null)
        {
            // Store keys in db, debug vis will have trouble without ordering the keys
            _keys = new List<string>();
            foreach (var x in _db.Values.OrderBy(x => x.index))
            {
                if (x.Data != null)
                {
                    x.index = _keys.Count;
                    _keys.Add(x.Key);
                }
            }
            if (_keys.Count != _count)
            {
                Debug.Log("ObsDict.ValidateKeysAndOrder() INTERNAL ERROR! " + _keys.Count + " != " + _count);
            }
        }
    }
    /// <summary>
    /// Returns the internal list itself; after a removal, the next call returns a newly built list.
    /// </summary>
    public List<string> GetKeys()
    {
        ValidateKeysAndOrder();
        return _keys;
    }

    List<string> _keys;
    List<ObserverHandler> _addRemoveObservers = new List<ObserverHandler>();
    List<ObserverHandler> _changeObservers = new List<ObserverHandler>();
    Dictionary<string, InternalProperty> _db = new Dictionary<string, InternalProperty>();


    class InternalProperty
    {
        public string Key;
        public object Data;
        public int index;
        public List<ObserverHandler> Observers = new List<ObserverHandler>();
    }
}
