/*
 * Shows or hides the side panel from the "ShowSidePanel" flag in a shared dictionary, using "VRUI"
 * for XR interfaces and "KBUI" for the rest.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Mirror;
using UniRx;
using System;

namespace WelmeTor.UnityApp.UI
{
    public class UISidePanelController : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;

        void Start()
        {
            if (_canvasGroup == null)
            {
                _canvasGroup = GetComponent<CanvasGroup>();
            }

            var xr = UserUIRoot.IsXR(transform);
            var context = ReactiveStruct.GetGlobalDict(xr ? "VRUI" : "KBUI");
            // Alpha, interactivity and raycast blocking change together, so a hidden panel cannot
            // catch clicks.
            context.GetValueAsObservable<bool>("ShowSidePanel")
                .Subscribe((a) =>
                {
                    _canvasGroup.alpha = a ? 1 : 0;
                    _canvasGroup.interactable = a;
                    _canvasGroup.blocksRaycasts = a;
                }).AddTo(this);

            // This is set after subscribing, so the handler runs with false and the panel starts
            // hidden.
            context.SetValue("ShowSidePanel", false);
        }

    }
}
