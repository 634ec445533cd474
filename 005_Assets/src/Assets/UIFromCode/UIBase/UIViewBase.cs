/*
 * MonoBehaviour base for views built from code. Bind first looks for a binding a subclass
 * registered under the property name and points it at the new source. Otherwise BindFallback
 * handles properties any GameObject can take: Active, BgColor, and Width/Height/Size. Each
 * fallback creates its own ReactiveStructBinding, subscribes a callback that writes to the
 * GameObject or its components, and ties the binding's disposal to the GameObject through UniRx
 * AddTo. Actions set with SetAction are stored for subclasses to use.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using UniRx;

namespace UIFromCode
{
    /* manages bindings to the engine, and the actions that the engine 
     * can call in the UI component. Classes that extend UIViewBase has a 
     * 'Bind("Width", ...)' function that users will use to BindAction the engine's model
     * with the properties/events from the GUI component */
    public class UIViewBase:MonoBehaviour, IUIView{
        GameObject IUIView.gameObject { get { return this.gameObject; } }

        /// <summary>
        /// Per-property bindings that subclasses add through RegisterBinding; Bind only rebinds
        /// these and never adds to the dictionary.
        /// </summary>
        Dictionary<string, IChangeBinding> _props = new Dictionary<string, IChangeBinding>();
        protected Dictionary<string, Action<object>> _actions = new Dictionary<string, Action<object>>();

        /// <summary>
        /// Six hex digits read as RRGGBB with full alpha, e.g. "FF8000" gives 255, 128, 0, 255.
        /// Eight digits read as AARRGGBB, so "80FF8000" gives the same colour at alpha 128. Any
        /// other length, including one with a leading '#', gives the fallback colour, and non-hex
        /// digits throw FormatException from int.Parse.
        /// </summary>
        private static Color StringToColor(string s) {
            if (s.Length == 6) {
                return new Color32((byte)int.Parse(s.Substring(0, 2), System.Globalization.NumberStyles.HexNumber), 
                                   (byte)int.Parse(s.Substring(2, 2), System.Globalization.NumberStyles.HexNumber), 
                                   (byte)int.Parse(s.Substring(4, 2), System.Globalization.NumberStyles.HexNumber), 255);
            }
            if (s.Length == 8) {
                return new Color32((byte)int.Parse(s.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
                                   (byte)int.Parse(s.Substring(4, 2), System.Globalization.NumberStyles.HexNumber),
                                   (byte)int.Parse(s.Substring(6, 2), System.Globalization.NumberStyles.HexNumber),
                                   (byte)int.Parse(s.Substring(0, 2), System.Globalization.NumberStyles.HexNumber));
            }

            /* this should not happen, at least in this app, so it's a pretty easy to spot error */ 
            return new Color(1, 0, 0.5f, 1);
        }

        public IUIView Bind(string propertyName, UIBinding newBinding)
        {
            IChangeBinding existing = null;
            if (_props.TryGetValue(propertyName, out existing))
            {
                existing.ChangeBinding(newBinding);
                return this;
            }

            // Fallback bindings are not stored in _props, so binding the same fallback property
            // twice leaves both bindings listening.
            BindFallback(this.gameObject, propertyName, newBinding);
            return this;
        }

        public static void BindFallback(GameObject gameObject, string propertyName, UIBinding newBinding)
        {
            if (propertyName == "Active")
            {
                var r = new ReactiveStructBinding<bool>();
                r.ChangeBinding(newBinding);
                r.StartToListen(delegate(bool x) {
                    gameObject.SetActive(x);
                });
                // UniRx disposes the binding when the GameObject is destroyed, which stops its
                // subscription.
                r.AddTo(gameObject);
                return;
            }

            if (propertyName == "BgColor")
            {
                var r = new ReactiveStructBinding<string>();
                r.ChangeBinding(newBinding);
                r.StartToListen(delegate(string x) {
                    // Looked up on every value, and an Image is added the first time one is
                    // missing.
                    Image img = gameObject.GetComponent<Image>();
                    if (img == null) { 
                        img = gameObject.AddComponent<Image>(); 
                    }
                    img.color = StringToColor(x);
                });
                r.AddTo(gameObject);
                return;
            }

            if (propertyName == "Width" || propertyName == "Height" || propertyName == "Size") 
            {
                LayoutElement le = gameObject.GetComponent<LayoutElement>();
                // Without a LayoutElement nothing is bound at all; only a log message is written.
                if (le != null)
                {
                    var r = new ReactiveStructBinding<float>();
                    r.ChangeBinding(newBinding);

                    if (propertyName == "Width") {
                        r.StartToListen(delegate(float x) {
                            // Setting min and preferred to the same value and flexible to 0 fixes
                            // the width at x, so layout neither shrinks it below x nor gives it
                            // extra space.
                            le.minWidth = x;
                            le.preferredWidth = x;
                            le.flexibleWidth = 0;
                        });
                    }
                    else if (propertyName == "Height") {
                        r.StartToListen(delegate(float x) {
                            le.minHeight = x;
                            le.preferredHeight = x;
                            le.flexibleHeight = 0;
                        });
                    }
                    else {
                        r.StartToListen(delegate(float x) {
                            le.minWidth = x;
                            le.minHeight = x;
                            le.preferredWidth = x;
                            le.preferredHeight = x;
                            le.flexibleWidth = 0;
                            le.flexibleHeight = 0;
                        });                        
                    }

                    r.AddTo(gameObject);
                    return;
                }

                UnityEngine.Debug.Log("Bind(\"width\", ...): No layout element");
                return;
            }

            UnityEngine.Debug.LogError("No such property " + propertyName);
        }

        public void RegisterBinding(string propertyName, IChangeBinding newBinding) {
            // Dictionary.Add throws ArgumentException when a property name is registered twice.
            _props.Add(propertyName, newBinding);
        }

        public IUIView SetAction(string actionName, Action<object> action) {
            // Indexer assignment replaces any action already registered under the same name.
            _actions[actionName] = action;
            return this;
        }
    }

    public static class IUIViewExtentions {
        /// <summary>
        /// Wraps a constant in a new ReactiveProperty&lt;T&gt;; only string, float and bool avoid
        /// the UIBinding type error.
        /// </summary>
        public static IUIView Set<T>(this IUIView uiView, string propertyName, T value) {
            return uiView.Bind(propertyName, new UIBinding(new ReactiveProperty<T>(value)));
        }
    }   
}
