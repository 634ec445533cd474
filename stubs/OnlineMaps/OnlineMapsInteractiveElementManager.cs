// Stand-in for the Online Maps core's manager of interactive elements (absent from the repository): holds the items
// (markers, drawing elements) of its map, adds and removes them and asks the map to redraw.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract partial class OnlineMapsInteractiveElementManager<T, U> : OnlineMapsInteractiveElementManagerBase, IEnumerable<U>
    where T : OnlineMapsInteractiveElementManager<T, U>
{
    protected static T _instance;
    protected List<U> _items = new List<U>();

    public static T instance { get { return _instance; } }


    public List<U> items { get { return _items; } }
    public U this[int index] { get { return _items[index]; } }
    public int Count { get { return _items.Count; } }
    public static int CountItems { get { return _instance != null ? _instance._items.Count : 0; } }

    public IEnumerator<U> GetEnumerator() { return _items.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    public static U AddItem(U item) { return _instance != null ? _instance.Add(item) : item; }
    public static void RemoveItem(U item, bool dispose = true) { if (_instance != null) _instance.Remove(item, dispose); }
    public static void RemoveAllItems(bool dispose = true) { if (_instance != null) _instance.RemoveAll(dispose); }

    public virtual U Add(U item)
    {
        _items.Add(item);
        SetManager(item);
        Redraw();
        return item;
    }

    public void Remove(U item, bool dispose = true)
    {
        if (!_items.Remove(item)) return;
        if (dispose && item is System.IDisposable) ((System.IDisposable)item).Dispose();
        Redraw();
    }

    public void RemoveAll(bool dispose = true)
    {
        if (dispose) foreach (U item in _items) if (item is System.IDisposable) ((System.IDisposable)item).Dispose();
        _items.Clear();
        Redraw();
    }

    protected virtual void SetManager(U item) { }


    protected virtual void OnEnable()
    {
        _instance = (T)this;
        if (map == null) map = GetComponent<OnlineMaps>();
    }

    protected virtual void OnDisable() { }
    protected virtual void Start() { }
    protected virtual void Update() { }
}
