using UnityEngine;

/// <summary>
/// Marker instance base.
/// </summary>
public abstract class OnlineMapsMarkerInstanceBase : MonoBehaviour
{
    /// <summary>
    /// Gets or sets the marker attached to this marker instance.
    /// </summary>
    /// <value>The marker.</value>
    public abstract OnlineMapsMarkerBase Marker { get; set; }
}
