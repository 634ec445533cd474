/*
 * Wraps a binding spec behind one typed Value and a single change callback, choosing the
 * implementation at runtime. A string, bool or float ReactiveProperty source gets the Rx adapter;
 * anything else gets the ReactiveDict adapter. ChangeBinding stores the spec and builds the
 * implementation, StartToListen rebuilds it and subscribes, and StopListening and Dispose
 * unsubscribe. Because the callback is remembered, ChangeBinding can swap the source of a binding
 * that is already listening and resubscribe the same callback.
 */
using System;

namespace UIFromCode
{
    /* 
    Binds a value either to a UniRx ReactiveProperty (string, bool or float)
    or to a property of a ReactiveDict.

    The property name is taken from the binding's name, else from `Binding`.
    Without a ReactiveDict in the binding, the name must read
    "<ReactiveStructGlobalName>/<PropertyName>" and the dict is looked up
    by its global name. */
    public class ReactiveStructBinding<T> : IChangeBinding, IDisposable
    {
        /// <summary>
        /// Used only when the spec's own name is empty, since it is passed to
        /// ReactiveDictBindingImpl as the lower-priority name.
        /// </summary>
        public string Binding;
        bool _started;
        UIBinding _bindingSpec;
        IReactiveBindingImpl<T> _impl;
        Action<T> _curAction = null;

        public T Value
        {
            // Reading before any implementation exists builds one from the current spec instead of
            // failing. Any exception from the source is logged and default(T) is returned, so
            // callers never see it.
            get {
                if (_impl == null)
                {
                    UnityEngine.Debug.LogWarning(
                        "ReactiveStructBinding<T>.Value not initiated "
                        + _bindingSpec.name + " " + _bindingSpec.reactiveProperty);
                    validateImpl();
                }
                try { 
                    return _impl.GetValue(); 
                } catch (Exception x) { UnityEngine.Debug.LogError(x.Message); }
                return default(T);
            }

            set {
                if (_impl == null)
                {
                    UnityEngine.Debug.LogWarning(
                        "ReactiveStructBinding<T>.Value not initiated "
                        + value + " " + _bindingSpec.name + " " + _bindingSpec.reactiveProperty);
                    validateImpl();
                }

                try { 
                   _impl.SetValue(value);
                } catch(Exception e) { 
                    UnityEngine.Debug.LogError(e.Message + " " + value.ToString()); 
                    UnityEngine.Debug.LogError(e.StackTrace); 
                }
            }
        }

        public bool HasReactiveConnection()
        {
            if (_impl == null)
            {
                UnityEngine.Debug.LogWarning(
                            "ReactiveStructBinding<T> not initiated ");
                validateImpl();                
            }
            return _impl.HasReactiveConnection();
        }

        /// <summary>
        /// Always replaces _impl, which drops any earlier subscription handle, so callers stop
        /// listening first. Matching is by the runtime type of reactiveProperty; a null property or
        /// any other type falls through to the dict adapter, using the spec's name and dict.
        /// </summary>
        void validateImpl()
        {
            if (_bindingSpec.reactiveProperty is UniRx.ReactiveProperty<string>)
            {
                _impl = new RxReactivePropertyBindingImpl<T, string>(_bindingSpec.reactiveProperty);
                return;
            }
            else if (_bindingSpec.reactiveProperty is UniRx.ReactiveProperty<bool>)
            {
                _impl = new RxReactivePropertyBindingImpl<T, bool>(_bindingSpec.reactiveProperty);
                return;
            }
            else if (_bindingSpec.reactiveProperty is UniRx.ReactiveProperty<float>)
            {
                _impl = new RxReactivePropertyBindingImpl<T, float>(_bindingSpec.reactiveProperty);
                return;
            }

            _impl = new ReactiveDictBindingImpl<T>(Binding, _bindingSpec.name, _bindingSpec.reactiveDict);
        }

        public void ChangeBinding(UIBinding binding)
        {
            bool wasStarted = _started;

            // Must unsubscribe before _impl is replaced, or nothing is left holding the old
            // implementation to stop it. StopListening also clears _started, so the later
            // StartToListen is not ignored.
            if (wasStarted)
            {
                StopListening();
            }

            _impl = null;
            _bindingSpec = binding;
            validateImpl();

            if (wasStarted) {
                StartToListen(_curAction);
            }
        }

        public void StartToListen(Action<T> callback) 
        {
            if (_started)
            {
                UnityEngine.Debug.LogWarning("StartToListen() already started, ignoring call");
                return;
            }

            _curAction = callback;
            _started = true;
            // Rebuilds the implementation even when ChangeBinding just did, so the subscription
            // always belongs to a fresh adapter.
            validateImpl();
            _impl.StartToListen(_curAction);
        }

        public void StopListening()
        {
            if (_impl != null)
            {
                _impl.StopListening();
            }
            _started = false;
        }

        public void Dispose() {
	        StopListening();
        }
    }
}
