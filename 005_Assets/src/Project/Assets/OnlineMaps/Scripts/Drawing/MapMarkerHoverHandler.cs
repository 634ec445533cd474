using UnityEngine;

/// <summary>
/// Tracks the marker and drawing element under the cursor
/// </summary>
public abstract class MapMarkerHoverHandler : Singleton<MapMarkerHoverHandler>
{
    /// <summary>
    /// Text represents the context under the cursor
    /// </summary>
    public static string HoveredLabel;

    /// <summary>
    /// Drawing element under cursor
    /// </summary>
    public static DrawingElement HoveredElement;

    /// <summary>
    /// Marker under cursor
    /// </summary>
    public static OnlineMapsMarkerBase HoveredMarker;

    private static OnlineMapsMarkerBase rolledOverMarker;
    
    /// <summary>
    /// Link to Online Maps
    /// </summary>
    protected OnlineMaps Map;

    /// <summary>
    /// Link to Online Maps control
    /// </summary>
    protected OnlineMapsControlBase Control;

    /// <summary>
    /// Processes OnRollOut and OnRollOver events for markers and check tooltip text
    /// </summary>
    /// <param name="screenPosition">Position on screen</param>
    public void HandleHover(Vector2 screenPosition)
    {
        // With the onPress trigger the previous hover values are kept, so a tooltip opened by a
        // press survives cursor movement.
        if (Map.showMarkerTooltip != TooltipTrigger.onPress)
        {
            HoveredLabel = string.Empty;
            HoveredElement = null;
            HoveredMarker = null;
        }

        // Resolved for every trigger mode, because roll-over and roll-out events below fire
        // regardless of tooltip settings.
        OnlineMapsMarkerBase marker = Control.GetInteractiveElement(screenPosition) as OnlineMapsMarkerBase;

        if (Map.showMarkerTooltip == TooltipTrigger.onHover)
        {
            if (marker != null)
            {
                HoveredLabel = marker.label;
                HoveredMarker = marker;
            }
            else
            {
                // Drawing elements are checked only when no marker is hit, so markers take
                // precedence.
                DrawingElement element = Map.GetDrawingElement(screenPosition);
                if (element != null)
                {
                    HoveredLabel = element.Description;
                    HoveredElement = element;
                }
            }
        }

        // Events fire only when the marker under the cursor changes. Roll-out of the old marker
        // runs before roll-over of the new one.
        if (rolledOverMarker != marker)
        {
            if (rolledOverMarker != null && rolledOverMarker.OnRollOut != null) rolledOverMarker.OnRollOut(rolledOverMarker);
            rolledOverMarker = marker;
            if (rolledOverMarker != null && rolledOverMarker.OnRollOver != null) rolledOverMarker.OnRollOver(rolledOverMarker);
        }
    }
}
