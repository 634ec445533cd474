/*
 * Serves the categories of one selected SimAssetCategory as a hierarchical data source for a bound
 * view. Setting SelectedCategory stores the value and calls BindData. GetChildren with a null
 * parent then returns that category's list. Selection changes reported by the base class are
 * passed on to subscribers through CategoriesChanged.
 */
using Battlehub.RTEditor.ViewModels;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityWeld.Binding;
using WelmeTor.UnityApp.AssetsLibrary;
namespace WelmeTor.UnityApp.Simulation
{
    [Binding]
    public class AssetsCatelogViewModel : HierarchicalDataViewModel<AssetCategory>
    {
        private SimAssetCategory _assetCate;
        public event Action<IEnumerable<AssetCategory>, IEnumerable<AssetCategory>> CategoriesChanged;
        public SimAssetCategory SelectedCategory
        {
            get 
            {
                return _assetCate;
            }
            set
            {
                // Assigning the same instance again skips BindData, so nothing is rebound.
                if(_assetCate != value)
                {
                    _assetCate = value;
                    BindData();
                }
            } 
        }
        public override IEnumerable<AssetCategory> GetChildren(AssetCategory parent)
        {
            if (parent == null)
            {
                // With no category selected, the root level is an empty list rather than null.
                if (_assetCate != null)
                    return _assetCate.categories;
                else
                    return new List<AssetCategory>();
            }
            else
            {
                Debug.Log(parent);
            }
            // Any non-null parent is only logged and ends here, so items below the root report
            // null children.
            return null;
        }
        protected override void OnSelectedItemsChanged(IEnumerable<AssetCategory> unselectedObjects, IEnumerable<AssetCategory> selectedObjects)
        {
            CategoriesChanged?.Invoke(unselectedObjects, selectedObjects);
        }
    }
}
