// Stand-in for Battlehub's RuntimeSelectionInput: the scene window's selection and camera input.
using Battlehub.RTCommon;
using UnityEngine;

namespace Battlehub.RTHandles
{
    public class RuntimeSelectionInput : MonoBehaviour
    {
        protected RuntimeSelectionComponent m_component;

        protected virtual void Awake() { m_component = GetComponent<RuntimeSelectionComponent>(); }

        protected virtual void Start() { }

        protected virtual void OnEnable() { }

        protected virtual void OnDisable() { }

        protected virtual void OnDestroy() { }

        protected virtual void LateUpdate() { }

        private bool selectPending;

        protected virtual void BeginSelectAction() { selectPending = m_component.Editor.Input.GetPointerDown(0); }

        protected virtual bool SelectAction() => selectPending && m_component.CanSelect;

        protected virtual bool SelectAllAction() => m_component.Editor.Input.GetKey(KeyCode.LeftControl) && m_component.Editor.Input.GetKeyDown(KeyCode.A);

        /// <summary>Selects the exposed object under the pointer (or clears the selection over empty space).</summary>
        protected virtual void SelectGO()
        {
            selectPending = false;
            IRuntimeSelection selection = m_component.Editor.Selection;
            Ray ray = m_component.Window != null ? (Ray)m_component.Window.Pointer : new Ray(Vector3.zero, Vector3.forward);
            ExposeToEditor hit = Physics.Raycast(ray, out RaycastHit h) && h.collider != null ? h.collider.GetComponentInParent<ExposeToEditor>() : null;
            selection.activeObject = hit != null ? hit.gameObject : null;
        }
    }
}
