/*
 * Adapts a UniRx ReactiveProperty to IReactiveBindingImpl<T>. When the property is already
 * ReactiveProperty<T> it is used directly; when it is ReactiveProperty<TSOURCE>, each read, write
 * and notification passes through UIContext.ChangeTypeNoExp.
 */
using System;
using UnityEngine;
using UniRx;

namespace UIFromCode
{
    public class RxReactivePropertyBindingImpl<T, TSOURCE> : IReactiveBindingImpl<T>
    {
        ReactiveProperty<T> _propt;
        ReactiveProperty<TSOURCE> _propObj;
        Action<T> _clientCallback;
        IDisposable _subscription;

        public T _convertToT(TSOURCE val) {
            return (T)UIContext.ChangeTypeNoExp(val, typeof(T), "unknown");
        }

        /// <summary>
        /// Used as the subscriber in the TSOURCE case, so the client callback stored in
        /// StartToListen receives values already cast to T, e.g. a ReactiveProperty&lt;string&gt;
        /// feeding a ReactiveStructBinding&lt;bool&gt;.
        /// </summary>
        public void _clientCallbackWithConversion(TSOURCE val)
        {
            _clientCallback(_convertToT(val));
        }

        public RxReactivePropertyBindingImpl(object reactiveProperty)
        {
            // At most one of the two fields is set. If the object matches neither type, both stay
            // null: reads give default(T), writes and StartToListen do nothing, yet
            // HasReactiveConnection still reports true.
            _propt = reactiveProperty as ReactiveProperty<T>;
            if (_propt == null) {
                _propObj = reactiveProperty as ReactiveProperty<TSOURCE>;
            }
        }

        public bool HasReactiveConnection() { return true; }

        public T GetValue() {
            if (_propt != null) return _propt.Value;
            if (_propObj != null) return _convertToT(_propObj.Value);
            return default(T);
        }

        public void SetValue(T val) 
        { 
            if (_propt != null) _propt.Value = val; 
            if (_propObj != null) _propObj.Value = 
                    UIContext.ChangeTypeNoExp<TSOURCE>(val, "RxReactivePropertyBindingImpl SetValue");
        }

        public void StartToListen(Action<T> callback) {
            _clientCallback = callback;
            if (_propt != null) {
                _subscription = _propt.Subscribe(callback);
                return;
            }

            if (_propObj != null) {
                _subscription = _propObj.Subscribe(_clientCallbackWithConversion);
                return;
            }
        }
        public void StopListening() {
            UIContext.DisposeAndSetToNull(ref _subscription);
        }
    }
}
