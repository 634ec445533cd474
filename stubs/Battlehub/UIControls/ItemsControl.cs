// Stand-in for Battlehub's ItemsControl: a list of items, each shown by a container made from ItemContainerPrefab
// (data-bound through ItemDataBinding when made), with selection (SelectionChanged) and the item drag events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Battlehub.UIControls
{
    public class ItemsControl<TDataBindingArgs, TContainer> : MonoBehaviour
        where TDataBindingArgs : ItemDataBindingArgs, new()
        where TContainer : ItemContainer
    {
        public GameObject ItemContainerPrefab;
        public Transform ItemsPanel;

        private readonly List<object> items = new List<object>();
        private readonly Dictionary<object, TContainer> containers = new Dictionary<object, TContainer>();
        private object[] selected = new object[0];

        public event EventHandler<TDataBindingArgs> ItemDataBinding;
        public event EventHandler<SelectionChangedArgs> SelectionChanged;
        public event EventHandler<ItemArgs> ItemBeginDrag;
        public event EventHandler<ItemDropCancelArgs> ItemDragEnter;
        public event EventHandler<ItemArgs> ItemDrag;
        public event EventHandler ItemDragExit;
        public event EventHandler<ItemArgs> ItemEndDrag;
        public event EventHandler<ItemArgs> ItemsRemoved;

        public bool CanSelectAll { get; set; } = true;
        public bool SelectOnPointerUp { get; set; }

        public IEnumerable Items
        {
            get => items.ToList();
            set => SetItems(value, false);
        }

        public int ItemsCount => items.Count;

        public void SetItems(IEnumerable value, bool selectFirst)
        {
            foreach (TContainer c in containers.Values) if (c != null) Destroy(c.gameObject);
            containers.Clear();
            items.Clear();
            SetSelection(new object[0]);
            if (value != null) foreach (object item in value) Add(item);
            if (selectFirst && items.Count > 0) SelectedItem = items[0];
        }

        public TContainer Add(object item)
        {
            items.Add(item);
            return Bind(item);
        }

        protected TContainer Bind(object item)
        {
            GameObject go = ItemContainerPrefab != null ? Instantiate(ItemContainerPrefab, ItemsPanel != null ? ItemsPanel : transform) : new GameObject("Item", typeof(RectTransform));
            if (ItemContainerPrefab == null) go.transform.SetParent(ItemsPanel != null ? ItemsPanel : transform, false);
            go.SetActive(true);
            TContainer container = go.GetComponent<TContainer>() ?? go.AddComponent<TContainer>();
            container.Item = item;
            containers[item] = container;
            var args = new TDataBindingArgs { Item = item, ItemPresenter = go };
            ItemDataBinding?.Invoke(this, args);
            container.CanSelect = args.CanSelect;
            return container;
        }

        public TContainer GetItemContainer(object item) => item != null && containers.TryGetValue(item, out TContainer c) ? c : null;

        public int IndexOf(object item) => items.IndexOf(item);

        public void SetIndex(object item, int index)
        {
            if (!items.Remove(item)) return;
            items.Insert(Mathf.Clamp(index, 0, items.Count), item);
            GetItemContainer(item)?.transform.SetSiblingIndex(index);
        }

        /// <summary>Places item just before sibling.</summary>
        public void SetPrevSibling(object sibling, object item) => SetIndex(item, items.IndexOf(sibling) < 0 ? items.Count : items.IndexOf(sibling));

        /// <summary>Places item just after sibling.</summary>
        public void SetNextSibling(object sibling, object item)
        {
            items.Remove(item);
            int i = items.IndexOf(sibling);
            items.Insert(i < 0 ? items.Count : i + 1, item);
        }

        public void Remove(object item)
        {
            if (!items.Remove(item)) return;
            if (containers.TryGetValue(item, out TContainer c)) { containers.Remove(item); if (c != null) Destroy(c.gameObject); }
            if (selected.Contains(item)) SetSelection(selected.Where(s => s != item).ToArray());
        }

        public void RemoveSelectedItems()
        {
            object[] removed = selected;
            foreach (object item in removed) Remove(item);
            if (removed.Length > 0) ItemsRemoved?.Invoke(this, new ItemArgs(removed));
        }

        public object SelectedItem
        {
            get => selected.Length > 0 ? selected[0] : null;
            set => SetSelection(value == null ? new object[0] : new[] { value });
        }

        public IEnumerable SelectedItems
        {
            get => selected;
            set => SetSelection(value?.Cast<object>().ToArray() ?? new object[0]);
        }

        public int SelectedIndex
        {
            get => SelectedItem == null ? -1 : items.IndexOf(SelectedItem);
            set => SelectedItem = value >= 0 && value < items.Count ? items[value] : null;
        }

        private void SetSelection(object[] newSelection)
        {
            object[] old = selected;
            selected = newSelection.Where(i => items.Contains(i) && (GetItemContainer(i) == null || GetItemContainer(i).CanSelect)).ToArray();
            foreach (KeyValuePair<object, TContainer> p in containers) if (p.Value != null) p.Value.IsSelected = selected.Contains(p.Key);
            if (!old.SequenceEqual(selected)) SelectionChanged?.Invoke(this, new SelectionChangedArgs(old, selected));
        }

        /// <summary>Drags items from this control (begin, over a target, end), raising the item drag events.</summary>
        public void RaiseBeginDrag(object[] dragItems, PointerEventData e) => ItemBeginDrag?.Invoke(this, new ItemArgs(dragItems, e));

        public void RaiseDragEnter(object[] dragItems, object target, PointerEventData e) => ItemDragEnter?.Invoke(this, new ItemDropCancelArgs(dragItems, target, e));

        public void RaiseDrag(object[] dragItems, PointerEventData e) => ItemDrag?.Invoke(this, new ItemArgs(dragItems, e));

        public void RaiseDragExit() => ItemDragExit?.Invoke(this, EventArgs.Empty);

        public void RaiseEndDrag(object[] dragItems, PointerEventData e) => ItemEndDrag?.Invoke(this, new ItemArgs(dragItems, e));
    }
}
