/*
 * Lets a user marker on the minimap report hovering to its parent UIMinimap through HoverChild, so
 * the map knows a child is under the pointer.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;

namespace WelmeTor.UnityApp.UI {
    public class UIMinimapUserRep : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

        bool _isXR = false;
        bool _hover = false;
        UIMinimap _minimap;
        private void OnStart() {
            _minimap = GetComponentInParent<UIMinimap>();
        }
        public void OnPointerEnter(PointerEventData eventData) {
            // When no minimap reference is cached yet, it is looked up from the parents on the
            // pointer event and then kept.
            if (_minimap != null) {
                _minimap.HoverChild = true;
            } else {
                _minimap = GetComponentInParent<UIMinimap>();
                _minimap.HoverChild = true;
            }
        }


        public void OnPointerExit(PointerEventData eventData) {
            if (_minimap != null) {
                _minimap.HoverChild = false;
            } else {
                _minimap = GetComponentInParent<UIMinimap>();
                _minimap.HoverChild = false;
            }
        }
    }
}
