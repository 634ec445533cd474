/*
 * Applies optional zoom and latitude/longitude limits to the OnlineMaps component on the same
 * GameObject when it starts. It also exposes its public fields for JSON saving and loading. The
 * limits are written once in Start, so only settings loaded before then take effect.
 */
using System;
using System.Reflection;
using UnityEngine;

//! \cond
/// <summary>
/// The component limits the drag and zoom range.
/// </summary>
// ReSharper disable once CheckNamespace
[Serializable]
[BindingAttribute2("Limits", typeof(OnlineMapsControlBase), false)]
[AddComponentMenu("SylaRa/Online Maps/Plugins/Limits")]
public class OnlineMapsLimits : MonoBehaviour, ISavableProvider
{
    public float minZoom = 1;
    
    public float maxZoom = 20.999f;
    
    public float minLatitude = -90;
    
    public float maxLatitude = 90;

    public float minLongitude = -180;
    
    public float maxLongitude = 180;
    
    public bool useZoomRange;

    public bool usePositionRange;

    public PivotAnchor positionRangeType;

    private MenuCommand[] savableItems;

    private OnlineMaps map;

    public void LoadSettings(JsonObject json)
    {
        // Overwrites public instance fields from the JSON, which covers the limit values and both
        // enable flags.
        json.PopulateObject(this, BindingFlags.Instance | BindingFlags.Public);
    }

    /// <summary>
    /// Returns the saved properties of the class
    /// </summary>
    /// <returns>Saved properties</returns>
    public MenuCommand[] GetSavableItems()
    {
        // The array is built on the first call and cached, so later calls return the same
        // instance.
        if (savableItems != null) return savableItems;

        savableItems = new []
        {
            new MenuCommand("limits", "Limits", SaveSettings) { ExecuteWithArgs = LoadSettings }
        };
        return savableItems;
    }

    private JsonNode2 SaveSettings()
    {
        return JsonReader.WrapNode(this);
    }

    private void Start()
    {
        if (useZoomRange) map.zoomRange = new OnlineMapsRange(minZoom, maxZoom, 1f, 20.999f);
        // GeoBounds receives minimum latitude, minimum longitude, maximum latitude, maximum
        // longitude, in that order.
        if (usePositionRange) map.positionRange = new GeoBounds(minLatitude, minLongitude, maxLatitude, maxLongitude, positionRangeType);
    }

    private void OnEnable()
    {
        // Unity calls OnEnable before Start, so map is assigned before Start writes the ranges.
        map = GetComponent<OnlineMaps>();
    }
}
//! \endcond
