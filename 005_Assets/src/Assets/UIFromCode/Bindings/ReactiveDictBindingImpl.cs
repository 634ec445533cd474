/*
 * Adapts one named property of a ReactiveDict to the IReactiveBindingImpl<T> contract. The
 * constructor settles which dict and property to use once, and after that reads, writes and
 * subscriptions are forwarded to that dict.
 */
using System;
using UnityEngine;

namespace UIFromCode
{
	public class ReactiveDictBindingImpl<T> : IReactiveBindingImpl<T>
	{
		private ReactiveDict.SubscriptionContext _ctx;
		private ReactiveDict _rs;
		
		string _propertyName;

		/// <summary>
		/// bindingFromCode wins over unityEditorBinding when it is non-empty. With a dict given,
		/// the whole name is the property name; without one, "Player/Health" resolves the global
		/// dict "Player" and the property "Health", and anything after a second slash is dropped.
		/// </summary>
		public ReactiveDictBindingImpl(string unityEditorBinding, string bindingFromCode, ReactiveDict rs)
		{
			_propertyName = bindingFromCode;

			_rs = rs;
			
			if (string.IsNullOrEmpty(_propertyName))
			{
				_propertyName = unityEditorBinding;
			}
			
			if (string.IsNullOrEmpty(_propertyName))
			{
				return;
			}

			string[] arr = _propertyName.Split('/');
			if (arr.Length < 2 && _rs == null)
			{
				UnityEngine.Debug.LogError("expected slash /, in Binding name. Syntax: <ReactiveStructGlobalName>/<PropertyName> (" + 
				                           unityEditorBinding + "," + bindingFromCode + "," + _propertyName + ")");
				return;
			}

			if (_rs == null)
			{
				string structName = arr[0];
				_propertyName = arr[1];
				
				_rs = ReactiveStruct.GetGlobalDict(structName);
				// If the lookup fails, _rs stays null: StartToListen then does nothing, and
				// GetValue/SetValue throw on the null reference, which ReactiveStructBinding.Value
				// catches and logs.
				if (_rs == null) {
					UnityEngine.Debug.Log("missing struct " + structName + " / " + _propertyName);
				}
			}
		}

		public bool HasReactiveConnection() { return _ctx != null; }

        public T GetValue() {
            return _rs.GetValue<T>(_propertyName);
        }

        public void SetValue(T val) {
            _rs.SetValue(_propertyName, val);
        }

        public void StartToListen(Action<T> callback)
        {
            if (_rs != null)
			{
				_ctx = _rs.createSubscriptionContext();
				_ctx.Subscribe<T>(_propertyName, callback);
			}
        }

        public void StopListening()
        {
            UIContext.DisposeAndSetToNull(ref _ctx);
        }
	}
}
