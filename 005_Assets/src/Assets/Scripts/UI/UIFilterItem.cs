/*
 * Builds one list button for a BIM filter and keeps its icon in step with that filter's state.
 * SetupAsFilter creates the button through a UIContext on _layerHolder, polls
 * BIMManager.FilterStates every frame and binds the button's Disable to a reactive flag. A click
 * toggles the filter and writes its new state into the session.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UIFromCode;
using System;

namespace WelmeTor.UnityApp.UI
{
    public class UIFilterItem : MonoBehaviour
    {

        [SerializeField] private GameObject _layerHolder;

        private ReactiveProperty<bool> _layerButtonDisableRp = new ReactiveProperty<bool>();

        public string Name;

        /// <summary>
        /// Inverts the flag, since the binding controls Disable rather than enabled.
        /// </summary>
        void SetInteractable(bool interactable)
        {
            _layerButtonDisableRp.Value = !interactable;
        }


        public void SetupAsFilter(string filterID)
        {

            Name = filterID;

            var ctx = new UIContext(_layerHolder);

            var button = ctx.ListItemButton(
                BIMManager.Instance.GetDisplayNameForFilter(filterID),
                () => ToggleFilter(filterID));

            // The state is read only once filterID exists in FilterStates, so the icon keeps its
            // initial look until then.
            Observable.EveryUpdate()
                .Where(_ => BIMManager.Instance.FilterStates.ContainsKey(filterID))
                .Select(_ => BIMManager.Instance.FilterStates[filterID])
                .Subscribe(a =>
                {
                    button.Set("Icon", a ? "Visible" : "Invisible");
                })
                .AddTo(this);

            button.Bind("Disable", new UIBinding(_layerButtonDisableRp));

        }

        private void ToggleFilter(string filterID)
        {
            print("happened");
            BIMManager.Instance.ToggleFilterState(filterID, out var b);
            // Only the toggled filter's new value is sent, as a one-entry dictionary under
            // KEY_FILTER_SETUP.
            SessionManager.Instance.UpdateSessionProperty(SessionManager.KEY_FILTER_SETUP, new System.Collections.Generic.Dictionary<string, bool> { { filterID, b } });
        }
    }
}
