// Stand-in for the Online Maps core's marker manager base (absent from the repository).
using UnityEngine;

public abstract partial class OnlineMapsMarkerManagerBase<T, U> : OnlineMapsInteractiveElementManager<T, U>
    where T : OnlineMapsMarkerManagerBase<T, U>
    where U : OnlineMapsMarkerBase
{
    protected MenuCommand[] savableItems;

    public virtual MenuCommand[] GetSavableItems() { return savableItems; }
    protected virtual JsonNode2 GetSettings() { return null; }
    protected virtual JsonNode2 GetSettingsNode() { return GetSettings(); }
}
