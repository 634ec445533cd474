/*
 * Shows issue rows in a recycling OSA list. Data is created in Start, and ResetItems or AddItemsAt
 * calls made before then are queued in preAwakeFunctions. They run once, in order, right after
 * base.Start, and then the queue is cleared. Each bind refills the row's UIIssueItem from its
 * model and gives the row a new failure watcher. So if failedToSend is set later, the row shows
 * "Failed" without being bound again.
 */
using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.CustomParams;
using Com.TheFallenGames.OSA.DataHelpers;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace WelmeTor.UnityApp.UI
{
    public class UIIssueListAdapter : OSA<BaseParamsWithPrefab, IssueItemViewsHolder>
    {
        public SimpleDataHelper<IssueItemModel> Data { get; private set; }
        public Action preAwakeFunctions;

        #region OSA implementation
        protected override void Start()
        {
            // Calling this initializes internal data and prepares the adapter to handle item count changes
            Data = new SimpleDataHelper<IssueItemModel>(this);
            base.Start();
            preAwakeFunctions?.Invoke();
            preAwakeFunctions = null;
        }

        /// <summary>
        /// Changes the datalist with a new one and resets any active visual elements.
        /// </summary>
        public void ResetItems(List<IssueItemModel> items)
        {
            if(Data == null)
            {
                // The queued call re-enters ResetItems once Data exists, so it also schedules the
                // layout rebuild.
                preAwakeFunctions += () => ResetItems(items);
                return;
            }
            Data.ResetItems(items);

            ScheduleForceRebuildLayout();
        }

        public void ClearItems()
        {
            Data.ResetItems(new List<IssueItemModel>());
        }

        protected override IssueItemViewsHolder CreateViewsHolder(int itemIndex)
        {
            var instance = new IssueItemViewsHolder();
            instance.Init(_Params.ItemPrefab, _Params.Content, itemIndex);
            return instance;
        }

        protected override void UpdateViewsHolder(IssueItemViewsHolder newOrRecycled)
        {
            var model = Data[newOrRecycled.ItemIndex];

            newOrRecycled.Adapter = this;

            // Put back issue item
            newOrRecycled._issueItem.gameObject.SetActive(true);

            // The row is cleared first because a recycled holder may still show another item's
            // issue or texture.
            newOrRecycled._issueItem.ClearAll();

            // A recycled holder still has the watcher from its last item, and disposing it stops
            // it reacting to that item's flag.
            if (newOrRecycled.IsSetUp)
            {
                newOrRecycled.isEnabled.Dispose();
            }

            // Reads failedToSend every frame, and DistinctUntilChanged passes on only changes; for
            // example, false, false, true yields false, then true.
            newOrRecycled.isEnabled = Observable
                .EveryUpdate()
                .Select(_ => model.failedToSend)
                .DistinctUntilChanged()
                .ToReactiveProperty();

            // AddTo ties this subscription to the adapter's lifetime rather than to the row's.
            newOrRecycled.isEnabled.Subscribe(a =>
            {
                if (a)
                {
                    newOrRecycled.SetToFail();
                }
            }).AddTo(this);
            newOrRecycled.IsSetUp = true;

            // This is also applied here, so a row that has already failed shows it in the same
            // bind without waiting for the watcher.
            if (model.failedToSend)
            {
                newOrRecycled.SetToFail();
            }
            if (model.AssignedIssue != null)
            {
                newOrRecycled._issueItem.Setup(model.AssignedIssue);
            }

            if(model.ssTexture != null)
            {
                newOrRecycled._issueItem.SetThumbnail(model.ssTexture);
            }

            ScheduleComputeVisibilityTwinPass();
        }

        /// <summary>
        /// Adds models to the datalist simultaneously updates any active visual elements.
        /// </summary>
        public void AddItemsAt(int index, IList<IssueItemModel> items)
        {
            if(Data == null)
            {
                // Unlike the queued ResetItems, a queued insert does not schedule a layout
                // rebuild.
                preAwakeFunctions += () => Data.InsertItems(index, items);
                return;
            }
            Data.InsertItems(index, items);
            ScheduleForceRebuildLayout();
        }

        /// <summary>
        /// Removes models from the datalist simultaneously updates any active visual elements.
        /// </summary>
        public void RemoveItemsFrom(int index, int count)
        {
            Data.RemoveItems(index, count);
            ScheduleForceRebuildLayout();
        }
        #endregion
    }
}
