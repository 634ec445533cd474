/*
 * Renders one row of the layers panel as a plain layer, a mark-up category or a project. Each kind
 * is built into _layerHolder as a list button whose click flips a visibility state held by
 * BIMManager. Each setup polls that state every frame, redraws the icon only when it changes, and
 * binds the button's Disable slot to a shared flag set by SetInteractable. Project rows also get
 * an expand checkbox that inserts or removes their linked layer rows in the owning UILayersPage
 * list. ClearAll undoes a setup so the component can be set up again.
 */
using System.Collections.Generic;
using UIFromCode;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.UI
{
    public class UILayerItem : MonoBehaviour
    {
        [SerializeField] GameObject _indentedListItemButton;
        [SerializeField] GameObject _expandButtonPrefab;
        public string Name;
        /// <summary>
        /// Holds the inverse of SetInteractable's argument, since it drives the button's Disable
        /// binding rather than an enabled flag.
        /// </summary>
        private readonly ReactiveProperty<bool> _layerButtonDisableRp = new ReactiveProperty<bool>(false);
        /// <summary>
        /// The current setup's icon polls, which ClearAll stops.
        /// </summary>
        private readonly CompositeDisposable _setupSubscriptions = new CompositeDisposable();

        [SerializeField] GameObject _layerHolder;
        [SerializeField] GameObject _expandButtonHolder;
        /// <summary>
        /// Names of the layer rows under a project row; ToggleExpand removes this many rows on
        /// collapse.
        /// </summary>
        [SerializeField] List<string> _linkLayerItems;
        [SerializeField] GameObject _listItemButton;

        public void SetInteractable(bool interactable)
        {
            _layerButtonDisableRp.Value = !interactable;
        }

        /// <summary>
        /// Resets the row for reuse by stopping its icon polls and destroying the built button and
        /// checkbox.
        /// </summary>
        public void ClearAll()
        {
            Name = "";
            _setupSubscriptions.Clear();
            foreach (Transform item in _layerHolder.transform)
            {
                Destroy(item.gameObject);
            }
            foreach (Transform item in _expandButtonHolder.transform)
            {
                Destroy(item.gameObject);
            }
            _expandButtonHolder.SetActive(false);
            _linkLayerItems = new List<string>();
        }

        public void SetupAsLayer(string layerName, bool indent, bool IsEnabled)
        {
            Name = layerName;
            var context = new UIContext(_layerHolder);
            var btn = context.ListItemButton(BIMManager.Instance.GetDisplayNameForLayer(layerName), () =>
            {
                ToggleLayer(layerName);
            },
            indent ? _indentedListItemButton : _listItemButton);

            // The first icon is set here, so the poll below drops its first value with Skip(1).
            if (BIMManager.Instance.LayerStates.ContainsKey(layerName))
            {
                btn.Set("Icon", BIMManager.Instance.LayerStates[layerName] ? "Visible" : "Invisible");
            }

            Observable.EveryUpdate()
            .Where(_=> BIMManager.Instance.LayerStates.ContainsKey(layerName))
            .Select(_=> BIMManager.Instance.LayerStates[layerName])
            .DistinctUntilChanged()
            .Skip(1)
            .Subscribe(a =>
            {
                btn.Set("Icon", a ? "Visible" : "Invisible");
            })
            .AddTo(this).AddTo(_setupSubscriptions);

            btn.Bind("Disable", new UIBinding(_layerButtonDisableRp));
            _expandButtonHolder.SetActive(false);
            // Runs after the binding so the button starts at the caller's state.
            SetInteractable(IsEnabled);
        }

        public void SetupAsUGC(UILayersPage.UGCGroupingCategory ugcCat)
        {
            Name = ugcCat.ToString().Localize();
            var context = new UIContext(_layerHolder);
            var btn = context.ListItemButton(Name, () =>
            {
                ToggleUGC(ugcCat);
            }, _listItemButton);
            // Nothing is skipped here, so the first polled value draws the icon: 1 shows
            // Invisible, 0 shows Visible, and anything else shows an issue icon.
            Observable.EveryUpdate()
            .Where (_ => BIMManager.Instance.UGCStates.ContainsKey(ugcCat.ToString()))
            .Select (_ => BIMManager.Instance.UGCStates[ugcCat.ToString()])
            .DistinctUntilChanged()
            .Subscribe(a =>
            {
                btn.Set("Icon", a switch
                {
                    1 => "Invisible",
                    0 => "Visible",
                    _ => "visibilityIssue"
                });
            })
            .AddTo(this).AddTo(_setupSubscriptions);
            btn.Bind("Disable", new UIBinding(_layerButtonDisableRp));
            _expandButtonHolder.SetActive(false);
        }

        public void SetupAsProject(string projName, bool isExpanded, bool isEnabled)
        {
            Name = projName;
            var context = new UIContext(_layerHolder);
            var btn = context.ListItemButton(BIMManager.Instance.GetDisplayNameForProject(projName), () =>
            {
                ToggleProject(projName);
            }, _listItemButton);

            if (BIMManager.Instance.ProjectStates.ContainsKey(projName))
            {
                btn.Set("Icon", BIMManager.Instance.ProjectStates[projName] ? "Visible" : "Invisible");
            }

            // Besides the icon, each later change enables or disables the linked layer rows in the
            // VR or keyboard page, chosen by UserUIRoot.IsXR.
            Observable.EveryUpdate()
                .Where(_ => BIMManager.Instance.ProjectStates.ContainsKey(projName))
                .Select (_ => BIMManager.Instance.ProjectStates[projName])
                .DistinctUntilChanged()
                .Skip(1)
                .Subscribe(a =>
                {
                    btn.Set("Icon", a ? "Visible" : "Invisible");

                    if (_linkLayerItems == null)
                        return;
                    if (a)
                        (UserUIRoot.IsXR(transform) ? UILayersPage.VRVersion : UILayersPage.KBVersion).SetInteractableTheseLayers(_linkLayerItems, true);
                    else
                        (UserUIRoot.IsXR(transform) ? UILayersPage.VRVersion : UILayersPage.KBVersion).SetInteractableTheseLayers(_linkLayerItems, false);


                })
                .AddTo(this).AddTo(_setupSubscriptions);

            _expandButtonHolder.SetActive(true);
            var containercontext = new UIContext(_expandButtonHolder, false, false);
            ReactiveProperty<bool> ExpandisActive = new ReactiveProperty<bool>();
            // Each distinct checkbox value runs ToggleExpand. Value is set before the checkbox
            // exists, so a true isExpanded expands the project at once.
            ExpandisActive.DistinctUntilChanged().Subscribe( a => {
                ToggleExpand(a);
            }).AddTo(this);
            ExpandisActive.Value = isExpanded;
            SetInteractable(!isEnabled);
            containercontext.CheckboxAsButton("", new UIBinding(ExpandisActive), _expandButtonPrefab);
        }

        /// <summary>
        /// ToggleExpand does nothing while this list is empty, so a project row needs its names set
        /// here before it can expand.
        /// </summary>
        public void LinkLayerItemToProjectItem(List<string> layerItems)
        {
            _linkLayerItems = layerItems;
        }

        /// <summary>
        /// Flips the project in BIMManager and sends only that one entry to the session; the icon
        /// follows through the per-frame poll.
        /// </summary>
        void ToggleProject(string projName)
        {
            BIMManager.Instance.ToggleProjectState(projName, out var state);

            SessionManager.Instance.UpdateSessionProperty(SessionManager.KEY_PROJ_SETUP, new Dictionary<string, bool>
            {
                {projName, state}
            });
        }

        /// <summary>
        /// Same as ToggleProject, but for a layer under the layer-setup key.
        /// </summary>
        void ToggleLayer(string layerName)
        {
            BIMManager.Instance.ToggleLayerState(layerName, out var state);

            SessionManager.Instance.UpdateSessionProperty(SessionManager.KEY_LAYER_SETUP, new Dictionary<string, bool>
            {
                {layerName, state}
            });
        }

        /// <summary>
        /// Flips a category's int state, 1 to 0 and 0 or any other value to 1, then applies the new
        /// value to each UGC type of the category. For example, a stored 2 becomes 1 and shows as
        /// Invisible. A category with no stored state only logs a warning.
        /// </summary>
        void ToggleUGC(UILayersPage.UGCGroupingCategory ugcCat)
        {
            var visibleInt = 0;
            if (BIMManager.Instance.UGCStates.TryGetValue(ugcCat.ToString(), out var ugcStat))
            {
                BIMManager.Instance.UGCStates[ugcCat.ToString()] = ugcStat switch
                {
                    1 => 0,
                    0 => 1,
                    _ => 1,
                };

                visibleInt = BIMManager.Instance.UGCStates[ugcCat.ToString()];
            }
            else
            {
                Debug.LogWarning("[VRC UGCManager] UGCCat with name " + ugcCat.ToString());
                visibleInt = 0;
                return;
            }

            switch (ugcCat)
            {
                // Outside the Confluence backend, issue objects are also switched directly: active
                // for 0, inactive for 1.
                case UILayersPage.UGCGroupingCategory.Comments:
                    if(HubGlobal.BackendID != GlobalData.BACKEND_CONFLUENCE)
                    {
                        foreach(var item in UGCManager.Instance.IssueGODictionary)
                        {
                            foreach(var issueItem in item.Value)
                            {
                                issueItem.SetActive(visibleInt == 1 ? false : true);
                            }
                        }
                    
                    }
                    UGCManager.Instance.SetAllUGCofThisType(UserGenerateContent.UGCType.Comment, visibleInt);
                    break;
                // Measurement and annotation rows each drive two UGC types with one value.
                case UILayersPage.UGCGroupingCategory.Measurements:
                    UGCManager.Instance.SetAllUGCofThisType(UserGenerateContent.UGCType.MeasurementAtoB, visibleInt);
                    UGCManager.Instance.SetAllUGCofThisType(UserGenerateContent.UGCType.MeasurementThreeAxis, visibleInt);
                    break;
                case UILayersPage.UGCGroupingCategory.PlacedObjects:
                    UGCManager.Instance.SetAllUGCofThisType(UserGenerateContent.UGCType.PlacedPrefab, visibleInt);
                    break;
                case UILayersPage.UGCGroupingCategory.Annotation:
                    UGCManager.Instance.SetAllUGCofThisType(UserGenerateContent.UGCType.AnnotationStencil, visibleInt);
                    UGCManager.Instance.SetAllUGCofThisType(UserGenerateContent.UGCType.AnnotationFreehand, visibleInt);
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Counts the rows before the first project row named Name and marks that row expanded or
        /// not. It then inserts the project's layers, or removes _linkLayerItems.Count rows, just
        /// below that row. Example: with rows P1, L1, L2, P2 and Name P2, ind is 3, so children go
        /// in from row 4. Linked rows must sit directly under their project.
        /// </summary>
        void ToggleExpand(bool active)
        {
            Debug.Log("toggle expand linklayer count = " + _linkLayerItems.Count);
            if (_linkLayerItems == null || _linkLayerItems.Count == 0)
                return;
            var holder = UserUIRoot.IsXR(transform) ? UILayersPage.VRVersion : UILayersPage.KBVersion;
            var ind = 0;
            // Added rows start enabled only if the project is visible; Name must be a key of
            // ProjectStates.
            var enabled = BIMManager.Instance.ProjectStates[Name];
            foreach(var item in holder._UIListAdapter.Data.List)
            {
                if (item.LayerName == Name && item.IsProject)
                {
                    item.IsExpanded = active;
                    break;
                }
                else
                    ind++;

            }
            Debug.Log("toggle expand linklayer remove from = " + ind);
            if (active)
                holder.AddTheseLayers(Name, ind, enabled);
            else
                holder.RemoveTheseLayers(_linkLayerItems, ind);
        }

    }
}
