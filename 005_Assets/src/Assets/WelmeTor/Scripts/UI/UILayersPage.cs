/*
 * Runs the layers panel, with tabs for BIM layers, beta-only filters and mark-up categories. Start
 * registers the page as the static VR or keyboard instance, through which UILayerItem rows reach
 * back into it. It then builds the tabs, the show/hide-all buttons, a flat list of project and
 * layer rows for the adapter, the filter rows and the mark-up rows. Later the page edits the
 * adapter rows by index as projects expand, collapse or change visibility.
 */
using System;
using System.Collections.Generic;
using UIFromCode;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using WelmeTor.BIM;

namespace WelmeTor.UnityApp.UI
{
    public class UILayersPage : UINamedPageBase
    {
        /// <summary>
        /// Each value's name is both the mark-up row's label key and its key into
        /// BIMManager.UGCStates.
        /// </summary>
        public enum UGCGroupingCategory
        {
            Comments,
            Measurements,
            PlacedObjects,
            Annotation,
        }

        /// <summary>
        /// Set in Start by XR or non-XR placement; a later page of the same kind replaces the
        /// earlier one.
        /// </summary>
        public static UILayersPage KBVersion;
        public static UILayersPage VRVersion;
        [SerializeField] GameObject _tabHolder;
        [SerializeField] GameObject _tab;
        [SerializeField] CanvasGroup _layerPage;
        [SerializeField] CanvasGroup _filterPage;
        [SerializeField] CanvasGroup _ugcPage;
        [SerializeField] GameObject _layerContent;
        [SerializeField] GameObject _filterContent;
        [SerializeField] GameObject _UgcContent;
        /// <summary>
        /// ToggleExpand, AddTheseLayers and RemoveTheseLayers all work with row indices into this
        /// adapter's data.
        /// </summary>
        public UILayerListAdapter _UIListAdapter;
        [SerializeField] private UILayerItem _layerItemPrefab;
        [SerializeField] private UIFilterItem _filterItemPrefab;

        [SerializeField] GameObject _showAllButtonHolder;
        [SerializeField] GameObject _hideAllButtonHolder;

        /// <summary>
        /// Names already listed, so a project's layers appear once, under their project, even
        /// though each is also met as a LayerStates key.
        /// </summary>
        private HashSet<string> _generatedLayer = new HashSet<string>();
        private HashSet<string> _generatedFilter = new HashSet<string>();

        private void Start()
        {
            if (UserUIRoot.IsXR(transform))
            {
                VRVersion = this;
            }
            else
            {
                KBVersion = this;
            }

            // The tabs write their ids Layer, Filter and UGC into tabState, which starts at Layer.
            var tabState = new ReactiveProperty<string>("Layer");
            GameObject tabPrefabHolder = null;
            if (UserUIRoot.IsXR(transform))
            {
                tabPrefabHolder = UIContext.GetPrefabByName("TabButtonTop");
            }
            var tabContext = new UIContext(_tabHolder, true, false);
            tabContext.ColumnLayoutBegin(3);
            tabContext.TabButton("Layers".Localize(), new UIBinding(tabState), "Layer", tabPrefabHolder);
            // The Filters tab exists only in beta builds, matching the filter rows built below.
            if (GlobalData.Options.IsBeta)
                tabContext.TabButton("Filters".Localize(), new UIBinding(tabState), "Filter", tabPrefabHolder);
            tabContext.TabButton("Mark Ups".Localize(), new UIBinding(tabState), "UGC", tabPrefabHolder);
            tabContext.ColumnLayoutEnd();

            // Pages are switched through CanvasGroup alpha, raycasts and interactability rather
            // than deactivation. All pages stay active, and only the chosen tab's group is visible
            // and clickable.
            tabState.DistinctUntilChanged()
                .Subscribe(_ =>
                {
                    var isShowingLayerTab = _ == "Layer";
                    var isShowingFilterTab = _ == "Filter";
                    var isShowingUgcTab = _ == "UGC";

                    _layerPage.alpha = isShowingLayerTab ? 1 : 0;
                    _layerPage.blocksRaycasts = isShowingLayerTab;
                    _layerPage.interactable = isShowingLayerTab;

                    _filterPage.alpha = isShowingFilterTab ? 1 : 0;
                    _filterPage.blocksRaycasts = isShowingFilterTab;
                    _filterPage.interactable = isShowingFilterTab;

                    _ugcPage.alpha = isShowingUgcTab ? 1 : 0;
                    _ugcPage.blocksRaycasts = isShowingUgcTab;
                    _ugcPage.interactable = isShowingUgcTab;
                }).AddTo(this);

            var ShowAllPageContext = new UIContext(_showAllButtonHolder);
            var HideAllPageContext = new UIContext(_hideAllButtonHolder);
            ShowAllPageContext.ListItemButton("Show All".Localize(), ShowAll).Set("Icon", "ShowAllLayer"); ;

            HideAllPageContext.ListItemButton("Hide All".Localize(), HideAll).Set("Icon", "HideAllLayer");

            // Builds rows in LayerStates order. A layer in a project adds that project's row
            // followed by all its layers, indented; a layer with no project adds one plain row.
            // Example: A and B in project P plus a lone C give P, A, B, C, and B is skipped when
            // met as a key.
            List<LayerItemModel> layerItems = new List<LayerItemModel>();
            foreach (var item in BIMManager.Instance.LayerStates)
            {
                if (!_generatedLayer.Contains(item.Key))
                {
                    if (BIMManager.Instance.TryGetProjectNameFromLayer(item.Key, out var projectName))
                    {
                            var linklayerItem = new LayerItemModel();
                            layerItems.Add(linklayerItem);
                            linklayerItem.LayerName = projectName;
                            linklayerItem.IsProject = true;
                            linklayerItem.IsIndented = false;
                            _generatedLayer.Add(projectName);

                        if (BIMManager.Instance.TryGetAllLayerNamesFromProject(projectName, out var linkedLayerNames))
                        {
                            List<string> layerList = new List<string>();
                            foreach (string name in linkedLayerNames)
                            {
                                layerList.Add(name);
                                LayerItemModel layerItem = new LayerItemModel();
                                layerItem.LayerName = name;
                                layerItem.IsProject = false;
                                layerItem.IsIndented = true;
                                layerItems.Add(layerItem);
                                _generatedLayer.Add(name);
                            }
                            linklayerItem.linkedLayers = layerList;
                        }
                    }
                    else
                    {
                        var layerItem = new LayerItemModel();
                        layerItem.LayerName = item.Key;
                        layerItem.IsProject = false;
                        layerItem.IsIndented = false;
                        layerItems.Add(layerItem);
                    }
                }
            }
            // Replaces all adapter rows at once with the finished list.
            _UIListAdapter.ResetItems(layerItems);

            // Each filter SourceID gets one row, created with its current visibility.
            if (GlobalData.Options.IsBeta)
            {
                foreach (var item in BIMManager.Instance.Filters)
                {
                    if (!_generatedFilter.Contains((item.BIMData as GraphicOverride).SourceID))
                    {
                        GenerateFilter((item.BIMData as GraphicOverride).SourceID, item.Visibility.Value);
                    }
                }
            }
            InitializeUGC();
        }

        /// <summary>
        /// In XR the tab bar is shown and hidden along with the page.
        /// </summary>
        public override void Enable()
        {
            if (UserUIRoot.IsXR(transform) && _tabHolder != null)
                _tabHolder.SetActive(true);
        }

        public override void Disable()
        {
            if (UserUIRoot.IsXR(transform) && _tabHolder != null)
                _tabHolder.SetActive(false);
        }

        public void HideAll()
        {
            SetAll(false);
        }

        public void ShowAll()
        {
            SetAll(true);
        }

        /// <summary>
        /// Sets every project and layer in BIMManager, then sends copies of both state tables to
        /// the session, so the session gets a snapshot rather than the live dictionaries.
        /// </summary>
        void SetAll(bool vis)
        {
            BIMManager.Instance.SetAllVis(vis);

            SessionManager.Instance.UpdateSessionProperty(SessionManager.KEY_PROJ_SETUP, new Dictionary<string, bool>(BIMManager.Instance.ProjectStates));
            SessionManager.Instance.UpdateSessionProperty(SessionManager.KEY_LAYER_SETUP, new Dictionary<string, bool>(BIMManager.Instance.LayerStates));
        }

        private UILayerItem GenerateUGC(UGCGroupingCategory ugcCat)
        {
            var UGCItem = Instantiate(_layerItemPrefab, _UgcContent.transform);
            UGCItem.SetupAsUGC(ugcCat);
            return UGCItem;
        }

        /// <summary>
        /// Writes the given visibility into FilterStates before calling ToggleFilterState, so the
        /// toggle starts from that value.
        /// </summary>
        UIFilterItem GenerateFilter(string name, bool visible)
        {
            var filterItem = Instantiate(_filterItemPrefab, _filterContent.transform);
            filterItem.SetupAsFilter(name);
            _generatedFilter.Add(name);

            BIMManager.Instance.FilterStates[name] = visible;
            BIMManager.Instance.ToggleFilterState(name, out visible);
            return filterItem;
        }
        /// <summary>
        /// Removes layers.Count rows just below the project row at startIndex; the names are not
        /// matched. Example: startIndex 3 with two names removes rows 4 and 5.
        /// </summary>
        public void RemoveTheseLayers(List<string> layers, int startIndex)
        {
            _UIListAdapter.RemoveItemsFrom(startIndex + 1, layers.Count);
        }
        /// <summary>
        /// Inserts one indented row per layer of the project just below startIndex, each with the
        /// given IsEnabled; an unknown project inserts none.
        /// </summary>
        public void AddTheseLayers(string projectName, int startIndex, bool IsEnabled = true)
        {
            List<LayerItemModel> layerItems = new List<LayerItemModel>();
            if (BIMManager.Instance.TryGetAllLayerNamesFromProject(projectName, out var linkedLayerNames))
            {
                foreach (string name in linkedLayerNames)
                {
                    LayerItemModel layerItem = new LayerItemModel();
                    layerItem.LayerName = name;
                    layerItem.IsProject = false;
                    layerItem.IsIndented = true;
                    layerItem.IsEnabled = IsEnabled;
                    layerItems.Add(layerItem);
                }
            }
            _UIListAdapter.AddItemsAt(startIndex + 1, layerItems);
        }
        /// <summary>
        /// Sets IsEnabled on the first row whose LayerName matches each name; names with no row are
        /// skipped.
        /// </summary>
        public void SetInteractableTheseLayers(List<string> layers, bool isEnabled)
        {
            foreach (string name in layers)
            {
                foreach (LayerItemModel model in _UIListAdapter.Data)
                {
                    if (model.LayerName == name)
                    {
                        model.IsEnabled = isEnabled;
                        break;
                    }
                }
            }
        }
        private HashSet<string> _generatedUGC = new HashSet<string>();
        /// <summary>
        /// Builds the four mark-up rows, one per category, in enum order.
        /// </summary>
        void InitializeUGC()
        {
            GenerateUGC(UGCGroupingCategory.Comments);
            GenerateUGC(UGCGroupingCategory.Measurements);
            GenerateUGC(UGCGroupingCategory.PlacedObjects);
            GenerateUGC(UGCGroupingCategory.Annotation);
        }

        public void AddLayers()
        {
        }
    }
}
