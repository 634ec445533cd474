// Stand-in for the Online Maps core's marker manager base (absent from the repository): creates markers at a
// position, with the manager's default scale, and keeps them.
using System;
using UnityEngine;

public abstract partial class OnlineMapsMarkerManagerBase<T, U> : OnlineMapsInteractiveElementManager<T, U>
    where T : OnlineMapsMarkerManagerBase<T, U>
    where U : OnlineMapsMarkerBase
{
    public float defaultScale = 1;
    protected MenuCommand[] savableItems;

    public virtual MenuCommand[] GetSavableItems() { return savableItems; }
    protected virtual JsonNode2 GetSettings() { return null; }
    protected virtual JsonNode2 GetSettingsNode() { return GetSettings(); }

    /// <summary>A new marker at the position, added to the manager.</summary>
    protected U CreateNew(double longitude, double latitude)
    {
        U marker = (U)Activator.CreateInstance(typeof(U));
        marker.SetPosition(longitude, latitude);
        marker.manager = this;
        _items.Add(marker);
        return marker;
    }

    protected override void SetManager(U item) { item.manager = this; }
}
