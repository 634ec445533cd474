/*
 * Slides a side panel on or off screen with LeanTween and sets its CanvasGroup to match. Each open
 * or close goes through Toggle into InternalToggleActive. It can be driven by the caller or, while
 * the component is enabled, by a named bool binding. Subclasses hook BeforePageOpen, called when
 * an opening move starts, and AfterPageClose, called when a closing move ends.
 */
using System;
using UnityEngine;

namespace WelmeTor.UnityApp.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UISidePage : MonoBehaviour
    {
        [Serializable]
        public class ReactiveStructBindingBool : UIFromCode.ReactiveStructBinding<bool> { }

        [SerializeField] protected RectTransform rect;
        [SerializeField] protected CanvasGroup cg;
        [SerializeField] protected bool isActive;
        [SerializeField] protected bool hideOnAwake = false;
        /// <summary>
        /// The binding is listened to only when its Binding name is non-empty, and each value it
        /// delivers opens or closes the page.
        /// </summary>
        [SerializeField] protected ReactiveStructBindingBool binding;
        protected virtual void Awake()
        {
            if (hideOnAwake)
            {
                // A zero-length move hides the page at once, before any frame shows it.
                InternalToggleActive(false, true);
            }
        }

        protected virtual void OnEnable()
        {
            if (!string.IsNullOrEmpty(binding.Binding))
            {
                binding.StartToListen(x => Toggle(x));
            }
        }
        protected virtual void OnDisable()
        {
            if (!string.IsNullOrEmpty(binding.Binding))
            {
                binding.StopListening();
            }
        }
        protected virtual void BeforePageOpen() { }
        protected virtual void AfterPageClose() { }

        protected virtual void Toggle(bool active, bool instant = false)
        {
            InternalToggleActive(active, instant);
        }
        /// <summary>
        /// A rect pinned to the right edge with a right pivot moves right by its width; the
        /// left-edge case moves left. Any other setup returns zero, so the page stays in place even
        /// when closed.
        /// </summary>
        protected virtual Vector3 GetOutOfViewPosition(RectTransform rect)
        {
            if (rect.pivot.x.Equals(1))
            {
                if (rect.anchorMin.x.Equals(1))
                {
                    if (rect.anchorMax.x.Equals(1))
                    {
                        return new Vector3(rect.sizeDelta.x, 0);
                    }
                }
            }
            if (rect.pivot.x.Equals(0))
            {
                if (rect.anchorMin.x.Equals(0))
                {
                    if (rect.anchorMax.x.Equals(0))
                    {
                        return new Vector3(-rect.sizeDelta.x, 0);
                    }
                }
            }

            return Vector3.zero;
        }
        protected virtual void InternalToggleActive(bool active, bool instant = false)
        {
            // isActive changes right away, before the move has run.
            isActive = active;
            var ltDescr = LeanTween.move(rect, active ? Vector3.zero : GetOutOfViewPosition(rect), instant ? 0 : .333f);
            ltDescr = active ? ltDescr.setEaseOutExpo() : ltDescr.setEaseInExpo();
            ltDescr
                .setOnStart(() =>
                {
                    // When an opening move starts, alpha goes to 1 and the input flags keep their
                    // values. When a closing move starts, input is switched off and alpha is left
                    // as it was.
                    cg.alpha = active ? 1 : cg.alpha;
                    cg.blocksRaycasts = active && cg.blocksRaycasts;
                    cg.interactable = active && cg.interactable;
                    if (active)
                        BeforePageOpen();
                }).setOnComplete(() =>
                {
                    // When the move ends, alpha and input match active exactly, so a closed page
                    // ends fully transparent.
                    cg.alpha = active ? 1 : 0;
                    cg.blocksRaycasts = active;
                    cg.interactable = active;
                    if (!active)
                        AfterPageClose();
                });
        }
    }
}
