/*
 * Shows the layer list in a recycling OSA list, where each row is drawn as either a project header
 * or a layer. Data is created in Start. ResetItems calls made before then are queued in
 * preAwakeFunctions and run right after base.Start; the other data methods need Start to have run.
 * Each bind gives the row a new watcher that reads the model's IsEnabled every frame and passes
 * changes on to the row's interactable state.
 */
using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.CustomParams;
using Com.TheFallenGames.OSA.DataHelpers;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.UI
{
    public class UILayerListAdapter : OSA<BaseParamsWithPrefab, LayerItemViewsHolder>
    {
        public SimpleDataHelper<LayerItemModel> Data { get; private set; }
        public Action preAwakeFunctions;

        #region OSA implementation

        // Updating
        void RetrieveDataAndUpdate(int count)
        {
            StartCoroutine(FetchMoreItemsFromDataSourceAndUpdate(count));
        }

        /// <summary>
        /// Waits half a second, then appends count entries; every entry of the new array is null
        /// when it is inserted.
        /// </summary>
        IEnumerator FetchMoreItemsFromDataSourceAndUpdate(int count)
        {
            // Simulating data retrieving delay
            yield return new WaitForSeconds(.5f);

            var items = new LayerItemModel[count];
            OnDataRetrieved(items);
        }

        void OnDataRetrieved(LayerItemModel[] newItems)
        {
            Data.InsertItemsAtEnd(newItems, false);
        }

        protected override void Start()
        {
            // Calling this initializes internal data and prepares the adapter to handle item count changes
            Data = new SimpleDataHelper<LayerItemModel>(this);
            base.Start();
            preAwakeFunctions?.Invoke();
            preAwakeFunctions = null;
        }


        /// <summary>
        /// Changes the datalist with a new one and resets any active visual elements.
        /// </summary>
        public void ResetItems(List<LayerItemModel> items)
        {
            if (Data == null)
            {
                // The queued call re-enters ResetItems after Start, so the data reset and the
                // layout rebuild both happen then.
                preAwakeFunctions += () => ResetItems(items);
                return;
            }

            Data.ResetItems(items);

            ScheduleForceRebuildLayout();
        }

        public void ClearItems()
        {
            Data.ResetItems(new List<LayerItemModel>());
        }

        protected override LayerItemViewsHolder CreateViewsHolder(int itemIndex)
        {
            var instance = new LayerItemViewsHolder();

            instance.Init(_Params.ItemPrefab, _Params.Content, itemIndex);

            return instance;
        }

        protected override void UpdateViewsHolder(LayerItemViewsHolder newOrRecycled)
        {
            var actualModelForThisItem = Data[newOrRecycled.ItemIndex];
            newOrRecycled.Adapter = this;

            // A recycled holder still has the watcher for its last item, and disposing it stops
            // that model from driving this row.
            if (newOrRecycled.IsSetUp)
            {
                newOrRecycled.isEnabled.Dispose();
            }

            newOrRecycled.LayerItem.gameObject.SetActive(true);

            // Only changes get through; for example, IsEnabled reading true, true, false calls
            // SetInteractable(true) and then SetInteractable(false).
            newOrRecycled.isEnabled = Observable
                .EveryUpdate()
                .Select(_ => actualModelForThisItem.IsEnabled)
                .DistinctUntilChanged()
                .ToReactiveProperty();

            newOrRecycled.isEnabled.Subscribe(a =>
            {
                // AddTo ties the subscription to the adapter's lifetime, not the row's.
                newOrRecycled.LayerItem.SetInteractable(a);
            }).AddTo(this);

            newOrRecycled.IsSetUp = true;
            
            // Both branches clear the row first because it may be recycled from the other kind.
            // Project rows get their expanded state and their linked layer names; layer rows get
            // their indentation instead.
            if (actualModelForThisItem.IsProject)
            {
                newOrRecycled.LayerItem.ClearAll();
                newOrRecycled.LayerItem.SetupAsProject(actualModelForThisItem.LayerName, actualModelForThisItem.IsExpanded, actualModelForThisItem.IsEnabled);
                newOrRecycled.LayerItem.LinkLayerItemToProjectItem(actualModelForThisItem.linkedLayers);
            }
            else
            {
                newOrRecycled.LayerItem.ClearAll();
                newOrRecycled.LayerItem.SetupAsLayer(actualModelForThisItem.LayerName, actualModelForThisItem.IsIndented, actualModelForThisItem.IsEnabled);
            }
        }

        protected override void OnItemIndexChangedDueInsertOrRemove(LayerItemViewsHolder shiftedViewsHolder, int oldIndex, bool wasInsert, int removeOrInsertIndex)
        {
            var model = Data[shiftedViewsHolder.ItemIndex];
        }

        /// <summary>
        /// Adds models to the datalist simultaneously updates any active visual elements.
        /// </summary>
        public void AddItemsAt(int index, IList<LayerItemModel> items)
        {
            Data.InsertItems(index, items);
        }

        /// <summary>
        /// Removes models from the datalist simultaneously updates any active visual elements.
        /// </summary>
        public void RemoveItemsFrom(int index, int count)
        {
            Data.RemoveItems(index, count);
        }

        /// <summary>
        /// Changes the datalist with a new one, resets any active visual elements.
        /// </summary>
        public void SetItems(IList<LayerItemModel> items)
        {
            // Matches ResetItems except that it takes any IList, is never queued before Start and
            // schedules no layout rebuild.
            Data.ResetItems(items);
        }
        #endregion
    }
}
