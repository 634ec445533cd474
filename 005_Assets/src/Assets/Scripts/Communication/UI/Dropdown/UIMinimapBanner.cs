/*
 * Drives the map banner by polling the minimap and big-map holders every frame and reacting only
 * when their active state flips. The minimap state swaps the minimize and maximize labels. Opening
 * the big map registers it with VRUIDropdownManager as a keyboard layer closed through
 * CloseBigMap, and hides the KBUI side panel. ToggleBigmap, CloseButton and ToggleMinimize serve
 * as button entry points, and a further poll disables the big-map toggle while the local user is
 * in the welcome room. All wiring happens in Start, and only when a toggle prefab is assigned.
 */
using UnityEngine;
using UIFromCode;
using UnityEngine.UI;
using TMPro;
using UniRx;
using System;
using static WelmeTor.UnityApp.Screenshot;
using WelmeTor.Integration.Unity;
using System.Linq;
using WelmeTor.Format;

namespace WelmeTor.UnityApp.UI {
    public class UIMinimapBanner : MonoBehaviour {
        [SerializeField] private GameObject _bigMapHolder;
        [SerializeField] private GameObject _minimapHolder;

        [SerializeField] private GameObject _minimapToggleHolder;
        [SerializeField] private GameObject _bigmapToggleHolder;
        [SerializeField] private GameObject _togglePrefab;
        [SerializeField] private GameObject _closeHolder;
        [SerializeField] private GameObject _minimizeText;
        [SerializeField] private GameObject _maximizeText;
        [SerializeField] private Sprite maximizeSprite;
        [SerializeField] private Sprite minimizeSprite;
        [SerializeField] private GameObject mapMinimizeButton;

        void Start() {
            // The observers, the initial hiding of the big map and the close button all depend on
            // this check; without a prefab nothing is wired.
            if (_togglePrefab != null) {

                // minimize observer
                Observable.EveryUpdate().Where(_ => (_minimapHolder != null)).Select(_ => _minimapHolder.activeSelf).DistinctUntilChanged().ToReactiveProperty().Subscribe(a => {
                    // An active minimap shows the minimize text and an inactive one the maximize
                    // text; DistinctUntilChanged makes this run once per change, not every frame.
                    _minimizeText.SetActive(a);
                    _maximizeText.SetActive(!a);
                }).AddTo(this);
                // bigmap observer
                Observable.EveryUpdate().Where(_ => (_bigMapHolder != null)).Select(_ => _bigMapHolder.activeSelf).DistinctUntilChanged().ToReactiveProperty().Subscribe(a => {
                    // Only opening is handled here; CloseBigMap handles closing and brings the
                    // side panel back.
                    if (a) {
                        VRUIDropdownManager.NewKBLayerObj(_bigMapHolder, CloseBigMap);
                        VRUIDropdownManager.AddKBLayerObj(_bigmapToggleHolder);
                        ReactiveStruct.SetGlobalValue("KBUI", "ShowSidePanel", false);
                    }
                }).AddTo(this);

                // This runs before the first EveryUpdate tick, so the first observed value is
                // false and no layer is registered at startup.
                _bigMapHolder.SetActive(false);
                // Handle close button
                if (_closeHolder != null) {
                    (new UIFromCode.UIContext(_closeHolder)).Button("", () => ReactiveStruct.SetGlobalValue("KBUI", "ShowSidePanel", !ReactiveStruct.GetGlobalValue<bool>("KBUI", "ShowSidePanel")), _togglePrefab).Set("Icon", "Close");
                }

                //Toggle bigmap icons when entering/leaving welcomeroom
                Observable.EveryUpdate().Select(_ => User.LocalInstance.InWelcomeRoom).DistinctUntilChanged().Subscribe(a => {
                    _bigmapToggleHolder.GetComponent<Button>().interactable = !a;
                }
                ).AddTo(this);
            }
        }


        public void ToggleBigmap() {
            // Closing goes through the dropdown manager's stack clear rather than deactivating the
            // holder directly; the holder was registered there with CloseBigMap when it opened.
            if (_bigMapHolder.activeSelf) {
                CloseButton();
            } else {
                _bigMapHolder.SetActive(true);

            }

        }

        private void CloseBigMap() {
            _bigMapHolder.SetActive(false);
            ReactiveStruct.SetGlobalValue("KBUI", "ShowSidePanel", true);
        }
        public void CloseButton() {
            VRUIDropdownManager.ClearAllStackKBDropDownInfo();
        }

        public void ToggleMinimize() {
            _minimapHolder.SetActive(!_minimapHolder.activeSelf);
            // The sprite is chosen after the flip, so a minimap that is now active gets
            // maximizeSprite.
            mapMinimizeButton.GetComponent<Button>().image.sprite = _minimapHolder.activeSelf ? maximizeSprite : minimizeSprite;
            // Layout is rebuilt immediately only under an XR rig, on the RectTransform of the
            // parent UserUIRoot.
            if (GetComponentInParent<XRUserRigController>()) {
                LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponentInParent<UserUIRoot>().GetComponent<RectTransform>());

            }
        }
    }
}
