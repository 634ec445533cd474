/*
 * Declares the view contract: Bind attaches a UIBinding to a named property and returns the view
 * for chaining. UIViewNull accepts every Bind and ignores it, keeping only its GameObject.
 */
using UnityEngine;

namespace UIFromCode
{
    public interface IUIView {
        /* binds a source object(engine) property with a destination property(GUI component) */
        IUIView Bind(string propertyName, UIBinding newBinding);
        GameObject gameObject { get; }
    }   

    class UIViewNull : IUIView
    {
        GameObject _gameObject;
        public IUIView Bind(string propertyName, UIBinding newBinding) { return this; }
        public UIViewNull(GameObject go) { _gameObject = go; }

        public GameObject gameObject {
            get { return _gameObject; }
        }
    }
}
