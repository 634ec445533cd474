/*
 * Drives a three-level asset browser: choosing a main category fills the sub-category list with an
 * all-assets row followed by that category's children, and choosing a sub-category fills the asset
 * list from AssetsManager's per-catalog asset lists, looked up by catalog name. Start loads the
 * main categories and selects the first one, so selection events cascade down to the asset list.
 * Handlers subscribed in OnEnable bind labels and previews, and hand asset drags to the editor's
 * drag-and-drop.
 */
using Battlehub.RTEditor.ViewModels;
using Battlehub.UIControls;
using System.Linq;
using System.Collections.Generic;
using TMPro;
using WelmeTor.UnityApp.AssetsLibrary;
using UnityEngine.UI;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    /// <summary>
    /// Order 1 runs this component's Start after components left at the default order 0.
    /// </summary>
    [DefaultExecutionOrder(1)]
    public class AssetsViewModel : ViewModel
    {
        public ListBox mainCategoryList;
        public ListBox subCategoryList;
        public ListBox assetsList;

        /// <summary>
        /// Replaced on every main-category selection with a fresh all-assets entry for that
        /// category.
        /// </summary>
        CatalogEntry subCatagory;
        AssetCatalogManager assetCatalog;

        /// <summary>
        /// Method executed when the editor UI is open.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            assetCatalog = AssetsManager.Instance.assetCatalogManager;
            mainCategoryList.Items = assetCatalog.mainMaterialCatagories;
            // Unity calls OnEnable before Start, so the selection handler is already subscribed
            // and this selection fills the sub-category list.
            mainCategoryList.SelectedIndex = 0;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The main list reuses the sub-category binder, because both lists show only an icon
            // label.
            mainCategoryList.ItemDataBinding += OnSubCategoryDataBinding;
            subCategoryList.ItemDataBinding += OnSubCategoryDataBinding;
            assetsList.ItemDataBinding += OnItemDataBinding;
            mainCategoryList.SelectionChanged += OnMainCategorySelected;
            subCategoryList.SelectionChanged += OnSubCategorySelected;
            assetsList.ItemBeginDrag += OnItemBeginDrag;
            assetsList.ItemEndDrag += OnItemEndDrag;
        }

        void OnMainCategorySelected(object sender, SelectionChangedArgs e)
        {
            // Cleared first so that a selection that is not a NewAssetCatalog leaves the
            // sub-category list empty.
            subCategoryList.Items = new List<NewAssetCatalog>();
            NewAssetCatalog mainCatagory = e.NewItem as NewAssetCatalog;

            if (mainCatagory != null)
            {
                subCategoryList.SelectedIndex = -1;


                List<object> subCatagories = new List<object>();

                // Add a dummy subCatagory for the "ALL" option
                subCatagory = new CatalogEntry(mainCatagory);
                subCatagories.Add(subCatagory);



                // The all-assets row stays at index 0, ahead of the looked-up children.
                subCatagories.AddRange(assetCatalog.LookUpCatalogList(mainCatagory.children));

                subCategoryList.Items = subCatagories;
                // Index 0 selects the all-assets row, which loads every asset filed under the main
                // category's name.
                subCategoryList.SelectedIndex = 0;
            }
        }

        void OnSubCategorySelected(object sender, SelectionChangedArgs e)
        {
            assetsList.SelectedIndex = -1;

            // Hides the field of the same name. A CatalogEntry does not derive from
            // NewAssetCatalog, so the all-assets row yields null here and takes the else branch.
            NewAssetCatalog subCatagory = e.NewItem as NewAssetCatalog;




            if (subCatagory != null)
            {
                assetsList.Items = GetAssetsByID(subCatagory.name);
            }
            else
            {
                CatalogEntry allCatagory = e.NewItem as CatalogEntry;
                if (allCatagory != null)
                {
                    assetsList.Items = GetAssetsByID(allCatagory.Catalog.name);
                }
            }

        }


        List<AssetBase> GetAssetsByID(string iD)
        {
            return AssetsManager.Instance.assetsByCatalog[iD];
        }

        void OnItemDataBinding(object sender, ItemDataBindingArgs e)
        {
            // Expects the item presenter to have children named "Label" and "Preview".
            TextMeshProUGUI t = e.ItemPresenter.GetComponentsInChildren<TextMeshProUGUI>().FirstOrDefault(x => x.name == "Label");
            Image image = e.ItemPresenter.GetComponentsInChildren<Image>().FirstOrDefault(x => x.name == "Preview");

            AssetBase item = e.Item as AssetBase;
            if (item != null)
            {
                t.text = item.label;
                image.sprite = item.preview;
            }
        }

        void OnSubCategoryDataBinding(object sender, ItemDataBindingArgs e)
        {
            TextMeshProUGUI t = e.ItemPresenter.GetComponentsInChildren<TextMeshProUGUI>().FirstOrDefault(x => x.name == "Label");

            NewAssetCatalog catalog = e.Item as NewAssetCatalog;

            if (catalog != null)
            {
                // The label text is the icon code passed through HexCodec.HexToString.
                t.text = HexCodec.HexToString(catalog.iconCode);
            }
            else
            {
                CatalogEntry sub = e.Item as CatalogEntry;
                if (sub != null)
                {
                    t.text = HexCodec.HexToString(sub.IconCode);
                }
            }
        }

        void OnItemEndDrag(object sender, ItemArgs e)
        {
            Editor.DragDrop.RaiseDrop(e.PointerEventData);
        }

        void OnItemBeginDrag(object sender, ItemArgs e)
        {
            // The dragged items go to the editor with a copy cursor.
            Editor.DragDrop.RaiseBeginDrag(this, e.Items, e.PointerEventData, Battlehub.Utils.KnownCursor.DragCopy);
        }


        /// <summary>
        /// Wraps a main category so its all-assets row can be told apart from real sub-categories
        /// and can carry its own fixed icon code.
        /// </summary>
        class CatalogEntry
        {
            // Reference required
            public NewAssetCatalog Catalog;

            //overwrite data
            public string IconCode;

            public CatalogEntry(NewAssetCatalog catalog)
            {
                this.Catalog = catalog;

                // Unicode
                this.IconCode = "f77e";
            }
        }

    }

}
