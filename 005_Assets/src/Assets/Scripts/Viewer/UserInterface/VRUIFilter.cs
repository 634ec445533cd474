/*
 * Controls a canvas group's interaction for the local user's XR rig and keeps a static list of the
 * live filters. Each filter watches whether the rig is flying and stores in Override whether
 * interaction is allowed. The static methods then enable only the chosen filter, or every visible
 * filter, and in both cases AND the result with Override.
 */
using System.Collections.Generic;
using UnityEngine;
using WelmeTor.UnityApp;
using UniRx;

namespace WelmeTor.Viewer
{
    [RequireComponent(typeof(CanvasGroup))]
    public class VRUIFilter : MonoBehaviour
    {
        static public List<VRUIFilter> RegisteredFilters = new List<VRUIFilter>();

        public CanvasGroup SelfGroup;
        public bool Override;

        private void Start()
        {
            var c = GetComponentInParent<XRUserRigController>();

            // A filter outside the local user's rig removes itself before it is registered.
            if (c == null || !c.IsMine())
            {
                DestroyImmediate(this);
                return;
            }

            SelfGroup = GetComponent<CanvasGroup>();
            RegisteredFilters.Add(this);

            // The rig is looked up again every frame, so this assumes the filter stays under an
            // XRUserRigController.
            Observable.EveryUpdate()
                .Select(_ => GetComponentInParent<XRUserRigController>().IsFlying)
                .DistinctUntilChanged()
                .Subscribe(a =>
                {
                    // Block interaction while flying
                    Override = !a;
                    // The &= operator can only switch interaction off here; UpdateCanvasGroups or
                    // ResetCanvasGroups is needed to turn it back on.
                    SelfGroup.interactable &= Override;
                    SelfGroup.blocksRaycasts &= Override;
                }).AddTo(this);
        }

        private void OnDestroy()
        {
            if (RegisteredFilters.Contains(this))
                RegisteredFilters.Remove(this);
        }

        /// <summary>
        /// Passing null disables every registered group.
        /// </summary>
        public static void UpdateCanvasGroups(VRUIFilter activeFilter)
        {
            foreach (var item in RegisteredFilters)
            {
                item.SelfGroup.interactable = item == activeFilter && item.Override;
                item.SelfGroup.blocksRaycasts = item == activeFilter && item.Override;
            }
        }

        public static void ResetCanvasGroups()
        {
            foreach (var item in RegisteredFilters)
            {
                // A fully transparent group (alpha exactly 0) stays non-interactive even when
                // Override is true.
                item.SelfGroup.interactable = !(item.SelfGroup.alpha.Equals(0f)) && item.Override;
                item.SelfGroup.blocksRaycasts = !(item.SelfGroup.alpha.Equals(0f)) && item.Override;
            }
        }
    }
}
