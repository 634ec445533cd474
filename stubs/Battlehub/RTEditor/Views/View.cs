// Stand-in for Battlehub's View: the content of a runtime window, with the editor it belongs to.
using Battlehub.RTCommon;
using UnityEngine;

namespace Battlehub.RTEditor.Views
{
    public class View : MonoBehaviour
    {
        private RuntimeWindow window;

        /// <summary>The editor the view belongs to (resolved through IOC).</summary>
        protected IRTE Editor => IOC.Resolve<IRTE>();

        /// <summary>The runtime window that holds the view.</summary>
        public RuntimeWindow Window => window != null ? window : (window = GetComponentInParent<RuntimeWindow>());

        protected virtual void Awake() { }

        protected virtual void Start() { }

        protected virtual void OnEnable() { }

        protected virtual void OnDisable() { }

        protected virtual void OnDestroy() { }
    }
}
