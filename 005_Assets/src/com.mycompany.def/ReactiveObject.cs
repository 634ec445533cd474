// Class: ReactiveDict
// Description: Like a Dictionary, but its values are reactive
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

/// <summary>
/// Each value lives in its own ReactiveProperty&lt;object&gt;. Keys change only through Add and
/// Remove, while values change through SetValue. Enumeration yields the current values, not the
/// properties.
/// </summary>
public class ReactiveDict : IEnumerable<KeyValuePair<string, object> > 
{
    /// <summary>
    /// Collects subscriptions so a group can be disposed together with DisposeAll or Dispose. The
    /// parameterless constructor leaves Owner null, which suits only Add and DisposeAll, the way
    /// MultiChangeResult uses it.
    /// </summary>
    public class SubscriptionContext : IDisposable {
        
        ReactiveDict Owner;
        List<IDisposable> _stuffToDispose = new List<IDisposable>();

        public SubscriptionContext() {
        }
        public SubscriptionContext(ReactiveDict from) {
            Owner = from;
        }

        /// <summary>
        /// Skip(1) drops the current value the property sends on subscribe, unlike Subscribe below,
        /// which delivers it first. Each value is cast from object to T as it arrives.
        /// </summary>
        public void OnChange<T>(string key, Action<T> action) {
            var subscription = 
                                Owner
                                .GetValueAsObservable<T>(key)
                                .Skip(1)
                                .Subscribe( action );
                                
            Add(subscription);
        }

        public void Subscribe<T>(string key, Action<T> action) {
            var subscription = 
                                Owner
                                .GetValueAsObservable<T>(key)
                                .Subscribe( action );
            Add(subscription);
        }

        /// <summary>
        /// Builds a MultiChangeResult without a change set and adds it to this context, so
        /// DisposeAll also stops it. The callback is set before Start so that an initial value
        /// delivered during Start with doInitiation already reaches it.
        /// </summary>
        public void SubscribeMultiple(List<string> keys, Action action, bool doInitiation = true, float throttleTime = 0) {
            if (keys == null) {
                Debug.LogError("SubscriptionContext OnAnyChange, cannot take keys == null");
                return;
            }

            var multiChange = new MultiChangeResult(false);
                                
            foreach (var key in keys) {
                multiChange.AddDependency(Owner, key, doInitiation);
            } 
                        
            Add(multiChange);

            multiChange.ThrottledCallback = action;

            multiChange.Start(throttleTime);
                                
        }

        public void Add(IDisposable o) {
            _stuffToDispose.Add(o);
        }
        /// <summary>
        /// Clearing the list makes the context reusable and keeps a second call from disposing the
        /// same items again.
        /// </summary>
        public void DisposeAll() {
            foreach (var subscription in _stuffToDispose) {
                subscription.Dispose();
            }
            _stuffToDispose.Clear();
        }

        void IDisposable.Dispose()
        {
            DisposeAll();
        }
    }

    // Result from listenToAnyChange()
    // - allows listening to more than one field, but does not distinguish between the changed fields
    public class MultiChangeResult : IDisposable 
    { 
        /// <summary>
        /// Changes is filled directly from each key's stream, with no throttle, while _anyChanged
        /// and ThrottledCallback follow the merged and possibly throttled stream.
        /// </summary>
        bool _needSetOfChanges;

        public HashSet<string> Changes;

        // A callback that is called when any wathced field change (with modificatinos from throttle and doInitiation)
        public Action ThrottledCallback;

        bool _anyChanged;

        public bool WasAnyChanged() {
            return _anyChanged;
        }

        /// <summary>
        /// Hands over the collected set, starts a new one and resets the flag. Without
        /// needSetOfChanges, it logs and returns null.
        /// </summary>
        public HashSet<string> GetChanges() {
            if (!_needSetOfChanges) {
                Debug.LogError("No Changed Available");
            }

            _anyChanged = false;
            var ret = Changes;
            Changes = new HashSet<string>();
            return ret;            
        }

        SubscriptionContext _subscriptions = new SubscriptionContext();
        IObservable<object> _combObs;

        public MultiChangeResult(bool needSetOfChanges) {
            if (needSetOfChanges) {
                Changes = new HashSet<string>();
            }
            _needSetOfChanges = needSetOfChanges;
        }

        /// <summary>
        /// With doInitiation false, the value the property sends on subscribe is skipped, so only
        /// later sets count. Each key's stream is merged into one combined stream.
        /// </summary>
        public void AddDependency(ReactiveDict owner, string key, bool doInitiation = true) {
            var obs = owner.GetReactiveProperty(key).AsObservable();
            if (!doInitiation) {
                obs = obs.Skip(1);
            }

            if (_needSetOfChanges) {
                _subscriptions.Add(obs.Subscribe( _ => Changes.Add(key) ));
            }

            _combObs = _combObs == null ? obs : _combObs.Merge( obs );
        }


        /// <summary>
        /// Call after all AddDependency calls, because the merged stream is subscribed here and
        /// keys added later are not watched. With throttleTime 0.3 and changes at 0, 0.1 and 0.2
        /// seconds, the callback runs once, about 0.5 seconds in. With no dependencies it only
        /// warns.
        /// </summary>
        public void Start(float throttleTime) {

            if (throttleTime > 0 && _combObs != null) {
                _combObs = _combObs.Throttle( TimeSpan.FromSeconds(throttleTime) );
            }

            if (_combObs != null) {
                _subscriptions.Add(
                        _combObs
                        .Subscribe( _ => {
                            _anyChanged = true;
                            if (ThrottledCallback != null) {
                                ThrottledCallback();
                            }
                        })
                    );
            } else 
            {
                Debug.LogWarning("_combObs == null, skipped Subscribe()!!!");
            }
        }

        public void StopAndDispose() {
             _subscriptions.DisposeAll();
        }

        void IDisposable.Dispose()
        {
            StopAndDispose();
        }
    }

    Dictionary<string, UniRx.ReactiveProperty<object> > _dict = new Dictionary<string, UniRx.ReactiveProperty<object> >();

    // listenToAnyChange
    // doInitiation:      the initial returned value from the API call
    // throttleTime:      update changes every throttleTime
    // needSetOfChanges:  collect the set of changed keys
    // keys               if keys is passed, only those properties will be listened, otherwise all the struct will be
    public ReactiveDict.MultiChangeResult listenToAnyChange(bool needSetOfChanges, float throttleTime, bool doInitiation, List<string> keys = null) {
        // With keys null, every key present now is watched; keys added to the dictionary later are
        // not.
        var hook = new ReactiveDict.MultiChangeResult(needSetOfChanges: needSetOfChanges);
        if (keys == null) { 
            foreach (var prop in _dict) {
                hook.AddDependency(this, prop.Key, doInitiation); 
            }
        } else {
            foreach (var key in keys) {
                hook.AddDependency(this, key, doInitiation); 
            }
        }
        hook.Start(throttleTime);
            
        return hook;
    }

    public ReactiveDict.SubscriptionContext createSubscriptionContext() {
        return new ReactiveDict.SubscriptionContext(this);
    }
    
    // This enumerator function is confused by reactive properties, 
    // so it has an explicit Enumertor() to return param list
    public IEnumerator<KeyValuePair<string, object>> GetEnumerator() {
        foreach (var p in _dict) {
            yield return new KeyValuePair<string, object>(p.Key, p.Value.Value);
        }
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return this.GetEnumerator();
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException if the key already exists.
    /// </summary>
    public void Add(string key, object o) {
        var rp = new UniRx.ReactiveProperty<object>(o);
        _dict.Add(key, rp);
    }

    /// <summary>
    /// A missing key is ignored; a removed property is disposed after it leaves the map.
    /// </summary>
    public void Remove(string key) {
        UniRx.ReactiveProperty<object> rp;
        if (_dict.TryGetValue(key, out rp)) {
            _dict.Remove(key);
            rp.Dispose();
        }
    }

    // uses Select to cast the IObservable<object> values to T
    public IObservable<T> GetValueAsObservable<T>(string key) {
        // Returns null and logs for a null or unknown key. The cast unboxes exactly, so a float
        // read through GetValueAsObservable<double> throws InvalidCastException when a value
        // arrives, not here.
        if (key == null) {
            Debug.LogError("GetValueAsObservable() null key");
            return null;
        }

        UniRx.ReactiveProperty<object> rp;
        if (_dict.TryGetValue(key, out rp)) {
            return rp
                .AsObservable()
                .Select(x => (T)x);
        }
        Debug.LogError("No such key " + key);
        return null;
    }

    public UniRx.ReactiveProperty<object> GetReactiveProperty(string key) {
        UniRx.ReactiveProperty<object> RP;
        if (_dict.TryGetValue(key, out RP)) {
            return RP;
        }
        Debug.LogWarning("no such key " + key);
        return null;
    }


    /// <summary>
    /// A missing key throws KeyNotFoundException from the indexer, and the cast needs the exact
    /// stored type.
    /// </summary>
    public T GetValue<T>(string key) {
        return (T)_dict[key].Value;
    }

    public object GetValueAsObject(string key) {
        return _dict[key].Value;
    }

    /// <summary>
    /// Only existing keys can be set; a missing key throws KeyNotFoundException instead of being
    /// added.
    /// </summary>
    public void SetValue(string key, object obj) {
        _dict[key].Value = obj;
    }

    public bool ContainsKey(string key) {
        return _dict.ContainsKey(key);
    }


}
