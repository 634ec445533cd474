/*
 * Shows a scrollable, recycling list of GenericItemModel rows, made from a prefab loaded from
 * Resources. The data helper is created in Start, so models given to NewList are held in
 * AfterStart and applied only after the base Start has run. The other data methods also need Start
 * to have run first. Each time the list creates or recycles a row holder, the holder is filled
 * from the model at its index.
 */
using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.CustomParams;
using Com.TheFallenGames.OSA.DataHelpers;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.UI
{
    public class UIGenericListAdapter : OSA<BaseParamsWithPrefab, GenericItemViewHolder>
    {
        public SimpleDataHelper<GenericItemModel> Data { get; private set; }

        public Action AfterStart;

        /// <summary>
        /// The prefab must be named "UIGenericListAdapter" and sit in a Resources folder; with null
        /// models, AfterStart stays unset and the list starts empty.
        /// </summary>
        public static UIGenericListAdapter NewList(RectTransform parent, List<GenericItemModel> models = null)
        {
            UIGenericListAdapter prefab = Resources.Load<UIGenericListAdapter>("UIGenericListAdapter");
            var instance = Instantiate(prefab, parent);
            if (models != null)
            {
                // Assigning replaces any earlier AfterStart action rather than adding to it.
                instance.AfterStart = () =>
                {
                    instance.SetItems(models);
                };
            }
            return instance;
        }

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

            var items = new GenericItemModel[count];
            OnDataRetrieved(items);
        }

        void OnDataRetrieved(GenericItemModel[] newItems)
        {
            Data.InsertItemsAtEnd(newItems);
        }


        protected override void Start()
        {
            if (Data == null)
            {
                Data = new SimpleDataHelper<GenericItemModel>(this);
            }
            // AfterStart runs after base.Start, so a queued SetItems finds both Data and the
            // adapter ready.
            base.Start();
            AfterStart?.Invoke();
        }

        public void ResetItems(List<GenericItemModel> items)
        {
            Data.ResetItems(items);

            // This schedules a forced layout rebuild. SetItems calls the same Data.ResetItems but
            // does not schedule the rebuild.
            ScheduleForceRebuildLayout();
        }

        public void ClearItems()
        {
            Data.ResetItems(new List<GenericItemModel>());
        }

        protected override GenericItemViewHolder CreateViewsHolder(int itemIndex)
        {
            var instance = new GenericItemViewHolder();

            instance.Init(_Params.ItemPrefab, _Params.Content, itemIndex);

            return instance;
        }

        protected override void UpdateViewsHolder(GenericItemViewHolder newOrRecycled)
        {
            // Adapter is set on every bind so the holder's click handler can find its model. The
            // check mark is shown only while Selected is true.
            var actualModelForThisItem = Data[newOrRecycled.ItemIndex];
            newOrRecycled.Adapter = this;
            newOrRecycled.ItemTitle.text = actualModelForThisItem.Title;

            ScheduleComputeVisibilityTwinPass();
            newOrRecycled.ItemCheck.gameObject.SetActive(actualModelForThisItem.Selected);
        }

        /// <summary>
        /// Adds models to the datalist simultaneously updates any active visual elements.
        /// </summary>
        public void AddItemsAt(int index, IList<GenericItemModel> items)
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
        public void SetItems(IList<GenericItemModel> items)
        {
            Data.ResetItems(items);
        }
        #endregion
    }
}
