// Stand-in for OSA's OSA<TParams, TItemViewsHolder>: a list view over a data helper. Every item gets its views
// holder (CreateViewsHolder, then UpdateViewsHolder); inserts and removals shift the item indices. No
// virtualization: all items' views exist.
using System.Collections.Generic;
using Com.TheFallenGames.OSA.CustomParams;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Com.TheFallenGames.OSA.Core
{
    public abstract class OSA<TParams, TItemViewsHolder> : MonoBehaviour, IOSA, IItemsChanges
        where TParams : BaseParamsWithPrefab, new()
        where TItemViewsHolder : BaseItemViewsHolder
    {
        [SerializeField] protected TParams _Params = new TParams();
        protected readonly List<TItemViewsHolder> _VisibleItems = new List<TItemViewsHolder>();
        public bool IsInitialized { get; private set; }
        public TParams Parameters => _Params;
        public int VisibleItemsCount => _VisibleItems.Count;

        protected virtual void Start() => IsInitialized = true;

        protected abstract TItemViewsHolder CreateViewsHolder(int itemIndex);
        protected abstract void UpdateViewsHolder(TItemViewsHolder newOrRecycled);
        protected virtual void OnItemIndexChangedDueInsertOrRemove(TItemViewsHolder shiftedViewsHolder, int oldIndex, bool wasInsert, int removeOrInsertIndex) { }

        public TItemViewsHolder GetItemViewsHolder(int index) => index >= 0 && index < _VisibleItems.Count ? _VisibleItems[index] : null;

        public virtual void ResetItems(int itemsCount)
        {
            foreach (var holder in _VisibleItems) if (holder.root != null) Destroy(holder.root.gameObject);
            _VisibleItems.Clear();
            for (var i = 0; i < itemsCount; i++) _VisibleItems.Add(NewHolder(i));
        }

        public virtual void InsertItems(int index, int count)
        {
            for (var i = index; i < _VisibleItems.Count; i++) Shift(_VisibleItems[i], i + count, true, index);
            for (var i = 0; i < count; i++) _VisibleItems.Insert(index + i, NewHolder(index + i));
        }

        public virtual void RemoveItems(int index, int count)
        {
            for (var i = index; i < index + count && index < _VisibleItems.Count; i++)
            {
                if (_VisibleItems[index].root != null) Destroy(_VisibleItems[index].root.gameObject);
                _VisibleItems.RemoveAt(index);
            }
            for (var i = index; i < _VisibleItems.Count; i++) Shift(_VisibleItems[i], i, false, index);
        }

        private TItemViewsHolder NewHolder(int index)
        {
            var holder = CreateViewsHolder(index);
            UpdateViewsHolder(holder);
            return holder;
        }

        private void Shift(TItemViewsHolder holder, int newIndex, bool wasInsert, int at)
        {
            var old = holder.ItemIndex;
            holder.ItemIndex = newIndex;
            if (old != newIndex) OnItemIndexChangedDueInsertOrRemove(holder, old, wasInsert, at);
        }

        public void ScheduleForceRebuildLayout() { }
        public void ScheduleComputeVisibilityTwinPass(bool preferContentEndEdgeInsteadOfStart = false) { }

        public void OnBeginDrag(PointerEventData eventData) { }
        public void OnDrag(PointerEventData eventData) { }
        public void OnEndDrag(PointerEventData eventData) { }

        public bool IsDragging { get; private set; }
        // The list's scroll position, 0 at the start and 1 at the end (all items are laid out here).
        public double GetNormalizedPosition() => 1d;
        public void ScrollTo(int itemIndex, float normalizedOffsetFromViewportStart = 0f, float normalizedPositionOfItemPivotToUse = 0f) { }
    }
}
