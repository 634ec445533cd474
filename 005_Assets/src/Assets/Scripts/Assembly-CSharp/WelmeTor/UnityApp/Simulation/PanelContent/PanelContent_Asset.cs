/*
 * Lists asset catalog entries in a virtualizing tree view, with a text filter, preview images and
 * drag support toward the editor. OnEnable subscribes the filter input and list handlers, and
 * OnDisable removes the same ones. LateUpdate waits until the asset catalog is loaded and calls
 * OnCatalogLoaded once. After that, it runs RefreshItems once each time the filter deadline set by
 * the two SetFilterText methods has passed. RefreshItems takes the rows from FetchData, keeps
 * those passing MatchesFilter when filter text is set, and sorts them by label.
 */
using Battlehub.RTEditor;
using Battlehub.RTEditor.Views;
using Battlehub.UIControls;
using Battlehub.UIControls.DockPanels;
using Battlehub.Utils;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WelmeTor.UnityApp.AssetsLibrary;

namespace WelmeTor.UnityApp.Simulation
{
    public abstract class PanelContent_Asset : PanelContentBase
    {
        public bool IsFilterEnabled { get; set; }

        [SerializeField]
        private TMP_InputField m_filterInput;

        public TMP_InputField FilterInput => m_filterInput;

        private string m_filter = string.Empty;
        /// <summary>
        /// True when the stored filter is null, empty or only whitespace; in that case RefreshItems
        /// skips MatchesFilter.
        /// </summary>
        protected bool HasFilterText => string.IsNullOrWhiteSpace(m_filter);

        public VirtualizingTreeView listBox;
        public RectTransform categoryContainer;
        public RectTransform subCategroyContainer;

        private AssetCategory mCategory;
        private AssetCategory mSubCategory;

        private Dictionary<SubAssetCategory, List<AssetScriptableObjectBase>> mAssetsDataCategorical = new Dictionary<SubAssetCategory, List<AssetScriptableObjectBase>>();

		protected override void OnEnable()
        {
            base.OnEnable();
            IsFilterEnabled = true;
            // Every edit to the input goes through the delayed setter, so each keystroke only
            // pushes the refresh deadline further out.
            this.m_filterInput.AddListener(m_filterInput => m_filterInput.onValueChanged, SetFilterTextDelayed);
            this.listBox.ItemDataBinding += OnItemDataBinding;
            this.listBox.ItemBeginDrag += OnBeginDrag;
            this.listBox.ItemDragEnter += OnDragEnter;
            this.listBox.ItemDrag += OnDrag;
            this.listBox.ItemDragExit += OnDragExit;
            this.listBox.ItemEndDrag += OnEndDrag;
            this.listBox.SelectionChanged += OnSelectionChanged;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            IsFilterEnabled = false;
            // Removes exactly the handlers OnEnable adds, so repeated enable and disable cycles do
            // not stack duplicate subscriptions.
            this.m_filterInput.RemoveListener(m_filterInput => m_filterInput.onValueChanged, SetFilterTextDelayed);
            this.listBox.ItemDataBinding -= OnItemDataBinding;
            this.listBox.ItemBeginDrag -= OnBeginDrag;
            this.listBox.ItemDragEnter -= OnDragEnter;
            this.listBox.ItemDrag -= OnDrag;
            this.listBox.ItemDragExit -= OnDragExit;
            this.listBox.ItemEndDrag -= OnEndDrag;
            this.listBox.SelectionChanged -= OnSelectionChanged;
        }

        private bool mIsInitData;
        private float mEndEditTime;

        protected virtual void LateUpdate()
        {
            // Until the catalog exists, each frame returns here; on the first frame it is
            // non-null, OnCatalogLoaded runs once and no refresh happens that frame.
            if (!mIsInitData)
            {
                if (AssetsManager.Instance.loadedAssetCatalog == null)
                    return;
                OnCatalogLoaded();
                mIsInitData = true;
                return;
            }

            // mEndEditTime starts at zero, so the first frame after initialisation refreshes.
            // Example: a keystroke at Time.time 5.0 sets the deadline to 5.3, and the refresh runs
            // in the first LateUpdate with a time above 5.3. Setting the deadline to infinity then
            // blocks further refreshes until the next edit.
            if (Time.time <= mEndEditTime) return;
            mEndEditTime = float.PositiveInfinity;
            RefreshItems(true);
        }

        protected virtual void OnCatalogLoaded() { }

        void OnBeginDrag(object sender, ItemArgs args)
        {
            // Dragging starts with the drop-not-allowed cursor, and the enter and exit handlers
            // set it back to that cursor. OnEndDrag hands the drop to the editor's drag-drop.
            Editor.DragDrop.RaiseBeginDrag(this, args.Items, args.PointerEventData, KnownCursor.DropNotAllowed);
        }

        void OnDragEnter(object sender, ItemDropCancelArgs e)
        {
            Editor.DragDrop.SetCursor(KnownCursor.DropNotAllowed);
        }

        void OnDrag(object sender, ItemArgs args)
        {
            Editor.DragDrop.RaiseDrag(args.PointerEventData);
        }

        void OnDragExit(object sender, EventArgs e)
        {
            Editor.DragDrop.SetCursor(KnownCursor.DropNotAllowed);
        }

        void OnEndDrag(object sender, ItemArgs args)
        {
            Editor.DragDrop.RaiseDrop(args.PointerEventData);
        }

        protected virtual void SetFilterTextImmediate(string filterStr)
        {
            m_filter = filterStr;
            // Time.time does not change within a frame, so the refresh runs in the next frame's
            // LateUpdate rather than this one.
            mEndEditTime = Time.time;
        }

		protected virtual void SetFilterTextDelayed(string filterStr)
        {
            m_filter = filterStr;
            // Each call sets the deadline to 0.3 seconds after the latest keystroke.
            mEndEditTime = Time.time + 0.3f;
        }

		protected bool MatchesFilter(AssetScriptableObjectBase data_asset)
        {
            // Case-insensitive substring test against the label and against each tag; one matching
            // tag is enough.
            var filter = m_filter.ToLower();

            var labelContainsFilter = data_asset.GetLabel().ToLower().Contains(filter);
            var tagContainsFilter = data_asset.GetTags().FirstOrDefault(t => t.ToLower().Contains(filter)) != null;
            return labelContainsFilter || tagContainsFilter;
        }
		private IEnumerable<AssetScriptableObjectBase> FetchData()
        {
            return new List<AssetScriptableObjectBase>();
		}

		protected void RefreshItems(bool force = false, bool filtering = true)
        {
            var dataCategory = FetchData();
            // With no rows, the list box is given an empty list so earlier items are cleared.
            if (dataCategory.Any())
            {
                if (!HasFilterText)
                {
                    dataCategory = dataCategory
                        .Where(MatchesFilter);
                }
                listBox.SetItems(dataCategory.OrderBy(o => o.GetLabel()), true);
            }
            else
            {
                listBox.SetItems(new List<AssetScriptableObjectBase>(), true);
			}
        }

		protected virtual void OnItemDataBinding(object sender, VirtualizingTreeViewItemDataBindingArgs e)
        {
            AssetScriptableObjectBase asset = e.Item as AssetScriptableObjectBase;
            if (asset != null)
            {
                // The item presenter needs a child Image named Preview and an AssetDownload
                // component; the binding event args are passed on to AssetDownload.Init.
                var img = e.ItemPresenter.GetComponentsInChildren<Image>().FirstOrDefault(i => i.name == "Preview");
                img.sprite = asset.GetPreview();
                e.ItemPresenter.GetComponentInChildren<AssetDownload>().Init(e);
            }
		}

		protected virtual void OnSelectionChanged(object sender, SelectionChangedArgs e)
        {
            
        }
	}
}
