/*
 * Describes a binding source: either a name, optionally with a ReactiveDict, or a UniRx
 * ReactiveProperty object. Implicit conversions let callers pass a string, or a string, float or
 * bool ReactiveProperty, wherever a UIBinding is expected.
 */
using UnityEngine;
using UniRx;

namespace UIFromCode
{
    public struct UIBinding {
        public ReactiveDict reactiveDict;
        public string name;
        public object reactiveProperty;

        public UIBinding(string _name, ReactiveDict dict = null)
        {
            name = _name;
            reactiveDict = dict;
            reactiveProperty = null;
        }

        public UIBinding(object _reactiveProperty)
        {
            name = null;
            reactiveDict = null;
            reactiveProperty = _reactiveProperty;

            // Compares exact runtime types, so subclasses also count as unsupported. The error is
            // only logged, and the property is still stored.
            if ((typeof(ReactiveProperty<float>) != _reactiveProperty.GetType()) &&
                (typeof(ReactiveProperty<string>) != _reactiveProperty.GetType()) &&                
                (typeof(ReactiveProperty<bool>) != _reactiveProperty.GetType())) {
                UnityEngine.Debug.LogError("UIBinding non-supported type " + _reactiveProperty.GetType().Name); 
            }
        }

        /// <summary>
        /// A dict alone with an empty name does not count as defined.
        /// </summary>
        public bool Defined() { return !string.IsNullOrEmpty(name) || reactiveProperty != null; }

        public static implicit operator UIBinding(string name)
        {
            // Leaves reactiveDict and reactiveProperty null, so the name later needs the
            // "<Dict>/<Property>" form.
            var b = new UIBinding();
            b.name = name;
            return b;
        }

        public static implicit operator UIBinding(ReactiveProperty<string> str)
        {
            return new UIBinding(str);
        }

        public static implicit operator UIBinding(ReactiveProperty<float> f)
        {
            return new UIBinding(f);
        }

        public static implicit operator UIBinding(ReactiveProperty<bool> b)
        {
            return new UIBinding(b);
        }
    }
}
